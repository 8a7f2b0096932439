/*
 * Collects per-player statistics during each game and folds them into running per-match totals.
 * Tracker holds one GameStats for the game in progress and forwards most events to it by actorNr
 * and inputID. It skips those events when currentGame is null. At the end of a game, EndGame
 * finalizes snail distance and role time and merges each PlayerGameStats into the matching
 * PlayerMatchStats by playerId. It also records the winner, win condition and duration, then
 * starts a fresh GameStats. The tracker converts to JSON bytes and back, and only fields marked
 * JsonProperty survive that round trip.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GameLogic.Utility;
using Newtonsoft.Json;

namespace GameLogic.Stats {
    /// <summary>
    /// Holds per-player numbers for one game. Only the JsonProperty fields are serialized;
    /// pingCount, the weapon map, the role timers and partyId stay local.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PlayerGameStats
    {
        [JsonProperty]
        public string nickname;
        [JsonProperty]
        public int actorNr;
        [JsonProperty]
        public int inputID;
        [JsonProperty]
        public string playerId;
        [JsonProperty]
        public Entity.EntityType entityType;
        [JsonProperty]
        public Entity.EntitySkin entitySkin;
        [JsonProperty]
        public uint ping;
        public uint pingCount = 0;
        [JsonProperty]
        public Team.Color team;
        [JsonProperty]
        public bool dropped;
        /// <summary>
        /// GenerateMatchStats reads only the total counters and mostKillsPerLife, so the current
        /// counters never reach the match stats.
        /// </summary>
        [JsonProperty]
        public int currentKillCount;
        [JsonProperty]
        public int currentQueenKillCount;
        [JsonProperty]
        public int currentBerryDeposits;
        [JsonProperty]
        public int currentBerryThrowIns;
        [JsonProperty]
        public int currentGlanceCount;
        [JsonProperty]
        public float currentSnailDistance;
        /// <summary>
        /// A startingSnailPos equal to Vector2.zero means no snail ride is being measured.
        /// UpdateSnailDistance resets it to zero after each measurement.
        /// </summary>
        [JsonProperty]
        public Math.Vector2 startingSnailPos;
        [JsonProperty]
        public int totalKillCount;
        [JsonProperty]
        public int totalQueenKillCount;
        [JsonProperty]
        public int totalBerryDeposits;
        [JsonProperty]
        public int totalBerryThrowIns;
        [JsonProperty]
        public int totalGlanceCount;
        [JsonProperty]
        public float totalSnailDistance;
        [JsonProperty]
        public int totalSnailDeaths;
        [JsonProperty]
        public int totalDeathCount;
        [JsonProperty]
        public int warriorAndQueenDeathCount;
        [JsonProperty]
        public int workerDeathCount;
        [JsonProperty]
        public int mostKillsPerLife;
        public Dictionary<Attack.Type, int> killsPerWeaponMap;

        /// <summary>
        /// Server time when the current entityType began; CalcAndResetTimeAsType measures from
        /// here.
        /// </summary>
        public float timeStartOfEntityType;
        public float timeSpentAsRunnerSeconds;
        public float timeSpentAsWarriorSeconds;
        public float timeSpentAsQueenSeconds;
        public string partyId;

        /// <summary>
        /// Copies identity, team, skin and role from the player and starts the role timer at
        /// serverTime. All counters start at zero.
        /// </summary>
        public PlayerGameStats(Player player, float serverTime) {
            this.actorNr = player.actorNr;
            this.inputID = player.inputID;
            this.playerId = player.playerId;
            this.team = player.team;
            this.nickname = player.nickname;
            this.entitySkin = player.entitySkin;
            this.entityType = player.type;
            this.timeStartOfEntityType = serverTime;
            this.partyId = player.partyId;
            this.killsPerWeaponMap = new Dictionary<Attack.Type, int>();
        }

        /// <summary>
        /// Only the horizontal change counts, so a start x of 2 and an end x of -1 give 3 units.
        /// That value is converted through World.UnitsToPixels and added to both distances. Without
        /// a recorded start position the call does nothing.
        /// </summary>
        public void UpdateSnailDistance(Math.Vector2 snailPos) {
            if (startingSnailPos != Math.Vector2.zero) {
                var dist = World.UnitsToPixels(System.Math.Abs(snailPos.x - startingSnailPos.x));
                currentSnailDistance += dist;
                totalSnailDistance += dist;
                startingSnailPos = Math.Vector2.zero;
            }
        }

        /// <summary>
        /// Adds the time since the last reset to the bucket for the current role; a start of 30 and
        /// a now of 75 adds 45 seconds. Roles other than the three listed add nothing, but the
        /// start time still moves to now, so that span is dropped.
        /// </summary>
        public void CalcAndResetTimeAsType(float serverTime) {
            var timeSinceStart = serverTime - timeStartOfEntityType;
            switch (entityType) {
                case Entity.EntityType.Runner:
                    timeSpentAsRunnerSeconds += timeSinceStart;
                    break;
                case Entity.EntityType.Warrior:
                    timeSpentAsWarriorSeconds += timeSinceStart;
                    break;
                case Entity.EntityType.Queen:
                    timeSpentAsQueenSeconds += timeSinceStart;
                    break;
            }
            timeStartOfEntityType = serverTime;
        }
    }

    /// <summary>
    /// Running totals for one player across every game of a match, matched by playerId when games
    /// are merged.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PlayerMatchStats
    {
        [JsonProperty]
        public string nickname;
        [JsonProperty]
        public int inputID;
        [JsonProperty]
        public int actorNr;
        [JsonProperty]
        public string playerId;
        /// <summary>
        /// Cached result of Player.GetUserId(playerId). It is private and unmarked, so it is
        /// rebuilt lazily after deserialization.
        /// </summary>
        private string _externalPlayerId;
        [JsonProperty]
        public bool dropped;
        [JsonProperty]
        public int kills;
        [JsonProperty]
        public uint ping;
        [JsonProperty]
        public int queenKills;
        [JsonProperty]
        public int deaths;
        [JsonProperty]
        public int berries;
        [JsonProperty]
        public int glances;
        [JsonProperty]
        public float snail;
        [JsonProperty]
        public int snailDeaths;
        [JsonProperty]
        public int berryThrowIns;
        [JsonProperty]
        public int mostQueenKillsInAMatch;
        [JsonProperty]
        public int mostKillsPerLife;
        [JsonProperty]
        public bool allBerriesInSingleGame;
        [JsonProperty]
        public Team.Color team;
        [JsonProperty]
        public Entity.EntityType entityType;
        [JsonProperty]
        public Entity.EntitySkin entitySkin;

        public float timeSpentAsRunnerSeconds;
        public float timeSpentAsWarriorSeconds;
        public float timeSpentAsQueenSeconds;
        public string partyId;
        /// <summary>
        /// Computed on first read and then cached, so changing playerId afterwards does not refresh
        /// it.
        /// </summary>
        public string externalPlayerId {
            get {
                if (this._externalPlayerId == null)
                    this._externalPlayerId = Player.GetUserId(this.playerId);
                return this._externalPlayerId;
            }
        }
    }

    /// <summary>
    /// The constructor sets up all the lists. Because currentGame, winConditions and gameDurations
    /// are not serialized, a deserialized tracker gets them fresh and empty from that constructor.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Tracker
    {
        [JsonProperty]
        public List<PlayerMatchStats> playerMatchStats;
        [JsonProperty]
        public List<Team.Color> gameWinners;
        [JsonProperty]
        public List<int> mapPool;
        [JsonProperty]
        public MatchType matchType;
        [JsonProperty]
        public List<Profile> profiles;
        public GameStats currentGame;
        public List<GameState.WinCondition> winConditions;
        public List<float> gameDurations;

        /// <summary>
        /// Scores are counts of games won, so winners Red, Blue, Red give Red 2 and Blue 1.
        /// </summary>
        public int redTeamScore { get { return this.GetTeamScore(Team.Red); } }
        public int blueTeamScore { get { return this.GetTeamScore(Team.Blue); } }

        private int GetTeamScore(Team.Color teamColor) {
            var score = 0;
            for (var i = 0; i < this.gameWinners.Count; i++) {
                if (this.gameWinners[i] == teamColor) score++;
            }
            return score;
        }

        public Tracker() {
            this.currentGame = new GameStats();
            this.playerMatchStats = new List<PlayerMatchStats>();
            this.gameWinners = new List<Team.Color>();
            this.profiles = new List<Profile>();
            this.winConditions = new List<GameState.WinCondition>();
            this.gameDurations = new List<float>();
        }

        public void SetGameStartTime(float serverStartTime) {
            this.currentGame.startTime = serverStartTime;
        }

        public void MarkHeadShotVictory() {
            this.currentGame.headShotVictory = true;
        }

        /// <summary>
        /// Like the other forwarding methods, events that arrive while currentGame is null are
        /// dropped, not queued.
        /// </summary>
        public void AddPlayer(Game game, int actorNr, int inputID, Team.Color team) {
            if (this.currentGame != null)
            {
                this.currentGame.AddPlayer(game, actorNr, inputID, team, game.gameState.serverTime);
            }
        }

        /// <summary>
        /// Marks only the current game's entries. playerMatchStats picks up the flag when
        /// GenerateMatchStats copies dropped.
        /// </summary>
        public void DropAllPlayersOnTeam(Team.Color team) {
            if (this.currentGame != null) {
                for (var i = 0; i < this.currentGame.playerStats.Count; i++) {
                    var playerStat = this.currentGame.playerStats[i];
                    if (playerStat.team == team) {
                        playerStat.dropped = true;
                    }
                }
            }
        }

        /// <summary>
        /// Also flags every match entry with the same actorNr and inputID. This matters for players
        /// who have no entry in the current game, because GenerateMatchStats only overwrites
        /// dropped for players it finds there.
        /// </summary>
        public void DropPlayer(int actorNr, int inputID, float serverTime) {
            if (this.currentGame != null)
                this.currentGame.DropPlayer(actorNr, inputID, serverTime);
            for (int i = 0; i < this.playerMatchStats.Count; i++) {
                var player = this.playerMatchStats[i];
                if (player.actorNr == actorNr && player.inputID == inputID) {
                    player.dropped = true;
                }
            }
        }

        public void IncrementBerryDepositCount(int actorNr, int inputID, bool thrownIn) {
            if (this.currentGame != null)
                this.currentGame.IncrementBerryDepositCount(actorNr, inputID, thrownIn);
        }

        public void UpdateSnailDistance(int actorNr, int inputID, Math.Vector2 snailPos) {
            if (this.currentGame != null)
                this.currentGame.UpdateSnailDistance(actorNr, inputID, snailPos);
        }

        public void ResetCurrentPlayerStats(int actorNr, int inputID) {
            if (this.currentGame != null)
                this.currentGame.ResetCurrentPlayerStats(actorNr, inputID);
        }

        public void IncrementKillCount(int actorNr, int inputID, Attack.Type attackType, bool queenKill) {
            if (this.currentGame != null)
                this.currentGame.IncrementKillCount(actorNr, inputID, attackType, queenKill);
        }

        public void IncrementWarriorAndQueenDeathCount(int actorNr, int inputID, float serverTime) {
            if (this.currentGame != null)
                this.currentGame.IncrementWarriorAndQueenDeathCount(actorNr, inputID, serverTime);
        }

        public void IncrementWorkerDeathCount(int actorNr, int inputID, float serverTime, bool snailDeath = false) {
            if (this.currentGame != null)
                this.currentGame.IncrementWorkerDeathCount(actorNr, inputID, serverTime, snailDeath);
        }

        public PlayerGameStats GetCurrentGamePlayerStats(int actorNr, int inputID) {
            PlayerGameStats playerStats = null;
            if (this.currentGame != null)
                playerStats = this.currentGame.GetPlayerStats(actorNr, inputID);
            return playerStats;
        }

        /// <summary>
        /// Raises both the current and the total glance counters. An unknown actorNr and inputID
        /// pair does nothing.
        /// </summary>
        public void IncrementGlanceCount(int actorNr, int inputID) {
            if (this.currentGame != null) {
                var stats = this.currentGame.GetPlayerStats(actorNr, inputID);
                if (stats != null) {
                    stats.currentGlanceCount++;
                    stats.totalGlanceCount++;
                }
            }
        }

        /// <summary>
        /// Closes the time span for the old role first, then switches to Warrior. Seconds already
        /// spent go to the previous role, and later seconds go to Warrior.
        /// </summary>
        public void UpdateTransformationStats(int actorNr, int inputID, float serverTime) {
            var playerStats = this.GetCurrentGamePlayerStats(actorNr, inputID);
            if (playerStats != null) {
                playerStats.CalcAndResetTimeAsType(serverTime);
                playerStats.entityType = Entity.EntityType.Warrior;
            }
        }

        /// <summary>
        /// Requires a non-null currentGame, which EndGame ensures by calling this before replacing
        /// it.
        /// </summary>
        public void GenerateMatchStats(GameState gameState) {
            // mapPool is replaced rather than appended, so it reflects the latest game state.
            this.mapPool = gameState.mapPool.ToList();
            this.gameWinners.Add(gameState.matchState.endGameState.team);
            this.winConditions.Add(gameState.matchState.endGameState.winCondition);

            // Game length is measured from the start time set by SetGameStartTime, so a start of
            // 10 and an end of 190 give 180.
            var duration = gameState.serverTime - currentGame.startTime;
            this.gameDurations.Add(duration);

            var playersList = new List<PlayerMatchStats>();
            var playersServerList = new List<PlayerMatchStats>();
            var playersDroppedList = new List<PlayerMatchStats>();
            for (var i = 0; i < currentGame.playerStats.Count; i++) {
                var playerStat = currentGame.playerStats[i];
                PlayerMatchStats player = null;
                // Finds this player's earlier match entry by playerId. A first appearance creates
                // one and appends it, fixing its nickname, ids and ping from this game.
                for (var j = 0; j < this.playerMatchStats.Count; j++) {
                    var pStat = this.playerMatchStats[j];
                    if (pStat.playerId == playerStat.playerId) {
                        player = pStat;
                        break;
                    }
                }

                if (player == null) {
                    player = new PlayerMatchStats();
                    player.inputID = playerStat.inputID;
                    player.actorNr = playerStat.actorNr;
                    player.playerId = playerStat.playerId;
                    player.nickname = playerStat.nickname;
                    player.ping = playerStat.ping;
                    this.playerMatchStats.Add(player);
                }

                // Skin, role, dropped, party and team are overwritten with this game's values. The
                // counters below accumulate across games.
                player.entitySkin = playerStat.entitySkin;
                player.entityType = playerStat.entityType;
                player.dropped = playerStat.dropped;
                player.partyId = playerStat.partyId;
                player.kills += playerStat.totalKillCount;
                player.queenKills += playerStat.totalQueenKillCount;
                player.deaths += playerStat.totalDeathCount;
                player.berries += playerStat.totalBerryDeposits;
                player.berryThrowIns += playerStat.totalBerryThrowIns;
                player.glances += playerStat.totalGlanceCount;
                // Each game's distance is rounded before it is added, so 12.6 adds 13.
                player.snail += (float)System.Math.Round(playerStat.totalSnailDistance);
                player.team = playerStat.team;
                player.snailDeaths += playerStat.totalSnailDeaths;
                player.timeSpentAsRunnerSeconds += playerStat.timeSpentAsRunnerSeconds;
                player.timeSpentAsWarriorSeconds += playerStat.timeSpentAsWarriorSeconds;
                player.timeSpentAsQueenSeconds += playerStat.timeSpentAsQueenSeconds;

                // These best-of values keep the highest single-game figure rather than a sum.
                if (playerStat.totalQueenKillCount > player.mostQueenKillsInAMatch)
                    player.mostQueenKillsInAMatch = playerStat.totalQueenKillCount;
                if (playerStat.mostKillsPerLife > player.mostKillsPerLife)
                    player.mostKillsPerLife = playerStat.mostKillsPerLife;
                // Set once a player deposits exactly berriesNeeded in a game. The positive check
                // keeps a zero requirement from matching a player with no deposits, and the flag
                // is never cleared afterwards.
                if (playerStat.totalBerryDeposits == currentGame.berriesNeeded && currentGame.berriesNeeded > 0)
                    player.allBerriesInSingleGame = true;

                // Sorts this game's players into active players, players on Game.ServerActorNr,
                // then dropped players. The dropped flag takes precedence, and the groups are
                // concatenated in that order.
                if (player.dropped) {
                    playersDroppedList.Add(player);
                } else if (player.actorNr == Game.ServerActorNr) {
                    playersServerList.Add(player);
                } else {
                    playersList.Add(player);
                }
            }

            playersList.AddRange(playersServerList);
            playersList.AddRange(playersDroppedList);

            // Match entries missing from this game, such as players seen only in earlier games,
            // are appended last so their accumulated totals are kept.
            for (var i = 0; i < this.playerMatchStats.Count; i++) {
                var foundMatching = false;
                var player = this.playerMatchStats[i];
                for (var j = 0; j < playersList.Count; j++) {
                    var p = playersList[j];
                    if (p.playerId == player.playerId) {
                        foundMatching = true;
                        break;
                    }
                }
                if (!foundMatching) {
                    playersList.Add(player);
                }
            }

            // The reordered list replaces playerMatchStats, so its order can change after each
            // game.
            this.playerMatchStats = playersList;
        }

        public void MarkSnailDisengaged() {
            if (this.currentGame != null) {
                this.currentGame.snailDisengaged = true;
            }
        }

        /// <summary>
        /// Order matters here. berriesNeeded, final snail distance and role times must be set
        /// before GenerateMatchStats reads the totals, and currentGame is replaced only afterwards.
        /// berriesNeeded comes from the red team's berryDepositIDs count.
        /// </summary>
        public void EndGame(Game game) {
            currentGame.berriesNeeded = game.gameState.redTeam.berryDepositIDs.Count;
            currentGame.UpdateFinalSnailDistance(game);
            currentGame.UpdateFinalTimeSpentAsType(game);
            GenerateMatchStats(game.gameState);
            currentGame = new GameStats();
        }

        public void UpdatePlayerPings(Game game) {
            if (currentGame != null)
            {
                currentGame.UpdatePlayerPings(game);
            }
        }

        /// <summary>
        /// Clears match history and starts a new game; mapPool and matchType are left unchanged.
        /// </summary>
        public void Reset() {
            this.currentGame = new GameStats();
            this.playerMatchStats.Clear();
            this.gameWinners.Clear();
            this.profiles.Clear();
            this.winConditions.Clear();
            this.gameDurations.Clear();
        }

        /// <summary>
        /// Goes through Utility.JsonSerializer, so the OptIn attributes decide what is written.
        /// </summary>
        public byte[] Serialize() {
            return Utility.JsonSerializer.Serialize(this);
        }

        public static Tracker Deserialize(byte[] bytes) {
            return Utility.JsonSerializer.DeserializeFromBytes<Tracker>(bytes);
        }
    }
}
