/*
 * Runs the role-selection screen of a match as an IMatchGameMode. It builds one selection control
 * for each player on the local player's team, turns local menu commands into changes on those
 * controls, and sends each change to the server as an UpdateRoleSelectCommand. Incoming game
 * states first trigger a one-time UI build. After that they keep other clients' players'
 * selections, the start countdown and the profile cache in step. The controls list is the shared
 * state: ProcessLocalCommand, ReceiveGameState, the intro coroutine and OnDestroy all walk it, and
 * it stays empty until the local player appears in a received state.
 */
using GameLogic;
using GameLogic.ServerCommands;
using GameLogic.WebService.Model;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Extensions;
using Newtonsoft.Json;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = System.Collections.Hashtable;

using PreferredRole = GameLogic.WebService.Model.PreferredRole;

using System.Collections.Generic;
using UnityEngine.SceneManagement;

using GameLogic.Animation;

public class RoleSelectGameMode : IMatchGameMode {

    /// <summary>
    /// One entry per teammate, in the order they appear in the game state; rolePreferenceAnimators
    /// is filled alongside it, so index i in both lists refers to the same player.
    /// </summary>
    private List<RoleSelectionControl> controls = new List<RoleSelectionControl>();
    private Animator rolePreferenceMultipleAnimator;
    private RolePreference rolePreference;
    private List<Animator> rolePreferenceAnimators = new List<Animator>();
    [SerializeField]
    private Image background;

    /// <summary>
    /// Set once the UI has been built; until then ReceiveGameState tries the build again on every
    /// state it receives.
    /// </summary>
    private bool initialized;
    private DropShadowText timer;

    public void Start(MatchManager matchManager) {
    }

    public ControllerScheme GetControllerScheme()
    {
        return ControllerScheme.UI;
    }

