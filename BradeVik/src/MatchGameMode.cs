using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BradeVik.KillerQueenX;

/// <summary>
/// Client match flow: start gates, instruction overlay and countdown, victory pause, local join and
/// leave, the ping screen, and emotes and alerts.
/// </summary>
public class MatchGameMode : IMatchGameMode
{
	public CameraController cameraController;

	private InMatchPingScreen inMatchPingScreen;
	private GameObject threeWaysToWinBackground;
	private GameObject threeWaysToWinInstructions;
	private ThreeWaysToWinUI threeWaysToWinUI;
	private GameObject canvas;
	private GameObject canvasContainer;
	private Weather weather;
	/// <summary>
	/// The server sim tick at which victory was first seen; stays 0 until then.
	/// </summary>
	private uint serverTickPaused = 0;
	private GameObject startGates;
	private bool inGameplay;
	private float gameStartTime;
	private NextLevel nextLevelUI;

	public MatchGameMode(InMatchPingScreen inMatchPingScreen)
	{
		this.inMatchPingScreen = inMatchPingScreen;
	}

	public bool PauseForVictory(GameLogic.GameState gameState)
	{
		return gameState.matchState.endGameState.winCondition != GameLogic.GameState.WinCondition.None;
	}

	public void Start(MatchManager matchManager)
	{
		// Stays -1 until the countdown ends, and is handed to the ping screen as the start time.
		gameStartTime = -1f;
		this.canvas = matchManager.canvas;
		this.canvasContainer = matchManager.canvasContainer;

		cameraController = GameObject.Find("CameraController")?.GetComponent<CameraController>();
		// A scene without the map's start gates gets a blank placeholder for them.
		startGates = GameObject.Find("TiledMap/StartGates") ?? new GameObject("StartGates");

		InputManager inputManager = GameManager.GMInstance.inputManager;
		// Removed again in OnDestroy; without that the handlers would keep firing after this mode
		// is gone.
		inputManager.OnPlayerJoined += OnLocalPlayerJoined;
		inputManager.OnPlayerLeft += OnLocalPlayerLeft;

		// Change the sorting layer for the startgates so they are on the same level as the worker
		var childCount = startGates.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			var child = startGates.transform.GetChild(i);
			child.GetComponent<Renderer>().sortingLayerName = "StarDoors";
		}

