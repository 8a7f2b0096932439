using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameLogic.Stats {
    /// <summary>
    /// Stats for the game in progress, one PlayerGameStats per (actorNr, inputID). Tracker.EndGame
    /// folds it into the match stats and starts a fresh one, so winCondition is None again.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class GameStats
    {
        [JsonProperty]
        public List<PlayerGameStats> playerStats = new List<PlayerGameStats>();
        [JsonProperty]
        public float startTime;
        [JsonProperty]
        public int berriesNeeded;
        [JsonProperty]
        public bool headShotVictory;
        [JsonProperty]
        public bool snailDisengaged;
        [JsonProperty]
        public GameState.WinCondition winCondition;

        /// <summary>
        /// Called on every spawn, so a player who already has stats in this game keeps them.
        /// </summary>
        public void AddPlayer(Game game, int actorNr, int inputID, Team.Color team, float serverTime) {
            var player = game.gameState.GetPlayer(actorNr, inputID);
            if (player != null && GetPlayerStats(actorNr, inputID) == null) {
                var stats = new PlayerGameStats(player, serverTime);
                stats.team = team;
                playerStats.Add(stats);
            }
        }

        /// <summary>
        /// Closes the dropped player's time as its type; UpdateFinalTimeSpentAsType skips it.
        /// </summary>
        public void DropPlayer(int actorNr, int inputID, float serverTime) {
            var stats = GetPlayerStats(actorNr, inputID);
            if (stats != null) {
                stats.CalcAndResetTimeAsType(serverTime);
                stats.dropped = true;
            }
        }

        public PlayerGameStats GetPlayerStats(int actorNr, int inputID) {
            for (var i = 0; i < playerStats.Count; i++) {
                var stats = playerStats[i];
                if (stats.actorNr == actorNr && stats.inputID == inputID)
                    return stats;
            }
            return null;
        }

        /// <summary>
        /// A berry thrown in still counts as a deposit, and also as a throw-in.
        /// </summary>
        public void IncrementBerryDepositCount(int actorNr, int inputID, bool thrownIn) {
            var stats = GetPlayerStats(actorNr, inputID);
            if (stats != null) {
                stats.currentBerryDeposits++;
                stats.totalBerryDeposits++;
                if (thrownIn) {
                    stats.currentBerryThrowIns++;
                    stats.totalBerryThrowIns++;
                }
            }
        }

        public void IncrementKillCount(int actorNr, int inputID, Attack.Type attackType, bool queenKill) {
            var stats = GetPlayerStats(actorNr, inputID);
            if (stats != null) {
                stats.currentKillCount++;
                stats.totalKillCount++;
                if (queenKill) {
                    stats.currentQueenKillCount++;
                    stats.totalQueenKillCount++;
                }
                int weaponKills;
                stats.killsPerWeaponMap.TryGetValue(attackType, out weaponKills);
                stats.killsPerWeaponMap[attackType] = weaponKills + 1;
                if (stats.currentKillCount > stats.mostKillsPerLife)
                    stats.mostKillsPerLife = stats.currentKillCount;
            }
        }

        /// <summary>
        /// A dead warrior comes back as a runner; a queen stays a queen.
        /// </summary>
        public void IncrementWarriorAndQueenDeathCount(int actorNr, int inputID, float serverTime) {
            var stats = GetPlayerStats(actorNr, inputID);
            if (stats != null) {
                stats.warriorAndQueenDeathCount++;
                stats.totalDeathCount++;
                stats.CalcAndResetTimeAsType(serverTime);
                if (stats.entityType == Entity.EntityType.Warrior)
                    stats.entityType = Entity.EntityType.Runner;
            }
        }

        public void IncrementWorkerDeathCount(int actorNr, int inputID, float serverTime, bool snailDeath) {
            var stats = GetPlayerStats(actorNr, inputID);
            if (stats != null) {
                stats.workerDeathCount++;
                stats.totalDeathCount++;
                if (snailDeath)
                    stats.totalSnailDeaths++;
                stats.CalcAndResetTimeAsType(serverTime);
            }
        }

        public void ResetCurrentPlayerStats(int actorNr, int inputID) {
            var stats = GetPlayerStats(actorNr, inputID);
            if (stats != null) {
                stats.currentKillCount = 0;
                stats.currentQueenKillCount = 0;
                stats.currentBerryDeposits = 0;
                stats.currentBerryThrowIns = 0;
                stats.currentGlanceCount = 0;
                stats.currentSnailDistance = 0;
            }
        }

        public void UpdateSnailDistance(int actorNr, int inputID, Math.Vector2 snailPos) {
            var stats = GetPlayerStats(actorNr, inputID);
            if (stats != null)
                stats.UpdateSnailDistance(snailPos);
        }

        /// <summary>
        /// Credits the ride of whoever is still on the snail when the game ends.
        /// </summary>
        public void UpdateFinalSnailDistance(Game game) {
            for (var i = 0; i < playerStats.Count; i++) {
                var stats = playerStats[i];
                var entity = game.gameState.GetEntityByActorNr(stats.actorNr, stats.inputID);
                if (entity != null && entity.isRidingSnail) {
                    var snail = game.gameState.GetEntityReferenceOfType(entity, Entity.EntityType.Snail, 0);
                    if (snail != null)
                        stats.UpdateSnailDistance(snail.pos);
                }
            }
        }

        public void UpdateFinalTimeSpentAsType(Game game) {
            for (var i = 0; i < playerStats.Count; i++) {
                if (!playerStats[i].dropped)
                    playerStats[i].CalcAndResetTimeAsType(game.gameState.serverTime);
            }
        }

        /// <summary>
        /// Keeps a running mean of each connected player's actor ping, one sample per call.
        /// </summary>
        public void UpdatePlayerPings(Game game) {
            for (var i = 0; i < playerStats.Count; i++) {
                var stats = playerStats[i];
                var actor = game.gameState.GetActor(stats.actorNr);
                if (actor != null && !stats.dropped) {
                    stats.ping = (uint)(((ulong)stats.ping * stats.pingCount + actor.ping) / (stats.pingCount + 1));
                    stats.pingCount++;
                }
            }
        }
    }
}