    /// <summary>
    /// Each branch looks up the control for the sending actor and input; commands from an input
    /// without a control are ignored, and each change is sent to the server with the control's
    /// current values.
    /// </summary>
    public void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID)
    {
        Debug.Log(localCommand);
        switch(localCommand) {
            case MatchManager.LocalCommand.SelectLeft:
                RoleSelectionControl controlDown = ControlForID(new GameLogic.Player.ID(actorNr, inputID));
                if (controlDown != null) {
                    controlDown.MoveLeft();
                    UpdateRoleSelectionOnServer(inputID, controlDown.preferredRole, controlDown.confirmed);
                }
                break;
            case MatchManager.LocalCommand.SelectRight:
                RoleSelectionControl controlUp = ControlForID(new GameLogic.Player.ID(actorNr, inputID));
                if (controlUp != null) {
                    controlUp.MoveRight();
                    UpdateRoleSelectionOnServer(inputID, controlUp.preferredRole, controlUp.confirmed);
                }
                break;
            case MatchManager.LocalCommand.Submit:
                RoleSelectionControl control = ControlForID(new GameLogic.Player.ID(actorNr, inputID));
                if (control != null) {
                    control.ConfirmSelection(true);
                    // Sends true directly rather than reading confirmed back from the control.
                    UpdateRoleSelectionOnServer(inputID, control.preferredRole, true);
                }
                break;
            case MatchManager.LocalCommand.Pause:
                // Pause cancels only while some teammate is still unconfirmed; for example, with
                // three controls and two confirmed, the sender's control is unconfirmed, but once
                // all three are confirmed Pause does nothing here.
                if (!AllControlsConfirmed(controls)) {
                    RoleSelectionControl cancelControl = ControlForID(new GameLogic.Player.ID(actorNr, inputID));
                    if (cancelControl != null) {
                        cancelControl?.ConfirmSelection(false);
                        UpdateRoleSelectionOnServer(inputID, cancelControl.preferredRole, false);                    
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Returns true for an empty list, so before the UI is built (no controls) Pause is ignored.
    /// </summary>
    public static bool AllControlsConfirmed(List<RoleSelectionControl> controls) {
        bool allConfirmed = true;
        
        for (int i = 0; i < controls.Count; i++) {
          if (controls[i].confirmed == false) {
              allConfirmed = false;
              break;
          }
        }

        return allConfirmed;
    }

  public void ReceiveGameState(GameManager gameManager, MatchManager matchManager, GameState currentGameState, GameState newGameState) {
      if (!initialized)
      {
          // The build waits until the local client's first input (inputID 0) appears in the state.
          var myPlayer = newGameState.GetPlayer(gameManager.currentClient.actorNr, 0);
          if (myPlayer != null)
          {
              var content = GameObject.Find("Canvas/Container/Content").transform;
              var rolePreferenceMultipleGO = Object.Instantiate(gameManager.assetSystem.LoadAsset<GameObject>("RolePreferenceMultiple", "Assets/Prefabs/UI/RolePreference/RolePreferenceMultiple.prefab"), content);
              // Set as first sibling, so it is first in Content's child order and draws beneath
              // later siblings such as Timer.
              rolePreferenceMultipleGO.GetComponent<RectTransform>().SetAsFirstSibling();
              rolePreferenceMultipleAnimator = rolePreferenceMultipleGO.GetComponent<Animator>();
              rolePreference = rolePreferenceMultipleGO.GetComponent<RolePreference>();

              var go = gameManager.assetSystem.LoadAsset<GameObject>("RolePreferencePlayer", "Assets/Prefabs/UI/RolePreference/RolePreferencePlayer.prefab");

              var PlayersContainer = rolePreferenceMultipleGO.transform.Find("RolesContainer/PlayersContainer");
              timer = content.Find("Timer").GetComponent<DropShadowText>();

              // Counts only teammates, so with players [blue A, gold B, blue C] and a blue local
              // player, A gets index 0 and C gets index 1.
              int playerIndex = 0;
              for (int i = 0; i < newGameState.playerCount; i++)
              {
                  var player = newGameState.players[i];
                  if (player.team == myPlayer.team)
                  {
                      var newPlayer = Object.Instantiate(go, PlayersContainer);
                      var focused = false;
                      // The local client's own players are focused; teammates on other clients are
                      // shown but not focused.
                      if (player.actorNr == myPlayer.actorNr)
                      {
                          focused = true;
                      }

                      RoleSelectionControl roleSelectionControl = new RoleSelectionControl(
                        RoleSelectionControl.Type.Multi,
                        newPlayer.transform.Find("RolesContainer").gameObject,
                        player.displayNickname,
                        player.id,
                        focused,
                        playerIndex++
                      );
                      roleSelectionControl.OnMousePointerEnter += MousePointerEntered;
                      controls.Add(roleSelectionControl);
                      // Each control starts from the role and ready state already held in the game
                      // state.
                      roleSelectionControl.SetSelection(player.preferredRole, player.ready);
                      rolePreferenceAnimators.Add(newPlayer.GetComponent<Animator>());
                  }
              }

              rolePreference.cancelContainer.gameObject.SetActive(false); // We dont need to show the bar anymore with cancel on new controls
              PlayRoleSelectionIntro();

                  background = GameObject.Find("Background").GetComponent<Image>();
                  BradeVik.KillerQueenX.ColorUtility.snailTemple.Purple.PushValues(background);
                  background.enabled = true;
                  initialized = true;
              }
          }

          // Runs in the same call as the build, so the first state's values are applied at once.
          if (initialized)
          {
              foreach (var control in controls)
              {
                  var player = newGameState.GetPlayer(control.id.actorNr, control.id.inputID);
                  // The local client's controls are driven by its own commands, so only players of
                  // other clients are copied from the state.
                  if (player != null && player.actorNr != gameManager.currentClient.actorNr) {
                      control.SetSelection(player.preferredRole, player.ready);
                  }
              }
              int time = newGameState.startGameCountdown;
              // The timer text is written only for positive counts; at 0 it keeps showing the last
              // value.
              if (time > 0)
              {
                  timer.SetText(time.ToString());
              }

              GameManager.GMInstance.profileCache.GetProfilesFromGameState(newGameState);
          }
        }

    /// <summary>
    /// Linear search by ID equality; returns null when no teammate control matches, for example for
    /// a player on the other team.
    /// </summary>
    public RoleSelectionControl ControlForID(GameLogic.Player.ID id) {
        foreach(RoleSelectionControl control in controls) {
            if (control.id == id) {
                return control;
            }
        }

        return null;
    }

    public void Update(float dT)
    {
    }

    public void MousePointerEntered(RoleSelectionControl control)
    {
        UpdateRoleSelectionOnServer(control.id.inputID, control.preferredRole, control.confirmed);
    }
    
    /// <summary>
    /// Unhooks the pointer handler before each control's own cleanup, so no further pointer events
    /// reach this mode.
    /// </summary>
    public void OnDestroy() {
        for(int i = 0; i < controls.Count; i++) {
            controls[i].OnMousePointerEnter -= MousePointerEntered;
            controls[i].OnDestroy();
        }
    }

    public void PlayRoleSelectionIntro()
    {
        // This class has no MonoBehaviour base, so the coroutine runs on the GameManager instance.
        GameManager.GMInstance.StartCoroutine(PlayRoleSelectionIntroEnumerator());
    }

    private void UpdateRoleSelectionOnServer(int inputId, PreferredRole preferredRole, bool confirmed)
    {
        var cmd = new UpdateRoleSelectCommand();
        cmd.preferredRole = preferredRole;
        cmd.inputID = inputId;
        cmd.ready = confirmed;
        GameManager.GMInstance.currentClient.networkManager.SendCommand(cmd.Pack(), SendCommandFlags.Reliable);
    }

    private System.Collections.IEnumerator PlayRoleSelectionIntroEnumerator()
    {
        if (rolePreferenceMultipleAnimator != null)
            rolePreferenceMultipleAnimator.SetTrigger("Intro");

        // Triggers each player's row in turn, 0.075 s apart, so with four teammates the last row
        // starts 0.225 s after the first.
        for (int i = 0; i < controls.Count; i++)
        {
            rolePreferenceAnimators[i].SetTrigger("Intro");
            controls[i].TriggerRoleSelectionAnimation("Intro");
            yield return new WaitForSeconds(0.075f);
        }
    }

}
