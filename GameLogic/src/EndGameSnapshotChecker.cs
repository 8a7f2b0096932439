/*
 * Chooses at most one end-of-match snapshot label and a hex center point, and stores both on the
 * match's end-game state. Check first works out the hex center from the win condition, then, only
 * when checkSnapshot is true, tries enum values 1 through 7 and keeps the first result that is not
 * None. The spatial checks test entities against a circle of the configured hex radius around that
 * center, while the other checks read the current game's stat tracker or end-game state.
 * GetEndGameHexPosition also writes winningEntityId for economy wins, and it runs before any check
 * reads the end-game state.
 */
using System.Collections.Generic;
using GameLogic.Math;
using GameLogic.Utility;

namespace GameLogic
{
    public static class EndGameSnapshotChecker
    {
        public static void Check(Game game, bool checkSnapshot, GameState.WinCondition winCondition)
        {
            // Both fields are written even when checkSnapshot is false, so the stored snapshot is
            // overwritten with None in that case.
            GameState.EndGameSnapshot endGameSnapshot = GameState.EndGameSnapshot.None;
            float hexRadius = Game.gameConfiguration.hex.radius;
            Vector2 hexPosition = GetEndGameHexPosition(game.gameState, hexRadius);
            if (checkSnapshot)
            {
                // Priority comes from the numeric enum values. The loop ends as soon as a check
                // returns something other than None, so a lower value wins over any higher one
                // that would also match.
                for (int s = 1; s < 8 && endGameSnapshot == GameState.EndGameSnapshot.None; s++)
                {
                    GameState.EndGameSnapshot snapshot = (GameState.EndGameSnapshot)s;
                    switch (snapshot)
                    {
                        case GameState.EndGameSnapshot.ThatsAmore:
                            endGameSnapshot = CheckThatsAmore(game, hexPosition, hexRadius);
                            break;
                        case GameState.EndGameSnapshot.FamilyReunion:
                            endGameSnapshot = CheckFamilyReunion(game, hexPosition, hexRadius, winCondition);
                            break;
                        case GameState.EndGameSnapshot.FamilyPortrait:
                            endGameSnapshot = CheckFamilyPortrait(game, hexPosition, hexRadius);
                            break;
                        case GameState.EndGameSnapshot.NonStopSnail:
                            endGameSnapshot = CheckNonStopSnail(game);
                            break;
                        case GameState.EndGameSnapshot.HesOnFire:
                            endGameSnapshot = CheckHesOnFire(game);
                            break;
                        case GameState.EndGameSnapshot.HeadShot:
                            endGameSnapshot = CheckHeadShot(game);
                            break;
                        case GameState.EndGameSnapshot.HatTrick:
                            endGameSnapshot = CheckHatTrick(game);
                            break;
                    }
                }
            }
            
            game.gameState.matchState.endGameState.hexCenter = hexPosition;
            game.gameState.matchState.endGameState.endGameSnapshot = endGameSnapshot;
        }

        /// <summary>
        /// Reads the headShotVictory flag straight from the current game's stats.
        /// </summary>
        static GameState.EndGameSnapshot CheckHeadShot(Game game)
        {
            GameState.EndGameSnapshot snapshot = GameState.EndGameSnapshot.None;
            if (game.statTracker.currentGame.headShotVictory)
            {
                snapshot = GameState.EndGameSnapshot.HeadShot;
            }
            return snapshot;
        }

        /// <summary>
        /// Needs both a snail win and a stat tracker that never recorded the snail disengaging.
        /// </summary>
        static GameState.EndGameSnapshot CheckNonStopSnail(Game game)
        {
            GameState.EndGameSnapshot snapshot = GameState.EndGameSnapshot.None;
            if (game.gameState.matchState.endGameState.winCondition == GameState.WinCondition.Snail && !game.statTracker.currentGame.snailDisengaged)
            {
                snapshot = GameState.EndGameSnapshot.NonStopSnail;
            }
            return snapshot;
        }

