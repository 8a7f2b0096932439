using System;
using System.Collections.Generic;
using System.IO;
using BradeVik.KillerQueenX;
using GameLogic;
using GameLogic.ServerCommands;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The hub of the in-match scenes. It keeps a GameObject with an EntityState for each entity of the
/// current client's game, runs the presenter (IMatchGameMode) of the game mode the snapshots of
/// this scene's level announce, feeds it each frame's state and the players' commands, and owns
/// the pause menu and the end-of-game score screen.
/// </summary>
public class MatchManager : MonoBehaviour
{
    public enum LocalCommand
    {
        Submit,
        Cancel,
        SelectUp,
        SelectDown,
        SelectLeft,
        SelectRight,
        Tab,
        Pause,
        PlayAgain,
        AddController,
        TertiaryAction,
        TopEmote,
        BottomEmote,
        LeftEmote,
        RightEmote,
        TopAlert,
        BottomAlert,
        LeftAlert,
        RightAlert
    }

    /// <summary>
    /// How an entity stands to the local player, for sounds.
    /// </summary>
    public enum EntityRelation
    {
        None,
        ThisPlayer,
        SameTeam,
        OpposingTeam
    }

    public class GameObjectEntry
    {
        public GameObject gameObject;
        public EntityState entityState;
    }

    /// <summary>
    /// The button actions (RewiredConsts.Action) that give a command when pressed. UI clicks name
    /// their command by the same action id.
    /// </summary>
    private static readonly Dictionary<int, LocalCommand> buttonCommands = new Dictionary<int, LocalCommand>
    {
        { RewiredConsts.Action.UISUBMIT, LocalCommand.Submit },
        { RewiredConsts.Action.UICANCEL, LocalCommand.Cancel },
        { RewiredConsts.Action.TAB, LocalCommand.Tab },
        { RewiredConsts.Action.PAUSE, LocalCommand.Pause },
        { RewiredConsts.Action.UIPLAYAGAIN, LocalCommand.PlayAgain },
        { RewiredConsts.Action.DISCONNECTRECONNECTCONTROLLER, LocalCommand.AddController },
        { RewiredConsts.Action.TERTIARY_ACTION, LocalCommand.TertiaryAction },
        { RewiredConsts.Action.TOPEMOTE, LocalCommand.TopEmote },
        { RewiredConsts.Action.BOTTOMEMOTE, LocalCommand.BottomEmote },
        { RewiredConsts.Action.LEFTEMOTE, LocalCommand.LeftEmote },
        { RewiredConsts.Action.RIGHTEMOTE, LocalCommand.RightEmote },
        { RewiredConsts.Action.TOPALERT, LocalCommand.TopAlert },
        { RewiredConsts.Action.BOTTOMALERT, LocalCommand.BottomAlert },
        { RewiredConsts.Action.LEFTALERT, LocalCommand.LeftAlert },
        { RewiredConsts.Action.RIGHTALERT, LocalCommand.RightAlert },
    };

    private static MatchManager instance;

    /// <summary>
    /// The hub of the loaded in-match scene, or null outside those scenes. The scenes themselves
    /// are not here, so the first ask in one of them puts the hub into it.
    /// </summary>
    public static MatchManager Instance
    {
        get
        {
            if (instance == null)
            {
                switch (SceneManager.GetActiveScene().name)
                {
                    case GameManager.SceneNameTiledScene:
                    case GameManager.SceneNameSkinSelect:
                    case GameManager.SceneNamePostMatch:
                    case GameManager.SceneNameCustomMatch:
                    case GameManager.SceneNameRoleSelect:
                        new GameObject("MatchManager").AddComponent<MatchManager>();
                        break;
                }
            }
            return instance;
        }
    }

    public GameObject canvas;
    public GameObject canvasContainer;
    public PauseMenu pauseMenu;
    /// <summary>
    /// The pause menu of spectate playback; only there while a spectate recording plays.
    /// </summary>
    public Spectate_PauseMenu spectateUI;
    [SerializeField]
    private InMatchPingScreen inMatchPingScreen;

    public IMatchGameMode matchGameMode;
    public MatchScoreUI matchScoreUI;
    public Dictionary<uint, GameObjectEntry> gameObjects = new Dictionary<uint, GameObjectEntry>();
    public List<SnailGate> snailGates = new List<SnailGate>();

    /// <summary>
    /// The state the presenter was last given; the next frame's state is compared against it.
    /// </summary>
    public GameState currentGameState = new GameState();
    public bool isPaused;
    /// <summary>
    /// Set at the end of a game: entities are drawn where the state has them, not interpolated.
    /// </summary>
    public bool showCurrentGameState;

