/*
 * Drives an in-match pause overlay. Show records the match type and picks a control-hint layout
 * for input slot 0's device. When voice chat is on and connected to team chat, Show rebuilds the
 * teammate rows and rewires gamepad navigation around them, then fades the CanvasGroup in. Hide
 * saves volumes and fades out, deactivating the object at the end. Fades are coroutines started by
 * name, and inFade lets Show and Hide stop an unfinished one first. ExitMatchClicked sends ranked
 * matches to a confirmation alert; otherwise ExitMatch raises OnExitMatchClicked.
 */
using GameLogic;
using BradeVik.KillerQueenX;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
    public delegate void OnExitMatchClickedEvent();
    public event OnExitMatchClickedEvent OnExitMatchClicked;

    public VolumeControl volumeControl;
    public GameObject teamMemberPrefab;
    public GameObject teamMembersContainer;
    public GameObject chatVolumeContainer;
    public Selectable lastVolumeSlider;
    public Selectable sfxVolumeSlider;
    public Button exitMatchButton;
    public Toggle muteSelfToggle;
    public Image muteIcon;
    public Sprite mutedSprite;
    public Sprite notMutedSprite;

    private CanvasGroup canvasGroup;

    public ControllerMap tipSwitchPro;
    public ControllerMap tipSwitchJoycon;
    public ControllerMap tipSwitchHandheld;
    public ControllerMap tipXbox;
    public ControllerMap tipPS4;
    public ControllerMap tipGeneric;
    public KeyboardMap tipKeyboard;
    /// <summary>
    /// Seconds for a full fade between 0 and 1, measured on unscaled time.
    /// </summary>
    private const float FadeDurationSeconds = 0.2f;
    private GameManager gameManager;
    private AvatarManager avatarManager;
    [HideInInspector]
    public bool inFade;
    MatchType matchType;
    [SerializeField] RankedMatchQuitAlert rankedMatchQuitAlert;

    // Start is called before the first frame update
    void Awake()
    {
        // End is not Ranked, so ExitMatchClicked before the first Show never takes the ranked
        // path.
        matchType = MatchType.End;
        canvasGroup = GetComponent<CanvasGroup>();
        // The menu starts hidden; Show reactivates it.
        gameObject.SetActive(false);
        gameManager = GameManager.GMInstance;
        // One AvatarManager per menu, shared by every teammate row it creates.
        avatarManager = new AvatarManager(gameManager.avatarCache);
    }

    public void Show(Game game)
    {
        matchType = game.gameState.matchType;
        rankedMatchQuitAlert.ResetTriggers();
        // In demo mode the method returns after storing the match type and resetting the alert
        // triggers, so the menu never opens.
        if (Game.gameConfiguration.gameParams.switchDemo)
        {
            return;
        }
        if (inFade)
        {
            // The string must match the coroutine method's name, since the coroutine was started
            // by name.
            StopCoroutine("FadeOutCoroutine");
            inFade = false;
        }
        Debug.developerConsoleVisible = true;
        gameObject.SetActive(true);
        SetControllerMap();

        if (gameManager.cvars.voiceEnabled)
        {
            var voiceChatManager = GameManager.GMInstance.voiceChatManager;
            muteSelfToggle.isOn = voiceChatManager.muteSelfPreference;
            UpdateMuteIcon();
            if (voiceChatManager.ConnectedToTeamChat())
            {
                //Clean old list
                for (var i = 0; i < teamMembersContainer.transform.childCount; i++)
                {
                    // Destroy takes effect at the end of the frame, so childCount and the child
                    // indexes stay stable during this loop.
                    Destroy(teamMembersContainer.transform.GetChild(i).gameObject);
                }

                // Until a row is added, the last slider links straight to mute-self and exit.
                var sliderNav = lastVolumeSlider.navigation;
                sliderNav.selectOnDown = muteSelfToggle;
                lastVolumeSlider.navigation = sliderNav;

                var emptyExitNav = exitMatchButton.navigation;
                emptyExitNav.selectOnUp = lastVolumeSlider;
                exitMatchButton.navigation = emptyExitNav;

                var emptyMuteNav = muteSelfToggle.navigation;
                emptyMuteNav.selectOnUp = lastVolumeSlider;
                muteSelfToggle.navigation = emptyMuteNav;

                //Populate with new guys
                var currentChannelVoiceSettings = voiceChatManager.currentChannelVoiceSettings;
                bool isFirstPlayer = true;
                if (volumeControl.transform.childCount > 0 && currentChannelVoiceSettings.Count > 0)
                {
                    Selectable lastMemberSelectable = null;

                    foreach (var playerVoiceSettings in currentChannelVoiceSettings)
                    {
                        GameLogic.Player player = null;
                        for (int i = 0; i < gameManager.currentClient.gameLogic.gameState.playerCount; ++i)
                        {
                            GameLogic.Player currentPlayer = gameManager.currentClient.gameLogic.gameState.players[i];
                            // A voice entry matches the first player whose playerId starts with
                            // its vivoxId, whose inputID is 0 and who belongs to another client.
                            // Entries with no match get no row.
                            if (!string.IsNullOrWhiteSpace(currentPlayer.playerId) && currentPlayer.playerId.StartsWith(playerVoiceSettings.vivoxId) &&
                                currentPlayer.inputID == 0 && currentPlayer.actorNr != gameManager.currentClient.actorNr)
                            {
                                player = currentPlayer;
                                break;
                            }
                        }

                        if (player != null)
                        {
                            GameObject teamMemberInst = GameObject.Instantiate(teamMemberPrefab, teamMembersContainer.transform);
                            teamMemberInst.GetComponent<PauseMenuTeamMember>().Init(gameManager.profileCache, avatarManager, player, playerVoiceSettings.vivoxId, playerVoiceSettings.muted);

                            var selectable = teamMemberInst.GetComponent<Selectable>();
                            var members = selectable.navigation;
                            // Each row leads up to the last slider and down to mute-self. Rows are
                            // chained left and right in creation order.
                            members.selectOnUp = lastVolumeSlider;
                            members.selectOnDown = muteSelfToggle;
                            if (lastMemberSelectable != null)
                            {
                                var lastSelectableNav = lastMemberSelectable.navigation;
                                lastSelectableNav.selectOnRight = selectable;
                                lastMemberSelectable.navigation = lastSelectableNav;
                                members.selectOnLeft = lastMemberSelectable;
                            }

                            selectable.navigation = members;

                            // Only the first row becomes the slider's down target. Example with
                            // rows A, B, C: down from the slider goes to A, A, B and C link
                            // sideways, and up from exit and mute-self goes to C.
                            if (isFirstPlayer)
                            {
                                var last = lastVolumeSlider.navigation;
                                last.selectOnDown = selectable;
                                lastVolumeSlider.navigation = last;
                                isFirstPlayer = false;
                            }

                            lastMemberSelectable = selectable;
                        }
                    }

                    // Exit and mute-self point up at the last row; with no rows they point at
                    // the last volume slider.
                    if (lastMemberSelectable != null)
                    {
                        var exitNav = exitMatchButton.navigation;
                        exitNav.selectOnUp = lastMemberSelectable;
                        exitMatchButton.navigation = exitNav;

                        var muteNav = muteSelfToggle.navigation;
                        muteNav.selectOnUp = lastMemberSelectable;
                        muteSelfToggle.navigation = muteNav;
                    }
                }
            }
        }
        else
        {
            // Without voice, the mute toggle's parent and the chat volume are hidden, and the SFX
            // slider links straight to the exit button in both directions.
            muteSelfToggle.transform.parent.gameObject.SetActive(false);
            chatVolumeContainer.SetActive(false);

            var sfxNav = sfxVolumeSlider.navigation;
            sfxNav.selectOnDown = exitMatchButton;
            sfxVolumeSlider.navigation = sfxNav;

            var exitNav = exitMatchButton.navigation;
            exitNav.selectOnUp = sfxVolumeSlider;
            exitMatchButton.navigation = exitNav;
        }

        FadeIn();
    }

    public void Hide()
    {
        // Calling Hide while already hidden does nothing: no save and no fade.
        if (!gameObject.activeSelf)
        {
            return;
        }
        if (inFade)
        {
            // The name matches the coroutine method as it is spelled.
            StopCoroutine("FadeInCouroutine");
            inFade = false;
        }
        Debug.developerConsoleVisible = false;
        // Volumes are saved on every close, before the fade starts.
        volumeControl.SaveVolumes(true);
        FadeOut();
    }

    void SetControllerMap()
    {
        LayoutMap controlLayout = null;

        tipSwitchPro.gameObject.SetActive(false);
        tipSwitchJoycon.gameObject.SetActive(false);
        tipSwitchHandheld.gameObject.SetActive(false);
        tipXbox.gameObject.SetActive(false);
        tipKeyboard.gameObject.SetActive(false);
        tipPS4.gameObject.SetActive(false);

        InputManager inputManager = GameManager.GMInstance.inputManager;
        // Hints always follow input slot 0's Rewired player.
        Rewired.Player player = inputManager.GetRewiredPlayerByInputId(0);

        //get active controller type from controller of current player
        var activeController = player.controllers.GetLastActiveController();
        // Only joysticks get a device-specific layout, chosen from the player's first joystick. A
        // null last-active controller, or any other type, falls back to the keyboard map.
        if (activeController != null && activeController.type == ControllerType.Joystick)
        {
            switch (inputManager.CheckSupportedController(player.controllers.Joysticks[0]))
            {
                case InputManager.SupportedControllerTypes.SwitchPro:
                    controlLayout = tipSwitchPro;
                    break;
                case InputManager.SupportedControllerTypes.JoyConL:
                case InputManager.SupportedControllerTypes.JoyConR:
                case InputManager.SupportedControllerTypes.JoyConDual:
                    controlLayout = tipSwitchJoycon;
                    break;
                case InputManager.SupportedControllerTypes.SwitchConsole:
                    controlLayout = tipSwitchHandheld;
                    break;
                case InputManager.SupportedControllerTypes.Xbox360:
                case InputManager.SupportedControllerTypes.XboxOne:
                    controlLayout = tipXbox;
                    break;
                case InputManager.SupportedControllerTypes.DualShock4:
                    controlLayout = tipPS4;
                    break;
                default:
                    controlLayout = tipGeneric;
                    break;
            }
        }

        //else use keyboard
        if (controlLayout == null)
        {
            controlLayout = tipKeyboard;
        }

        if (controlLayout != null)
        {
            controlLayout.gameObject.SetActive(true);
            controlLayout.SetInputs(player);
        }
    }

    public void OnMuteSelfChanged(bool muted)
    {
        GameManager.GMInstance.voiceChatManager.muteSelfPreference = muted;
        UpdateMuteIcon();
    }

    private void UpdateMuteIcon()
    {
        // Reads the toggle rather than an argument, so Show can call it right after setting isOn.
        if (muteSelfToggle.isOn)
        {
            muteIcon.sprite = mutedSprite;
        }
        else
        {
            muteIcon.sprite = notMutedSprite;
        }
    }

    public void ExitMatchClicked()
    {
        // Runs for ranked and unranked matches alike, before the branch.
        SoundManager.EndLevelSequence();
        if (this.matchType == MatchType.Ranked)
        {
            rankedMatchQuitAlert.Show();
            return;
        }

        ExitMatch();
    }

    public void ExitMatch()
    {
        gameManager.ClearNextLevelSprites();
        volumeControl.SaveVolumes(true);
        // Disabling the Button component stops further clicks from raising the event again.
        exitMatchButton.enabled = false;
        OnExitMatchClicked();
    }

    void FadeIn()
    {
        StartCoroutine("FadeInCouroutine");
    }

    IEnumerator FadeInCouroutine() {
        // Input stays blocked until the fade completes.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        yield return Fade(0f, 1f, FadeDurationSeconds);
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        volumeControl.masterVolumeSlider.Select();
        EventSystem.current.SetSelectedGameObject(volumeControl.masterVolumeSlider.gameObject);
    }

    void FadeOut()
    {
        StartCoroutine("FadeOutCoroutine");
    }

    IEnumerator FadeOutCoroutine()
    {
        yield return Fade(1f, 0f, FadeDurationSeconds);
        // Focus is cleared before deactivation, so nothing stays selected inside the hidden menu.
        EventSystem.current.SetSelectedGameObject(null);
        gameObject.SetActive(false);
    }

    private IEnumerator Fade(float start, float end, float duration) {
        inFade = true;
        canvasGroup.alpha = start;
        float step = UnityEngine.Mathf.Sign(end - start); //based on what we're fading to, do we need to increment or decrement the value
                                              //while we haven't reached the end of the fade step.
        while (canvasGroup.alpha != end)
        {
            // Unscaled time keeps the fade independent of the game's time scale. Example: with
            // duration 0.2 at 60 frames per second, each frame adds about 0.083, so a full fade
            // takes around 12 frames.
            float fadeAlpha = canvasGroup.alpha + (step * (Time.unscaledDeltaTime / duration));
            // The loop ends only when alpha equals end exactly, so the value must land on the 0 or
            // 1 bound here. If the coroutine is stopped early, inFade stays true until Show or
            // Hide resets it.
            fadeAlpha = GameLogic.Math.Mathf.Clamp(0, fadeAlpha, 1);
            canvasGroup.alpha = fadeAlpha;
            yield return null;
        }
        inFade = false;
    } 
}
