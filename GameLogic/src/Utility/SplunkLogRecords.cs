/*
 * Builds the sections of a log message from live game objects. Each constructor copies what it
 * needs out of the Game, an entity or a stats record into plain public fields, turning enums into
 * their names. GameEndEvent nests one PlayerInfo per tracked player, and GateBlessedEvent nests
 * one for the player who took the gate. DeathEvent and GateEvent have no constructor and are
 * filled by whoever creates them.
 */
using System;
using GameLogic.Stats;

namespace GameLogic.Utility
{
    /// <summary>
    /// The remaining sections of a SplunkLogMessage; like their siblings in SplunkLogger.cs they
    /// are plain public fields filled from the event's arguments.
    /// </summary>
    class ServerInfo
    {
        public ServerInfo()
        {
            // Both values come from process-wide sources, so every ServerInfo built in one process
            // holds the same pair.
            region = SplunkLogger.AWSRegion;
            host = Environment.MachineName;
        }

        public string region;
        public string host;
    }

    class ErrorInfo
    {
        /// <summary>
        /// Without an exception both fields stay null.
        /// </summary>
        public ErrorInfo(LogEvent.Type e, Exception exception)
        {
            if (exception != null)
            {
                message = exception.Message;
                stackTrace = exception.StackTrace;
            }
        }

        public string message;
        public string stackTrace;
    }

    class AppInfo
    {
        public AppInfo(LogEvent.Type e, Game game)
        {
            // Read from static Game fields, so the values do not depend on the game passed in.
            serverVersion = Game.serverVersion;
            buildNumber = Game.buildNumber;
        }

        public float serverVersion;
        public int buildNumber;
    }

    class GameEndEvent
    {
        public GameEndEvent(Game game)
        {
            var endGameState = game.gameState.matchState.endGameState;
            winner = endGameState.team.ToString();
            winCondition = endGameState.winCondition.ToString();
            // Time since the tracked game started, by the server clock: a serverTime of 600.5 with
            // a startTime of 20.5 gives 580.
            duration = game.gameState.serverTime - game.statTracker.currentGame.startTime;

            var playerStats = game.statTracker.currentGame.playerStats;
            // One entry per player stats record, in the same order.
            players = new PlayerInfo[playerStats.Count];
            for (var i = 0; i < playerStats.Count; ++i)
            {
                players[i] = new PlayerInfo(game, playerStats[i]);
            }
        }

        public string winner;
        public string winCondition;
        public float duration;
        public PlayerInfo[] players;
    }

    class DeathEvent
    {
        public PlayerInfo victim;
        public PlayerInfo attacker;
    }

    /// <summary>
    /// One player as seen by an event: from a live entity, or from the game or match stats.
    /// </summary>
    public class PlayerInfo
    {
        public PlayerInfo(Game game, Entity entity)
        {
            Player player = game.gameState.GetPlayer(entity.actorNr, entity.inputID);
            // When no player matches the entity's actorNr and inputID, playerId and nickname stay
            // null and the counts stay zero; team and type are still set.
            if (player != null)
            {
                playerId = player.playerId;
                nickname = player.nickname;
            }
            team = entity.teamColor.ToString();
            type = entity.entityType.ToString();
        }

        /// <summary>
        /// Counts come from the totals in the game stats; the next constructor takes them from a
        /// match's stats.
        /// </summary>
        public PlayerInfo(Game game, PlayerGameStats stats)
        {
            playerId = stats.playerId;
            nickname = stats.nickname;
            team = stats.team.ToString();
            type = stats.entityType.ToString();
            kills = stats.totalKillCount;
            deaths = stats.totalDeathCount;
            berries = stats.totalBerryDeposits;
        }

        public PlayerInfo(Game game, PlayerMatchStats stats)
        {
            playerId = stats.playerId;
            nickname = stats.nickname;
            team = stats.team.ToString();
            type = stats.entityType.ToString();
            kills = stats.kills;
            deaths = stats.deaths;
            berries = stats.berries;
        }

        public string playerId;
        public string nickname;
        public string team;
        public string type;
        public int kills;
        public int deaths;
        public int berries;
    }

    class GateEvent
    {
        public int id;
    }

    /// <summary>
    /// A gate taken over by a team: the gate, its new team, and the player who took it.
    /// </summary>
    class GateBlessedEvent
    {
        public GateBlessedEvent(Game game, Entity gate, Entity blesser)
        {
            // The gate's id is narrowed to int, and player stays null when no blesser is given.
            id = (int)gate.id;
            team = gate.teamColor.ToString();
            if (blesser != null)
            {
                player = new PlayerInfo(game, blesser);
            }
        }

        public int id;
        public string team;
        public PlayerInfo player;
    }
}
