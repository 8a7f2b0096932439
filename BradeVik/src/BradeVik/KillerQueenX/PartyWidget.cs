/*
 * Shows the active party as a row of hex icons and lets the party leader act on them. Awake builds
 * one reusable remove-player alert and hooks every hex button. Start subscribes to party updates
 * and draws the party once. Each redraw fills hexes with this account's members first and then
 * everyone else's, and hides the leftover slots. The redraw also shifts the widget left and widens
 * its background by an amount chosen from the party size. Clicking a hex opens the profile for
 * this account's primary input, or opens the alert for another member, whom the alert's button
 * then drops from the party.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Rewired;

namespace BradeVik.KillerQueenX
{
    public class PartyWidget : MonoBehaviour
    {
        /// <summary>
        /// Slot order on screen is list order; UpdateHexes fills from index 0 upward.
        /// </summary>
        public List<FindMatchPlayerHexIcon> hexIcons;
        [SerializeField] private RectTransform backgroundRect;
        public GameObject alertContainer;
        public GameObject alertViewPrefab;

        /// <summary>
        /// Created once in Awake and only shown or hidden afterwards; its title is rewritten for
        /// each selected member.
        /// </summary>
        AlertUI removePartyMemberAlert;
        Button removePlayerSubmitButton;

        PartyManager partyManager;
        IPlatformClient platformClient;
        /// <summary>
        /// Non-null exactly while the remove alert is open; DropPartyMember reads its playerId and
        /// inputId.
        /// </summary>
        PartyMember selectedPartyMember;
        InputManager inputManager;
        AvatarManager avatarManager;
        Utility.ProfileCache profileCache;
        RectTransform rectTransform;
        /// <summary>
        /// Captured once so each redraw offsets from the original position instead of stacking
        /// offsets on top of each other.
        /// </summary>
        Vector2 initialPartyWidgetRectPos;
        [SerializeField] private NewsTicker newsTicker;

        [SerializeField] private CanvasGroup canvasGroup;
        /// <summary>
        /// Starts false, so hex clicks do nothing until SetControlsEnabled(true) is called.
        /// </summary>
        bool controlsEnabled;
        /// <summary>
        /// Set on the first member processed and never cleared here, so the background is widened
        /// at most once per widget lifetime, whatever later party sizes are.
        /// </summary>
        bool set;

        void Awake()
        {

            // GameManager.GMInstance and its managers must already exist when this component
            // wakes.
            var gameManager = GameManager.GMInstance;

            rectTransform = GetComponent<RectTransform>();
            initialPartyWidgetRectPos = rectTransform.anchoredPosition;

            partyManager = gameManager.partyManager;
            platformClient = gameManager.platformClient;
            inputManager = gameManager.inputManager;
            profileCache = gameManager.profileCache;
            avatarManager = new AvatarManager(gameManager.avatarCache);

            removePartyMemberAlert = Instantiate(alertViewPrefab, alertContainer.transform).GetComponent<AlertUI>();
            // Only the title (the member's name) and the button are shown in the alert.
            removePartyMemberAlert.bodyText.gameObject.SetActive(false);

            // The removal button is built from the alert's cancel-button prefab and relabelled.
            var shareButtonGo = Instantiate(removePartyMemberAlert.cancelButtonPrefab, removePartyMemberAlert.buttonContainer.transform);
            shareButtonGo.GetComponent<DropShadowText>().SetText("Remove Player");
            removePlayerSubmitButton = shareButtonGo.GetComponent<Button>();
            // Fires DropPartyMember, which acts on whichever member ClickedHex last selected.
            removePlayerSubmitButton.onClick.AddListener(() => DropPartyMember());

            removePartyMemberAlert.gameObject.SetActive(false);

            // Each listener captures its own icon, so a click reports the hex that was pressed.
            foreach (var icon in hexIcons)
            {
                var button = icon.GetComponent<Button>();
                var thisHexIcon = icon;
                button.onClick.AddListener(() => ClickedHex(thisHexIcon));
                icon.CheckHasImage();
            }
        }

        void Update()
        {
            // Cancel is polled only while the alert is open; a cancel press from any active player
            // closes it.
            if (selectedPartyMember != null)
            {
                foreach (var player in inputManager.ActivePlayers())
                {
                    if (inputManager.GetButtonDown(player, RewiredConsts.Action.UICANCEL))
                    {
                        DeselectPartyMember();
                    }
                }
            }
        }

        public void SetInteractable(bool interactable)
        {
            canvasGroup.interactable = interactable;
        }

        void Start()
        {
            partyManager.OnPartyUpdated += OnPartyUpdated;
            UpdateHexes(partyManager.GetActiveParty());
        }

        void OnDestroy()
        {
            partyManager.OnPartyUpdated -= OnPartyUpdated;
        }

        public void ClickedHex(FindMatchPlayerHexIcon hexIcon)
        {
            // Only the party leader, with controls enabled, can act on hexes.
            if (controlsEnabled && partyManager.isPartyLeader)
            {
                var party = partyManager.GetActiveParty();
                PartyMember partyMember = hexIcon.partyMember;
                // This account's primary input (inputId 0) opens the profile instead of the
                // removal alert.
                if (partyMember.playerId == platformClient.GetAccount().playerId &&
                    partyMember.inputId == 0)
                {
                    // The profile opens only when exactly one screen is on the UI stack, so it
                    // never stacks over another pushed screen.
                    if (UIManager.Instance.UIScreenStack.Count == 1)
                        UIManager.Instance.ShowProfile();
                }
                else
                {
                    // Members on other accounts always get the alert. This account's extra local
                    // inputs get it only when the party is not remote; otherwise the click does
                    // nothing.
                    bool shouldShowAlert = false;
                    if (partyMember.playerId != platformClient.GetAccount().playerId)
                        shouldShowAlert = true;
                    else if (partyMember.inputId != 0 && !party.isRemoteParty)
                        shouldShowAlert = true;

                    if (shouldShowAlert)
                    {
                        selectedPartyMember = partyMember;
                        removePartyMemberAlert.gameObject.SetActive(true);
                        removePartyMemberAlert.titleText.SetText(partyMember.displayName);
                        // Giving the button focus lets a controller's submit press remove the
                        // player directly.
                        removePlayerSubmitButton.Select();
                    }
                }
            }
        }

        public void SetControlsEnabled(bool enabled)
        {
            controlsEnabled = enabled;

            // Turning controls off also closes any open alert, so no selection survives while
            // input is disabled.
            if (!controlsEnabled && selectedPartyMember != null)
            {
                DeselectPartyMember();
            }
        }

        public void DropPartyMember()
        {
            // Expects selectedPartyMember to be set; the button that calls this is only visible
            // after ClickedHex has set it.
            partyManager.DropPlayer(selectedPartyMember.playerId, selectedPartyMember.inputId);
            DeselectPartyMember();
        }

        public void DeselectPartyMember()
        {
            removePartyMemberAlert.gameObject.SetActive(false);
            selectedPartyMember = null;
        }

        void OnPartyUpdated(Party party)
        {
            UpdateHexes(party);
        }

        /// <summary>
        /// Fills hex slots from startHexIndex with the party members whose account matches ours:
        /// this account's when ours is true, other accounts' otherwise. partyCount walks the member
        /// list once across all slots. Each slot consumes members until one matches, skipping those
        /// that don't. For example, with members [mine, other, mine] and ours true, hex0 takes
        /// member 0, hex1 skips member 1 and takes member 2, and hex2 finds none left. The loop
        /// then stops at hex2, and the ours=false pass starts there.
        /// </summary>
        void UpdateHexes(Party party, ref int startHexIndex, bool ours)
        {
            int partyCountTotal = 0;

            if (party != null)
                partyCountTotal = party.partyCount;
            int partyCount = 0;

            var max = hexIcons.Count;

            var i = startHexIndex;
            for (; i < max; i++)
            {
                FindMatchPlayerHexIcon hexIcon = hexIcons[i];
                var us = platformClient.GetAccount();
                // Depends only on the party size; sizes not listed in the switch (such as 1) leave
                // it 0, so nothing is shifted or widened.
                float rectScaleFactor = 0.0f;

                var found = false;

                for (; partyCount < partyCountTotal && !found; partyCount++)
                {
                    var defaultImageIndex = partyCount + 1;
                    PartyMember partyMember = party.partyMembers[partyCount];

                    bool mine = partyMember.playerId == us.playerId;
                    // For example, a party of 4 gives 175: the background grows by 175 and the
                    // widget sits 175 units left of its starting position.
                    switch (partyCountTotal)
                    {
                        case 2:
                            rectScaleFactor = 85f;
                            break;
                        case 3:
                            rectScaleFactor = 85f;
                            break;
                        case 4:
                            rectScaleFactor = 175f;
                            break;
                        case 5:
                            rectScaleFactor = 295f;
                            break;
                        case 6:
                            rectScaleFactor = 387f;
                            break;
                        case 7:
                            rectScaleFactor = 387f;
                            break;
                        case 8:
                            rectScaleFactor = 483f;
                            break;
                    }

                    // Only the very first member ever processed widens the background.
                    if (backgroundRect != null && !set)
                    {
                        set = true;
                        backgroundRect.sizeDelta = new Vector2(backgroundRect.sizeDelta.x + rectScaleFactor, backgroundRect.sizeDelta.y);
                    }

                    // Any member scanned activates the current slot, even one that does not match;
                    // UpdateHexes(Party) hides surplus slots afterwards.
                    hexIcon.gameObject.SetActive(true);

                    // Resetting before subtracting keeps the shift absolute: a start x of 100 with
                    // a party of 5 always ends at -195, however many updates arrive.
                    rectTransform.anchoredPosition = initialPartyWidgetRectPos;
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x - rectScaleFactor, rectTransform.anchoredPosition.y);
                    if (newsTicker != null)
                    {
                        newsTicker.UpdateWithPartyWidget(rectScaleFactor);
                    }

                    // In switchDemo mode no member data is shown; a matching slot only gets a
                    // default avatar picked by the member's 1-based position, and only if its
                    // sprite is still empty.
                    if (GameLogic.Game.gameConfiguration.gameParams.switchDemo)
                    {
                        if (mine == ours)
                        {
                            found = true;

                            if (hexIcon.playerImage.sprite == null)
                                avatarManager.GetAvatar(null, defaultImageIndex, 0, hexIcon.playerImage, false, hexIcon.CheckHasImage);

                            hexIcon.CheckHasImage();
                        }
                    }
                    else
                    {
                        if (mine == ours)
                        {
                            hexIcon.UpdateWithPartyMember(partyMember, ours);
                            found = true;

                            if (ours)
                            {
                                // This account's members use our own account plus their inputId,
                                // which tells local players apart.
                                avatarManager.GetAvatar(us, defaultImageIndex, partyMember.inputId, hexIcon.playerImage, false, hexIcon.CheckHasImage);
                            }
                            else
                            {
                                // Other accounts need their profile fetched first; the avatar is
                                // set in the callback, which captures this iteration's member and
                                // hex.
                                profileCache.GetProfiles(new List<string> { partyMember.playerId }, profiles =>
                                {
                                    avatarManager.GetAvatar(profiles[0], 0, partyMember.inputId, hexIcon.playerImage, false, hexIcon.CheckHasImage);
                                }, null);
                            }
                        }
                    }
                }
                // No matching member remains, so this slot stays free for the next pass.
                if (!found)
                    break;
            }

            // Hands the first unfilled slot to the next call.
            startHexIndex = i;
        }

        void UpdateHexes(Party party)
        {
            int partyCount = 0;
            if (party != null)
                partyCount = party.partyCount;
            int hexStartingIndex = 0;

            // The order matters: this account's members take the leading slots and the other
            // accounts follow.
            UpdateHexes(party, ref hexStartingIndex, true);
            UpdateHexes(party, ref hexStartingIndex, false);

            // Hides every slot at or beyond the party size, including one that was switched on
            // while scanning for a match.
            for (int i = partyCount; i < hexIcons.Count; i++)
            {
                var hexIcon = hexIcons[i];
                hexIcon.gameObject.SetActive(false);
            }
        }
    }
}
