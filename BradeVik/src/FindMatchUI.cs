/*
 * Drives the matchmaking wait screen: it shows a status line, wait statistics, an elapsed-time
 * counter, rotating tips and a snail that walks back and forth until a match connects. Status
 * comes from two event sources, the local matchmaker client and the party manager, and both feed
 * SetState, which redraws the status text only when the state changes. A party leader forwards
 * each local state change to the remote party, and followers apply what they receive. Animator
 * events are expected to call the public methods such as SetText, AnimateSnail, AdvanceTipBG and
 * ResetBG, so the screen runs on two rhythms: Update every frame and animation triggers on a
 * timer.
 */
using System;
using System.Collections;
using System.IO;
using DG.Tweening;
using GameLogic;
using GameSparks.Core;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;
using Newtonsoft.Json;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ColorUtility = BradeVik.KillerQueenX.ColorUtility;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class FindMatchUI : MonoBehaviour
{
    /// <summary>
    /// None means a matchmaker state with no screen text; UpdateText leaves the label unchanged for
    /// it.
    /// </summary>
    public enum State { None, FindingMatch, FoundMatch, Placing, WaitingForConnections }

    private UIManager uiManager;

    public DropShadowText statusText;
    public GameObject statsContainer;
    public DropShadowText activeGamesValueText;
    public DropShadowText currentTicketsValueText;
    public TextMeshProUGUI elapsedText;
    public TextMeshProUGUI estimatedText;
    public TextMeshProUGUI tipText;
    public TextMeshProUGUI tipTextShadow;
    public GameObject tipTextContainer;
    public Image tipImage;
    public GameObject tipControllerContainer;
    public ControllerMap tipSwitchPro;
    public ControllerMap tipSwitchJoycon;
    public ControllerMap tipSwitchHandheld;
    public ControllerMap tipXbox;
    public ControllerMap tipPS4;
    public ControllerMap tipGeneric;
    public KeyboardMap tipKeyboard;
    public CancelContainer cancelContainer;

    /// <summary>
    /// BGs and Brushstrokes are indexed by the same currentBG value, so each background sprite is
    /// paired with the brushstroke at the same index.
    /// </summary>
    public Sprite[] BGs;
    public Sprite[] Brushstrokes;
    private int currentBG;
    public Image background;
    public Image brushstroke;
    public Image backgroundFadeTo;
    public Image brushstrokeFadeTo;
    public Image outroBG;

    public Animator animator;

    [Serializable]
    private struct Tip
    {
        public string type;
        public string text;
        public string image;
    }

    private GameManager gameManager;
    private InputManager inputManager;
    private PartyManager partyManager;

    private State state;
    /// <summary>
    /// Setting the value refreshes the on-screen label as well as the stored value. Zero is shown
    /// as "--" rather than "0 sec", so an unknown estimate does not look like an instant match.
    /// </summary>
    public int Estimated
    {
        get => estimatedWaitTime;
        set
        {
            if (value == 0)
            {
                estimatedText.text = $"Estimated Time: -- sec";
            }
            else
            {                
                estimatedText.text = $"Estimated Time: {value} sec";
            }

            estimatedWaitTime = value;
        }
    }

    public int ActiveGames
    {
        set => activeGamesValueText.SetText($"{value}");
    }

    public int CurrentTickets
    {
        set => currentTicketsValueText.SetText($"{value}");
    }

    private int estimatedWaitTime;
    private bool cancelInProgress;
    
    [SerializeField] private RectTransform snail;
    [SerializeField] private Animator snailAnimator;
    public float snailSpeed = 20;
    /// <summary>
    /// Local X limits for the snail's walk; AnimateSnailEnumerator moves it between these two
    /// positions.
    /// </summary>
    private float snailLeftBounds = -859;
    private float snailRightBounds = 587;

    private int snailMoveHash;

    private float elapsedTime;
    private Tip[] tips;
    private int currTip;
    private NavItem.Type menuSelection;
    private string currentText;
    
    /// <summary>
    /// Subscribes to both state sources here and unsubscribes in OnDestroy, so a destroyed screen
    /// stops receiving updates. It also loads the tip list from the platform's tips.json resource
    /// before Start reads it in ShowNextTip.
    /// </summary>
    private void Awake()
    {
        gameManager = GameManager.GMInstance;
        inputManager = gameManager.inputManager;
        partyManager = gameManager.partyManager;
        
        uiManager = GameObject.Find("UIManager").GetComponent<UIManager>();
        uiManager.matchFinder.OnStateUpdate += OnMatchFinderStateUpdate;
        partyManager.OnMatchFinderStateUpdate += OnPartyMatchFinderStateUpdate;

        currentBG = 0;
        snailMoveHash = Animator.StringToHash("Base Layer.Default");

        Stream tipsFile = GamePlatform.Instance.LoadResource("tips.json");
        string json = null;
        using (StreamReader r = new StreamReader(tipsFile)) {
            json = r.ReadToEnd();
        }
        tips = JsonHelper.FromJson<Tip>(json);
        tipControllerContainer.SetActive(false);
        state = State.FindingMatch;
        // The last menu action chooses between the Custom, Ranked and Quick wording used while
        // searching.
        menuSelection = uiManager.lastMenuAction;

        statsContainer.SetActive(false);
        // Draws the initial text directly, without the swap animation, because nothing is on
        // screen yet.
        UpdateText(false);
        ColorUtility.pod.Purple.PushValues(outroBG);
    }
    
    private void Start()
    {
        ShowNextTip();
        // Every 15 seconds, starting 15 seconds in, nextTip fires the ShowTip animator trigger.
        // The first tip is shown immediately by the call above.
        InvokeRepeating("nextTip", 15, 15);
        snailAnimator.Play(snailMoveHash, 0, 0);
        Party activeParty = partyManager.GetActiveParty();
        // A remote party member starts with the figures last sent by the leader instead of waiting
        // for its own matchmaker events.
        if (activeParty.isRemoteParty)
        {
            Estimated = activeParty.estimatedWaitTime;
            ActiveGames = activeParty.activeGames;
            CurrentTickets = activeParty.currentTickets;
        }

        // Replays the matchmaker's current state once, so the screen matches a search that was
        // already running before it opened.
        OnMatchFinderStateUpdate(uiManager.matchFinder.matchmakerClient.state);
        // Only the party leader gets the cancel control, and only then is it initialised and wired
        // to CancelQuickMatch.
        cancelContainer.gameObject.SetActive(partyManager.isPartyLeader);
        if (cancelContainer.gameObject.activeSelf)
        {
            cancelContainer.Init();
            cancelContainer.OnCancelButtonHeld += CancelQuickMatch;
        }
    }
    
    private void Update()
    {
        elapsedTime += Time.deltaTime;
        // Truncates to whole seconds, so 12.9 s of waiting displays as 12.
        elapsedText.text = $"Elapsed Time: {(int) elapsedTime:d} sec";

        HandleInput();
        cancelContainer.ToggleInputType(ReInput.controllers.GetLastActiveControllerType());

        // This check runs every frame. While the game waits for connections it hides the stats and
        // keeps re-sending the state to the party. SetState redraws only on the first frame
        // because the state no longer changes.
        if (gameManager.running && gameManager.currentClient != null && gameManager.currentClient.gameLogic.gameState.gameMode == GameState.GameMode.WaitingForConnections)
        {
            statsContainer.SetActive(false);
            SetState(State.WaitingForConnections);
            MatchmakerClient matchMakerClient = uiManager.matchFinder.matchmakerClient;
            NotifyPartyOfMatchFinderState(matchMakerClient.estimatedWaitTimeInSeconds, State.WaitingForConnections);
        }
    }

    private void OnDestroy() {
        uiManager.matchFinder.OnStateUpdate -= OnMatchFinderStateUpdate;
        partyManager.OnMatchFinderStateUpdate -= OnPartyMatchFinderStateUpdate;
    }

    /// <summary>
    /// This is the single place that changes state. A repeated state is ignored, so the swap
    /// animation does not restart.
    /// </summary>
    private void SetState(State state)
    {
        if (this.state != state)
        {
            this.state = state;
            UpdateText(true);
        }
    }

    /// <summary>
    /// With animate set, the text is only stored in currentText and the SwapText trigger is set;
    /// the label itself is written later by SetText. Without animate, the label is written at once
    /// and currentText is left unchanged.
    /// </summary>
    public void UpdateText(bool animate)
    {
        string newText = "";
        switch (state)
        {
            case State.FindingMatch:
            {
                switch (menuSelection) {
                    case NavItem.Type.CustomMatch:
                        newText = "Creating Custom Match";
                        break;
                    case NavItem.Type.Ranked:
                        newText = "Finding Ranked Match";
                        break;
                    case NavItem.Type.QuickPlay:
                        newText = "Finding Quick Match";
                        break;
                    default:
                        newText = "Finding Match";
                        break;
                }
                break;
            }
            case State.FoundMatch:
            {
                newText = "Accepting Match";
                break;
            }
            case State.Placing:
            {
                newText = "Placing";
                break;
            }
            case State.WaitingForConnections:
            {
                newText = "Connecting to players";
                break;
            }
            case State.None:
                return;
        }

        if (animate)
        {
            if (newText != currentText)
            {
                currentText = newText;
                animator.SetTrigger("SwapText");
            }
        }
        else
        {
            statusText.SetText(newText);
        }
    }

    public void SetText() {
        statusText.SetText(currentText);
    }

    /// <summary>
    /// The loop stops at the first check if the UI cannot take input. Only the party leader's
    /// player with input id 0 can cancel. Its button press drives the hold indicator, and holding
    /// the button for 2 seconds cancels the search.
    /// </summary>
    private void HandleInput() {
        foreach (InputManager.PlayerMap playerMap in inputManager.ActivePlayers()) {
            if (!uiManager.CanInteract) {
                break;
            }

            if (partyManager.isPartyLeader && playerMap.inputId == 0) {
                cancelContainer.ToggleHeld(inputManager.GetButton(playerMap, RewiredConsts.Action.UICANCEL));
                if (inputManager.GetButtonHeld(playerMap, RewiredConsts.Action.UICANCEL, 2f) && !cancelInProgress) {
                    CancelQuickMatch();
                }
            }
        }
    }

    private void nextTip() {
        animator.SetTrigger("ShowTip");
    }

    public void AnimateSnail()
    {
        StartCoroutine(AnimateSnailEnumerator());
    }

    /// <summary>
    /// Loops forever, first moving right and then left. SetSpeedBased makes snailSpeed a speed in
    /// units per second, so each leg takes distance divided by speed: 1446 / 20 ≈ 72 s with the
    /// default values. Each leg flips the scale's X sign when it starts, so the snail faces the way
    /// it walks.
    /// </summary>
    private IEnumerator AnimateSnailEnumerator()
    {
        while (true)
        {
            yield return snail
                .DOLocalMoveX(snailRightBounds, snailSpeed).SetEase(Ease.Linear).SetSpeedBased(true)
                .OnStart(() =>
                {
                    Vector3 scale = snail.transform.localScale;
                    scale.x = 1;
                    snail.transform.localScale = scale;
                }).Play().WaitForCompletion();

            yield return snail
                .DOLocalMoveX(snailLeftBounds, snailSpeed).SetEase(Ease.Linear).SetSpeedBased(true)
                .OnStart(() =>
                {
                    Vector3 scale = snail.transform.localScale;
                    scale.x = -1;
                    snail.transform.localScale = scale;
                }).Play().WaitForCompletion();
        }
    }
    
    /// <summary>
    /// Mathf.Repeat wraps the index into the range from 0 to BGs.Length - 1, excluding the top
    /// value. With 5 backgrounds the index cycles 0, 1, 2, 3, 0. Only the fade-to images get the
    /// new sprites here, and ResetBG later copies the pair onto the base images.
    /// </summary>
    public void AdvanceTipBG() {
        currentBG = (int) Mathf.Repeat(currentBG + 1, BGs.Length - 1);
        backgroundFadeTo.sprite = BGs[currentBG];
        brushstrokeFadeTo.sprite = Brushstrokes[currentBG];
    }

    public void ResetBG() {
        background.sprite = BGs[currentBG];
        brushstroke.sprite = Brushstrokes[currentBG];
    }

    /// <summary>
    /// Shows the current tip and advances the index with wraparound, so the tips repeat in file
    /// order.
    /// </summary>
    private void ShowNextTip() {
        var currentTip = tips[currTip];
        currTip = (currTip+1) % tips.Length;
        if (currentTip.type == "text") {
            tipTextContainer.SetActive(true);
            tipControllerContainer.SetActive(false);
            tipText.text = currentTip.text;
            // The shadow copy cannot show rich-text tags, so they are removed with a non-greedy
            // match: "<b>Hold</b> A" becomes "Hold A".
            string textWithoutTags = System.Text.RegularExpressions.Regex.Replace(currentTip.text, "<.*?>", string.Empty);
            tipTextShadow.text = textWithoutTags;
            Sprite sprite = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>(currentTip.image, currentTip.image);
            tipImage.sprite = sprite;
        } else if (currentTip.type == "input") {
            // All controller maps are hidden first so that only the chosen one remains visible.
            // The choice is based on the first joystick of player input 0, and only when its last
            // active controller is a joystick.
            LayoutMap input = null;
            tipTextContainer.SetActive(false);
            tipControllerContainer.SetActive(true);
            tipSwitchPro.gameObject.SetActive(false);
            tipSwitchJoycon.gameObject.SetActive(false);
            tipSwitchHandheld.gameObject.SetActive(false);
            tipXbox.gameObject.SetActive(false);
            tipKeyboard.gameObject.SetActive(false);
            tipPS4.gameObject.SetActive(false);
            tipGeneric.gameObject.SetActive(false);
            Rewired.Player player = inputManager.GetRewiredPlayerByInputId(0);

            var controller = player.controllers.GetLastActiveController();
            if (controller != null && controller.type == ControllerType.Joystick) {
                switch (gameManager.inputManager.CheckSupportedController(player.controllers.Joysticks[0])) {
                    case InputManager.SupportedControllerTypes.SwitchPro:
                        input = tipSwitchPro;
                        break;
                    case InputManager.SupportedControllerTypes.JoyConL:
                    case InputManager.SupportedControllerTypes.JoyConR:
                        input = tipSwitchJoycon;
                        break;
                    case InputManager.SupportedControllerTypes.JoyConDual:
                    case InputManager.SupportedControllerTypes.SwitchConsole:
                        input = tipSwitchHandheld;
                        break;
                    case InputManager.SupportedControllerTypes.Xbox360:
                    case InputManager.SupportedControllerTypes.XboxOne:
                        input = tipXbox;
                        break;
                    case InputManager.SupportedControllerTypes.DualShock4:
                        input = tipPS4;
                        break;
                    case InputManager.SupportedControllerTypes.Generic:
                    default:
                        input = tipGeneric;
                        break;
                }
            }
            // The keyboard layout is used whenever no joystick layout was chosen, for example when
            // the last input came from a keyboard.
            if (input == null) {
                input = tipKeyboard;
            }
            if (input != null) {
                input.gameObject.SetActive(true);
                input.SetInputs(player);
            }
        }
    }

    /// <summary>
    /// Refreshes the stats from the matchmaker client. A custom match always shows a fixed 15 s
    /// estimate. Matchmaker states other than Searching, Found and Placing map to None, which
    /// leaves the local state as it is but is still forwarded to the party.
    /// </summary>
    private void OnMatchFinderStateUpdate(MatchmakerClient.State matchFinderState) {
        MatchmakerClient matchMakerClient = uiManager.matchFinder.matchmakerClient;
        ActiveGames = matchMakerClient.activeGames;
        CurrentTickets = matchMakerClient.currentTickets;
        Estimated = menuSelection == NavItem.Type.CustomMatch ? 15 : matchMakerClient.estimatedWaitTimeInSeconds;

        State findMatchUIState = State.None;
        switch (matchFinderState) {
            case MatchmakerClient.State.Searching:
                findMatchUIState = State.FindingMatch;
                break;
            case MatchmakerClient.State.Found:
                findMatchUIState = State.FoundMatch;
                break;
            case MatchmakerClient.State.Placing:
                findMatchUIState = State.Placing;
                break;
        }

        if (findMatchUIState != State.None) {
            SetState(findMatchUIState);
        }
        NotifyPartyOfMatchFinderState(Estimated, findMatchUIState);
    }

    /// <summary>
    /// Only a leader of a remote party broadcasts the state; otherwise the call does nothing.
    /// </summary>
    private void NotifyPartyOfMatchFinderState(int estimatedTime, State state) {
        if (partyManager.InRemoteParty() && partyManager.isPartyLeader) {
            partyManager.SendMatchFinderState(estimatedTime, state);
        }
    }

    /// <summary>
    /// Followers adopt the leader's estimate and state. A None state clears the local state without
    /// changing the label.
    /// </summary>
    private void OnPartyMatchFinderStateUpdate(int estimatedTime, State state) {
        Estimated = estimatedTime;
        SetState(state);
    }

    public void PlayCancelContainerIntro() {
        cancelContainer.PlayAnim("Intro");
    }

    public void PlayCancelContainerOutro() {
        cancelContainer.PlayAnim("Outro");
    }

    /// <summary>
    /// The guard together with the unsubscription lets only the first trigger proceed, whether it
    /// came from the held button or the cancel container's event.
    /// </summary>
    public void CancelQuickMatch() {
        if (!cancelInProgress) {
            cancelContainer.OnCancelButtonHeld -= CancelQuickMatch;
            SoundManager.PlaySFX(gameManager.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.simpleNotifyEscape));
            cancelInProgress = true;
            uiManager.CancelQuickMatch();
        }
    }
}
