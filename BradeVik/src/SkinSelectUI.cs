/*
 * Runs the skin selection screen as a whole. Start builds one SkinSelectionController for blue and
 * one for red, both using the same queen and runner prefabs, and starts the intro coroutine.
 * ReceiveGameState passes each state to both controllers. On the first call it also fetches
 * profiles, and on later calls it updates the match-start countdown. Local commands likewise go to
 * both teams. Once a scene load begins after initialization, Update starts the outro a single
 * time; the outro tints the overlay for the first map and plays both teams' outros.
 */
using System.Collections;
using System.Collections.Generic;
using GameLogic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using Team = GameLogic.Team;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;

public class SkinSelectUI : MonoBehaviour {

    [SerializeField]
    private HorizontalLayoutGroup blueTeamContainer;

    [SerializeField]
    private HorizontalLayoutGroup goldTeamContainer;

    [SerializeField]
    private SkinSelectCharacterElement queenPlayerGameObject;

    [SerializeField]
    private SkinSelectCharacterElement runnerPlayerGameObject;

    [SerializeField]
    private DropShadowText matchStartsInText;

    [SerializeField]
    private DropShadowText matchStartsInTimer;

    [SerializeField]
    private Animator skinSelectionAnimator;

    [SerializeField]
    private Image overlay;

    private bool initialized;

    private bool playingOutro;

    private SkinSelectionController blueSkinSelection;
    private SkinSelectionController goldSkinSelection;

    void Start() {
        playingOutro = false;
        SetMatchStartsVisibility(false);
        this.blueSkinSelection = new SkinSelectionController(
            MatchManager.Instance,
            GameLogic.Team.Blue,
            this.blueTeamContainer,
            this.queenPlayerGameObject,
            this.runnerPlayerGameObject,
            false
        );

        this.goldSkinSelection = new SkinSelectionController(
            MatchManager.Instance,
            GameLogic.Team.Red,
            this.goldTeamContainer,
            this.queenPlayerGameObject,
            this.runnerPlayerGameObject,
            true
        );

        StartCoroutine(YieldForIntro());
    }

    public void SetMatchStartsVisibility(bool visible) {
        this.matchStartsInText.gameObject.SetActive(visible);
        this.matchStartsInTimer.gameObject.SetActive(visible);
    }

    public void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID) {
        this.blueSkinSelection.ProcessLocalCommand(matchManager, localCommand, actorNr, inputID);
        // Both teams receive every command, whichever team the player is on.
        this.goldSkinSelection.ProcessLocalCommand(matchManager, localCommand, actorNr, inputID);
    }

    public void ReceiveGameState(GameManager gameManager, MatchManager matchManager, GameState gameState, AvatarManager avatarManager) {
        // The first state only starts the profile fetch, so the countdown can appear from the
        // second state onwards.
        if (initialized) {
            UpdateCountdown(gameState);
        } else {
            gameManager.profileCache.GetProfilesFromGameState(gameState);
            initialized = true;
        }
        this.blueSkinSelection.Update(gameManager, matchManager, gameState, avatarManager);
        this.goldSkinSelection.Update(gameManager, matchManager, gameState, avatarManager);
    }
    private IEnumerator YieldForIntro() {
        // Because these loops use &&, the first wait ends as soon as either controller exists and
        // the second as soon as either reports initialized.
        while (blueSkinSelection == null && goldSkinSelection == null) {
            yield return null;
        }
        while (!blueSkinSelection.initialized && !goldSkinSelection.initialized) {
            yield return null;
        }

        // A real-time wait, so the one-second delay before the intro ignores Time.timeScale.
        yield return new WaitForSecondsRealtime(1f);
        skinSelectionAnimator.SetTrigger("Intro");
        blueSkinSelection.IntroSkinSelectPlayerAnimators();
        goldSkinSelection.IntroSkinSelectPlayerAnimators();
    }

    private void UpdateCountdown(GameState gameState)
    {
        // A countdown of 0 hides the text; a value of 3, for example, shows "3" under the
        // match-start label.
        if (gameState.startGameCountdown == 0) {
            SetMatchStartsVisibility(false);
            return;
        } 

        SetMatchStartsVisibility(true);
        matchStartsInTimer.SetText(gameState.startGameCountdown.ToString());
    }
    private IEnumerator PlayOutro() {
        // Set before the first yield, so Update doesn't start a second outro on the next frame.
        playingOutro = true;
        var level = Level.GetLevelById(MatchManager.Instance.currentGameState.mapPool[0]);

        // The Purple variant of the first pooled map's background is used; when no image comes
        // back, the overlay keeps its current sprite and colors.
        Sprite image = LevelUtility.GetColoredBackgroundImage(LevelUtility.Color.Purple, level, out var colorData);
        if (image != null) {
            overlay.sprite = image;
            colorData.PushValues(overlay);
        }

        // The 1.5-second real-time delay lets the tinted overlay show before the screen and both
        // teams get their Outro triggers.
        yield return new WaitForSecondsRealtime(1.5f);
        skinSelectionAnimator.SetTrigger("Outro");
        blueSkinSelection.OutroSkinSelectPlayerAnimators();
        goldSkinSelection.OutroSkinSelectPlayerAnimators();
    }

    void Update() {
        if (GameManager.GMInstance.loadingScene && !playingOutro && initialized) {
            StartCoroutine(PlayOutro());
        }
    }
}