    public MatchClient currentClient { get { return GameManager.GMInstance.currentClient; } }

    private int levelId;
    private bool initialized;
    private readonly List<EntityState_Cache> freeCaches = new List<EntityState_Cache>();

    void Awake()
    {
        instance = this;

        // The scene's UI: the canvas and its container, the tab screen and the pause menu.
        if (canvas == null)
        {
            canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            canvasContainer = new GameObject("CanvasContainer", typeof(RectTransform));
            canvasContainer.transform.SetParent(canvas.transform, false);
        }
        if (inMatchPingScreen == null)
        {
            inMatchPingScreen = AddUI<InMatchPingScreen>("InMatchPingScreen");
            inMatchPingScreen.gameObject.SetActive(false);
        }
        if (pauseMenu == null)
        {
            // The menu's sliders, team list and alerts come with its prefab; without it a pause
            // shows no menu.
            GameObject prefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("PauseMenu");
            if (prefab != null) pauseMenu = Instantiate(prefab, canvasContainer.transform).GetComponent<PauseMenu>();
        }
        if (pauseMenu != null) pauseMenu.OnExitMatchClicked += () => GameManager.GMInstance.Quit();
    }

    private T AddUI<T>(string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(canvasContainer.transform, false);
        return go.AddComponent<T>();
    }

