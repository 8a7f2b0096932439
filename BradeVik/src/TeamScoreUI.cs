/*
 * Drives the post-match screen: one frame per map in the match's pool, team score icons,
 * rematch/shuffle/ready buttons, and the ranked promotion and rank-up animations. Awake picks the
 * overlay sprite and caches input player 0, then Init must run with the match tracker to build the
 * frames, subscribe to controller changes and start the intro, setting inited. PlayToStats reads
 * the list stored by PlayRankUpSequence, and TweenRankToStats relies on the team set by
 * SetPlayerTeam. Once any Toggle method runs, submitted freezes button switching in
 * UpdateControllerType. OnDestroy unsubscribes from input and destroys the materials created in
 * Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GameLogic;
using Rewired;
using UnityEngine;
using BradeVik.KillerQueenX;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Stats = GameLogic.Stats;

public class TeamScoreUI : MonoBehaviour {
  public GameObject bottomBar;

  /// <summary>
  /// Indexed by score minus one in UpdateScore: a score of 1 shows element 0, so each array needs
  /// an entry for every score that can be reached.
  /// </summary>
  public Sprite[] blueScoreSprites;
  public Sprite[] goldScoreSprites;

  /// <summary>
  /// The 0 to 4 range only limits the inspector; the properties below accept any int.
  /// </summary>
  [FormerlySerializedAs("VoterScore")]
  [Range(0,4)]
  public int _rematchScore;
  [FormerlySerializedAs("VoterScore")]
  [Range(0,4)]
  public int _shuffleScore;

  public Sprite[] voterScoreSprites;

  /// <summary>
  /// These three arrays are indexed by the integer value of League.Type in Init, so each needs an
  /// entry at the index of every league a player can move into.
  /// </summary>
  public Sprite[] leagueMedals;
  public Sprite[] leagueMedalMasks;
  public Sprite[] leagueMedalFlats;

  public Image leagueImage;
  public Image leagueMaskImage;
  public Image leagueFlatImage;
  public DropShadowText leagueName;

  public Image blueScoreImage;
  public Image goldScoreImage;

  public DropShadowText rematchCountController;
  public DropShadowText shuffleCountController;
  public DropShadowText rematchCountKeyboard;
  public DropShadowText shuffleCountKeyboard;

  [SerializeField]
  private PartyWidget partyWidget;

  [SerializeField]
  private Image background;
  [SerializeField]
  private Image overlay;
  [SerializeField]
  private GameObject frame;
  [SerializeField]
  private GameObject parent;
  [SerializeField]
  private GameObject rankTeam;
  [SerializeField]
  private Transform blueTeamContainer;
  [SerializeField]
  private Transform goldTeamContainer;
  [SerializeField]
  private RectTransform mainTeamContainer;

  [SerializeField]
  public CanvasGroup rematchOptions;

  [SerializeField]
  public CanvasGroup readyOptions;

  [SerializeField]
  private CancelContainer _cancelContainer;

  [SerializeField]
  private Animator _animator;

  [SerializeField]
  public Button shuffleSelectableController;

  [SerializeField]
  public Button rematchSelectableController;

  [SerializeField]
  public Button shuffleSelectableKeyboard;

  [SerializeField]
  public Button rematchSelectableKeyboard;

  [SerializeField]
  public Button readySelectableController;

  [SerializeField]
  public Button readySelectableKeyboard;

  /// <summary>
  /// One Animator per map frame, in map-pool order; SetMapFramesAtBasePosition and
  /// IntroMapFramesIEnumerator walk it from last to first.
  /// </summary>
  private List<Animator> frameAnimators = new List<Animator>();

  /// <summary>
  /// The frame for the game just played; TweenOverlay moves parent onto it. It stays null when
  /// currentGameNumber matches no map-pool index.
  /// </summary>
  private GameObject active;

  private Team.Color playerTeam;

  private bool _inited;
  /// <summary>
  /// Set by every Toggle method; after that UpdateControllerType only updates the cancel container.
  /// </summary>
  private bool submitted;
  private List<PlayerStatsUI> _rankUpPlayers;

  /// <summary>
  /// One material per recoloured map frame, created in Init and destroyed in OnDestroy.
  /// </summary>
  private List<Material> coloredMaterials;
  private PostMatchGameMode postMatchGameMode;

  private InputManager.PlayerMap mainInputPlayer;

  [SerializeField]
  private PostMatchDisconnectAlert postMatchDisconnectAlert;
  private Transform tweenTo;
  private bool _outroPlaying;
  private bool _animationsComplete;

  /// <summary>
  /// -1 means not yet set; neither count label is written until this is 0 or more.
  /// </summary>
  public int playerCountAtStart = -1;

  public CancelContainer cancelContainer { get {return _cancelContainer;} }

  public Animator animator { get { return _animator; } }

  public bool inited { get { return _inited; } }
  public bool animationsComplete { get { return _animationsComplete; } }
  public bool outroPlaying { get { return _outroPlaying; } }

  /// <summary>
  /// Setting this refreshes both rematch labels at once, e.g. 3 with playerCountAtStart 6 shows
  /// "3/6".
  /// </summary>
  public int rematchScore {
    get { return _rematchScore; }
    set {
      _rematchScore = value;
      UpdateRematchScore();
    }
  }

  public int shuffleScore {
    get { return _shuffleScore; }
    set {
      _shuffleScore = value;
      UpdateShuffleScore();
    }
  }

  /// <summary>
  /// The overlay prefers the next-level hex sprite with the default material; without one it falls
  /// back to the loading-overlay image and pushes that image's colour data. The background stays
  /// hidden until Init calls SetupBackground.
  /// </summary>
  void Awake() {
    coloredMaterials = new List<Material>();

    background.enabled = false;

    Sprite overlay = null;

    overlay = LoadingOverlay.GetNextLevelHexSprite();
    if (overlay!=null) {
      this.overlay.sprite = overlay;
      this.overlay.material = null;
    } else {
      overlay = LoadingOverlay.GetLoadingImageOverlay(out var bgColorData);
      this.overlay.sprite = overlay;
      bgColorData.PushValues(this.overlay);
    }
    
    if (Game.gameConfiguration.gameParams.switchDemo) {
      bottomBar.SetActive(false);
    }

    // Init, Update and OnDestroy all read this, and Awake runs before any of them.
    mainInputPlayer = GameManager.GMInstance.inputManager.PlayerByInputId(0);

    _cancelContainer.Init();
  }

  /// <summary>
  /// Applies the loading-overlay image and its colour data to the background, then shows the image
  /// that Awake hid.
  /// </summary>
  void SetupBackground(Stats.Tracker tracker, int currentGameNumber) {
    BackgroundColorData backgroundColorData = null;

    var bgImage = background.GetComponent<Image>();
    var levelBackground = LoadingOverlay.GetLoadingImageOverlay(out backgroundColorData);
    backgroundColorData.PushValues(bgImage);
    background.sprite = levelBackground;

    background.enabled = true;
  }

  public void Init(GameState gameState, Stats.Tracker tracker, GameLogic.Profile playerProfile, PostMatchGameMode gameMode) {
    postMatchGameMode = gameMode;
    Transform left = transform.Find("Left");

    // Index of the game just played: with two winners recorded this is 1, so frames 0 and 1 show
    // played backgrounds and frame 1 gets the active prefab.
    int currentGameNumber = tracker.gameWinners.Count - 1;

    // More than four active party members lifts the team container to y = 40; otherwise it sits at
    // 0.
    if (GameManager.GMInstance.partyManager.activePartyMemberCount > 4) {
      mainTeamContainer.anchoredPosition = new Vector2(mainTeamContainer.anchoredPosition.x, 40f);
    } else {
      mainTeamContainer.anchoredPosition = new Vector2(mainTeamContainer.anchoredPosition.x, 0f);
    }

    GameObject inactiveFramePrefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("Inactive", "Assets/Prefabs/NextLevel/Inactive.prefab");
    GameObject activeFramePrefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("Active", "Assets/Prefabs/NextLevel/Active.prefab");

    SetupBackground(tracker, currentGameNumber);

    for (int i = 0; i < tracker.mapPool.Count; i++) {
      BackgroundColorData backgroundColorData = null;
      var level = Level.GetLevelById(tracker.mapPool[i]);

      Sprite background = null;
      // Played maps use the stored next-level sprite, or failing that a background tinted for the
      // winner (a Red winner uses the Red team, any other the Blue team), which also fills
      // backgroundColorData. Unplayed maps load the plain level image.
      if (i <= currentGameNumber) {
        background = GameManager.GMInstance.nextLevelSprites[i];
        if (background == null) {
          background = LevelUtility.GetColoredBackgroundImage(tracker.gameWinners[i] == Team.Red ? gameState.teams[Team.Red.Index()] : gameState.teams[Team.Blue.Index()], level, out backgroundColorData);
        }
      } else {
        background = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>(level.levelImageName,
          "Assets/Sprites/UI/Background/" + level.levelImageName + ".png");
      }

      GameObject g = null;
      if (i == currentGameNumber) {
        g = Instantiate(activeFramePrefab);
        active = g;
      } else {
        g = Instantiate(inactiveFramePrefab);
      }

      var bgImage = g.transform.Find("Obj").Find("Image").GetComponent<Image>();
      bgImage.sprite = background;

      // Only tinted frames get their own material, so colour values pushed to one frame don't
      // affect the others.
      if (backgroundColorData!=null) {
        Material material = new Material(Shader.Find("Custom/BackgroundHSL"));
        coloredMaterials.Add(material);
        bgImage.material = material;

        backgroundColorData.PushValues(bgImage);
      }

      frameAnimators.Add(g.transform.GetComponent<Animator>());
      // Passing false keeps each prefab's local layout under "Left" instead of its world position.
      g.transform.SetParent(left.transform, false);
    }

    // Follows input-device changes for player 0; OnDestroy removes this delegate.
    mainInputPlayer.player.controllers
      .AddLastActiveControllerChangedDelegate(UpdateControllerType);

    // Applied once now so the buttons match the current device without waiting for a change.
    UpdateControllerType(mainInputPlayer.player, mainInputPlayer.player.controllers.GetLastActiveController());

    frame.gameObject.SetActive(true);

    if (tracker.matchType == MatchType.Ranked) {
      parent.gameObject.SetActive(false);

      _animator.SetTrigger("Intro Ranked");

      // Any change of league, except into Placement, plays the promotion sequence with that
      // league's medal sprites and sound.
      if (playerProfile != null && playerProfile.previousLeague != playerProfile.currentLeague && playerProfile.currentLeague != League.Type.Placement) {
        animator.SetBool("Promotion", true);

        leagueImage.sprite = leagueMedals[(int)playerProfile.currentLeague];
        leagueFlatImage.sprite = leagueMedalFlats[(int)playerProfile.currentLeague];
        leagueMaskImage.sprite = leagueMedalMasks[(int)playerProfile.currentLeague];
        leagueName.SetText(playerProfile.currentLeague.ToString());

        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem
          .LoadAudioEvent(AudioEventConfig.Instance.promotionQueen), 0f, MatchManager.EntityRelation.None);
      }
    } else {
      parent.gameObject.SetActive(true);
      _animator.SetTrigger("Intro");
    }

    _cancelContainer.PlayAnim("Intro");

    _inited = true;
  }

  /// <summary>
  /// Blue squashes the blue container to zero width; gold resets the gold container to full scale.
  /// SwapToStat later restores the squashed container.
  /// </summary>
  public void SetPlayerTeam(Team.Color team) {
    playerTeam = team;
    if (playerTeam == Team.Color.Blue) {
      blueTeamContainer.localScale = new Vector3(0f, 1f, 1f);
    } else {
      goldTeamContainer.localScale = Vector3.one;
    }
  }

  public void PlayRankUpSequence(List<PlayerStatsUI> rankUpPlayers) {
    _rankUpPlayers = rankUpPlayers;
    this.StartCoroutine(RankUpEnumerator());
  }

  /// <summary>
  /// rankTeam is sized to the container of the first player's team, so the list must not be empty.
  /// The real-time waits keep running when the time scale is zero.
  /// </summary>
  IEnumerator RankUpEnumerator() {
    if (_rankUpPlayers[0].teamColor == Team.Color.Blue) {
      rankTeam.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, blueTeamContainer.GetComponent<RectTransform>().sizeDelta.x);
      rankTeam.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, blueTeamContainer.GetComponent<RectTransform>().sizeDelta.y);
    } else {
      rankTeam.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, goldTeamContainer.GetComponent<RectTransform>().sizeDelta.x);
      rankTeam.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, goldTeamContainer.GetComponent<RectTransform>().sizeDelta.y);
    }

    yield return new WaitForSecondsRealtime(0.5f);

    int adjustment = 0;
    bool disconnect = false;

    for (int i = 0; i < _rankUpPlayers.Count; i++) {
      PlayerStatsUI playerUI = _rankUpPlayers[i];

      if (playerUI.dropped) {
        playerUI.animator.SetTrigger("Drop");
        disconnect = true;
      } else {
        if (playerUI.currentLeague == League.Type.Placement) {
          playerUI.animator.SetTrigger("Intro Placement");
        } else {
          playerUI.animator.SetTrigger("Intro Ranked");
        }
        adjustment += playerUI.rankingAdjustment;
      }
    }

    // The alert shows only if someone dropped and the others' adjustments sum to zero: one drop
    // with +10 and -10 still shows it.
    if (disconnect && adjustment == 0) {
      postMatchDisconnectAlert.Show();
    }

    yield return new WaitForSecondsRealtime(2f);

    // Sheen is staggered by 0.225 s per player, so with four players about 0.9 s passes before
    // every player ranks up at once.
    for (int i = 0; i < _rankUpPlayers.Count; i++) {
      _rankUpPlayers[i].sheenAnimator.SetTrigger("Sheen");
      yield return new WaitForSecondsRealtime(0.225f);
    }

    for (int i = 0; i < _rankUpPlayers.Count; i++) {
      _rankUpPlayers[i].animator.SetTrigger("Rank Up");
      _rankUpPlayers[i].BangUp();
    }
  }

  /// <summary>
  /// Needs PlayRankUpSequence to have run first, since it reads the stored rank-up list.
  /// </summary>
  public void PlayToStats() {
    for (int i = 0; i < _rankUpPlayers.Count; i++) {
      _rankUpPlayers[i].animator.SetTrigger("To Stats");
    }

    if (postMatchDisconnectAlert.gameObject.activeSelf) {
      postMatchDisconnectAlert.Hide();
    }
  }

  void OnValidate() {
    UpdateRematchScore();
  }

  void OnDestroy() {
    // Controllers can only be touched while Rewired is ready.
    if (ReInput.isReady) {
      mainInputPlayer.player.controllers.RemoveLastActiveControllerChangedDelegate(UpdateControllerType);
    }
    foreach (var material in coloredMaterials) {
      Destroy(material);
    }
  }

  /// <summary>
  /// The controller and keyboard copies are both marked, so whichever set is visible shows the same
  /// choice. Both are confirmed and the group stops taking input.
  /// </summary>
  public void ToggleWantsRematch() {
    submitted = true;

    rematchSelectableController.animator.SetBool("Selected", true);
    shuffleSelectableController.animator.SetBool("Selected", false);
    rematchSelectableController.animator.SetBool("Confirmed", true);
    shuffleSelectableController.animator.SetBool("Confirmed", true);
    rematchSelectableKeyboard.animator.SetBool("Selected", true);
    shuffleSelectableKeyboard.animator.SetBool("Selected", false);
    rematchSelectableKeyboard.animator.SetBool("Confirmed", true);
    shuffleSelectableKeyboard.animator.SetBool("Confirmed", true);
    rematchOptions.blocksRaycasts = false;
    rematchOptions.interactable = false;
  }

  public void ToggleWantsShuffle() {
    submitted = true;

    rematchSelectableController.animator.SetBool("Selected", false);
    shuffleSelectableController.animator.SetBool("Selected", true);
    rematchSelectableController.animator.SetBool("Confirmed", true);
    shuffleSelectableController.animator.SetBool("Confirmed", true);
    rematchSelectableKeyboard.animator.SetBool("Selected", false);
    shuffleSelectableKeyboard.animator.SetBool("Selected", true);
    rematchSelectableKeyboard.animator.SetBool("Confirmed", true);
    shuffleSelectableKeyboard.animator.SetBool("Confirmed", true);
    rematchOptions.blocksRaycasts = false;
    rematchOptions.interactable = false;
  }

  public void ToggleReady() {
    submitted = true;

    readySelectableKeyboard.animator.SetBool("Selected", true);
    readySelectableController.animator.SetBool("Selected", true);
    readySelectableKeyboard.animator.SetBool("Confirmed", true);
    readySelectableController.animator.SetBool("Confirmed", true);
    readyOptions.blocksRaycasts = false;
    readyOptions.interactable = false;
  }

  /// <summary>
  /// Neither option is selected, but both the rematch and ready groups are confirmed and locked.
  /// </summary>
  public void ToggleNotPartyLeader() {
    submitted = true;

    rematchSelectableController.animator.SetBool("Selected", false);
    shuffleSelectableController.animator.SetBool("Selected", false);
    rematchSelectableController.animator.SetBool("Confirmed", true);
    shuffleSelectableController.animator.SetBool("Confirmed", true);
    rematchSelectableKeyboard.animator.SetBool("Selected", false);
    shuffleSelectableKeyboard.animator.SetBool("Selected", false);
    rematchSelectableKeyboard.animator.SetBool("Confirmed", true);
    shuffleSelectableKeyboard.animator.SetBool("Confirmed", true);
    rematchOptions.blocksRaycasts = false;
    rematchOptions.interactable = false;

    readySelectableController.animator.SetBool("Selected", false);
    readySelectableKeyboard.animator.SetBool("Selected", false);
    readySelectableController.animator.SetBool("Confirmed", true);
    readySelectableKeyboard.animator.SetBool("Confirmed", true);
    readyOptions.blocksRaycasts = false;
    readyOptions.interactable = false;
  }

  /// <summary>
  /// Keyboard and Mouse show the keyboard buttons; every other device shows the controller buttons.
  /// The rematch group wins when both groups are active.
  /// </summary>
  public void UpdateControllerType(Rewired.Player player, Controller controller) {
    if(controller != null) {
      _cancelContainer.ToggleInputType(controller.type);

      // After a choice, only the cancel prompt follows the input device.
      if (submitted) { return; }

      switch (controller.type) {
        case ControllerType.Keyboard:
          if (rematchOptions.gameObject.activeSelf) {
            rematchSelectableKeyboard.gameObject.SetActive(true);
            shuffleSelectableKeyboard.gameObject.SetActive(true);
            rematchSelectableController.gameObject.SetActive(false);
            shuffleSelectableController.gameObject.SetActive(false);

            // Focuses the shuffle button only if nothing is focused, so an existing keyboard focus
            // is kept.
            if (EventSystem.current.currentSelectedGameObject==null) {
              EventSystem.current.SetSelectedGameObject(shuffleSelectableKeyboard.gameObject);
            }
          } else if (readyOptions.gameObject.activeSelf) {
            readySelectableKeyboard.gameObject.SetActive(true);
            readySelectableController.gameObject.SetActive(false);
            EventSystem.current.SetSelectedGameObject(readySelectableKeyboard.gameObject);
          }
          break;
        case ControllerType.Mouse:
          if (rematchOptions.gameObject.activeSelf) {
            rematchSelectableKeyboard.gameObject.SetActive(true);
            shuffleSelectableKeyboard.gameObject.SetActive(true);
            rematchSelectableController.gameObject.SetActive(false);
            shuffleSelectableController.gameObject.SetActive(false);

            // Mouse input clears focus instead of setting it.
            if (EventSystem.current.currentSelectedGameObject!=null) {
              EventSystem.current.SetSelectedGameObject(null);
            }
          } else if (readyOptions.gameObject.activeSelf) {
            readySelectableKeyboard.gameObject.SetActive(true);
            readySelectableController.gameObject.SetActive(false);

            if (EventSystem.current.currentSelectedGameObject!=null) {
              EventSystem.current.SetSelectedGameObject(null);
            }
          }
          break;
        default:
          if (rematchOptions.gameObject.activeSelf) {
            rematchSelectableKeyboard.gameObject.SetActive(false);
            shuffleSelectableKeyboard.gameObject.SetActive(false);
            rematchSelectableController.gameObject.SetActive(true);
            shuffleSelectableController.gameObject.SetActive(true);

            if (EventSystem.current.currentSelectedGameObject==null) {
              EventSystem.current.SetSelectedGameObject(shuffleSelectableController.gameObject);
            }
          } else if (readyOptions.gameObject.activeSelf) {
            readySelectableKeyboard.gameObject.SetActive(false);
            readySelectableController.gameObject.SetActive(true);
            EventSystem.current.SetSelectedGameObject(readySelectableController.gameObject);
          }
          break;
      }
    }
  }

  /// <summary>
  /// A score of 2 shows element 1 of the team's sprite array; a score of 0 hides the icon.
  /// </summary>
  public void UpdateScore(Stats.Tracker stats) {
    if (stats.blueTeamScore > 0) {
      blueScoreImage.sprite = blueScoreSprites[stats.blueTeamScore - 1];
    } else {
      blueScoreImage.enabled = false;
    }

    if (stats.redTeamScore > 0) {
      goldScoreImage.sprite = goldScoreSprites[stats.redTeamScore - 1];
    } else {
      goldScoreImage.enabled = false;
    }
  }

  void UpdateRematchScore() {
    // Both values must be non-negative, e.g. 2 of 4 players gives "2/4".
    if(playerCountAtStart > -1 && _rematchScore > -1) {
      string test = _rematchScore.ToString() + "/" + playerCountAtStart;
      rematchCountController.SetText(test);
      rematchCountKeyboard.SetText(test);
    }
  }

  void UpdateShuffleScore() {
    if(playerCountAtStart > -1 && _rematchScore > -1) {
      string test = _shuffleScore.ToString() + "/" + playerCountAtStart;
      shuffleCountController.SetText(test);
      shuffleCountKeyboard.SetText(test);
    }
  }

  public void SetMapFramesAtBasePosition() {
    for (int i = frameAnimators.Count - 1; i > -1; i--) {
      frameAnimators[i].SetTrigger("BasePosition");
    }
  }

  public void IntroMapFrames() {
    this.StartCoroutine(IntroMapFramesIEnumerator());
  }

  /// <summary>
  /// Frames play their intro from last to first, 0.05 s apart; with five frames the first frame
  /// starts 0.2 s after the last.
  /// </summary>
  IEnumerator IntroMapFramesIEnumerator() {
    for (int i = frameAnimators.Count - 1; i > -1; i--) {
      frameAnimators[i].SetTrigger("Intro");
      yield return new WaitForSecondsRealtime(0.05f);
    }
  }

  public void Outro() {
    _outroPlaying = true;
    animator.SetTrigger("Outro");
  }

  /// <summary>
  /// Shows parent, then moves it onto the active frame while shrinking it to 0.1375 over 0.2 s, and
  /// hides it when done.
  /// </summary>
  public void TweenOverlay() {
    parent.gameObject.SetActive(true);
    var t = DOTween.Sequence();
    t.Insert(0f, parent.transform.DOMove(active.transform.position, .2f).SetEase(Ease.Linear));
    t.Insert(0f, parent.transform.DOScale(new Vector3(.1375f, .1375f, 1f), .2f).SetEase(Ease.Linear));
    t.OnComplete(DisableParent);
    t.Play();
  }

  /// <summary>
  /// Collapses the player's team container, flies rankTeam onto it at 0.9 scale over 0.4 s, then
  /// SwapToStat hides rankTeam and restores the container.
  /// </summary>
  public void TweenRankToStats() {
    tweenTo = playerTeam == Team.Color.Blue ? blueTeamContainer : goldTeamContainer;
    tweenTo.localScale = new Vector3(0f, 1f, 1f);
    var t = DOTween.Sequence();
    t.Insert(0f, rankTeam.transform.DOMove(tweenTo.position, .4f).SetEase(Ease.Linear));
    t.Insert(0f, rankTeam.transform.DOScale(.9f, .4f).SetEase(Ease.Linear));
    t.OnComplete(() => { SwapToStat(); });
    t.Play();
  }

  void SwapToStat() {
    rankTeam.gameObject.SetActive(false);
    tweenTo.localScale = Vector3.one;
  }

  void DisableParent() {
    parent.gameObject.SetActive(false);
  }

  /// <summary>
  /// Also tells the game mode to drop bots, so it must follow Init, which stores postMatchGameMode.
  /// </summary>
  public void SetAnimationsComplete() {
    _animationsComplete = true;
    postMatchGameMode.DropBots();
  }

  void Update() {
    // Each frame, tells the cancel container whether player 0 is holding UI cancel.
    _cancelContainer.ToggleHeld(GameManager.GMInstance.inputManager.GetButton(mainInputPlayer, RewiredConsts.Action.UICANCEL));
  }
}
