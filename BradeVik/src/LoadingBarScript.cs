/*
 * Runs the loading screen. It counts load events from loadingEventManager into a progress bar and,
 * once all are done, waits for any button press before entering the main menu.
 * GameManager.LoadMainMenu receives the CheckIntoLaunchReady coroutine, which holds the transition
 * until GoToMainMenu sets allStepsCompleted and the status-message queue is empty. Queued messages
 * are shown every half second in minorText.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingBarScript : MonoBehaviour {

    public GameManager gameManager;
    
    // Name of the scene to load
    public string LoadingSceneName;
    // descrip: the loading bar
    public Slider sliderBar;
    public DropShadowText mainText;
    public DropShadowText minorText;

    private AsyncOperation async;
    
    // descrip: dict of all the loading events that must be completed before entering main menu
    private Dictionary<LoadingEventManager.LoadEvent, bool> eventCompletionStatus;

    [SerializeField] private Animator animator;
    /// <summary>
    /// Set only by GoToMainMenu after the player presses a button, not by load progress.
    /// </summary>
    private bool allStepsCompleted;
    /// <summary>
    /// Stops repeated presses from starting the transition more than once.
    /// </summary>
    private bool toGame;

    /// <summary>
    /// Becomes true when every tracked event has reported, enabling input in Update.
    /// </summary>
    private bool loaded;

    void Awake() {
        gameManager = GameManager.GMInstance;
        // The dictionary is built before subscribing so that OnLoadEvent never writes to a null
        // map.
        InitEventCompletionStatus();
        gameManager.loadingEventManager.OnLoadEvent += OnLoadEvent;
        gameManager.loadingEventManager.Enable();
        loaded = false;

        allStepsCompleted = false;
        toGame = false;
        LoadMainMenu();
    }

    

    // Update is called once per frame
    void Update()
    {
        // A press counts only once loading finished and before the transition has started.
        if (Rewired.ReInput.isReady && Rewired.ReInput.controllers.GetAnyButtonDown() && !toGame && loaded) {
            // Input is ignored until the animator's layer-0 clip is "Normal".
            if (animator != null && animator.GetCurrentAnimatorClipInfo(0)[0].clip.name != "Normal") {
                return;
            }

            // prevents start with alt or command being held 
            if (Rewired.ReInput.controllers.Keyboard.GetButton(Rewired.ReInput.controllers.Keyboard.GetButtonIndexByKeyCode(KeyCode.LeftAlt)) ||
                Rewired.ReInput.controllers.Keyboard.GetButton(Rewired.ReInput.controllers.Keyboard.GetButtonIndexByKeyCode(KeyCode.LeftCommand))) {
                return;
            }

            var lastActive = Rewired.ReInput.controllers.GetLastActiveControllerType();

            // When the press came from a joystick, that controller is handed to the system player.
            if (lastActive == Rewired.ControllerType.Joystick) {
                gameManager.inputManager.ReassignSystemPlayerJoysticks(Rewired.ReInput.controllers.GetLastActiveController());
            }
            toGame = true;
            
            StartCoroutine(GoToMainMenu());
        }
    }

    void LoadMainMenu() {
        gameManager.loadingEventManager.QueueMessage("Connecting to Internet");
        // Starts immediately and repeats every 0.5 seconds for the life of the component.
        InvokeRepeating("DisplayMessage", 0.0f, 0.5f);
        animator.SetTrigger("ToLoading");
        gameManager.LoadMainMenu(CheckIntoLaunchReady(), () => {
            gameManager.CheckForRankedReconnectGame();
            UIManager.Instance.IntroScene(UI_Overlay.OverlayTypes.Title);
        });
    }

    IEnumerator CheckIntoLaunchReady() {
        // Both conditions must hold, so any queued messages still get displayed before the menu
        // opens.
        while (!allStepsCompleted || gameManager.loadingEventManager.HasMessagesRemaining()) {
            yield return null;
        }
    }

    IEnumerator GoToMainMenu() {
        animator.SetTrigger("ToGame");
        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.menuSelect));
        // Realtime wait, so it is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(1f);
        allStepsCompleted = true;
    }

    void InitEventCompletionStatus() {
        eventCompletionStatus = new Dictionary<LoadingEventManager.LoadEvent, bool>();
        eventCompletionStatus[LoadingEventManager.LoadEvent.AssetsLoadedShared] = false;
        eventCompletionStatus[LoadingEventManager.LoadEvent.AssetsLoadedPlayerSprites] = false;
        eventCompletionStatus[LoadingEventManager.LoadEvent.AssetsLoadedMain] = false;
        eventCompletionStatus[LoadingEventManager.LoadEvent.LoginComplete] = false;
        eventCompletionStatus[LoadingEventManager.LoadEvent.VoiceSetupComplete] = false;
    }

    /// <summary>
    /// Reverses the subscription and the Enable call made in Awake.
    /// </summary>
    void Destroy() {
        gameManager.loadingEventManager.OnLoadEvent -= OnLoadEvent;
        gameManager.loadingEventManager.Disable();
    }

    private void OnLoadEvent(LoadingEventManager.LoadEvent e) {
        eventCompletionStatus[e] = true;
        UpdateProgress();
    }

    void UpdateProgress() {
        int total = eventCompletionStatus.Count;
        int completed = 0;
        foreach (var e in eventCompletionStatus) {
            if (e.Value) completed++;
        }
        // Example: 3 of 5 events done gives 0.6.
        sliderBar.value = (float)completed / (float)total;
        if (total == completed) {
            loaded = true;
            // The ToStart trigger and the intro music only run when an animator is assigned, but
            // loaded is set either way.
            if (animator != null) {
                animator.SetTrigger("ToStart");
                SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.introLoadMusic));
            }
        }
    }

    void DisplayMessage() {
        string message = gameManager.loadingEventManager.DequeueMessage();
        // Null means the queue is empty, so the last message stays on screen.
        if (message != null) {
            minorText.SetText(message);
        }
    }
}