		GameManager.GMInstance.inGameplay = true;
		// The next level screen plays first when the level starts in the NextLevel mode
		if (matchManager.currentClient.gameLogic.gameState.gameMode == GameLogic.GameState.GameMode.NextLevel)
		{

			Debug.Log("Showing next level");
			startGates.SetActive(true);
			if (nextLevelUI != null) nextLevelUI.PlayIntro();
			// Without the next level screen the client reports loaded at once.
			else GameManager.GMInstance.SendClientLoadedCommand();
		}
		else
		{
			Debug.Log("Not showing next level " + matchManager.currentClient.gameLogic.gameState.gameMode);
			startGates.SetActive(false);
			// The match starts here only when no next level intro is shown; otherwise
			// ReceiveGameState starts it once the intro outro completes.
			StartMatch(matchManager);
		}
	}

	void OnLocalPlayerLeft(int inputId)
	{
		var matchClient = MatchManager.Instance.currentClient;
		// Joins and leaves go to the server only in a local match.
		if (matchClient != null && matchClient.gameLogic.IsLocalMatch())
		{
			GameLogic.ServerCommands.LocalPlayerLeftCommand cmd = new GameLogic.ServerCommands.LocalPlayerLeftCommand();
			cmd.inputID = inputId;
			var message = cmd.Pack();
			GameManager.GMInstance.currentClient.networkManager.SendCommand(message, SendCommandFlags.Reliable);
		}
	}

	void OnLocalPlayerJoined(int inputId)
	{
		var matchClient = MatchManager.Instance.currentClient;
		if (matchClient != null && matchClient.gameLogic.IsLocalMatch())
		{
			var partyMember = GameManager.GMInstance.partyManager.GetPartyMemberFromInputId(inputId);
			GameLogic.ServerCommands.LocalPlayerJoinedCommand cmd = new GameLogic.ServerCommands.LocalPlayerJoinedCommand();
			cmd.playerId.stringValue = partyMember.combinedId;
			var message = cmd.Pack();
			GameManager.GMInstance.currentClient.networkManager.SendCommand(message, SendCommandFlags.Reliable);
			// Runs after the join command is sent, so the new controller also gets game controls.
			GameManager.GMInstance.inputManager.EnableGameControlsForAllControllers();
		}
	}

	public ControllerScheme GetControllerScheme()
	{
		return ControllerScheme.Game;
	}

	public void InitNextLevel(MatchManager matchManager)
	{
		// Without the screen's prefab the match starts with no next level screen.
		var nextLevelPrefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("NextLevel", "Assets/Prefabs/NextLevel/NextLevel.prefab");
		if (nextLevelPrefab == null) return;
		var nextLevelUIGameObject = GameObject.Instantiate(nextLevelPrefab);
		this.nextLevelUI = nextLevelUIGameObject.GetComponent<NextLevel>();
		
		// This makes this a sibling of tiledmap so the nextlevel show up in front of the world
		nextLevelUIGameObject.transform.SetParent(matchManager.canvasContainer.transform, false);
		nextLevelUI.Init(matchManager.currentClient.gameLogic.gameState);
		nextLevelUIGameObject.SetActive(true);

	}

	void StartMatch(MatchManager matchManager)
	{
		// Init the weather effect on the tutorial level
		if (GameManager.GMInstance.levelId == 2 || (GameManager.GMInstance.levelId >= 101 && GameManager.GMInstance.levelId <= 110))
		{
			weather = new Weather();
		}

		var gameState = matchManager.currentClient.gameLogic.gameState;
		// Gates and instructions appear only while a countdown is still running.
		if (gameState.startGameCountdown > 0)
		{
			startGates.SetActive(true);
			ShowThreeWaysToWin(matchManager);
		}

		LoadingOverlay.currentGameInMatch = gameState.gameCount;

		// Tell server we're loaded
		GameManager.GMInstance.SendClientLoadedCommand();
	}

	public void OnDestroy()
	{
		InputManager inputManager = GameManager.GMInstance.inputManager;
		inputManager.OnPlayerJoined -= OnLocalPlayerJoined;
		inputManager.OnPlayerLeft -= OnLocalPlayerLeft;
	}

	public void ShowThreeWaysToWin(MatchManager matchManager)
	{
		var threeWaysToWinForeground = GameObject.Find("ThreeWaysToWinInstructions/RectangleObject");
		var isTutorial = matchManager.currentClient.gameLogic.gameState.gameMode == GameLogic.GameState.GameMode.Tutorial;
		// The instruction panel is built only if the scene has an anchor object for it.
		if (threeWaysToWinForeground != null)
		{
			threeWaysToWinInstructions = GameObject.Instantiate(GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("ThreeWaysToWinInstructions", "Assets/Prefabs/UI/ThreeWaysToWinInstructions.prefab"));
			threeWaysToWinInstructions.SetActive(true);

			threeWaysToWinUI = threeWaysToWinInstructions.GetComponent<ThreeWaysToWinUI>();
			threeWaysToWinUI.Init(canvas, canvasContainer, threeWaysToWinForeground, isTutorial);
		}
		
		// When the next level screen exists, the background overlay is shown later, as its outro
		// starts.
		if (nextLevelUI == null)
		{
			ShowThreeWaysToWinOverlay(isTutorial);
		}
	}

	public void DestroyThreeWaysToWin()
	{
		if (nextLevelUI != null)
		{
			// DestroyImmediate here so the null checks that follow see the objects gone at once.
			GameObject.DestroyImmediate(nextLevelUI.gameObject);
			nextLevelUI = null;
		}

		if (threeWaysToWinBackground != null)
		{
			GameObject.DestroyImmediate(threeWaysToWinBackground);
		}

		if (threeWaysToWinInstructions != null)
		{
			GameObject.DestroyImmediate(threeWaysToWinInstructions);
		}

		// Cleans up instructions overlay
		var threeWaysToWinHive = GameObject.Find("ThreeWaysToWinHive");
		if (threeWaysToWinHive != null)
		{
			GameObject.Destroy(threeWaysToWinHive);
		}

		// Catches an instructions object still in the scene that this mode did not create.
		var remainingInstructions = GameObject.Find("ThreeWaysToWinInstructions");
		if (remainingInstructions != null)
		{
			GameObject.Destroy(remainingInstructions);
		}
	}

	private void ShowThreeWaysToWinOverlay(bool isTutorial)
	{
		var backgroundPrefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("ThreeWaysToWinBackground", "Assets/Prefabs/UI/ThreeWaysToWinBackground.prefab");
		if (backgroundPrefab == null) return;
		threeWaysToWinBackground = GameObject.Instantiate(backgroundPrefab);
		threeWaysToWinBackground.transform.SetParent(canvasContainer.transform, false);
		threeWaysToWinBackground.SetActive(true);
		threeWaysToWinBackground.GetComponent<Animator>().SetTrigger("Intro");
	}

	public void ReceiveGameState(GameManager gameManager, MatchManager matchManager, GameLogic.GameState previousGameState, GameLogic.GameState currentGameState)
	{
		// Only the match and tutorial modes run any of this per-state handling.
		if (currentGameState.gameMode == GameLogic.GameState.GameMode.Match || currentGameState.gameMode == GameLogic.GameState.GameMode.Tutorial)
		{

			// On first match, it is shown before the intro, so we need to check
			if (nextLevelUI != null && nextLevelUI.isActive)
			{

				// First check if the outro has been triggered yet, i.e. if this is the first update
				if (!nextLevelUI.outroPlaying)
				{
					nextLevelUI.GetComponent<Animator>().SetTrigger("Outro");
					nextLevelUI.outroPlaying = true;

					ShowThreeWaysToWinOverlay(currentGameState.gameMode == GameLogic.GameState.GameMode.Tutorial);
				}

				else if (nextLevelUI.outroComplete)
				{
					nextLevelUI.SetInactive();

					StartMatch(matchManager);
				}
			}
			// Without the next level screen the match starts on its first state.
			else if (nextLevelUI == null && previousGameState.gameMode == GameLogic.GameState.GameMode.NextLevel)
			{
				StartMatch(matchManager);
			}

			// Check All Matches Outro Complete
			if (matchManager.matchScoreUI != null && matchManager.matchScoreUI.isActiveAndEnabled) 
			{
				if (matchManager.matchScoreUI.CheckToEnd())
				{
					if (gameManager.isPlayingSpectateRecording)
					{
						var gamesInMatch = GameLogic.Game.gameConfiguration.gameParams.gamesInMatch;
						if (matchManager.spectateUI == null)
						{
							// The score outro is triggered here only during recording playback
							// without a spectate UI, once a team has reached the games in the
							// match.
							if (currentGameState.redTeam.matchPoints == gamesInMatch || currentGameState.blueTeam.matchPoints == gamesInMatch)
								matchManager.matchScoreUI.GetComponent<Animator>().SetTrigger("Outro");
						}
					}
				}
			}
			

			// Runs once, on the first state whose countdown has reached zero.
			if (!inGameplay && currentGameState.startGameCountdown <= 0)
			{
				DestroyThreeWaysToWin();
				startGates.SetActive(false);

				gameStartTime = currentGameState.serverTime;

				inGameplay = true;
			}
			else if (threeWaysToWinInstructions != null && currentGameState.startGameCountdown > 0 && currentGameState.startGameCountdown <= 3)
			{
				threeWaysToWinUI.UpdateCountdown(currentGameState.startGameCountdown);
			}

			var gameStateIsPausedForVictory = PauseForVictory(currentGameState);
			var gameStateWasPausedForVictory = PauseForVictory(previousGameState);

			// Records the tick only on the edge into victory, not on every paused state.
			if (!gameStateWasPausedForVictory && gameStateIsPausedForVictory)
			{
				// Remember the server act tick on victory so we can wait until our 
				// vis tick has caught up before initiating the victory animation
				var serverActor = matchManager.currentClient.gameLogic.GetServerActor();
				if (serverActor != null)
				{
					serverTickPaused = serverActor.simTick;
				}
			}

			// Visuals have caught up to the time of victory if our tick is passed the tick serverTickPaused
			// We should wait until that tick to end the game if we are paused for victory, but victory animation hasn't been shown
			// Only start MatchScore IN from here once the victory animation has finished extended here
			if (gameStateIsPausedForVictory && matchManager.currentClient.simTickForVisuals >= serverTickPaused)
			{
				// Only do this once
				if (!matchManager.isPaused && currentGameState.matchState.endGameState.winCondition != GameLogic.GameState.WinCondition.None)
				{
					// This is called when the game ends
					// Load MatchScoreKQXUI
					matchManager.InitMatchScoreUI(currentGameState);
					
					matchManager.showCurrentGameState = true;

					// Camera
					cameraController?.StartEndGameAnimation(currentGameState);

					// Start the victory pose
					VictoryPose.TriggerVictoryPose(currentGameState, matchManager);
				}

				matchManager.isPaused = true;
			}
			else
			{
				// Outside victory, pausing follows the server's client paused flag.
				matchManager.isPaused = currentGameState.clientPaused;
			}

			// Update the order of the players if the tab menu is open
			if (inMatchPingScreen.gameObject.activeSelf)
			{
				inMatchPingScreen.UpdateMenu(currentGameState, gameStartTime);
			}
		}
	}

	public void Update(float dT)
	{
		// Update any visual effects that are needed
		if (weather != null)
		{
			weather.Update(dT);
		}

		var matchClient = MatchManager.Instance.currentClient;
		if (matchClient != null && matchClient.gameLogic.IsLocalMatch())
		{
			// Polling for joins happens only in a local match.
			GameManager.GMInstance.inputManager.PollPlayerJoin();
			GameManager.GMInstance.inputManager.UpdateMappingsIfNeeded(true);
		}
	}

	public void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID)
	{
		GameLogic.GameState gameState = matchManager.currentClient.gameLogic.gameState;
		switch (localCommand)
		{
			case MatchManager.LocalCommand.Tab:
				// The tab screen does nothing in the switch demo.
				if(GameLogic.Game.gameConfiguration.gameParams.switchDemo) break;
				if (inMatchPingScreen.gameObject.activeSelf)
				{
					inMatchPingScreen.gameObject.SetActive(false);
				}
				else
				{
					inMatchPingScreen.gameObject.SetActive(true);
					inMatchPingScreen.InitScreen(matchManager.currentClient.gameLogic.gameState, this.gameStartTime);
				}
				break;
			case MatchManager.LocalCommand.TertiaryAction:
				// The demo doesn't know about entities
				// Tutorials play individually, but not challengeModeLastMatch
				if(GameLogic.Game.gameConfiguration.gameParams.switchDemo || gameState.inTutorial)
					break;
				
				var entity = gameState.GetEntityByActorNr(actorNr, inputID);
				// Players without an entity get no highlight.
				if(null==entity)
					break;

				MatchManager.Instance.GetGameObjectByEntityID(entity.id).GetComponent<PlayerVisuals>().HighlightPlayer();

				break;


			case MatchManager.LocalCommand.LeftAlert:
			case MatchManager.LocalCommand.RightAlert:
			case MatchManager.LocalCommand.TopAlert:
			case MatchManager.LocalCommand.BottomAlert:
			case MatchManager.LocalCommand.LeftEmote:
			case MatchManager.LocalCommand.RightEmote:
			case MatchManager.LocalCommand.TopEmote:
			case MatchManager.LocalCommand.BottomEmote:
				ProcessNonVerbalCommand(localCommand, inputID);
				break;
		}
	}

	void ProcessNonVerbalCommand(MatchManager.LocalCommand localCommand, int inputID)
	{
		var matchClient = MatchManager.Instance.currentClient;
		Emote emote = MatchManager.Instance.GetEmoteForPlayer(matchClient.actorNr, inputID);

		// A new emote or alert is sent only if the player has an emote that is not already
		// playing.
		if (emote != null && !emote.isPlayingEmote)
		{
			GameLogic.NonVerbalCommunication.Type type = GameLogic.NonVerbalCommunication.Type.Alert;
			int value = 0;

			switch (localCommand)
			{
				case MatchManager.LocalCommand.LeftAlert:
				case MatchManager.LocalCommand.RightAlert:
				case MatchManager.LocalCommand.TopAlert:
				case MatchManager.LocalCommand.BottomAlert:
					{
						type = GameLogic.NonVerbalCommunication.Type.Alert;
						value = GetCommunicationForAlertCommand(localCommand);
						break;
					}
				case MatchManager.LocalCommand.LeftEmote:
				case MatchManager.LocalCommand.RightEmote:
				case MatchManager.LocalCommand.TopEmote:
				case MatchManager.LocalCommand.BottomEmote:
					{
						type = GameLogic.NonVerbalCommunication.Type.Emote;
						value = GetCommunicationForEmoteCommand(localCommand);
						break;
					}
			}

			var command = new GameLogic.NonVerbalCommunication(type);
			command.inputID = inputID;
			command.value = value;

			var cmd = new GameLogic.ServerCommands.NonVerbalCommunicationCommand();
			cmd.command = command;
			var message = cmd.Pack();
			matchClient.networkManager.SendCommand(message, SendCommandFlags.Reliable);
		}
	}

	/// <summary>
	/// Emote values: Left 0, Top 1, Right 2, Bottom 3; anything else gives 0.
	/// </summary>
	int GetCommunicationForEmoteCommand(MatchManager.LocalCommand localCommand)
	{
		var value = 0;

		switch (localCommand)
		{
			case MatchManager.LocalCommand.TopEmote:
				value = 1;
				break;
			case MatchManager.LocalCommand.RightEmote:
				value = 2;
				break;
			case MatchManager.LocalCommand.LeftEmote:
				value = 0;
				break;
			case MatchManager.LocalCommand.BottomEmote:
				value = 3;
				break;
		}

		return value;
	}

	/// <summary>
	/// Alert values: Right 0, Left 1, Bottom 2, Top 3; anything else gives 0, the same as Right.
	/// </summary>
	int GetCommunicationForAlertCommand(MatchManager.LocalCommand localCommand)
	{
		var value = 0;

		switch (localCommand)
		{
			case MatchManager.LocalCommand.TopAlert:
				value = 3;
				break;
			case MatchManager.LocalCommand.RightAlert:
				value = 0;
				break;
			case MatchManager.LocalCommand.LeftAlert:
				value = 1;
				break;
			case MatchManager.LocalCommand.BottomAlert:
				value = 2;
				break;
		}

		return value;
	}

}