        static GameState.EndGameSnapshot CheckThatsAmore(Game game, Vector2 hexCenter, float hexRadius)
        {
            GameState.EndGameSnapshot snapshot = GameState.EndGameSnapshot.None;
            // Only the first Moon among the static entities, indices 0 up to staticEntityCount
            // minus 1, is considered. Without one the result stays None.
            Entity moon = null;
            for (int s = 0; s < game.gameState.staticEntityCount; s++)
            {
                Entity entity = game.gameState.entities[s];
                if (entity.entityType == Entity.EntityType.Moon)
                {
                    moon = entity;
                    break;
                }
            }

            if (moon != null)
            {
                Vector2 moonCenter = moon.colliderCenter;
                float moonRadius = moon.radius;
                float distance = (moonCenter - hexCenter).magnitude;
                // The moon's whole circle must lie inside the hex circle. With moon radius 3 and
                // hex radius 10, a moon center 6 away gives 9, which passes, and 8 away gives 11,
                // which fails.
                if (hexRadius >= distance + moonRadius)
                {
                    snapshot = GameState.EndGameSnapshot.ThatsAmore;
                }
            }
            return snapshot;
        }

        static GameState.EndGameSnapshot CheckFamilyReunion(Game game, Vector2 hexCenter, float hexRadius, GameState.WinCondition winCondition)
        {
            GameState.EndGameSnapshot snapshot = GameState.EndGameSnapshot.None;
            // All eight player entities must be found inside the hex radius.
            int numPlayerEntities = 8;
            Team.Color winningTeam = game.gameState.matchState.endGameState.team;
            List<Simulation.EntityTrace> localEntities = new List<Simulation.EntityTrace>();
            // The filter keeps living player entities. On a military win it also keeps a dead
            // queen that is not on the winning team, so the queen whose death ended the match
            // still counts toward the eight. This uses the winCondition parameter, not the stored
            // one.
            Simulation.EntitiesWithinRadius(game, hexCenter, hexRadius, localEntities, x => x.isPlayerEntity && (!x.died || (x.isQueen && x.teamColor != winningTeam && winCondition == GameState.WinCondition.Military)));
            int playerCount = 0;
            foreach (Simulation.EntityTrace entity in localEntities)
            {
                if (entity.entity.isPlayerEntity)
                {
                    playerCount += 1;
                }
            }
            if (playerCount == numPlayerEntities)
            {
                snapshot = GameState.EndGameSnapshot.FamilyReunion;
            }
            return snapshot;
        }

        static GameState.EndGameSnapshot CheckFamilyPortrait(Game game, Vector2 hexCenter, float hexRadius)
        {
            GameState.EndGameSnapshot snapshot = GameState.EndGameSnapshot.None;
            List<Simulation.EntityTrace> localEntities = new List<Simulation.EntityTrace>();
            // Only living player entities are gathered here, unlike the reunion check, so a dead
            // player never counts.
            Simulation.EntitiesWithinRadius(game, hexCenter, hexRadius, localEntities, x => x.isPlayerEntity && !x.died);
            Team.Color winningTeam = game.gameState.matchState.endGameState.team;
            int numTeamEntities = 4;
            int playerCount = 0;
            foreach (Simulation.EntityTrace entity in localEntities)
            {
                // Exactly four living winning-team players inside the radius are needed. Three or
                // five both give None.
                if (entity.entity.isPlayerEntity && entity.entity.teamColor == winningTeam)
                {
                    playerCount += 1;
                }
            }
            if (playerCount == numTeamEntities)
            {
                snapshot = GameState.EndGameSnapshot.FamilyPortrait;
            }
            return snapshot;
        }

        static GameState.EndGameSnapshot CheckHesOnFire(Game game)
        {
            GameState.EndGameSnapshot snapshot = GameState.EndGameSnapshot.None;
            // Only economy wins qualify, and the first matching player ends the search.
            if (game.gameState.matchState.endGameState.winCondition == GameState.WinCondition.Economy)
            {
                List<GameLogic.Stats.PlayerGameStats> playerStats = game.statTracker.currentGame.playerStats;
                for (int p = 0; p < playerStats.Count; p++)
                {
                    GameLogic.Stats.PlayerGameStats stats = playerStats[p];
                    // Matches a winning-team player whose totalBerryThrowIns equals the winning
                    // team's berryCount in game state.
                    if (stats.team == game.gameState.matchState.endGameState.team && stats.totalBerryThrowIns == game.gameState.teams[game.gameState.matchState.endGameState.team.Index()].berryCount)
                    {
                        snapshot = GameState.EndGameSnapshot.HesOnFire;
                        break;
                    }
                }
            }
            return snapshot;
        }