    void OnDestroy()
    {
        if (matchGameMode != null)
        {
            matchGameMode.OnDestroy();
        }
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Called once the scene of the level has loaded. The presenter starts with the first state of
    /// that level.
    /// </summary>
    public void Initialize(int levelId)
    {
        if (matchGameMode != null)
        {
            matchGameMode.OnDestroy();
            matchGameMode = null;
        }
        ClearGameObjects();
        DestroyMatchScoreUI();

        this.levelId = levelId;
        isPaused = false;
        showCurrentGameState = false;
        if (spectateUI == null && GameManager.GMInstance.isPlayingSpectateRecording)
        {
            spectateUI = AddUI<Spectate_PauseMenu>("SpectatePauseMenu");
        }
        initialized = true;
    }

    void Update()
    {
        GameManager gameManager = GameManager.GMInstance;
        MatchClient client = currentClient;
        if (!initialized || client == null || gameManager.loadingScene)
        {
            return;
        }

        GameState newGameState = client.gameLogic.gameState;
        if (matchGameMode == null)
        {
            // States of the previous level may still be held while this scene loads.
            if (newGameState.levelId != levelId)
            {
                return;
            }
            StartGameMode(newGameState);
        }

        UpdateEntities(client);

        matchGameMode.ReceiveGameState(gameManager, this, currentGameState, newGameState);
        newGameState.CopyTo(currentGameState);
        matchGameMode.Update(Time.deltaTime);

        ProcessLocalInput(client);
    }

    private void StartGameMode(GameState gameState)
    {
        switch (gameState.gameMode)
        {
            case GameState.GameMode.TeamSelectionGallery:
                matchGameMode = new TeamSelectionGalleryGameMode();
                break;
            case GameState.GameMode.Match:
            case GameState.GameMode.NextLevel:
            case GameState.GameMode.Tutorial:
                var match = new MatchGameMode(inMatchPingScreen);
                // The next level screen plays before the match starts.
                if (gameState.gameMode == GameState.GameMode.NextLevel)
                {
                    match.InitNextLevel(this);
                }
                matchGameMode = match;
                break;
            case GameState.GameMode.PostMatch:
                matchGameMode = new PostMatchGameMode();
                break;
            case GameState.GameMode.SkinSelection:
                matchGameMode = new SkinSelectionGameMode();
                break;
            case GameState.GameMode.RoleSelect:
                matchGameMode = new RoleSelectGameMode();
                break;
            case GameState.GameMode.CustomMatchLobby:
                matchGameMode = new CustomMatchLobbyGameMode();
                break;
            default:
                matchGameMode = new NullMatchGameMode();
                break;
        }

        gameState.CopyTo(currentGameState);

        InputManager inputManager = GameManager.GMInstance.inputManager;
        if (matchGameMode.GetControllerScheme() == ControllerScheme.Game)
        {
            inputManager.EnableGameControlsForAllControllers();
        }
        else
        {
            inputManager.EnableUIControlsForAllControllers();
        }

        matchGameMode.Start(this);
    }

    /// <summary>
    /// Gives each entity in use an object, records the server's entities in their histories,
    /// replays the local inputs the server has not yet applied, then places every object.
    /// </summary>
    private void UpdateEntities(MatchClient client)
    {
        foreach (Entity entity in client.gameLogic.gameState.entities)
        {
            if (entity.inUse && !gameObjects.ContainsKey(entity.id))
            {
                AddGameObject(client, entity);
            }
        }

        client.SaveEntityHistory(this);
        if (client.predictedInputEnabled)
        {
            client.PredictInput(this);
        }
        client.UpdateEntities(this);
    }

    private void AddGameObject(MatchClient client, Entity entity)
    {
        EntityState_Cache cache;
        if (freeCaches.Count > 0)
        {
            cache = freeCaches[freeCaches.Count - 1];
            freeCaches.RemoveAt(freeCaches.Count - 1);
        }
        else
        {
            cache = new EntityState_Cache(EntityInterpolator.EntityHistoryLengthRequired());
        }
        cache.Init(entity.id);

        var go = new GameObject(entity.entityType + " " + entity.id);
        var entityState = go.AddComponent<EntityState>();
        entityState.matchClient = client;
        entityState.entityID = entity.id;
        entityState.Init(cache);
        gameObjects[entity.id] = new GameObjectEntry { gameObject = go, entityState = entityState };

        var snailGate = go.GetComponent<SnailGate>();
        if (snailGate != null)
        {
            snailGates.Add(snailGate);
        }
    }

    public GameObject GetGameObjectByEntityID(uint entityID)
    {
        GameObjectEntry entry;
        return gameObjects.TryGetValue(entityID, out entry) ? entry.gameObject : null;
    }

    /// <summary>
    /// Destroys the entity's object at the end of the frame; its history goes back to the pool.
    /// </summary>
    public void RemoveGameObjectByEntityID(uint entityID)
    {
        GameObjectEntry entry;
        if (gameObjects.TryGetValue(entityID, out entry))
        {
            gameObjects.Remove(entityID);
            snailGates.Remove(entry.gameObject.GetComponent<SnailGate>());
            freeCaches.Add(entry.entityState.cache);
            Destroy(entry.gameObject);
        }
    }

    private void ClearGameObjects()
    {
        foreach (uint entityID in new List<uint>(gameObjects.Keys))
        {
            RemoveGameObjectByEntityID(entityID);
        }
    }

    public EntityRelation GetEntityRelation(Entity entity)
    {
        MatchClient client = currentClient;
        if (entity == null || client == null || entity.teamColor == Team.Color.None)
        {
            return EntityRelation.None;
        }
        if (entity.actorNr == client.actorNr)
        {
            return EntityRelation.ThisPlayer;
        }
        return entity.teamColor == client.gameLogic.gameState.GetActorTeamColor(client.actorNr) ? EntityRelation.SameTeam : EntityRelation.OpposingTeam;
    }

    /// <summary>
    /// The emote shown over a player; null when the player has no entity or its object has none.
    /// </summary>
    public Emote GetEmoteForPlayer(int actorNr, int inputID)
    {
        return GetEmote(currentClient.gameLogic.gameState.GetEntityByActorNr(actorNr, inputID));
    }

    private Emote GetEmote(Entity entity)
    {
        GameObject go = entity != null ? GetGameObjectByEntityID(entity.id) : null;
        return go != null ? go.GetComponentInChildren<Emote>() : null;
    }

    /// <summary>
    /// Plays an alert or emote the server sent over the player who made it.
    /// </summary>
    public void ShowNonVerbalCommunication(Game game, NonVerbalCommunication communication)
    {
        Emote emote = GetEmote(game.gameState.GetEntityByActorNr(communication.actorNr, communication.inputID));
        if (emote != null)
        {
            if (communication.type == (int)NonVerbalCommunication.Type.Alert)
            {
                emote.PlayAlert(communication);
            }
            else
            {
                emote.PlayEmote(communication);
            }
        }
    }

    public void VibrateForPlayer(int inputID)
    {
        GameManager.GMInstance.inputManager.GetRewiredPlayerByInputId(inputID).SetVibration(0, 1f, 0.25f);
    }

    /// <summary>
    /// Switches to the local client of that actor; the entity objects are made again for it.
    /// </summary>
    public void SetCurrentClientToActor(int actorNr)
    {
        GameManager gameManager = GameManager.GMInstance;
        for (int i = 0; i < gameManager.clients.Count; i++)
        {
            if (gameManager.clients[i].actorNr == actorNr)
            {
                gameManager.SetClient(i);
                ClearGameObjects();
                return;
            }
        }
    }

    private void ProcessLocalInput(MatchClient client)
    {
        InputManager inputManager = GameManager.GMInstance.inputManager;
        foreach (InputManager.PlayerMap playerMap in inputManager.ActivePlayers())
        {
            foreach (KeyValuePair<int, LocalCommand> pair in buttonCommands)
            {
                if (inputManager.GetButtonDown(playerMap, pair.Key))
                {
                    ProcessLocalCommand(client, pair.Value, playerMap.inputId);
                }
            }
            if (inputManager.GetButtonDown(playerMap, RewiredConsts.Action.UIHORIZONTAL))
            {
                ProcessLocalCommand(client, LocalCommand.SelectRight, playerMap.inputId);
            }
            if (inputManager.GetNegativeButtonDown(playerMap, RewiredConsts.Action.UIHORIZONTAL))
            {
                ProcessLocalCommand(client, LocalCommand.SelectLeft, playerMap.inputId);
            }
            if (inputManager.GetButtonDown(playerMap, RewiredConsts.Action.UIVERTICAL))
            {
                ProcessLocalCommand(client, LocalCommand.SelectUp, playerMap.inputId);
            }
            if (inputManager.GetNegativeButtonDown(playerMap, RewiredConsts.Action.UIVERTICAL))
            {
                ProcessLocalCommand(client, LocalCommand.SelectDown, playerMap.inputId);
            }
        }
    }

    /// <summary>
    /// A click on a button of the UI, named by its action id; it counts as the first player's.
    /// </summary>
    public void ProcessUIClick(int action)
    {
        LocalCommand localCommand;
        MatchClient client = currentClient;
        if (client != null && matchGameMode != null && buttonCommands.TryGetValue(action, out localCommand))
        {
            ProcessLocalCommand(client, localCommand, 0);
        }
    }

    /// <summary>
    /// In gameplay, Pause opens the pause menu and, from the player who opened it, Pause or Cancel
    /// closes it; while it is open no other command reaches the presenter.
    /// </summary>
    private void ProcessLocalCommand(MatchClient client, LocalCommand localCommand, int inputID)
    {
        ClientState clientState = client.clientState;
        if (matchGameMode.GetControllerScheme() == ControllerScheme.Game)
        {
            if (!clientState.paused && localCommand == LocalCommand.Pause)
            {
                SetPaused(client, true, inputID);
                return;
            }
            if (clientState.paused)
            {
                if ((localCommand == LocalCommand.Pause || localCommand == LocalCommand.Cancel) && inputID == clientState.inputIDofPlayerThatPaused)
                {
                    SetPaused(client, false, -1);
                }
                return;
            }
        }
        matchGameMode.ProcessLocalCommand(this, localCommand, client.actorNr, inputID);
    }

    private void SetPaused(MatchClient client, bool paused, int inputID)
    {
        bool spectating = GameManager.GMInstance.isPlayingSpectateRecording;
        if (paused)
        {
            if (spectating) spectateUI.Show(); else if (pauseMenu != null) pauseMenu.Show(client.gameLogic);
        }
        else
        {
            if (spectating) spectateUI.Hide(); else if (pauseMenu != null) pauseMenu.Hide();
        }
        client.clientState.paused = paused;
        client.clientState.inputIDofPlayerThatPaused = inputID;

        // Only a local match stops its simulation while the menu is open.
        if (client.gameLogic.CanLocalPause())
        {
            var command = new PauseGameCommand();
            command.pauseGame = paused;
            client.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
        }
    }

    /// <summary>
    /// Builds the end-of-game score screen for the state; it stays hidden until Show.
    /// </summary>
    public void InitMatchScoreUI(GameState gameState)
    {
        DestroyMatchScoreUI();
        // The screen's texts, score rows and background come with its prefab; without it there is
        // no score screen.
        GameObject prefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("MatchScoreUI");
        if (prefab == null) return;
        matchScoreUI = Instantiate(prefab, canvasContainer.transform).GetComponent<MatchScoreUI>();
        matchScoreUI.Init();
        matchScoreUI.Populate(gameState);
    }

    public void DestroyMatchScoreUI()
    {
        if (matchScoreUI != null)
        {
            Destroy(matchScoreUI.gameObject);
            matchScoreUI = null;
        }
    }

    /// <summary>
    /// Writes the match's stats as JSON to a file of its own in the persistent data folder.
    /// </summary>
    public void DEBUGExportStats()
    {
        MatchClient client = currentClient;
        GameLogic.Stats.Tracker tracker = client.clientState.postMatchStats ?? client.gameLogic.statTracker;
        string path = Path.Combine(Application.persistentDataPath, "stats-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".json");
        File.WriteAllBytes(path, tracker.Serialize());
        Debug.Log("Match stats exported to " + path);
    }
}
