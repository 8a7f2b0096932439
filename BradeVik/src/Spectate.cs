/*
 * A screen that waits for a random recording to spectate and introduces its players. Start hides
 * all player cards, sets up the hold-to-cancel control and the overlay, and begins StartSpectate,
 * which plays the intro and asks SpectateManager for a random match. YieldForRecording polls until
 * recording data arrives, fills the cards by team and starts a ten-second countdown; when it ends,
 * the outro plays and playback of the stream begins. Holding cancel for two seconds on input 0
 * stops this chain and returns either to the front view or to the main menu.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using BradeVik.KillerQueenX;
using GameLogic;
using TMPro;
using Rewired;
using UnityEngine.SceneManagement;
using BradeVik.KillerQueenX.Utility;
using System;

public class Spectate : UIView
{
    [SerializeField] Spectate_PlayerData[] blueTeamPlayers;
    [SerializeField] Spectate_PlayerData[] goldTeamPlayers;
    [SerializeField] DropShadowText countdownText;
    [SerializeField] CancelContainer cancelContainer;
    [SerializeField] Animator[] nodes;
    [SerializeField] Image overlay;

    private InputManager inputManager;
    private GameManager gameManager;
    private AvatarManager avatarManager;
    private bool cancelInProgress = false;
    private SpectateManager.RecordingData data;
    private Level overlayOverrideLevel;
    private Coroutine recordingRoutine;
    private Coroutine countdownRoutine;

    // Start is called before the first frame update
    protected override void Start()
    {
        // Stored in the UIView's _animator, which the coroutines and Cancel use for the Intro,
        // Spectate and Outro states.
        _animator = base.GetComponent<Animator>();

        for (int i = 0; i < blueTeamPlayers.Length; i++)
        {
            blueTeamPlayers[i].canvasGroup.alpha = 0f;
        }
        for (int i = 0; i < goldTeamPlayers.Length; i++)
        {
            goldTeamPlayers[i].canvasGroup.alpha = 0f;
        }
        gameManager = GameManager.GMInstance;

        // Clears cached profiles of non-party players before the spectated players' avatars are
        // requested.
        gameManager.profileCache.ClearNonPartyMembers();
        inputManager = gameManager.inputManager;
        avatarManager = new AvatarManager(gameManager.avatarCache);
        cancelContainer.Init();
        cancelContainer.OnCancelButtonHeld += Cancel;

        // A pending loading overlay from the previous screen is used once here and then cleared,
        // so later screens don't pick it up again.
        if (LoadingOverlay.ValidLoadingImageOverlay())
        {
            OverrideDefaultOverlay(LoadingOverlay.loadingImageOverlay);
            LoadingOverlay.ClearLoadingImageOverlay();
        }

        StartCoroutine(StartSpectate());
    }

    void OverrideDefaultOverlay(int levelId)
    {
        // Also stores the level in overlayOverrideLevel, which SetOverlayOverrideColor later uses
        // to tint the overlay on cancel or outro.
        var image = LoadingOverlay.GetUncoloredLoadingImageOverlay(levelId, out overlayOverrideLevel);
        overlay.sprite = image;
    }

    public IEnumerator StartSpectate()
    {
        // Waits 1 s before the intro and 2 more before requesting a match, both in real time.
        yield return new WaitForSecondsRealtime(1f);
        _animator.SetTrigger("Intro");
        yield return new WaitForSecondsRealtime(2f);
        SpectateManager.SpectateRandomMatch();
        recordingRoutine = StartCoroutine(YieldForRecording());
    }

    public void AnimateNodes() {
        for (int i = 0; i < nodes.Length; i++) {
            var clipInfo = nodes[i].GetCurrentAnimatorStateInfo(0);
            nodes[i].Play(clipInfo.fullPathHash, -1, UnityEngine.Random.Range(0f, 1f));
        }
    }

    private IEnumerator YieldForRecording() {
        // Polls every frame with no timeout; Cancel is the only way out while no data arrives.
        while (SpectateManager.recordingData == null) {
            yield return null;
        }
        data = SpectateManager.recordingData;
        OverrideDefaultOverlay(data.firstMapId);
        int blueIndex = 0;
        int redIndex = 0;
        // Cards are filled in arrival order: "Blue" players go to blue cards and "Red" players to
        // gold cards, and any other team string gets no card. For teams [Red, Blue, Red] that
        // gives gold 0, blue 0 and gold 1, with i passed along as the player's index.
        for (int i = 0; i < data.playerData.Length; i++) {
            var p = data.playerData[i];


            if (data.playerData[i].team == "Blue") {
                blueTeamPlayers[blueIndex].canvasGroup.alpha = 1f;
                blueTeamPlayers[blueIndex].SetInfo(avatarManager, p.playerID, p.nickname, p.rankedRating, p.league, i);
                blueIndex++;
            }
            if (data.playerData[i].team == "Red") {
                goldTeamPlayers[redIndex].canvasGroup.alpha = 1f;
                goldTeamPlayers[redIndex].SetInfo(avatarManager, p.playerID, p.nickname, p.rankedRating, p.league, i);
                redIndex++;
            }
        }
        _animator.SetTrigger("Spectate");
        countdownRoutine = StartCoroutine(PlayCountdown());
    }

    private IEnumerator PlayCountdown() {
        float timer = 10f;
        while (timer > 0) {
            timer -= Time.unscaledDeltaTime;
            // Shows the rounded remaining time, so 9.6 displays as 10. On the last pass the timer
            // may dip just below 0 and still display 0.
            countdownText.SetText(Mathf.RoundToInt(timer).ToString());
            yield return null;
        }
        // Plays the Outro state directly and then allows 2 s of real time before playback of the
        // recorded stream starts.
        _animator.Play("Outro");
        yield return new WaitForSecondsRealtime(2f);
        SpectateManager.StartPlayback(data.stream);
    }

    private void SetOverlayOverrideColor()
    {
        // Tints only when an overlay level was stored by OverrideDefaultOverlay.
        if (overlayOverrideLevel != null)
        {
            LevelUtility.GetBackgroundColorSet(overlayOverrideLevel).Purple.PushValues(overlay);
        }
    }

    public void Cancel() {
        SetOverlayOverrideColor();
        // Unsubscribing first and setting cancelInProgress keep a held button or a second hold
        // event from running Cancel again.
        cancelContainer.OnCancelButtonHeld -= Cancel;
        cancelInProgress = true;
        GameManager.GMInstance.StopCoroutine(SpectateManager.StartRandomRecordingPlayback(GameManager.GMInstance));
        // Stops whichever of this view's coroutines has started, so a late recording or a finished
        // countdown can't start playback after cancelling.
        if (recordingRoutine != null) StopCoroutine(recordingRoutine);
        if (countdownRoutine != null) StopCoroutine(countdownRoutine);

        SetIntroComplete();
        SetOutroComplete();
        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.simpleNotifyEscape));
        data = null;
        // When the current level id is 9, the game manager is reset and the UI pops to the front
        // view; any other level loads the main menu.
        if (GameManager.GMInstance.levelId == 9){
            GameManager.GMInstance.Reset();
            uiManager.PopToFront();
        } else {
            GameManager.GMInstance.LoadMainMenu();
        }

    }

    public override void HandleInput() {
        foreach (var inputMap in inputManager.ActivePlayers()) {
            // Only input 0 can cancel. The container shows the button while it is held, and a
            // 2-second hold triggers Cancel.
            if (inputMap.inputId == 0) {
                cancelContainer.ToggleHeld(inputManager.GetButton(inputMap, RewiredConsts.Action.UICANCEL));
                if (inputManager.GetButtonHeld(inputMap, RewiredConsts.Action.UICANCEL, 2f) && !cancelInProgress) {
                    Cancel();
                }
            }
        }
    }

    public void IntroCancelContainer() {
        cancelContainer.PlayAnim("Intro");
    }

    public void OutroCancelContainer() {
        SetOverlayOverrideColor();
        cancelContainer.PlayAnim("Outro");
    }

    void Update() {
        // Updates the cancel prompt for the last active controller type every frame before input
        // is handled.
        cancelContainer.ToggleInputType(ReInput.controllers.GetLastActiveControllerType());
        HandleInput();
    }
}
