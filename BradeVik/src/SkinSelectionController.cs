/*
 * Shows one team's characters on the skin-selection screen and turns its local players' UI input
 * into network commands. The first Update builds one character element per player on the given
 * team and stores it in playerSkinMap by Player.ID. Each later Update passes the new game state to
 * those elements. ProcessLocalCommand sends commands only for players found in that map, so input
 * is ignored until the first Update has run. The Animator list filled alongside the map drives the
 * Intro and Outro triggers.
 */
using GameLogic;
using GameLogic.ServerCommands;
using BradeVik.KillerQueenX;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkinSelectionController {
    /// <summary>
    /// Set to true only at the end of the first Update, and never cleared in this class, so the
    /// elements are built exactly once.
    /// </summary>
    private bool _initialized;
    public bool initialized {
        get {
            return _initialized;
        }
    }
    public HorizontalLayoutGroup characterContainer;
    public SkinSelectCharacterElement queenPrefab;
    public SkinSelectCharacterElement runnerPrefab;
    public GameObject skinSelectContainer;

    private GameManager gameManager;
    private Team.Color teamColor;
    /// <summary>
    /// Filled only by the first Update; PlayerInController and the later Update calls both depend
    /// on it.
    /// </summary>
    private Dictionary<Player.ID, SkinSelectCharacterElement> playerSkinMap;
    private List<Animator> skinSelectPlayerAnimators = new List<Animator>();

    /// <summary>
    /// Places the queen's element at the start or the end of the layout group, except in the
    /// single-team FFA or Onslaught layout, where the queen is always moved to the front.
    /// </summary>
    private bool queenIsFirst;
    /// <summary>
    /// One Animator is added per element created, so this equals the number of team players built
    /// so far, and is zero before the first Update.
    /// </summary>
    public int playersInController {
        get { return skinSelectPlayerAnimators.Count; }
    }

    /// <summary>
    /// The GameManager comes from the GMInstance singleton; the instance passed to Update is not
    /// the one this class stores.
    /// </summary>
    public SkinSelectionController(MatchManager matchManager, Team.Color teamColor, HorizontalLayoutGroup characterContainer, SkinSelectCharacterElement queenPrefab, SkinSelectCharacterElement runnerPrefab, bool queenIsFirst) {
        gameManager = GameManager.GMInstance;
        this.characterContainer = characterContainer;
        this.queenPrefab = queenPrefab;
        this.runnerPrefab = runnerPrefab;
        this.queenIsFirst = queenIsFirst;
        playerSkinMap = new Dictionary<Player.ID, SkinSelectCharacterElement>();
        this.teamColor = teamColor;
    }

    public ControllerScheme GetControllerScheme() {
        return ControllerScheme.UI;
    }

    /// <summary>
    /// Each case builds a new SkinSelectionCommand carrying the inputID and sends it reliably. Left
    /// sends a skin direction of -1 and right sends +1.
    /// </summary>
    public void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID) {
        if (PlayerInController(actorNr, inputID)) {
            switch (localCommand) {
                case MatchManager.LocalCommand.Submit:
                    SkinSelectionCommand command = new SkinSelectionCommand();
                    command.ready = true;
                    command.inputID = inputID;
                    gameManager.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
                    break;
                case MatchManager.LocalCommand.Cancel:
                    // A Cancel from a keyboard is not sent; only other controller types can send
                    // one.
                    if (gameManager.inputManager.GetRewiredPlayerByInputId(inputID).controllers.GetLastActiveController().type != Rewired.ControllerType.Keyboard) {
                        SkinSelectionCommand cancelCommand = new SkinSelectionCommand();
                        cancelCommand.cancel = true;
                        cancelCommand.inputID = inputID;
                        gameManager.networkManager.SendCommand(cancelCommand.Pack(), SendCommandFlags.Reliable);
                    }
                    break;
                case MatchManager.LocalCommand.SelectLeft:
                    SkinSelectionCommand leftSelectCommand = new SkinSelectionCommand();
                    leftSelectCommand.entitySkinDirection = -1;
                    leftSelectCommand.inputID = inputID;
                    gameManager.networkManager.SendCommand(leftSelectCommand.Pack(), SendCommandFlags.Reliable);
                    break;
                case MatchManager.LocalCommand.SelectRight:
                    SkinSelectionCommand rightSelectCommand = new SkinSelectionCommand();
                    rightSelectCommand.entitySkinDirection = 1;
                    rightSelectCommand.inputID = inputID;
                    gameManager.networkManager.SendCommand(rightSelectCommand.Pack(), SendCommandFlags.Reliable);
                    break;
            }
        }
    }

    public void Update(GameManager gameManager, MatchManager matchManager, GameState gameState, AvatarManager avatarManager) {
        if (!_initialized) {
            int actorNr = this.gameManager.currentClient.actorNr;
            SkinSelectCharacterElement queenElement = null;
            // playersOnFieldInTeam is raised for each player who is not on teamColor. For example,
            // three FFA players all on this team give playersInTeam 3 and playersOnFieldInTeam 0,
            // which picks the centred layout below.
            int playersInTeam = 0;
            int playersOnFieldInTeam = 0;
            for (int i = 0; i < gameState.playerCount; ++i) {
                Player player = gameState.players[i];
                bool isLocal = player.actorNr == actorNr;
                if (player.team == teamColor) {
                    playersInTeam++;
                    SkinSelectCharacterElement element;
                    if (player.IsQueen) {
                        element = GameObject.Instantiate(queenPrefab);
                        // Passing false keeps the prefab's local transform, so the layout group
                        // positions the element.
                        element.transform.SetParent(characterContainer.transform, false);
                        queenElement = element;
                    } else {
                        element = GameObject.Instantiate(runnerPrefab);
                        element.transform.SetParent(characterContainer.transform, false);
                    }
                    skinSelectPlayerAnimators.Add(element.GetComponent<Animator>());
                    element.Init(gameState, player, isLocal, avatarManager);
                    // Blue-team sprites are mirrored horizontally; the single-team layout below
                    // sets them back to unmirrored.
                    if (teamColor == Team.Color.Blue) {
                        element.sprite.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
                    }
                    // A duplicate Player.ID overwrites the earlier entry, but its element and
                    // Animator stay in the container and the list.
                    playerSkinMap[player.id] = element;
                } else {
                    playersOnFieldInTeam++;
                }
            }
            // In a layout group, sibling order is screen order.
            if (queenElement != null) {
                if (queenIsFirst) {
                    queenElement.transform.SetAsFirstSibling();
                } else {
                    queenElement.transform.SetAsLastSibling();
                }
            }
            // In FFA and Onslaught, an empty team hides the container. A team holding every player
            // is centred with 80 spacing and no padding, and each element is scaled up.
            if (gameState.matchType == MatchType.FFA || gameState.matchType == MatchType.Onslaught) {
                if (playersInTeam > 0) {
                    if (playersOnFieldInTeam == 0) {
                        if (queenElement != null) {
                            queenElement.transform.SetAsFirstSibling();
                        }
                        characterContainer.childAlignment = TextAnchor.LowerCenter;
                        characterContainer.padding = new RectOffset(0, 0, 0, 0);
                        characterContainer.spacing = 80.0f;
                        for (int i = 0; i < gameState.playerCount; ++i) {
                            Player player = gameState.players[i];
                            if (player.team == teamColor) {
                                playerSkinMap[player.id].ScaleUp();
                                playerSkinMap[player.id].sprite.transform.localScale = Vector3.one;
                            }
                        }
                    }
                } else {
                    characterContainer.gameObject.SetActive(false);
                }
            }
            _initialized = true;
        } else {
            // Every player on teamColor must already be in the map; a player missing from it makes
            // the Dictionary indexer throw KeyNotFoundException.
            for (int i = 0; i < gameState.playerCount; ++i) {
                Player player = gameState.players[i];
                if (player.team == teamColor) {
                    playerSkinMap[player.id].UpdateSelection(gameState, player);
                }
            }
        }
    }

    private bool PlayerInController(int actorNr, int inputID) {
        bool playerInController = false;
        // The lookup relies on Player.ID equality over the actorNr and inputID pair.
        Player.ID id = new Player.ID(actorNr, inputID);
        if (playerSkinMap.ContainsKey(id)) {
            playerInController = true;
        }
        return playerInController;
    }

    /// <summary>
    /// Triggers fire in creation order, which follows the order of gameState.players.
    /// </summary>
    public void OutroSkinSelectPlayerAnimators() {
        for (int i = 0; i < skinSelectPlayerAnimators.Count; ++i) {
            skinSelectPlayerAnimators[i].SetTrigger("Outro");
        }
    }

    public void IntroSkinSelectPlayerAnimators() {
        for (int i = 0; i < skinSelectPlayerAnimators.Count; ++i) {
            skinSelectPlayerAnimators[i].SetTrigger("Intro");
        }
    }
}
