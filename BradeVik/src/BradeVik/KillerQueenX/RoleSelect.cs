/*
 * Runs the role-preference screen that the party passes through before a match starts. Init picks
 * a single or multi-player layout by party size and builds one RoleSelectionControl per party
 * member, in party order, seeded from each member's stored role. HandleInput steers the controls
 * of members on this account and pushes each change to PartyManager. OnPartyUpdated copies other
 * accounts' choices into their controls. When every member has confirmed, the leader starts
 * matchmaking once after a short delay. The leader can also hold cancel for two seconds to leave
 * quick match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameLogic;

namespace BradeVik.KillerQueenX
{
    public class RoleSelect : UIView
    {
        GameManager gameManager;
        PartyManager partyManager;
        InputManager inputManager;
        /// <summary>
        /// Ensures the leader starts matchmaking at most once per Init.
        /// </summary>
        bool submitted;
        /// <summary>
        /// Stays null for a solo party, so intro and outro only trigger it for the multi-player
        /// layout.
        /// </summary>
        Animator rolePreferenceMultipleAnimator;
        Animator rolePreferenceMainAnimator;
        [SerializeField] Image background;

        /// <summary>
        /// Both lists run in parallel with party.partyMembers: controls[i] belongs to
        /// partyMembers[i], and the input and update handlers rely on that.
        /// </summary>
        List<RoleSelectionControl> controls = new List<RoleSelectionControl>();
        List<Animator> rolePreferenceAnimators = new List<Animator>();

        RolePreference rolePreference;

        public override void Init()
        {
            base.Init();

            gameManager = GameManager.GMInstance;
            partyManager = gameManager.partyManager;
            inputManager = gameManager.inputManager;

            submitted = false;

            var party = partyManager.GetActiveParty();

            // A solo party gets a single-player layout with one control at index 0, flagged local.
            if (party.partyCount == 1)
            {
                var picker = party.partyMembers[0];
                GameObject roleSelectionPrefab = Instantiate(gameManager.assetSystem.LoadAsset<GameObject>("RolePreferenceSingle", "Assets/Prefabs/UI/RolePreference/RolePreferenceSingle.prefab"), transform);
                rolePreferenceAnimators.Add(roleSelectionPrefab.GetComponent<Animator>());
                rolePreference = roleSelectionPrefab.GetComponent<RolePreference>();
                rolePreferenceMainAnimator = roleSelectionPrefab.GetComponent<Animator>();

                var rolesContainer = roleSelectionPrefab.transform.Find("RolesContainer").gameObject;

                var roleSelectionControl = new RoleSelectionControl(RoleSelectionControl.Type.Single, rolesContainer, picker.displayName, new GameLogic.Player.ID(0, picker.inputId), true, 0);
                roleSelectionControl.SetSelection(picker.preferredRole, false);
                // Re-sends the stored role as unconfirmed, so the player must confirm it again on
                // this screen.
                partyManager.UpdateRole(picker.inputId, picker.preferredRole, false);

                controls.Add(roleSelectionControl);

                // Runs the all-confirmed check once now instead of waiting for the first party
                // update event.
                OnPartyUpdated(party);
            }
            else
            {
                GameObject roleSelectionPrefab = Instantiate(gameManager.assetSystem.LoadAsset<GameObject>("RolePreferenceMultiple", "Assets/Prefabs/UI/RolePreference/RolePreferenceMultiple.prefab"), transform);
                rolePreferenceMultipleAnimator = roleSelectionPrefab.GetComponent<Animator>();
                rolePreferenceMainAnimator = rolePreferenceMultipleAnimator;
                rolePreference = roleSelectionPrefab.GetComponent<RolePreference>();

                var rolesRootContainer = roleSelectionPrefab.transform.Find("RolesContainer/PlayersContainer");
                GameObject roleSelectionPlayerPrefab = gameManager.assetSystem.LoadAsset<GameObject>("RolePreferencePlayer", "Assets/Prefabs/UI/RolePreference/RolePreferencePlayer.prefab");

                for (int i = 0; i < party.partyCount; i++)
                {
                    var picker = party.partyMembers[i];
                    GameObject roleSelectionPlayerGameObject = Instantiate(roleSelectionPlayerPrefab, rolesRootContainer);
                    var rolesContainer = roleSelectionPlayerGameObject.transform.Find("RolesContainer").gameObject;
                    // Each control learns whether its member is local and its position i in the
                    // party.
                    var roleSelectionControl = new RoleSelectionControl(RoleSelectionControl.Type.Multi, rolesContainer, picker.displayName, new GameLogic.Player.ID(0, picker.inputId), partyManager.PartyMemberIsLocal(picker), i);
                    controls.Add(roleSelectionControl);
                    rolePreferenceAnimators.Add(roleSelectionPlayerGameObject.GetComponent<Animator>());

                    // This account's primary input resets to unconfirmed. Every other member,
                    // including this account's extra inputs, keeps its stored confirmed flag.
                    if (picker.playerId == gameManager.platformClient.GetAccount().playerId &&
                        picker.inputId == 0)
                    {
                        roleSelectionControl.SetSelection(picker.preferredRole, false);
                        partyManager.UpdateRole(picker.inputId, picker.preferredRole, false);
                    }
                    else
                    {
                        roleSelectionControl.SetSelection(picker.preferredRole, picker.preferredRoleSelected);
                    }
                }
            }

            ColorUtility.snailTemple.Purple.PushValues(background);
            // Only the leader sees the cancel area, and only then is it wired to this screen.
            rolePreference.cancelContainer.gameObject.SetActive(partyManager.isPartyLeader);

            if (rolePreference.cancelContainer.gameObject.activeSelf)
                rolePreference.Init(this);

            // Subscribed last because the handler indexes controls, which must already be built.
            partyManager.OnPartyUpdated += OnPartyUpdated;
        }

        void OnDestroy()
        {
            partyManager.OnPartyUpdated -= OnPartyUpdated;
            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].OnDestroy();
            }
        }

        void OnPartyUpdated(Party party)
        {
            bool allConfirmed = true;

            // Members of this account are skipped when copying, since HandleInput drives their
            // controls, but they still count towards allConfirmed.
            for (int i = 0; i < party.partyCount; i++)
            {
                var partyMember = party.partyMembers[i];
                if (!partyMember.preferredRoleSelected)
                    allConfirmed = false;
                if (partyMember.playerId != gameManager.platformClient.GetAccount().playerId)
                {
                    controls[i].SetSelection(partyMember.preferredRole, partyMember.preferredRoleSelected);
                }
            }

            // Only the leader submits, and submitted stops a second start when further updates
            // arrive.
            if (allConfirmed &&
                partyManager.isPartyLeader && !submitted)
            {
                submitted = true;

                StartCoroutine(YieldForAnimationAndStartFindRankedMatch());
            }
        }

        public void CancelQuickMatch()
        {
            uiManager.CancelQuickMatch();
        }

        private IEnumerator YieldForAnimationAndStartFindRankedMatch()
        {
            // Waits 1.1 seconds before leaving the screen.
            yield return new WaitForSeconds(1.1f);
            if (GameLogic.Game.gameConfiguration.gameParams.forceBetaUIFlow)
            {
                // Pushes the FindMatch screen, then starts a local match 2 seconds later instead
                // of using the matchmaker.
                uiManager.Push("FindMatch", null);
                yield return new WaitForSeconds(2.0f);
                //For Beta Demo we start local match upon hitting Find Match regardless
                uiManager.StartLocalMatchLegacy();
            }
            else
            {
                uiManager.StartFindMatchmakerMatch();
            }
        }

        public void PlayRoleSelectionIntro()
        {
            StartCoroutine(PlayRoleSelectionIntroEnumerator());
        }

        /// <summary>
        /// Staggers intros by 0.075 seconds per control, so with four controls the last starts
        /// 0.225 seconds after the first.
        /// </summary>
        IEnumerator PlayRoleSelectionIntroEnumerator()
        {
            // In the solo layout the main animator is rolePreferenceAnimators[0] and is triggered
            // inside the loop instead.
            if (rolePreferenceMultipleAnimator != null)
                rolePreferenceMultipleAnimator.SetTrigger("Intro");

            for (int i = 0; i < controls.Count; i++)
            {
                rolePreferenceAnimators[i].SetTrigger("Intro");
                controls[i].TriggerRoleSelectionAnimation("Intro");
                yield return new WaitForSeconds(0.075f);
            }
        }

        public void PlayRoleSelectionOutro()
        {
            if (rolePreferenceMultipleAnimator != null)
                rolePreferenceMultipleAnimator.SetTrigger("Outro");
            // The cancel area plays its outro even when it is hidden for non-leaders.
            rolePreference.cancelContainer.PlayAnim("Outro");

            for (int i = 0; i < controls.Count; i++)
            {
                rolePreferenceAnimators[i].SetTrigger("Outro");
                controls[i].TriggerRoleSelectionAnimation("Outro");
            }
        }

        /// <summary>
        /// Each member on this account reacts to at most one action per call, checked in this
        /// order: left, right, submit, cancel. Each change is mirrored to PartyManager so other
        /// clients see it.
        /// </summary>
        public override void HandleInput()
        {
            var party = partyManager.GetActiveParty();

            for (int i = 0; i < party.partyCount; i++)
            {
                var partyMember = party.partyMembers[i];
                if (partyMember.playerId == gameManager.platformClient.GetAccount().playerId)
                {
                    var player = inputManager.PlayerByInputId(partyMember.inputId);
                    var control = controls[i];

                    // Any button press resets the control's idle check.
                    control.CheckTimeSinceLastInput(player.player.GetAnyButton());

                    // The negative side of UIHORIZONTAL moves left and the positive side moves
                    // right; moving keeps the current confirmed state.
                    if (inputManager.GetNegativeButtonDown(player, RewiredConsts.Action.UIHORIZONTAL))
                    {
                        control.MoveLeft();
                        partyManager.UpdateRole(partyMember.inputId, control.preferredRole, control.confirmed);
                    }
                    else if (inputManager.GetButtonDown(player, RewiredConsts.Action.UIHORIZONTAL))
                    {
                        control.MoveRight();
                        partyManager.UpdateRole(partyMember.inputId, control.preferredRole, control.confirmed);
                    }
                    else if (inputManager.GetButtonDown(player, RewiredConsts.Action.UISUBMIT))
                    {
                        control.ConfirmSelection(true);
                        // Submitting also stores the role as the account's preferred role, besides
                        // marking it confirmed.
                        partyManager.SetPreferredRole(control.preferredRole);
                        partyManager.UpdateRole(partyMember.inputId, control.preferredRole, true);
                    }
                    else if (inputManager.GetButtonDown(player, RewiredConsts.Action.UICANCEL))
                    {
                        // Unconfirming is only allowed while someone is still unconfirmed; once
                        // all are confirmed, choices are locked.
                        if (!RoleSelectGameMode.AllControlsConfirmed(controls))
                        {
                            control.ConfirmSelection(false);
                            partyManager.UpdateRole(partyMember.inputId, control.preferredRole, false);
                        }
                    }
                }
            }

            // Leader-only cancel handling, always read from input 0.
            if (partyManager.isPartyLeader)
            {
                var player = inputManager.PlayerByInputId(0);

                // The prompt style follows the last active controller: globally for a solo party,
                // the mouse globally otherwise, else player 0's own last controller if there is
                // one.
                if (party.partyCount == 1)
                {
                    rolePreference.cancelContainer.ToggleInputType(Rewired.ReInput.controllers.GetLastActiveControllerType());
                }
                else if (Rewired.ReInput.controllers.GetLastActiveControllerType() == Rewired.ControllerType.Mouse)
                {
                    rolePreference.cancelContainer.ToggleInputType(Rewired.ControllerType.Mouse);
                }
                else
                {
                    if (player.player.controllers.GetLastActiveController() != null)
                        rolePreference.cancelContainer.ToggleInputType(player.player.controllers.GetLastActiveController().type);
                }

                // Shows whether cancel is currently held, ahead of the two-second hold that
                // cancels.
                rolePreference.cancelContainer.ToggleHeld(inputManager.GetButton(player, RewiredConsts.Action.UICANCEL));

                if (inputManager.GetButtonHeld(player, RewiredConsts.Action.UICANCEL, 2.0f))
                {
                    CancelQuickMatch();
                }
            }
        }
    }
}
