/*
 * Drives a two-team role-selection screen in which each team has four cards (Queen, Skull,
 * Bandolier, Stripes), and players on Team.Red are drawn in the "GoldTeam" container while all
 * others are drawn in "BlueTeam". Start resolves every card's UI pieces once into four-element
 * arrays indexed by slot number. Each ReceiveGameState call first hides every card's highlight,
 * then brings the per-slot presentation-order lists in line with the players present, then lights
 * up each non-spectator's card, and finally shows or hides the start countdown. The position of a
 * player inside a slot's list decides whether an unready player gets the main hover panel or a
 * numbered tab. Player colours come from a fixed pool of eight and go back into it when a player
 * leaves.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Player = GameLogic.Player;
using UnityEngine.UI;
using Team = GameLogic.Team;

public class TeamSelectionGalleryGameMode : IMatchGameMode
{
    /// <summary>
    /// Start sets this to false, and the first ReceiveGameState call sets it to true after enabling
    /// the card children of both containers, so that enabling happens once per Start.
    /// </summary>
    bool loaded;
    /// <summary>
    /// Becomes true once the presentation orders have been seeded from a state that holds players;
    /// until then the drop and reorder steps in ReceiveGameState are skipped. Start does not reset
    /// it.
    /// </summary>
    bool loadedInitialPlayerPresentationOrder;
    /// <summary>
    /// Slot numbers shared by every per-card array and by the keys of the presentation-order
    /// dictionaries; with QueenIndex 0 they cover exactly indices 0 to 3 of the four-element
    /// arrays.
    /// </summary>
    private int SkullIndex = 1;
    private int BandolierIndex = 2;
    private int StripesIndex = 3;
    private GameObject goldContainer;
    private GameObject blueContainer;
    /// <summary>
    /// Pool of colours not yet given to a player. GetPlayerColor takes from the front and returned
    /// colours are appended to the back, so freed colours are handed out again in the order they
    /// were freed.
    /// </summary>
    private List<Color> availableColors = new List<Color>();

    private TextMeshProUGUI countdownTimer;
    private TextMeshProUGUI countdownText;

    // Skins
    private Image[] goldSkins;
    private Image[] blueSkins;

    /// <summary>
    /// Like the other per-card arrays below, these hold one element per slot and are filled by
    /// InitImages from the Queen, Skull, Stripes and Bandolier children of a team container.
    /// </summary>
    private Image[] goldBackgrounds;
    private Image[] blueBackgrounds;

    private Image[] goldTeamBackgrounds;
    private Image[] blueTeamBackgrounds;

    private Image[] goldUnselected;
    private Image[] blueUnselected;

    private Image[] goldSelected;
    private Image[] blueSelected;

    private Image[] goldSelectedPlayerColor;
    private Image[] blueSelectedPlayerColor;

    private Image[] goldHover;
    private Image[] blueHover;

    private Image[] goldHoverPlayerColor;
    private Image[] blueHoverPlayerColor;

    /// <summary>
    /// Tabs 1 to 7 show unready players who stand second to eighth in a slot's presentation order;
    /// ClearSelections hides all seven before each redraw.
    /// </summary>
    private Image[] goldHoverTab1;
    private Image[] blueHoverTab1;

    private Image[] goldHoverTab2;
    private Image[] blueHoverTab2;

    private Image[] goldHoverTab3;
    private Image[] blueHoverTab3;

    private Image[] goldHoverTab4;
    private Image[] blueHoverTab4;

    private Image[] goldHoverTab5;
    private Image[] blueHoverTab5;

    private Image[] goldHoverTab6;
    private Image[] blueHoverTab6;

    private Image[] goldHoverTab7;
    private Image[] blueHoverTab7;

    /// <summary>
    /// "Hover/SelectContainer" objects, shown on a card only while its player is not ready.
    /// </summary>
    private GameObject[] goldSelectTextGO;
    private GameObject[] blueSelectTextGO;

    private TextMeshProUGUI[] goldHoverNames;
    private TextMeshProUGUI[] blueHoverNames;

    private TextMeshProUGUI[] goldSelectedNames;
    private TextMeshProUGUI[] blueSelectedNames;

    // Role Queues
    private Dictionary<int, List<Player.ID>> bluePresentationOrder;
    /// <summary>
    /// Keyed by slot index; each list holds player IDs in the order they reached that card, and a
    /// player's position in it picks the main hover panel for 0 or hover tab n for position n.
    /// </summary>
    private Dictionary<int, List<Player.ID>> goldPresentationOrder;
    private int QueenIndex = 0;


    /// <summary>
    /// Colour currently held by each player ID, filled by GetPlayerColor and emptied when a player
    /// is found missing from the state.
    /// </summary>
    Dictionary<Player.ID, Color> playerColors;

    /// <summary>
    /// Must run before any ReceiveGameState call, because every later step indexes the arrays built
    /// here. GameObject.Find returns null for a missing or inactive object, and the chained Find
    /// and GetComponent calls then throw, so the whole hierarchy must exist and be active at this
    /// point.
    /// </summary>
    public void Start(MatchManager matchManager)
    {
        loaded = false;
        matchManager.isPaused = false;
        countdownText = GameObject.Find("CountdownTimerText").GetComponent<TextMeshProUGUI>();
        countdownTimer = GameObject.Find("CountdownTimerCountdown").GetComponent<TextMeshProUGUI>();
        // Both countdown labels start hidden; UpdateCountdown shows them only while the state
        // holds a nonzero countdown.
        countdownText.gameObject.SetActive(false);
        countdownTimer.gameObject.SetActive(false);

        // Four entries each, one per slot index from 0 to 3.
        goldSkins = new Image[4];
        blueSkins = new Image[4];
        goldBackgrounds = new Image[4];
        blueBackgrounds = new Image[4];
        goldTeamBackgrounds = new Image[4];
        blueTeamBackgrounds = new Image[4];
        goldUnselected = new Image[4];
        blueUnselected = new Image[4];
        goldSelected = new Image[4];
        blueSelected = new Image[4];
        goldSelectedPlayerColor = new Image[4];
        blueSelectedPlayerColor = new Image[4];
        goldHover = new Image[4];
        blueHover = new Image[4];
        goldHoverPlayerColor = new Image[4];
        blueHoverPlayerColor = new Image[4];
        goldHoverNames = new TextMeshProUGUI[4];
        blueHoverNames = new TextMeshProUGUI[4];
        goldHoverTab1 = new Image[4];
        blueHoverTab1 = new Image[4];
        goldHoverTab2 = new Image[4];
        blueHoverTab2 = new Image[4];
        goldHoverTab3 = new Image[4];
        blueHoverTab3 = new Image[4];
        goldHoverTab4 = new Image[4];
        blueHoverTab4 = new Image[4];
        goldHoverTab5 = new Image[4];
        blueHoverTab5 = new Image[4];
        goldHoverTab6 = new Image[4];
        blueHoverTab6 = new Image[4];
        goldHoverTab7 = new Image[4];
        blueHoverTab7 = new Image[4];
        goldSelectTextGO = new GameObject[4];
        blueSelectTextGO = new GameObject[4];
        goldSelectedNames = new TextMeshProUGUI[4];
        blueSelectedNames = new TextMeshProUGUI[4];

        // Team.Red maps to the "GoldTeam" container throughout this class, and every other team
        // colour maps to "BlueTeam".
        goldContainer = GameObject.Find("GoldTeam");
        blueContainer = GameObject.Find("BlueTeam");
        InitImages(goldSkins, goldContainer, "Skin");
        InitImages(blueSkins, blueContainer, "Skin");

        InitImages(goldBackgrounds, goldContainer, "Background");
        InitImages(blueBackgrounds, blueContainer, "Background");

        InitImages(goldTeamBackgrounds, goldContainer, "TeamBackground");
        InitImages(blueTeamBackgrounds, blueContainer, "TeamBackground");

        InitImages(goldUnselected, goldContainer, "Unselected");
        InitImages(blueUnselected, blueContainer, "Unselected");

        InitImages(goldSelected, goldContainer, "Selected");
        InitImages(blueSelected, blueContainer, "Selected");

        InitImages(goldSelectedPlayerColor, goldContainer, "Selected/SelectedPlayerColor");
        InitImages(blueSelectedPlayerColor, blueContainer, "Selected/SelectedPlayerColor");

        InitImages(goldHover, goldContainer, "Hover/Main");
        InitImages(blueHover, blueContainer, "Hover/Main");

        InitImages(goldHoverTab1, goldContainer, "Hover/Tab1");
        InitImages(blueHoverTab1, blueContainer, "Hover/Tab1");

        InitImages(goldHoverTab2, goldContainer, "Hover/Tab2");
        InitImages(blueHoverTab2, blueContainer, "Hover/Tab2");

        InitImages(goldHoverTab3, goldContainer, "Hover/Tab3");
        InitImages(blueHoverTab3, blueContainer, "Hover/Tab3");

        InitImages(goldHoverTab4, goldContainer, "Hover/Tab4");
        InitImages(blueHoverTab4, blueContainer, "Hover/Tab4");

        InitImages(goldHoverTab5, goldContainer, "Hover/Tab5");
        InitImages(blueHoverTab5, blueContainer, "Hover/Tab5");

        InitImages(goldHoverTab6, goldContainer, "Hover/Tab6");
        InitImages(blueHoverTab6, blueContainer, "Hover/Tab6");

        InitImages(goldHoverTab7, goldContainer, "Hover/Tab7");
        InitImages(blueHoverTab7, blueContainer, "Hover/Tab7");

        InitImages(goldHoverPlayerColor, goldContainer, "Hover/PlayerColor");
        InitImages(blueHoverPlayerColor, blueContainer, "Hover/PlayerColor");

        // With "Hover" this resolves each card's Hover/Name label, and with "Selected" it resolves
        // Selected/Name.
        InitNameTags(goldHoverNames, goldContainer, "Hover");
        InitNameTags(blueHoverNames, blueContainer, "Hover");

        InitNameTags(goldSelectedNames, goldContainer, "Selected");
        InitNameTags(blueSelectedNames, blueContainer, "Selected");

        InitGameObjectContainers(goldSelectTextGO, goldContainer, "Hover/SelectContainer");
        InitGameObjectContainers(blueSelectTextGO, blueContainer, "Hover/SelectContainer");

        // Colour assignments and presentation orders start empty on every Start, so nothing is
        // carried over from an earlier run.
        playerColors = new Dictionary<Player.ID, Color>();
        availableColors = InitAvailableColors();

        bluePresentationOrder = new Dictionary<int, List<Player.ID>>();
        goldPresentationOrder = new Dictionary<int, List<Player.ID>>();
        InitPresentationOrder(bluePresentationOrder);
        InitPresentationOrder(goldPresentationOrder);
    }

    /// <summary>
    /// Asks for the Game controller scheme for the whole of this mode.
    /// </summary>
    public ControllerScheme GetControllerScheme()
    {
        return ControllerScheme.Game;
    }

    /// <summary>
    /// Creates an empty list under each of the four slot keys, so any index from
    /// GetSlotIndexForPlayer always finds an existing list.
    /// </summary>
    private void InitPresentationOrder(Dictionary<int, List<Player.ID>> order)
    {
        order[QueenIndex] = new List<Player.ID>();
        order[BandolierIndex] = new List<Player.ID>();
        order[SkullIndex] = new List<Player.ID>();
        order[StripesIndex] = new List<Player.ID>();
    }

    /// <summary>
    /// Channel values are written on a 0–255 scale and divided by 255 into Unity's 0–1 range; with
    /// eight entries, eight players can hold distinct colours at once.
    /// </summary>
    private List<Color> InitAvailableColors()
    {
        return new List<Color>() {
            new Color(255f/255f, 0f/255f, 30f/255f),
            new Color(34f/255f, 253f/255f, 221f/255f),
            new Color(129f/255f, 255f/255f, 2f/255f),
            new Color(255f/255f, 0f/255f, 171f/255f),
            new Color(118f/255f, 7f/255f, 255f/255f),
            new Color(255f/255f, 98f/255f, 1f/255f),
            new Color(255f/255f, 226f/255f, 3f/255f),
            new Color(81f/255f, 41f/255f, 11f/255f),
        };
    }

    /// <summary>
    /// Looks up the card child named after each role, then the given path under it, and stores that
    /// GameObject at the matching slot index.
    /// </summary>
    private void InitGameObjectContainers(GameObject[] containers, GameObject parent, string path)
    {
        containers[QueenIndex] = parent.transform.Find("Queen").Find(path).gameObject;
        containers[SkullIndex] = parent.transform.Find("Skull").Find(path).gameObject;
        containers[StripesIndex] = parent.transform.Find("Stripes").Find(path).gameObject;
        containers[BandolierIndex] = parent.transform.Find("Bandolier").Find(path).gameObject;
    }
    /// <summary>
    /// Enables each direct child of the container, and only its direct children; ReceiveGameState
    /// calls this once, after the first redraw, so the cards appear with their highlight state
    /// already set.
    /// </summary>
    private void ActivateCards(GameObject container)
    {
        for (int i = 0; i < container.transform.childCount; i++)
        {
            container.transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Resolves the "Name" label under the given child of each role card, for example
    /// Queen/Hover/Name for slot 0.
    /// </summary>
    private void InitNameTags(TextMeshProUGUI[] textGUIs, GameObject container, string nestedGOName)
    {
        textGUIs[QueenIndex] = container.transform.Find("Queen").Find(nestedGOName).Find("Name").GetComponent<TextMeshProUGUI>();
        textGUIs[SkullIndex] = container.transform.Find("Skull").Find(nestedGOName).Find("Name").GetComponent<TextMeshProUGUI>();
        textGUIs[StripesIndex] = container.transform.Find("Stripes").Find(nestedGOName).Find("Name").GetComponent<TextMeshProUGUI>();
        textGUIs[BandolierIndex] = container.transform.Find("Bandolier").Find(nestedGOName).Find("Name").GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Resolves the Image on the given child path of each role card, for example
    /// Bandolier/Hover/Tab3 stored at index 2.
    /// </summary>
    private void InitImages(Image[] skins, GameObject container, string nestedGOName)
    {
        skins[QueenIndex] = container.transform.Find("Queen").Find(nestedGOName).GetComponent<Image>();
        skins[SkullIndex] = container.transform.Find("Skull").Find(nestedGOName).GetComponent<Image>();
        skins[StripesIndex] = container.transform.Find("Stripes").Find(nestedGOName).GetComponent<Image>();
        skins[BandolierIndex] = container.transform.Find("Bandolier").Find(nestedGOName).GetComponent<Image>();
    }

    /// <summary>
    /// The order of steps matters. Clearing first means only cards with a present player are lit
    /// afterwards. Reconciling before highlighting lets HighlighSelection read positions that match
    /// the current skins. Seeding comes after the first highlight pass. Cards and colours come from
    /// currentGameState, while the countdown comes from newGameState.
    /// </summary>
    public void ReceiveGameState(GameManager gameManager, MatchManager matchManager, GameLogic.GameState currentGameState, GameLogic.GameState newGameState)
    {
        ClearSelections(Team.Red);
        ClearSelections(Team.Blue);

        // On the first call the lists are still empty, so HighlighSelection finds no position and
        // every unready player in a slot falls back to position 0, the main hover panel.
        if (loadedInitialPlayerPresentationOrder)
        {
            RemoveDroppedPlayersFromPresentationOrder(currentGameState, Team.Red);
            RemoveDroppedPlayersFromPresentationOrder(currentGameState, Team.Blue);
            AdjustSlotOrdering(currentGameState);
        }
        for (int i = 0; i < currentGameState.playerCount; i++)
        {
            Player p = currentGameState.players[i];
            if (!p.isSpectator)
            {
                HighlighSelection(currentGameState, p);
            }
        }
        // A state with zero players leaves the flag false, so the next state that holds players is
        // the one that seeds the orders.
        if (currentGameState.playerCount > 0 && !loadedInitialPlayerPresentationOrder)
        {
            SaveInitialSlotOrdering(currentGameState);
            loadedInitialPlayerPresentationOrder = true;
        }

        // A countdown of 0 hides the labels; any other value is shown as text.
        UpdateCountdown(newGameState);
        if (!loaded)
        {
            ActivateCards(goldContainer);
            ActivateCards(blueContainer);
            loaded = true;
        }
    }

    /// <summary>
    /// Does no per-frame work; the display changes only when a game state arrives.
    /// </summary>
    public void Update(float dT)
    {
    }

    /// <summary>
    /// For example, a startGameCountdown of 3 shows both labels with the timer reading "3", and a
    /// value of 0 hides both.
    /// </summary>
    private void UpdateCountdown(GameLogic.GameState gameState)
    {
        if (gameState.startGameCountdown == 0)
        {
            countdownText.gameObject.SetActive(false);
            countdownTimer.gameObject.SetActive(false);
        }
        else
        {
            countdownText.gameObject.SetActive(true);
            countdownTimer.gameObject.SetActive(true);
            countdownTimer.text = gameState.startGameCountdown.ToString();
        }
    }
    /// <summary>
    /// Appends each non-spectator to the list for its team and skin slot, following the order of
    /// the players array; Red players go into goldPresentationOrder.
    /// </summary>
    private void SaveInitialSlotOrdering(GameLogic.GameState currentGameState)
    {
        for (int i = 0; i < currentGameState.playerCount; i++)
        {
            Player p = currentGameState.players[i];
            if (!p.isSpectator)
            {
                var order = (p.team == Team.Red) ? goldPresentationOrder : bluePresentationOrder;
                order[GetSlotIndexForPlayer(p)].Add(p.id);
            }
        }
    }

    /// <summary>
    /// Drops every listed ID that no longer appears anywhere in the state's players array and puts
    /// its colour back into the pool. Only presence is checked, so team changes are left to
    /// AdjustSlotOrdering.
    /// </summary>
    private void RemoveDroppedPlayersFromPresentationOrder(GameLogic.GameState currentGameState, Team.Color team)
    {
        var ordering = (team == Team.Red) ? goldPresentationOrder : bluePresentationOrder;
        foreach (var slot in ordering)
        {
            var found = false;
            // Walks each list from the back, so RemoveAt(i) only shifts entries that have already
            // been checked.
            for (int i = slot.Value.Count - 1; i >= 0; i--)
            {
                found = false;
                var playerID = slot.Value[i];
                for (int j = 0; j < currentGameState.playerCount; j++)
                {
                    if (currentGameState.players[j].id == playerID)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // Reads the colour before removing the entry, so the pool gets back exactly
                    // the colour this player held.
                    var color = playerColors[playerID];
                    availableColors.Add(color);
                    playerColors.Remove(playerID);
                    slot.Value.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Moves each non-spectator whose ID is not in the list for its current team and skin. The
    /// first occurrence is removed from the gold orders, or from the blue orders if none is found
    /// there, and the ID is appended to the new slot. For example, a gold player switching from
    /// Skull to Stripes, where the Stripes list is [A], ends up in [A, P] and is shown on tab 1. A
    /// newly joined player is simply appended.
    /// </summary>
    private void AdjustSlotOrdering(GameLogic.GameState currentGameState)
    {
        for (int i = 0; i < currentGameState.playerCount; i++)
        {
            Player p = currentGameState.players[i];
            if (!p.isSpectator)
            {
                var order = (p.team == Team.Red) ? goldPresentationOrder : bluePresentationOrder;
                var slot = order[GetSlotIndexForPlayer(p)];
                var alreadyInCorrectPlace = false;
                for (int j = 0; j < slot.Count; j++)
                {
                    if (slot[j] == p.id)
                    {
                        alreadyInCorrectPlace = true;
                        break;
                    }
                }
                if (!alreadyInCorrectPlace)
                {
                    var wasFound = false;
                    // remove it from both orders
                    foreach (var role in goldPresentationOrder)
                    {
                        for (int j = 0; j < role.Value.Count; j++)
                        {
                            if (role.Value[j] == p.id)
                            {
                                role.Value.RemoveAt(j);
                                wasFound = true;
                                break;
                            }
                        }
                        // Stops after the first match, so one call removes the ID from at most one
                        // list.
                        if (wasFound)
                        {
                            break;
                        }
                    }
                    if (!wasFound)
                    {
                        foreach (var role in bluePresentationOrder)
                        {
                            for (int j = 0; j < role.Value.Count; j++)
                            {
                                if (role.Value[j] == p.id)
                                {
                                    role.Value.RemoveAt(j);
                                    wasFound = true;
                                    break;
                                }
                            }
                            if (wasFound)
                            {
                                break;
                            }
                        }
                    }
                    // add the player to the correct order
                    slot.Add(p.id);
                }
            }
        }
    }

    /// <summary>
    /// Handles no local commands; every display change comes from ReceiveGameState.
    /// </summary>
    public void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID)
    {
    }

    /// <summary>
    /// Resets all four cards of a team to the idle look: the skin mirrored to negative x scale, the
    /// unselected frame shown, and every selected, hover, tab, name, colour and background element
    /// hidden.
    /// </summary>
    private void ClearSelections(Team.Color teamColor)
    {
        Image[] skins;
        Image[] selected;
        Image[] hover;
        Image[] unselected;
        Image[] backgrounds;
        Image[] selectedPlayerColor;
        Image[] hoverPlayerColor;
        Image[] teamBackground;
        Image[] hoverTab1;
        Image[] hoverTab2;
        Image[] hoverTab3;
        Image[] hoverTab4;
        Image[] hoverTab5;
        Image[] hoverTab6;
        Image[] hoverTab7;
        TextMeshProUGUI[] hoverNames;
        TextMeshProUGUI[] selectedNames;
        GameObject[] selectTextGO;
        if (teamColor == Team.Red)
        {
            skins = goldSkins;
            selected = goldSelected;
            hover = goldHover;
            unselected = goldUnselected;
            backgrounds = goldBackgrounds;
            selectedPlayerColor = goldSelectedPlayerColor;
            hoverPlayerColor = goldHoverPlayerColor;
            teamBackground = goldTeamBackgrounds;
            hoverTab1 = goldHoverTab1;
            hoverTab2 = goldHoverTab2;
            hoverTab3 = goldHoverTab3;
            hoverTab4 = goldHoverTab4;
            hoverTab5 = goldHoverTab5;
            hoverTab6 = goldHoverTab6;
            hoverTab7 = goldHoverTab7;
            hoverNames = goldHoverNames;
            selectedNames = goldSelectedNames;
            selectTextGO = goldSelectTextGO;
        }
        else
        {
            skins = blueSkins;
            selected = blueSelected;
            hover = blueHover;
            unselected = blueUnselected;
            backgrounds = blueBackgrounds;
            selectedPlayerColor = blueSelectedPlayerColor;
            hoverPlayerColor = blueHoverPlayerColor;
            teamBackground = blueTeamBackgrounds;
            hoverTab1 = blueHoverTab1;
            hoverTab2 = blueHoverTab2;
            hoverTab3 = blueHoverTab3;
            hoverTab4 = blueHoverTab4;
            hoverTab5 = blueHoverTab5;
            hoverTab6 = blueHoverTab6;
            hoverTab7 = blueHoverTab7;
            hoverNames = blueHoverNames;
            selectedNames = blueSelectedNames;
            selectTextGO = blueSelectTextGO;
        }
        // Runs over all four slots, because every per-card array has length 4.
        for (int i = 0; i < selected.Length; i++)
        {
            AssignSpriteFacingDirection(skins[i], false);
            selected[i].gameObject.SetActive(false);
            hover[i].gameObject.SetActive(false);
            backgrounds[i].gameObject.SetActive(false);
            unselected[i].gameObject.SetActive(true);
            selectedPlayerColor[i].gameObject.SetActive(false);
            hoverPlayerColor[i].gameObject.SetActive(false);
            teamBackground[i].gameObject.SetActive(false);
            hoverTab1[i].gameObject.SetActive(false);
            hoverTab2[i].gameObject.SetActive(false);
            hoverTab3[i].gameObject.SetActive(false);
            hoverTab4[i].gameObject.SetActive(false);
            hoverTab5[i].gameObject.SetActive(false);
            hoverTab6[i].gameObject.SetActive(false);
            hoverTab7[i].gameObject.SetActive(false);
            hoverNames[i].gameObject.SetActive(false);
            selectedNames[i].gameObject.SetActive(false);
            selectTextGO[i].SetActive(false);
        }
    }

    /// <summary>
    /// Draws one player's card. The colour is fetched or assigned first, even for a ready player. A
    /// ready player gets the selected frame, name, colour swatch and team background, with the skin
    /// facing forward. An unready player's position in the slot's list picks the panel: with [A, B,
    /// C], A gets the main hover panel with its nickname and C gets hoverTab2 in C's colour.
    /// </summary>
    private void HighlighSelection(GameLogic.GameState gameState, Player player)
    {
        Image[] selected;
        Image[] unselected;
        Image[] hover;
        Image[] background;
        Image[] skins;
        TextMeshProUGUI[] hoverNames;
        TextMeshProUGUI[] selectedNames;
        Image[] selectedPlayerColor;
        Image[] hoverPlayerColor;
        Image[] teamBackground;
        Image[] hoverTab1, hoverTab2, hoverTab3, hoverTab4, hoverTab5, hoverTab6, hoverTab7;
        GameObject[] selectTextGO;
        var color = GetPlayerColor(gameState, player);
        var team = (player.team == Team.Red) ? goldPresentationOrder : bluePresentationOrder;
        var order = team[GetSlotIndexForPlayer(player)];
        if (player.team == Team.Red)
        {
            selected = goldSelected;
            unselected = goldUnselected;
            hover = goldHover;
            background = goldBackgrounds;
            skins = goldSkins;
            hoverNames = goldHoverNames;
            selectedNames = goldSelectedNames;
            selectedPlayerColor = goldSelectedPlayerColor;
            hoverPlayerColor = goldHoverPlayerColor;
            teamBackground = goldTeamBackgrounds;
            hoverTab1 = goldHoverTab1;
            hoverTab2 = goldHoverTab2;
            hoverTab3 = goldHoverTab3;
            hoverTab4 = goldHoverTab4;
            hoverTab5 = goldHoverTab5;
            hoverTab6 = goldHoverTab6;
            hoverTab7 = goldHoverTab7;
            selectTextGO = goldSelectTextGO;
        }
        else
        {
            selected = blueSelected;
            unselected = blueUnselected;
            hover = blueHover;
            background = blueBackgrounds;
            skins = blueSkins;
            hoverNames = blueHoverNames;
            selectedNames = blueSelectedNames;
            selectedPlayerColor = blueSelectedPlayerColor;
            hoverPlayerColor = blueHoverPlayerColor;
            teamBackground = blueTeamBackgrounds;
            hoverTab1 = blueHoverTab1;
            hoverTab2 = blueHoverTab2;
            hoverTab3 = blueHoverTab3;
            hoverTab4 = blueHoverTab4;
            hoverTab5 = blueHoverTab5;
            hoverTab6 = blueHoverTab6;
            hoverTab7 = blueHoverTab7;
            selectTextGO = blueSelectTextGO;
        }
        var slot = GetSlotIndexForPlayer(player);
        var bg = skins[slot];
        if (player.ready)
        {
            selected[slot].gameObject.SetActive(true);
            unselected[slot].gameObject.SetActive(false);
            hover[slot].gameObject.SetActive(false);
            AssignSpriteFacingDirection(bg, true);

            selectedNames[slot].gameObject.SetActive(true);
            selectedNames[slot].text = player.displayNickname;
            hoverNames[slot].gameObject.SetActive(false);

            selectedPlayerColor[slot].gameObject.SetActive(true);
            hoverPlayerColor[slot].gameObject.SetActive(false);
            teamBackground[slot].gameObject.SetActive(true);

            hoverTab1[slot].gameObject.SetActive(false);
            hoverTab2[slot].gameObject.SetActive(false);
            hoverTab3[slot].gameObject.SetActive(false);

            selectedPlayerColor[slot].color = color;
            selectTextGO[slot].SetActive(false);
        }
        else
        {
            selected[slot].gameObject.SetActive(false);
            unselected[slot].gameObject.SetActive(false);
            AssignSpriteFacingDirection(bg, false);

            selectedNames[slot].gameObject.SetActive(false);
            selectedPlayerColor[slot].gameObject.SetActive(false);
            teamBackground[slot].gameObject.SetActive(false);
            teamBackground[slot].gameObject.SetActive(true);
            selectTextGO[slot].SetActive(true);

            // Stays 0 when the ID is not in the list, as happens on the first call before the
            // orders are seeded.
            var playerIndex = 0;
            for (int i = 0; i < order.Count; i++)
            {
                var id = order[i];
                if (player.id == id)
                {
                    playerIndex = i;
                    break;
                }
            }
            // A position above 7 matches no case, so that player gets neither the hover panel nor
            // a tab.
            switch (playerIndex)
            {
                case 0:
                    hover[slot].gameObject.SetActive(true);
                    hoverNames[slot].gameObject.SetActive(true);
                    hoverNames[slot].text = player.displayNickname;
                    hoverPlayerColor[slot].gameObject.SetActive(true);
                    hoverPlayerColor[slot].color = color;
                    break;
                case 1:
                    AssignTab(hoverTab1, slot, player, color);
                    break;
                case 2:
                    AssignTab(hoverTab2, slot, player, color);
                    break;
                case 3:
                    AssignTab(hoverTab3, slot, player, color);
                    break;
                case 4:
                    AssignTab(hoverTab4, slot, player, color);
                    break;
                case 5:
                    AssignTab(hoverTab5, slot, player, color);
                    break;
                case 6:
                    AssignTab(hoverTab6, slot, player, color);
                    break;
                case 7:
                    AssignTab(hoverTab7, slot, player, color);
                    break;
            }
        }

        // Applies whether or not the player is ready: the card background is hidden when
        // player.IsQueen is true and shown otherwise.
        if (player.IsQueen)
        {
            background[slot].gameObject.SetActive(false);
        }
        else
        {
            background[slot].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Keeps the size of the x scale and sets only its sign, positive when selected and negative
    /// otherwise, which mirrors the sprite; for example x = -1.2 becomes 1.2 when selected. Y and z
    /// are left unchanged, and repeated calls give the same result.
    /// </summary>
    private void AssignSpriteFacingDirection(Image skin, bool selected)
    {
        var width = Mathf.Abs(skin.transform.localScale.x);
        if (selected)
        {
            skin.transform.localScale = new Vector3(width, skin.transform.localScale.y, skin.transform.localScale.z);
        }
        else
        {
            skin.transform.localScale = new Vector3(-width, skin.transform.localScale.y, skin.transform.localScale.z);
        }
    }

    /// <summary>
    /// Turns on and tints the tab only if it is not already active (Image.IsActive checks active
    /// and enabled), and returns whether it did so.
    /// </summary>
    private bool AssignTab(Image[] tabSet, int index, Player player, Color playerColor)
    {
        bool found = false;
        if (!tabSet[index].IsActive())
        {
            var tab = tabSet[index];
            tab.gameObject.SetActive(true);
            tab.color = playerColor;
            found = true;
        }
        return found;
    }

    /// <summary>
    /// Maps skin to slot: Skull to 1, Bandolier to 2, Stripes to 3, and every other skin value to
    /// QueenIndex 0.
    /// </summary>
    private int GetSlotIndexForPlayer(Player player)
    {
        switch (player.entitySkin)
        {
            case GameLogic.Entity.EntitySkin.Bandolier: return BandolierIndex;
            case GameLogic.Entity.EntitySkin.Skull: return SkullIndex;
            case GameLogic.Entity.EntitySkin.Stripes: return StripesIndex;
        }

        return QueenIndex;
    }

    /// <summary>
    /// A player who already holds a colour keeps it. Otherwise the front colour of the pool is
    /// taken and recorded against the player's ID.
    /// </summary>
    private Color GetPlayerColor(GameLogic.GameState gameState, Player player)
    {
        if (!playerColors.ContainsKey(player.id))
        {
            // If there are no available colors, clear out players that are not in the game
            if (availableColors.Count == 0)
            {
                // Iterates over a copy of the keys, because removing from a dictionary while
                // enumerating its own Keys throws InvalidOperationException.
                foreach (var playerId in new List<Player.ID>(playerColors.Keys))
                {
                    var found = false;
                    for (int i = 0; i < gameState.playerCount; i++)
                    {
                        if (gameState.players[i].id == playerId)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        var color = playerColors[playerId];
                        availableColors.Add(color);
                        playerColors.Remove(playerId);
                    }
                }
            }
            // Takes from the front, and returned colours are appended at the back.
            var currentColor = availableColors[0];
            availableColors.RemoveAt(0);
            playerColors[player.id] = currentColor;
            return currentColor;
        }
        else
        {
            return playerColors[player.id];
        }
    }
    /// <summary>
    /// Releases nothing, because every UI object this mode uses is found in the scene rather than
    /// created by it.
    /// </summary>
    public void OnDestroy()
    {

    }
}
