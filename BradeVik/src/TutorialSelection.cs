/*
 * Builds and runs the tutorial selection screen. It lays out one hex per configured tutorial
 * level, marks each one completed, open or locked from a progress list, and plays the intro,
 * unlock and promotion animations before giving input to the player. Progress lives in a static
 * list that is kept across scene loads. That list is read from player prefs and merged once per
 * session with the GameSparks copy when the player is authenticated, and every change goes back
 * through SaveCompleted. UpdateUI has to run before IntroDone, because IntroDone relies on the
 * hexes and the animToComplete and animToUnlock fields that UpdateUI sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameLogic;
using GameLogic.ClientCommands;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;
using static BradeVik.KillerQueenX.Utility.Logger;
using Newtonsoft.Json;
using Rewired;
using Player = Rewired.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialSelection : MonoBehaviour
{
	public const string PLAYER_PREFS_COMPLETED_TUTORIALS_KEY = "tutorial.completed";
	/// <summary>
	/// Maximum wait in milliseconds for both the GameSparks fetch and the GameSparks update.
	/// </summary>
	private const int GAMESPARKS_TIMEOUT = 2000;

	[SerializeField]
	private Image background = default(Image);
	[SerializeField]
	private Tutorial_Hex hexPrefab;
	private Tutorial_Hex[] tutorialHexes;

	private GameManager gameManager;
	private AudioEvent sndToggle;
	private AudioEvent sndSelect;

	[SerializeField]
	private Transform topRow = default(Transform);
	[SerializeField]
	private Transform bottomRow = default(Transform);
	[SerializeField]
	private Tutorial_Hex selectedHex = default(Tutorial_Hex);
	[SerializeField]
	private DropShadowText tutorialNumber = default(DropShadowText);
	[SerializeField]
	private DropShadowText tutorialTitle = default(DropShadowText);
	[SerializeField]
	private CancelContainer cancelContainer = default(CancelContainer);
	[SerializeField]
	private ScrollRectEnsureVisible scrollRectEnsureVisible = default(ScrollRectEnsureVisible);
	[SerializeField]
	private Sprite[] tutorialSprites = default(Sprite[]);
	[SerializeField]
	private CanvasGroup canvasGroup = default(CanvasGroup);

	[SerializeField]
	private Tutorial_VictoryConditions victoryConditions = default(Tutorial_VictoryConditions);

	public TutorialLevel currentTutorial { get { return _currentTutorial; } }
	private TutorialLevel _currentTutorial;
	private int currentTutorialNum;
	[SerializeField]
	private Animator animator = default(Animator);
	[SerializeField]
	private Animator queenAnimator = default(Animator);
	[SerializeField]
	private DropShadowText queenText = default(DropShadowText);
	private AudioEvent sndPromotion;

	/// <summary>
	/// Set by IntroDone. Until then, SetCurrentTutorial changes the selection without touching the
	/// title.
	/// </summary>
	private bool introed;

	/// <summary>
	/// One progress entry. Json.NET writes it to prefs and to GameSparks under its field names
	/// levelId and time, and time holds the best (lowest) completion time.
	/// </summary>
	private class CompletedTutorial
	{
		public int levelId;
		public float time;
	}

	/// <summary>
	/// Set by UpdateUI. animToUnlock is the last open hex that is not yet completed, animToComplete
	/// is the hex completed before it, and loadHex is the hex that gets selected once the intro
	/// ends.
	/// </summary>
	private Tutorial_Hex animToUnlock;
	private Tutorial_Hex animToComplete;
	private Tutorial_Hex loadHex;
	private Tutorial_Hex currentHex;


	/// <summary>
	/// Static, so both survive scene reloads. The remote fetch happens at most once until a debug
	/// method sets the flag again.
	/// </summary>
	private static bool fetchGamesparksCompletedTutorials = true;
	private static List<CompletedTutorial> completedTutorials = new List<CompletedTutorial>();

	/// <summary>
	/// Set by FinishTutorialLevel on a first-time completion, so the next visit to this screen
	/// replays the completion and the unlock.
	/// </summary>
	public static bool playCompleteAnim = false;

	private InputManager inputManager;
	/// <summary>
	/// Set on the first cancel and never cleared in this class, so Back runs at most once per
	/// screen instance.
	/// </summary>
	private bool cancelInProgress;

	private void Awake()
	{
		introed = false;
		_currentTutorial = null;
		cancelInProgress = false;
		inputManager = GameManager.GMInstance.inputManager;
		loadHex = null;
		
		// Input stays off until the intro or the unlock sequence turns it on.
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
		sndToggle = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.tutorialToggle);
		sndSelect = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.tutorialSelect);
		sndPromotion = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.promotion);
	}

	private void Start()
	{
		BradeVik.KillerQueenX.ColorUtility.pod.Blue.PushValues(background);
		gameManager = GameManager.GMInstance;
		gameManager.inputManager.EnableUIControlsForAllControllers();
		// Only the first input player's controller changes are watched, and OnDestroy removes this
		// same delegate.
		gameManager.inputManager.GetRewiredPlayerByInputId(0).controllers.AddLastActiveControllerChangedDelegate(HandleInputSwap);
		LoadCompletedTutorials();
	}

	private void OnDestroy()
	{
		// Skips the removal when Rewired is no longer ready.
		if (ReInput.isReady)
		{
			gameManager.inputManager.GetRewiredPlayerByInputId(0).controllers.RemoveLastActiveControllerChangedDelegate(HandleInputSwap);
		}
	}

	public void LoadCompletedTutorials()
	{
		// Prefs are read only while the static list is empty, so a list kept in memory from an
		// earlier visit takes priority over stored data.
		if (completedTutorials.Count == 0)
		{
			completedTutorials = GetLocalCompletedTutorials();
		}

		// The flag is cleared before the request is sent, so a failed fetch is not retried. Both
		// paths end in UpdateUI.
		if (fetchGamesparksCompletedTutorials && gameManager.platformClient.authStatus == AuthStatus.Authed)
		{
			fetchGamesparksCompletedTutorials = false;
			FetchGameSparksTutorials(UpdateUI);
		}
		else
		{
			UpdateUI();
		}
	}

	private void Update()
	{
		cancelContainer.ToggleInputType(ReInput.controllers.GetLastActiveControllerType());

		foreach (var playerMap in inputManager.ActivePlayers())
		{
			// With several active players, the hold indicator shows the state of the last player
			// checked in the loop.
			cancelContainer.ToggleHeld(inputManager.GetButton(playerMap, RewiredConsts.Action.UICANCEL));

			// Cancel counts only while blocksRaycasts is on, which rules it out during the intro,
			// the unlock sequence and a level launch.
			if (inputManager.GetButtonDown(playerMap, RewiredConsts.Action.UICANCEL) && !cancelInProgress && canvasGroup.blocksRaycasts)
			{
				cancelInProgress = true;
				Back();
			}
		}
	}

	private void UpdateUI()
	{
		bool lastCompleted = false;
		Tutorial_Hex lastFill = null;
		tutorialHexes = new Tutorial_Hex[Game.gameConfiguration.tutorialLevels.Count];

		for (int tutorialLevel = 0; tutorialLevel < Game.gameConfiguration.tutorialLevels.Count; tutorialLevel++)
		{
			TutorialLevel currentTutorial = Game.gameConfiguration.tutorialLevels[tutorialLevel];
			Tutorial_Hex hex = Instantiate(hexPrefab);
			hex.name = tutorialLevel.ToString();
			tutorialHexes[tutorialLevel] = hex;
			// Hexes alternate between rows. Even indices go to the bottom row with their pivot at
			// the top edge, and odd indices go to the top row with their pivot at the bottom edge.
			hex.transform.SetParent((tutorialLevel % 2 == 0 ? bottomRow : topRow));
			hex.GetComponent<RectTransform>().pivot = (tutorialLevel % 2 == 0 ? new Vector2(0.5f, 1f) : new Vector2(0.5f, 0f));

			CompletedTutorial completed = null;
			bool isCompleted = false;

			// Completion is matched by levelId, not by position in the list.
			foreach (var completedTutorial in completedTutorials)
			{
				if (completedTutorial.levelId == currentTutorial.levelId)
				{
					completed = completedTutorial;
					isCompleted = true;
					break;
				}
			}

			// A level is open if it is the first one, is completed, or directly follows a
			// completed level. For example, with levels 0 and 1 completed, hexes 0 to 2 are open
			// and 3 onward are locked.
			if (tutorialLevel == 0 || isCompleted || lastCompleted)
			{
				if (isCompleted)
				{
					hex.SetHexCompleted(this, currentTutorial, string.Format("{0:0.00}", completed.time), tutorialLevel);
					hex.animator.SetBool("Completed", true);
					animToComplete = hex;
				}
				else
				{
					hex.SetHexStandard(this, currentTutorial, true, tutorialLevel);
					if (tutorialLevel != 0)
					{
						// The loop keeps overwriting these fields, so the last open hex in order
						// decides their final values.
						animToComplete = tutorialHexes[tutorialLevel - 1];
					}

					animToUnlock = hex;
				}
			}
			else
			{
				hex.SetHexStandard(this, currentTutorial, false, tutorialLevel);
				
				hex.animator.SetBool("Locked", true);
			}
			hex.SetSprite(tutorialSprites[tutorialLevel]);
			lastCompleted = isCompleted;

            // Links each hex to the one before it for left and right navigation, which makes one
            // chain in level order across both rows.
            if (lastFill != null)
            {
                //navigation for selectable
                var curNavigation = hex.selectable.navigation;
                curNavigation.selectOnLeft = lastFill.selectable;
                hex.selectable.navigation = curNavigation;

                //navigation for lastFill
                var previousNavigation = lastFill.selectable.navigation;
                previousNavigation.selectOnRight = hex.selectable;
                lastFill.selectable.navigation = previousNavigation;
            }

			hex.animator.SetTrigger("Normal");
			lastFill = hex;
		}

		// After a first-time completion, the hex is rewound to not completed and the next hex to
		// locked, so IntroDone can replay the sequence; loadHex stays unset in that case.
		// Otherwise the last open uncompleted hex is loaded, or the last completed hex when
		// nothing is left to unlock.
		if (animToUnlock != null)
		{
			if (playCompleteAnim)
			{
				UpdateTitleText(animToComplete);
				animToComplete.selectable.Select();

				animToComplete.animator.SetBool("Completed", false);
				animToComplete.animator.SetTrigger("Highlighted");
				animToUnlock.animator.SetBool("Locked", true);
				animToUnlock.animator.SetTrigger("Normal");
			}
			else
			{
				loadHex = animToUnlock;
			}
		}
		else
		{
			loadHex = animToComplete;
		}

		if (loadHex != null)
		{
			SetCurrentTutorial(loadHex, false);
			scrollRectEnsureVisible.CenterOnItem(loadHex.GetComponent<RectTransform>());
			UpdateTitleText();
		}

		// Input stays blocked through the intro. FromMenu tells the animator whether a completion
		// sequence follows.
		canvasGroup.blocksRaycasts = false;
		animator.SetBool("FromMenu", !playCompleteAnim);
		animator.SetTrigger("Intro");
	}

	/// <summary>
	/// Timed unlock sequence lasting about 3.2 s in total (1.5 + 0.6 + 0.5 + 0.6). Navigation
	/// events and raycasts stay off throughout, so the selection cannot move mid-animation. The
	/// selection is cleared before Select, so the unlocked hex gets a fresh selection.
	/// </summary>
	private IEnumerator UnlockNextLevel(Tutorial_Hex completedHex, Tutorial_Hex unlockingHex)
	{
		EventSystem.current.sendNavigationEvents = false;
		canvasGroup.blocksRaycasts = false;
		scrollRectEnsureVisible.CenterOnItem(completedHex.GetComponent<RectTransform>(), false);
		yield return new WaitForSeconds(1.5f);
		completedHex.animator.SetTrigger("Complete");
		yield return new WaitForSeconds(0.6f);
		SetCurrentTutorial(unlockingHex, true);
		yield return new WaitForSeconds(0.5f);
		unlockingHex.animator.SetTrigger("Unlock");
		yield return new WaitForSeconds(0.6f);
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;

		EventSystem.current.SetSelectedGameObject(null);
		unlockingHex.selectable.enabled = true;
		completedHex.selectable.enabled = true;
		completedHex.animator.SetBool("Completed", true);
		completedHex.animator.SetTrigger("Normal");
		unlockingHex.animator.SetBool("Locked", false);
		unlockingHex.selectable.Select();
		SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.unlockTutorial));
		EventSystem.current.sendNavigationEvents = true;
	}

	/// <summary>
	/// Blocks input first, so no further cancel or selection lands during the outro.
	/// </summary>
	public void Back()
	{
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
		animator.SetTrigger("Outro");
		SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.simpleNotifyEscape));
	}
		
	public void OutroComplete()
	{
		gameManager.LoadMainMenu();
	}

	public void IntroDone()
	{
		introed = true;

		if (playCompleteAnim)
		{
			// The last tutorial and the tutorial at index 5 each trigger a queen promotion instead
			// of the unlock, while other completions go straight to UnlockNextLevel.
			if (animToComplete.tutorialNum == tutorialHexes.Length - 1)
			{
				SetCurrentTutorial(animToComplete, true);
				queenAnimator.gameObject.SetActive(true);
				queenText.SetText("You have been well trained.");
				SoundManager.FadeSoundImmediateFlag();
				SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.promotionFirst));
				queenAnimator.SetTrigger("GemPromo");
			}
			else if (animToComplete.tutorialNum == 5)
			{
				SetCurrentTutorial(animToComplete, true);
				queenAnimator.gameObject.SetActive(true);
				queenText.SetText("the queen's blade is yours");
				SoundManager.FadeSoundImmediateFlag();
				SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.promotionQueen));
				queenAnimator.SetTrigger("SwordPromo");
			}
			else
			{
				StartCoroutine(UnlockNextLevel(animToComplete, animToUnlock));
			}
		}
		else if (loadHex != null)
		{
			EnableInteraction();
		}
	}

	/// <summary>
	/// Passing true runs the unlock sequence with the hexes stored by UpdateUI. Passing false only
	/// opens input on loadHex, which must then be set.
	/// </summary>
	public void CompleteAnim(bool playUnlockSequence)
	{
		if (playUnlockSequence)
		{
			StartCoroutine(UnlockNextLevel(animToComplete, animToUnlock));
		}
		else
		{
			EnableInteraction();
		}
	}

	private void EnableInteraction()
	{
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;
		loadHex.selectable.Select();
	}

	private void HandleInputSwap(Player player, Controller controller)
	{
		// When player one switches to a joystick while nothing is selected and the screen accepts
		// input, the current hex is reselected so gamepad navigation has a starting point.
		// Switches to other controller types do nothing.
		if (controller != null && controller.type == Rewired.ControllerType.Joystick && canvasGroup.interactable && canvasGroup.blocksRaycasts && EventSystem.current.currentSelectedGameObject == null)
		{
			SetCurrentTutorial(currentHex, false);
			EventSystem.current.SetSelectedGameObject(currentHex.selectable.gameObject);
		}
	}

	public void SetCurrentTutorial(Tutorial_Hex hex, bool anim)
	{
		var previousTutorial = _currentTutorial;
		_currentTutorial = hex.tutorialLevel;
		var previousTutorialNum = currentTutorialNum;
		currentTutorialNum = hex.tutorialNum;

		// The title changes only after the intro and only when the level actually changes. Moving
		// to a higher index passes true, which picks the TitleChangeLeft trigger.
		if (_currentTutorial != previousTutorial && introed)
		{
			SetTitle(anim, previousTutorialNum < hex.tutorialNum);
		}

		currentHex = hex;
		// Animated changes scroll smoothly, and all other changes snap into place.
		CenterOn(hex, !anim);
	}

	public void SetTitle(bool anim, bool isDirectionLeft) {
		if (anim)
		{
			// The animated path only fires the trigger and plays a sound; it does not write the
			// title text here.
			animator.SetTrigger(isDirectionLeft ? "TitleChangeLeft" : "TitleChangeRight");
			SoundManager.PlaySFX(sndToggle);
		}
		else
		{
			UpdateTitleText();
		}
	}

	public void UpdateTitleText()
	{
		if (_currentTutorial != null)
		{
			// The index is zero-based, so index 3 shows as Episode IV.
			tutorialNumber.SetText("Episode " + ToRoman(currentTutorialNum + 1));
			tutorialTitle.SetText(_currentTutorial.level.name);
		}
	}

	/// <summary>
	/// Writes the title for a given hex, which may differ from the current tutorial, as in the
	/// replay set up by UpdateUI.
	/// </summary>
	private void UpdateTitleText(Tutorial_Hex hex)
	{
		TutorialLevel tutorial = hex.tutorialLevel;
		if (tutorial != null)
		{
			tutorialNumber.SetText("Episode " + ToRoman(hex.tutorialNum + 1));
			tutorialTitle.SetText(tutorial.level.name);
		}
	}

	public void IntroCancelContainer()
	{
		cancelContainer.PlayAnim("Intro");
	}

	public void OutroCancelContainer()
	{
		cancelContainer.PlayAnim("Outro");
	}

	private void CenterOn(Tutorial_Hex hex, bool snap)
	{
		scrollRectEnsureVisible.CenterOnItem(hex.GetComponent<RectTransform>(), snap);
	}

	/// <summary>
	/// Debug helper that wipes progress locally (and remotely when authenticated) and turns the
	/// remote fetch back on.
	/// </summary>
	public static void DEBUGClearTutorialProgress()
	{
		fetchGamesparksCompletedTutorials = true;
		completedTutorials.Clear();
		SaveCompleted(completedTutorials,() => {});
	}

	/// <summary>
	/// Debug helper that marks the first n levels as completed; n must not exceed the number of
	/// tutorial levels.
	/// </summary>
	public static void DEBUGCompleteTutorials(int n)
	{
		fetchGamesparksCompletedTutorials = true;
		List<TutorialLevel> levels = Game.gameConfiguration.tutorialLevels;
		List<CompletedTutorial> completed = new List<CompletedTutorial>();

		for (int i = 0; i < n; i++)
		{
			var completedTutorial = new CompletedTutorial();
			TutorialLevel tutorial = levels[i];
			completedTutorial.levelId = tutorial.levelId;
			// This is the int overload of Random.Range, so the times are whole seconds from 30 to
			// 359.
			completedTutorial.time = UnityEngine.Random.Range(30, 360);
			completed.Add(completedTutorial);
		}

		SaveCompleted(completed,() => {});
	}

	/// <summary>
	/// A first completion adds an entry and arms playCompleteAnim, while a repeat keeps the lower
	/// time. For example, a stored 95.2 followed by a new 88.0 leaves 88.0. The selection screen
	/// restarts only after saving, whether or not the remote update succeeds.
	/// </summary>
	public static void FinishTutorialLevel(TutorialLevelCompleteCommand command)
	{
		playCompleteAnim = false;
		CompletedTutorial completedTutorial = null;
		foreach (var completed in completedTutorials)
		{
			if (completed.levelId == command.levelId)
			{
				completedTutorial = completed;
				break;
			}
		}

		if (completedTutorial == null)
		{
			completedTutorial = new CompletedTutorial();
			completedTutorial.levelId = command.levelId;
			completedTutorial.time = command.time;
			completedTutorials.Add(completedTutorial);
			playCompleteAnim = true;
		}
		else
		{
			if (command.time < completedTutorial.time)
				completedTutorial.time = command.time;
		}

		SaveCompleted(completedTutorials, () => { GameManager.GMInstance.StartTutorialSelection(); });
	}

	private static void UpdateGameSparks(List<CompletedTutorial> completed, Action completeCallback)
	{
		// The payload is {"tutorials":[...]}, the same key that FetchGameSparksTutorials reads
		// back.
		var json = new Dictionary<string, List<CompletedTutorial>> {["tutorials"] = completed};
		var gsJson = new GameSparks.Core.GSRequestData(JsonConvert.SerializeObject(json));
		// The callback runs on success and on error alike, so a failed upload never stalls the
		// caller.
		new LogEventRequest().SetEventKey("updateTutorialProgress").SetEventAttribute("data", gsJson).SetMaxResponseTimeInMillis(GAMESPARKS_TIMEOUT).Send((success) =>
			{
				Debug.Log("---- UPDATE TUTORIAL SUCCESS");
				completeCallback();
			}, 
			(error) =>
			{
				Debug.Log("---- UPDATE TUTORIAL ERROR : " + error.JSONString);
				completeCallback();
			});
	}

	private void FetchGameSparksTutorials(Action completeCallback)
	{
		var req = new LogEventRequest().SetEventKey("getTutorialProgress")
			.SetMaxResponseTimeInMillis(GAMESPARKS_TIMEOUT);

		req.Send((success) =>
		{
			Debug.Log("---- GET TUTORIAL SUCCESS");
			var data = success.ScriptData.GetGSDataList("tutorials");

			List<CompletedTutorial> completed = new List<CompletedTutorial>();
			for (int i = 0; i < data.Count; i++)
			{
				CompletedTutorial c = JsonConvert.DeserializeObject<CompletedTutorial>(data[i].JSON);
				completed.Add(c);
			}
			// The reconcile step saves the merged list and then calls completeCallback, so it is
			// not called directly here.
			ReconcileGameSparksAnLocalProgress(completed, completeCallback);
			Log.Debug("---- FETCH TUTORIALS SUCCESS");
		}, 
		(error) =>
		{
			Debug.Log("---- GET TUTORIAL ERROR : " + error.JSONString);
			// On failure, the screen is built from local progress only.
			completeCallback();
		});
	}

	/// <summary>
	/// Merges by list position, not by levelId. Where both lists have an entry, the local one is
	/// kept with the lower of the two times, and any extra entries from the longer list are
	/// appended. For example, 3 remote and 2 local entries give local[0], local[1] with minimized
	/// times, then remote[2].
	/// </summary>
	private void ReconcileGameSparksAnLocalProgress(List<CompletedTutorial> gameSparksTutorials, Action completeCallback)
	{
		int localTutorialCompleted = completedTutorials.Count;
		List<CompletedTutorial> mergedList = new List<CompletedTutorial>();

		for (int i = 0; i < gameSparksTutorials.Count || i < localTutorialCompleted; i++)
		{
			CompletedTutorial gsTutorial = null;
			CompletedTutorial localTutorial = null;
			
			if (i < gameSparksTutorials.Count)
			{
				gsTutorial = gameSparksTutorials[i];
			}

			if (i < completedTutorials.Count)
			{
				localTutorial = completedTutorials[i];
			}

			if (gsTutorial != null && localTutorial != null)
			{
				if (gsTutorial.time < localTutorial.time)
				{
					localTutorial.time = gsTutorial.time;
				}
				
				mergedList.Add(localTutorial);
			}
			else if (gsTutorial != null && localTutorial == null)
			{
				mergedList.Add(gsTutorial);
			}
			else if (gsTutorial == null && localTutorial != null)
			{
				mergedList.Add(localTutorial);
			}
		}
		
		// Saving replaces the static list, writes prefs, and pushes the merged list back to
		// GameSparks when authenticated, all before completeCallback runs.
		SaveCompleted(mergedList, completeCallback);
	}


	/// <summary>
	/// The single write path for progress: prefs are saved, the passed list replaces the static
	/// one, then GameSparks is updated if the player is authenticated. completeCallback runs after
	/// the remote call returns, or right away when not authenticated.
	/// </summary>
	private static void SaveCompleted(List<CompletedTutorial> completed, Action completeCallback)
	{
		PlatformPlayerPrefs.SetString(PLAYER_PREFS_COMPLETED_TUTORIALS_KEY, JsonConvert.SerializeObject(completed));
		PlatformPlayerPrefs.Save();
		completedTutorials = completed;
		if (GameManager.GMInstance.platformClient.authStatus == AuthStatus.Authed)
		{
			UpdateGameSparks(completed, completeCallback);
		}
		else
		{
			completeCallback();
		}
	}

	private static List<CompletedTutorial> GetLocalCompletedTutorials()
	{
		// Falls back to an empty JSON array, so a player with no saved progress gets an empty
		// list.
		return JsonConvert.DeserializeObject<List<CompletedTutorial>>(PlatformPlayerPrefs.GetString(PLAYER_PREFS_COMPLETED_TUTORIALS_KEY, "[]"));
	}

	public void OnLevelSelect(Tutorial_Hex hex)
	{
		// Guards against double selection, because input is shut off just below and stays off for
		// the whole launch.
		if (!canvasGroup.blocksRaycasts)
		{
			return;
		}
        
        EventSystem.current.SetSelectedGameObject(null);

        canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
		SoundManager.PlaySFX(sndSelect);

		_currentTutorial = hex.tutorialLevel;
		hex.animator.SetBool("Selected", true);
		// Kills any running scroll tween without completing it, so the overlay is placed at the
		// hex's current position.
		scrollRectEnsureVisible.tweenHexes.Kill(false);
		selectedHex.gameObject.SetActive(true);

		var selectedHexTransform = selectedHex.GetComponent<RectTransform>();
		var hexTransform = hex.GetComponent<RectTransform>();
		// The overlay copies the chosen hex's pivot and position. After a 0.6 s delay it moves
		// over 0.5 s to y 320 for a top-pivoted (bottom-row) hex or to -400 otherwise, while
		// scaling to 1.7.
		selectedHexTransform.pivot = hexTransform.pivot;
		selectedHexTransform.position = hexTransform.position;
		selectedHexTransform.localScale = new Vector3(1.05f, 1.05f);
		selectedHex.SetSprite(hex.tutorialSprite);

		animator.SetInteger("Victories", hex.tutorialLevel.winConditions.Count);

		victoryConditions.SetVictoryConditions(hex.tutorialLevel.winConditions, hex.tutorialLevel.winConditionTitle);

		hex.GetComponent<Animator>().SetTrigger("Select");
		animator.SetTrigger("Select");
		
		Sequence launchSeq = DOTween.Sequence();
		// EnableSelectedHex runs when the scale tween starts, swapping the visible hex for the
		// overlay.
		launchSeq.Insert(0f, selectedHex.transform.DOScale(new Vector3(1.7f, 1.7f, 1f), 0.5f).SetEase(Ease.InOutQuad).OnStart(() => EnableSelectedHex()));
		launchSeq.Insert(0f, selectedHex.transform.DOLocalMove(new Vector3(0f, selectedHexTransform.pivot.y == 1 ? 320f : -400f, 0f), 0.5f).SetEase(Ease.InOutQuad));
		launchSeq.SetDelay(0.6f).Play();
	}

	private void EnableSelectedHex()
	{
		currentHex.GetComponent<CanvasGroup>().alpha = 0;
		selectedHex.GetComponent<CanvasGroup>().alpha = 1;
	}

	public void TweenSelectedHexAlpha()
	{
		selectedHex.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetEase(Ease.InOutQuad).Play();
	}

	public void PlayTutorial()
	{
		// Relies on OnLevelSelect having set _currentTutorial.
		gameManager.StartTutorial(_currentTutorial.levelId);
	}

	/// <summary>
	/// Converts by decimal place. The digits are reversed so that index i is the 10^i place, then
	/// read from the highest place down. For example, 14 becomes "41"; i=1 gives X and i=0 gives
	/// IV, so the result is XIV. The thousands row stops at MMM, so only 1 to 3999 map.
	/// </summary>
	private string ToRoman(int number)
	{
		var roman = new[] {
			new[]{"", "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX"},
			new[]{"", "X", "XX", "XXX", "XL", "L", "LX", "LXX", "LXXX", "XC"},
			new[]{"", "C", "CC", "CCC", "CD", "D", "DC", "DCC", "DCCC", "CM"},
			new[]{"", "M", "MM", "MMM"}
		};

		var digits = number.ToString().Reverse().ToArray();
		var i = digits.Length;
		var romanNumeral = "";

		while (i-- > 0)
		{
			romanNumeral += roman[i][int.Parse(digits[i].ToString())];
		}

		return romanNumeral;
	}
}
