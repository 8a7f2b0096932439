/*
 * Defines a logger type with per-level entry points and a set of data classes that capture a Game
 * as a structured log message. SplunkLogMessage groups server, error, app, event and game
 * sections. Each of these classes copies its values from the Game in its constructor, so a message
 * reflects the state at the moment it is built. EventInfo chooses a payload for its data field
 * based on the event type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GameLogic.Stats;
using GameLogic.Interfaces;

namespace GameLogic.Utility
{
    public class SplunkLogger
    {

        public static string AWSRegion;

        /// <summary>
        /// The constructor keeps neither the logger nor the formatter.
        /// </summary>
        public SplunkLogger(ILogger logger, ISplunkMessageFormatter formatter) {

        }

        public void Debug(LogEvent.Type e) {

        }

        public void Info(LogEvent.Type e, Game game, Entity entityA = null, Entity entityB = null, Exception exception = null) {

        }
        public void InfoTransformationEvent(Game game, Entity entityA, Upgrade.Type upgrade) {

        }
        public void Warn(LogEvent.Type e, Game game, Exception exception, Entity entityA = null, Entity entityB = null) {

        }
        public void Error(LogEvent.Type e)
        {

        }
        public void Fatal(LogEvent.Type e)
        {

        }


        public const string ConfigFileName = "log4net.config";
        public const string LogName = "Splunk";
    }

    class SplunkLogMessage
    {
        /// <summary>
        /// Each section is built from the same arguments, in this order, at construction time.
        /// </summary>
        public SplunkLogMessage(LogEvent.Type e, Game game, Entity entityA, Entity entityB, Exception exception)
        {
            serverInfo = new ServerInfo();
            errorInfo = new ErrorInfo(e, exception);
            appInfo = new AppInfo(e, game);
            eventInfo = new EventInfo(e, game, entityA, entityB);
            gameInfo = new GameInfo(e, game);
        }

        public ServerInfo serverInfo;
        public ErrorInfo errorInfo;
        public AppInfo appInfo;
        public EventInfo eventInfo;
        public GameInfo gameInfo;
    }

    class MatchInfo
    {
        /// <summary>
        /// Reads the match id, level name, player count and running match total from gameState when
        /// constructed.
        /// </summary>
        public MatchInfo(Game game)
        {
            id = game.gameState.matchState.id;
            level = game.gameState.level.name;
            playerCount = game.gameState.playerCount;
            matchNumber = game.gameState.totalMatchCount;
        }

        public string id;
        public string level;
        public int playerCount;
        public int matchNumber;
    }

    class GameInfo
    {
        /// <summary>
        /// The event type e is not read here. matchCountToWin comes from the static
        /// MatchGameMode.MatchPointsLimit rather than from game.
        /// </summary>
        public GameInfo(LogEvent.Type e, Game game)
        {
            matchInfo = new MatchInfo(game);
            id = game.gameState.id;
            matchCountToWin = MatchGameMode.MatchPointsLimit;
            redWinCount = game.gameState.redTeam.matchPoints;
            blueWinCount = game.gameState.blueTeam.matchPoints;
            type = game.gameState.matchType.ToString();
        }

        public string type;
        public MatchInfo matchInfo;
        public string id;
        public int matchCountToWin;
        public int redWinCount;
        public int blueWinCount;
    }

    class EventInfo
    {
        public EventInfo(LogEvent.Type e, Game game, Entity entityA, Entity entityB)
        {
            // time is gameState.serverTime at the moment this object is constructed.
            type = e.ToString();
            time = game.gameState.serverTime;
            // Event types without a case here leave data null.
            switch (e)
            {
                case LogEvent.Type.GameStart:
                    
                    GameStartEvent gameStartEvent = new GameStartEvent(game);
                    data = gameStartEvent;
                    break;
                case LogEvent.Type.GameStop:

                    GameEndEvent gameEndEvent = new GameEndEvent(game);
                    data = gameEndEvent;
                    break;
                case LogEvent.Type.MatchStop:
                    {
                        MatchEndEvent matchEndEvent = new MatchEndEvent(game);
                        data = matchEndEvent;
                        break;
                    }
                case LogEvent.Type.Death:
                    {
                        DeathEvent deathEvent = new DeathEvent();
                        // entityA is always treated as the victim and is dereferenced, so it must
                        // be non-null; an attacker is added only when entityB is given.
                        deathEvent.victim = new PlayerInfo(game, entityA);

                        if (entityB != null)
                        {
                            deathEvent.attacker = new PlayerInfo(game, entityB);
                        }

                        data = deathEvent;
                    }
                    break;
                case LogEvent.Type.Transformation:
                    TransformationEvent log = new TransformationEvent(game, entityA);
                    data = log;
                    break;
                case LogEvent.Type.GateEmpty:
                    GateEvent gateEmptyEvent = new GateEvent();
                    // Both gate events carry only the gate entity's id, cast to int.
                    gateEmptyEvent.id = (int) entityA.id;
                    data = gateEmptyEvent;
                    break;
                case LogEvent.Type.GateReplenished:
                    GateEvent gateReplenishedEvent = new GateEvent();
                    gateReplenishedEvent.id = (int)entityA.id;
                    data = gateReplenishedEvent;
                    break;
                case LogEvent.Type.GateSwitchedTeam:
                    // Both entities are passed on to GateBlessedEvent.
                    GateBlessedEvent gateBlessedEvent = new GateBlessedEvent(game, entityA, entityB);
                    data = gateBlessedEvent;
                    break;
            }

            
        }

        public string type;
        public float time;
        public object data;
    }

    public class TransformationEvent
    {
        public TransformationEvent(Game game, Entity entity)
        {
            // selectedUpgrade is not set by this constructor.
            player = new PlayerInfo(game, entity);
        }

        public PlayerInfo player;
        public string selectedUpgrade;
    }


    class MatchEndEvent
    {
        public MatchEndEvent(Game game)
        {
            // Builds one PlayerInfo per playerMatchStats entry, in enumeration order; winner is
            // not set here.
            players = new PlayerInfo[game.statTracker.playerMatchStats.Count];
            int index = 0;

            foreach (PlayerMatchStats playerTypeWomb in game.statTracker.playerMatchStats)
            {
                PlayerInfo playerInfo = new PlayerInfo(game, playerTypeWomb);
                players[index] = playerInfo;
                index++;
            }
        }

        public string winner;
        public PlayerInfo[] players;
    }

    class GameStartEvent
    {
        public GameStartEvent(Game game)
        {
            // Built from the current game's per-player stats, in list order.
            List<PlayerGameStats> playerStats = game.statTracker.currentGame.playerStats;
            players = new PlayerInfo[playerStats.Count];

            for (var i = 0; i < playerStats.Count; ++i)
            {
                players[i] = new PlayerInfo(game, playerStats[i]);
            }
        }

        public PlayerInfo[] players;
    }
}