        static GameState.EndGameSnapshot CheckHatTrick(Game game)
        {
            GameState.EndGameSnapshot snapshot = GameState.EndGameSnapshot.None;
            // Only military wins qualify.
            if (game.gameState.matchState.endGameState.winCondition == GameState.WinCondition.Military)
            {
                List<GameLogic.Stats.PlayerGameStats> playerStats = game.statTracker.currentGame.playerStats;
                for (int p = 0; p < playerStats.Count; p++)
                {
                    GameLogic.Stats.PlayerGameStats stats = playerStats[p];
                    // The player must be on the winning team, have queen kills equal to
                    // MatchGameMode.MaxQueenLives, and have no deaths.
                    if (stats.team == game.gameState.matchState.endGameState.team 
                        && stats.totalQueenKillCount == MatchGameMode.MaxQueenLives 
                        && stats.totalDeathCount == 0)
                    {
                        snapshot = GameState.EndGameSnapshot.HatTrick;
                        break;
                    }
                }
            }
            return snapshot;
        }

        /// <summary>
        /// The center stays at zero when no win condition matches or the entity lookup returns
        /// null. That zero point is still passed through the vertical adjustment at the end.
        /// </summary>
        static Vector2 GetEndGameHexPosition(GameState gameState, float hexRadius)
        {
            Vector2 hexPosition = Vector2.zero;
            GameState.EndGameState endGameState = gameState.matchState.endGameState;
            if (endGameState.winCondition == GameState.WinCondition.Military)
            {
                Team.Color losingTeam = endGameState.team.OtherTeam();
                // On a military win the hex is placed on the losing team's queen.
                Entity entity = gameState.GetQueenEntityForTeam(losingTeam);
                if (entity != null)
                {
                    // If the winning entity id no longer resolves to an entity, the hex centers on
                    // the queen's collider.
                    if (gameState.GetEntityByEntityID(endGameState.winningEntityId) == null)
                    {
                        hexPosition = entity.colliderRect.center;
                    }
                    else
                    {
                        Vector2 diff = endGameState.killingEntityPos - entity.pos;
                        // When the killer's recorded position is under 4 units from the queen, the
                        // hex goes to the midpoint between them. For a queen at (10,0) and a
                        // killer at (12,0), diff is (2,0), its magnitude is 2, and the center is
                        // (11,0). At 5 units it uses the queen's collider center instead.
                        if (diff.magnitude < 4)
                        {
                            hexPosition = entity.pos + diff * 0.5f;
                        }
                        else
                        {
                            hexPosition = entity.colliderRect.center;
                        }
                    }
                }
            }
            else if (endGameState.winCondition == GameState.WinCondition.Snail)
            {
                // On a snail win the hex centers on the snail entity's collider.
                Entity entity = gameState.GetEntityByEntityID(gameState.matchState.endGameState.snailId);
                if (entity != null)
                {
                    hexPosition = entity.colliderRect.center;
                }
            }
            else if (endGameState.winCondition == GameState.WinCondition.Economy)
            {
                Team team = gameState.teams[endGameState.team.Index()];
                // On an economy win the hex centers on the entity of the team's last berry
                // deposit.
                Entity entity = gameState.GetEntityByEntityID(team.lastBerryDepositEntityId);
                if (entity != null)
                {
                    // This is a side effect on the end-game state. The winning entity id becomes
                    // the depositing entity's interactingEntityId rather than the deposit entity's
                    // own id.
                    gameState.matchState.endGameState.winningEntityId = entity.interactingEntityId;
                    hexPosition = entity.colliderRect.center;
                }
            }

            // The center is passed to HexUtility together with the hex height derived from the
            // radius and the configured view bounds, and whatever it returns becomes the final
            // center.
            float hexHeight = HexUtility.CalculateHeightFromRadius(hexRadius);
            return HexUtility.AdjustCenterForVerticalBounds(hexPosition, hexHeight, Game.gameConfiguration.hex.viewBounds);
        }
    }
}
