/*
 * Drives the post-match results screen. Start finds the scene's UI objects, loads the stats-row
 * prefab and subscribes to client and party events. ReceiveGameState is then called with each new
 * game state. The first state that arrives with post-match stats wires the rematch or ready
 * buttons, builds a row per player, highlights the best stats and shows the winner. Later states
 * update the countdown and mark rows ready, dropped or backfilled by matching player ids. Votes go
 * out as reliable network commands and, for remote parties, to party members. OnDestroy removes
 * every handler Start added.
 */
using DG.Tweening;
using GameLogic;
using GameLogic.ServerCommands;
using GameLogic.Stats;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Extensions;
using Rewired;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PostMatchGameMode : IMatchGameMode
{
  /// <summary>
  /// Rows for the red team go under goldTeamContainer and all others under blueTeamContainer;
  /// playerTeamContainer holds only the ranked team panel.
  /// </summary>
  private GameObject blueTeamContainer;
  private GameObject goldTeamContainer;
  private GameObject playerTeamContainer; // we use this in ranked or tour to show player stats

  private GameObject playerStatsPrefab;
  private GameManager gameManager;
  /// <summary>
  /// Once true, ReceiveGameState stops building the screen and only updates rows, countdown and
  /// outro.
  /// </summary>
  private bool displayedStats = false;
  private TeamScoreUI teamScoreUI;
  private DropShadowText winnerText;
  private DropShadowText countdownText;
  private DropShadowText newGameInText;
  private MatchManager _matchManager;


  /// <summary>
  /// Active rows are matched to players in each new state by playerId. Inactive rows are bots or
  /// dropped players, and a joining player of the same team can take them over. Rank-up rows feed
  /// the ranked team panel.
  /// </summary>
  private List<PlayerStatsUI> activePlayerStatsUI;
  private List<PlayerStatsUI> inactivePlayerStatsUI;
  private List<PlayerStatsUI> rankUpPlayerStatsUI;

  private bool outroPlaying = false;
  /// <summary>
  /// Set by SelectRematch; LocalLeaderCommandValid returns false once a vote has been sent.
  /// </summary>
  private bool submitted = false;
  /// <summary>
  /// Keeps button listeners from being added again when ReceiveGameState runs before stats arrive.
  /// </summary>
  private bool controlsWired = false;

  private bool cancelHeld = false;
  private float timeHeld = 0f;

  bool isCustom = false;

  private float holdTimer = 3.0f;

  private BradeVik.KillerQueenX.MatchClient matchClient;
  /// <summary>
  /// Must run before ReceiveGameState, because the row lists and UI references it creates are used
  /// there.
  /// </summary>
  public void Start(MatchManager matchManager)
  {
    _matchManager = matchManager;
    matchManager.isPaused = false;
    submitted = false;
    this.matchClient = matchManager.currentClient;
    this.matchClient.OnPostMatchCommmunicationRecieved += HandlePostMatchCommunication;

    gameManager = GameManager.GMInstance;
    blueTeamContainer = GameObject.Find("BlueTeam");
    goldTeamContainer = GameObject.Find("GoldTeam");
    playerTeamContainer = GameObject.Find("RankedTeam");
    // Without the post-match scene's screen the results are not shown.
    teamScoreUI = GameObject.Find("PostMatch")?.GetComponent<TeamScoreUI>();
    if (teamScoreUI != null) teamScoreUI.cancelContainer.OnCancelButtonHeld += Cancel;

    winnerText = GameObject.Find("WinnerText")?.GetComponent<DropShadowText>();
    countdownText = GameObject.Find("NextGameInCountdownText")?.GetComponent<DropShadowText>();
    newGameInText = GameObject.Find("NextGameInText")?.GetComponent<DropShadowText>();
    // Loaded once here and instantiated for every row by AddPlayerStats and AddPlayerTeamStats.
    playerStatsPrefab = gameManager.assetSystem.LoadAsset<GameObject>("PlayerStats", "Assets/Prefabs/UI/PostMatch/PlayerStats.prefab");


    activePlayerStatsUI = new List<PlayerStatsUI>();
    inactivePlayerStatsUI = new List<PlayerStatsUI>();
    rankUpPlayerStatsUI = new List<PlayerStatsUI>();
    gameManager.inGameplay = false;

    gameManager.partyManager.OnRematchSelectionReceived += OnRematchSelectionReceived;
    gameManager.partyManager.OnReturnToMainMenu += PartyReturnToMainMenu;
  }

  /// <summary>
  /// A vote relayed from the party is sent with notifyParty false, so it is not echoed back to the
  /// party.
  /// </summary>
  private void OnRematchSelectionReceived(bool wantsRematch)
  {
    SelectRematch(wantsRematch, false);
  }

  private void PartyReturnToMainMenu()
  {
    GameManager.GMInstance.SetClientError(GameManager.ClientError.PartyLeaderReturnedToMainMenu);
    GameManager.GMInstance.Quit();
  }

  /// <summary>
  /// Every active row whose actorNr and inputID both match dances. This tells apart several local
  /// players who share one actor.
  /// </summary>
  public void HandlePostMatchCommunication(int inputID, int actorNr)
  {
    for (int i = 0; i < activePlayerStatsUI.Count; ++i)
    {
      if (activePlayerStatsUI[i].actorNr == actorNr && activePlayerStatsUI[i].inputID == inputID)
        activePlayerStatsUI[i].Dance();
    }
  }

  public ControllerScheme GetControllerScheme()
  {
    return ControllerScheme.UI;
  }

  /// <summary>
  /// Runs on each state change. It does the one-time setup until displayedStats is set, and the
  /// per-state row updates after that.
  /// </summary>
  public void ReceiveGameState(GameManager gameManager, MatchManager matchManager, GameState currentGameState, GameState newGameState)
  {
    // Set before the null check, so DropBots sees the match type even when the results screen is
    // absent.
    isCustom = newGameState.IsLobbyMatch();
    if (teamScoreUI == null) return;

    if (displayedStats)
    {

      // A positive countdown is shown as a number. At zero the outro starts once, and the text
      // switches to a connecting message.
      if (newGameState.startGameCountdown > 0)
      {
        countdownText.SetText(newGameState.startGameCountdown.ToString());
      }
      else
      {
        if (!teamScoreUI.outroPlaying)
          teamScoreUI.Outro();
        newGameInText.SetText("connecting to players...");
      }

      teamScoreUI.playerCountAtStart = matchManager.currentClient.clientState.playersAtPostMatchStart;
      teamScoreUI.rematchScore = matchManager.currentClient.clientState.rematchCount;
      teamScoreUI.shuffleScore = matchManager.currentClient.clientState.shuffleCount;
      //check each player with a player state
      bool allplayersReady = true;
      // Walks the list backwards because rows are removed with RemoveAt inside the loop; walking
      // forwards would skip the row after each removal.
      for (int i = activePlayerStatsUI.Count - 1; i >= 0; --i)
      {
        PlayerStatsUI activeStat = activePlayerStatsUI[i];

        //we store playerId for original player stats and player Ids for new game state
        //if they match then we can find the new player stats and update it

        GameLogic.Player newpPlayer = null;
        // Linear search of the new state for the row's playerId; newpPlayer stays null if the
        // player is gone.
        for (int j = 0; j < newGameState.playerCount; ++j)
        {
          GameLogic.Player player1 = newGameState.players[j];

          if (player1.playerId == activeStat.playerId)
          {
            newpPlayer = player1;
            break;
          }
        }

        //if it's a bot (actor 0) then skip
        if (activeStat.actorNr == 0)
        {
          // A bot row leaves the active list on the first update pass. On that pass it also holds
          // allplayersReady false, which stops the early outro.
          inactivePlayerStatsUI.Add(activeStat);
          activePlayerStatsUI.RemoveAt(i);
          allplayersReady = false;
          continue;
        }
        else if (newpPlayer == null)
        {
          // In ranked matches a missing player keeps the row active and unmarked; in other match types
          // the row is marked dropped and becomes a backfill slot.
          if (newGameState.matchType != MatchType.Ranked)
          {
            allplayersReady = false;
            activeStat.MarkDropped();
            inactivePlayerStatsUI.Add(activeStat);
            activePlayerStatsUI.RemoveAt(i);
          }
          continue;
        }
        else if (newpPlayer.ready)
        {
          // A ready player's row shows whether that player voted for a rematch.
          activeStat.MarkReady(newpPlayer.wantsRematch);
        }
        else if (!newpPlayer.ready)
        {
          allplayersReady = false;
        }

      }

      // The outro starts early only when all eight seats are filled, every remaining row is ready,
      // and the match is not ranked.
      if (allplayersReady && !teamScoreUI.outroPlaying && newGameState.playerCount == 8 && newGameState.matchType != MatchType.Ranked)
      {
        teamScoreUI.Outro();
      }

      // Second pass: any player in the new state who has no active row takes over an inactive row
      // of the same team. For example, a gold player drops and their row moves to inactive, then a
      // new gold player appears; that row is backfilled with the newcomer and becomes active
      // again. If no inactive row of that team exists, the player gets no row.
      for (int p = 0; p < newGameState.playerCount; ++p)
      {
        GameLogic.Player newPlayer = newGameState.players[p];
        bool playerFound = false;
        for (int a = 0; a < activePlayerStatsUI.Count; ++a)
        {
          PlayerStatsUI activeStat = activePlayerStatsUI[a];

          if (newPlayer.playerId == activeStat.playerId)
          {
            playerFound = true;
            break;
          }
        }

        if (playerFound == false)
        {
          // lets try finding someone we might want to backfill with by team color
          for (int j = inactivePlayerStatsUI.Count - 1; j >= 0; --j)
          {
            PlayerStatsUI inactiveStat = inactivePlayerStatsUI[j];

            if (inactiveStat.teamColor == newPlayer.team)
            {
              this.inactivePlayerStatsUI.RemoveAt(j);
              this.activePlayerStatsUI.Add(inactiveStat);
              inactiveStat.MarkBackfilled(newPlayer);
              break;
            }
          }

        }

      }
    }
    else
    {
      // Controls are wired only once; controlsWired keeps the listeners below from being added
      // again while the tracker is still empty.
      if (!teamScoreUI.inited)
      {
        // Only the party leader gets vote buttons; other clients have both option groups hidden
        // and are shown a not-leader state.
        if (!controlsWired && GameManager.GMInstance.currentClient.IsPartyLeader())
        {
          switch (newGameState.matchType)
          {
            // Ranked matches show no rematch or ready buttons.
            case MatchType.Ranked:
              teamScoreUI.rematchOptions.gameObject.SetActive(false);
              teamScoreUI.readyOptions.gameObject.SetActive(false);

              break;
            case MatchType.Local:
            case MatchType.Custom:
              teamScoreUI.rematchOptions.gameObject.SetActive(false);
              teamScoreUI.readyOptions.gameObject.SetActive(true);
              teamScoreUI.readySelectableKeyboard.onClick.AddListener(() =>
              {
                // Ready in local and custom matches is sent as a vote with no rematch.
                SelectRematch(false);
                teamScoreUI.ToggleReady();
              });

              teamScoreUI.readySelectableController.onClick.AddListener(() =>
              {
                SelectRematch(false);
                teamScoreUI.ToggleReady();
              });

              break;
            default:
              // In other match types, Rematch sends wantsRematch true and Shuffle sends false. The
              // keyboard and controller buttons are wired the same way.
              teamScoreUI.rematchOptions.gameObject.SetActive(true);
              teamScoreUI.readyOptions.gameObject.SetActive(false);
              teamScoreUI.shuffleSelectableController.onClick.AddListener(() =>
              {
                SelectRematch(false);
                teamScoreUI.ToggleWantsShuffle();
              });

              teamScoreUI.rematchSelectableController.onClick.AddListener(() =>
              {
                SelectRematch(true);
                teamScoreUI.ToggleWantsRematch();
              });

              teamScoreUI.shuffleSelectableKeyboard.onClick.AddListener(() =>
              {
                SelectRematch(false);
                teamScoreUI.ToggleWantsShuffle();
              });

              teamScoreUI.rematchSelectableKeyboard.onClick.AddListener(() =>
              {
                SelectRematch(true);
                teamScoreUI.ToggleWantsRematch();
              });
              break;
          }
          // Sets the button prompts from the last controller player 0 used.
          teamScoreUI.UpdateControllerType(null, ReInput.players.GetPlayer(0).controllers.GetLastActiveController());
        }
        else if (!controlsWired)
        {
          teamScoreUI.rematchOptions.gameObject.SetActive(false);
          teamScoreUI.readyOptions.gameObject.SetActive(false);
          teamScoreUI.ToggleNotPartyLeader();
        }
        controlsWired = true;

        // If the stats are missing or empty, nothing is shown and the setup is retried on the next
        // state. controlsWired has already stopped the listeners being added twice.
        Tracker postMatchStats = matchManager.currentClient.clientState.postMatchStats;
        if (postMatchStats != null && postMatchStats.playerMatchStats.Count > 0)
        {
          // The screen is given the profile whose playerId matches the local platform account.
          teamScoreUI.Init(newGameState, postMatchStats,
          postMatchStats.profiles.Find(x => GameManager.GMInstance.platformClient.GetAccount().playerId == x.playerId), this);
          // At most eight rows are built, in the order of playerMatchStats.
          for (int i = 0; i < postMatchStats.playerMatchStats.Count && i < 8; ++i)
          {
            PlayerMatchStats statData = postMatchStats.playerMatchStats[i];

            GameLogic.Profile profile = postMatchStats.profiles.Find(x => statData.externalPlayerId == x.playerId);
            // The red team counts as the winner only with a strictly higher score; a tie passes
            // the blue team.
            PlayerStatsUI playerStatsUI =
            AddPlayerStats(newGameState, statData, profile, postMatchStats.redTeamScore > postMatchStats.blueTeamScore ? newGameState.redTeam : newGameState.blueTeam, postMatchStats.matchType == MatchType.Ranked);

            activePlayerStatsUI.Add(playerStatsUI);
          }

          if (postMatchStats.matchType == MatchType.Ranked)
          {
            // Finds the local account's own stats. The ranked panel then gets a row for each stats
            // entry on that team, and the rank-up sequence plays over those rows.
            PlayerMatchStats playerStats = postMatchStats.playerMatchStats.Find(x => GameManager.GMInstance.platformClient.GetAccount().playerId == x.externalPlayerId);
            teamScoreUI.SetPlayerTeam(playerStats.team);
            for (int i = 0; i < postMatchStats.playerMatchStats.Count; ++i)
            {
              if (postMatchStats.playerMatchStats[i].team == playerStats.team)
              {
                PlayerMatchStats statData = postMatchStats.playerMatchStats[i];

                GameLogic.Profile profile = postMatchStats.profiles.Find(x => statData.externalPlayerId == x.playerId);
                PlayerStatsUI playerStatsUI =
                AddPlayerTeamStats(newGameState, statData, profile, postMatchStats.redTeamScore > postMatchStats.blueTeamScore ? newGameState.redTeam : newGameState.blueTeam);
                rankUpPlayerStatsUI.Add(playerStatsUI);
              }
            }

            teamScoreUI.PlayRankUpSequence(rankUpPlayerStatsUI);
          }

          // Rows already marked dropped play the Drop animation; all others play Intro.
          for (int i = 0; i < activePlayerStatsUI.Count; ++i)
          {
            if (activePlayerStatsUI[i].dropped)
            {
              activePlayerStatsUI[i].animator.SetTrigger("Drop");
            }
            else
            {
              activePlayerStatsUI[i].animator.SetTrigger("Intro");
            }
          }

          HighlightBestStats(activePlayerStatsUI);
          teamScoreUI.UpdateScore(postMatchStats);
          UpdateWinnerText(newGameState, postMatchStats);

          // The stats are cleared from the client state once shown, and their profiles are written
          // into the profile cache.
          matchManager.currentClient.clientState.postMatchStats = null;
          this.gameManager.profileCache.UpdateFromPostMatch(postMatchStats.profiles);
          displayedStats = true;
        }
      }
    }
  }

  /// <summary>
  /// The winner is red when its score is strictly higher, otherwise blue. The red team is shown as
  /// gold, matching the gold container used for red rows.
  /// </summary>
  private void UpdateWinnerText(GameLogic.GameState gameState, GameLogic.Stats.Tracker tracker)
  {
    Team team = null;
    if (tracker.redTeamScore > tracker.blueTeamScore)
    {
      team = gameState.redTeam;
    }
    else
    {
      team = gameState.blueTeam;
    }

    string text;
    Color topColor;
    Color shadowColor;
    if (team.color == Team.Red)
    {
      text = "Gold Wins";
      topColor = BradeVik.KillerQueenX.ColorUtility.goldWinsTopText;
      shadowColor = BradeVik.KillerQueenX.ColorUtility.goldWinsShadowText;
    }
    else
    {
      text = "Blue Wins";
      topColor = BradeVik.KillerQueenX.ColorUtility.blueWinsTopText;
      shadowColor = BradeVik.KillerQueenX.ColorUtility.blueWinsShadowText;
    }

    winnerText.SetText(text);
    winnerText.SetTopColor(topColor);
    winnerText.SetShadowColor(shadowColor);
  }

  /// <summary>
  /// Takes two passes: the first finds the highest berries, kills and snails and the lowest deaths,
  /// and the second collects every row equal to those values, so ties are all highlighted. For
  /// example, berries of 3, 5, 5 and 0 give a maximum of 5 and two highlighted rows. Berries, kills
  /// and snails are highlighted only when their maximum is above zero. The fewest-deaths rows are
  /// always highlighted.
  /// </summary>
  private void HighlightBestStats(List<PlayerStatsUI> playerStats)
  {
    List<PlayerStatsUI> berries = new List<PlayerStatsUI>();
    List<PlayerStatsUI> kills = new List<PlayerStatsUI>();
    List<PlayerStatsUI> snails = new List<PlayerStatsUI>();
    List<PlayerStatsUI> deaths = new List<PlayerStatsUI>();

    float maxBerryCount = 0;
    float maxKillCount = 0;
    float maxSnailCount = 0;
    float minDeathCount = 10000;

    // first pass, find highest stats
    for (int i = 0; i < playerStats.Count; ++i)
    {
      PlayerStatsUI playerStat = playerStats.ElementAt(i);

      if (playerStat.berriesCount >= maxBerryCount)
      {
        maxBerryCount = playerStat.berriesCount;
      }

      if (playerStat.killsCount >= maxKillCount)
      {
        maxKillCount = playerStat.killsCount;
      }

      if (playerStat.snailCount >= maxSnailCount)
      {
        maxSnailCount = playerStat.snailCount;
      }

      if (playerStat.deathsCount <= minDeathCount)
      {
        minDeathCount = playerStat.deathsCount;
      }
    }

    // second pass, fetch all matches of those stats
    for (int i = 0; i < playerStats.Count; ++i)
    {
      PlayerStatsUI playerStat = playerStats.ElementAt(i);

      if (playerStat.berriesCount >= maxBerryCount)
      {
        berries.Add(playerStat);
      }

      if (playerStat.killsCount >= maxKillCount)
      {
        kills.Add(playerStat);
      }

      if (playerStat.snailCount >= maxSnailCount)
      {
        snails.Add(playerStat);
      }

      if (playerStat.deathsCount <= minDeathCount)
      {
        deaths.Add(playerStat);
      }
    }

    Color highlightColor = Color.white;

    //finally, highlight those stats
    if (maxBerryCount > 0)
    {
      foreach (PlayerStatsUI playerStat in berries)
      {
        playerStat.berriesIcon.color = playerStat.berriesText.top.color = highlightColor;
      }
    }

    if (maxKillCount > 0)
    {
      foreach (PlayerStatsUI playerStat in kills)
      {
        playerStat.killsIcon.color = playerStat.killsText.top.color = highlightColor;
      }
    }

    if (maxSnailCount > 0)
    {
      foreach (PlayerStatsUI playerStat in snails)
      {
        playerStat.snailIcon.color = playerStat.snailText.top.color = highlightColor;
      }
    }

    foreach (PlayerStatsUI playerStat in deaths)
    {
      playerStat.deathsIcon.color = playerStat.deathsText.top.color = highlightColor;
    }
  }

  /// <summary>
  /// Red-team rows go to the gold container and others to blue. A queen's row is moved to the top
  /// of its container and made taller.
  /// </summary>
  private PlayerStatsUI AddPlayerStats(GameState newGameState, PlayerMatchStats stats, GameLogic.Profile profile, Team winningTeam, bool isRanked)
  {
    var ps = UnityEngine.Object.Instantiate(playerStatsPrefab).GetComponent<PlayerStatsUI>();
    GameObject container = stats.team == Team.Red ? goldTeamContainer : blueTeamContainer;
    ps.Init(newGameState, stats, profile, winningTeam, isRanked);
    ps.transform.SetParent(container.transform, false);
    if (stats.entityType == Entity.EntityType.Queen)
    {
      ps.transform.SetAsFirstSibling();
      ps.gameObject.GetComponent<RectTransform>().sizeDelta += new Vector2(0.0f, 40.22f);
    }

    return ps;
  }

  /// <summary>
  /// Same layout as AddPlayerStats, but the row goes into the ranked team container and Init gets
  /// no isRanked argument.
  /// </summary>
  private PlayerStatsUI AddPlayerTeamStats(GameState newGameState, PlayerMatchStats stats, GameLogic.Profile profile, Team winningTeam)
  {
    var ps = UnityEngine.Object.Instantiate(playerStatsPrefab).GetComponent<PlayerStatsUI>();
    ps.Init(newGameState, stats, profile, winningTeam);
    ps.transform.SetParent(playerTeamContainer.transform, false);
    if (stats.entityType == Entity.EntityType.Queen)
    {
      ps.transform.SetAsFirstSibling();
      ps.gameObject.GetComponent<RectTransform>().sizeDelta += new Vector2(0.0f, 40.22f);
    }

    return ps;
  }
  /// <summary>
  /// Touches only bot rows, which sit in the inactive list after the first update pass. Outside
  /// lobby matches they yield to dropped; in lobby matches they dance instead.
  /// </summary>
  public void DropBots()
  {
    if (!isCustom)
    {
      for (int i = 0; i < inactivePlayerStatsUI.Count; ++i)
      {
        if (inactivePlayerStatsUI[i].actorNr == 0)
        {
          inactivePlayerStatsUI[i].YieldToDropped();
        }
      }
    }
    else
    {
      for (int i = 0; i < inactivePlayerStatsUI.Count; ++i)
      {
        if (inactivePlayerStatsUI[i].actorNr == 0)
        {
          inactivePlayerStatsUI[i].Dance();
        }
      }
    }

  }

  public void Update(float dT)
  {

  }

  /// <summary>
  /// True only for input 0, and only while no vote has been sent.
  /// </summary>
  private bool LocalLeaderCommandValid(int inputID)
  {
    return !submitted && inputID == 0;
  }

  /// <summary>
  /// Ignored until the screen's animations finish, and always ignored when the switchDemo parameter
  /// is set. TertiaryAction sends the pressing input's id to the server reliably. Cancel tells the
  /// party the player is leaving before quitting.
  /// </summary>
  public void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID)
  {
    if (teamScoreUI != null && teamScoreUI.animationsComplete && !Game.gameConfiguration.gameParams.switchDemo)
    {
      switch (localCommand)
      {
        case MatchManager.LocalCommand.TertiaryAction:
          //on any player ready
          PostMatchCommunicationCommand command = new PostMatchCommunicationCommand();
          command.inputID = inputID;
          GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
          break;
        case MatchManager.LocalCommand.Cancel:
          gameManager.partyManager.NotifyPartyReturnToMainMenu();
          gameManager.Quit();
          break;
      }

    }
  }

  /// <summary>
  /// Marks the vote as submitted and sends it reliably to the server. It is relayed to party
  /// members only when notifyParty is true and the active party is remote.
  /// </summary>
  public void SelectRematch(bool wantsRematch, bool notifyParty = true)
  {
    submitted = true;

    PostMatchReadyCommand command = new PostMatchReadyCommand();
    command.wantsRematch = wantsRematch;
    GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);

    if (notifyParty)
    {
      PartyManager partyManager = GameManager.GMInstance.partyManager;
      if (partyManager.GetActiveParty().isRemoteParty)
      {
        partyManager.NotifyPartyOfRematchSelection(wantsRematch);
      }
    }
  }

  /// <summary>
  /// Fired when the cancel button is held; forwards a UI click to the match manager.
  /// </summary>
  public void Cancel()
  {
    _matchManager.ProcessUIClick(8);
  }

  /// <summary>
  /// Unsubscribes everything Start subscribed; the cancel handler is removed only if the results
  /// screen was found.
  /// </summary>
  public void OnDestroy()
  {
    if (teamScoreUI != null) teamScoreUI.cancelContainer.OnCancelButtonHeld -= Cancel;
    this.matchClient.OnPostMatchCommmunicationRecieved -= HandlePostMatchCommunication;
    gameManager.partyManager.OnRematchSelectionReceived -= OnRematchSelectionReceived;
    gameManager.partyManager.OnReturnToMainMenu -= PartyReturnToMainMenu;
  }

}
