/*
 * Holds one team's match state: its color, berry and queen-kill counts, match points, base
 * position and alert timing. Fields marked for GameStateSerializer take part in game-state
 * serialization; the spawn and deposit lists are not marked. The reset methods clear per-level and
 * per-match data, and CopyTo writes a snapshot into another Team. The remaining methods choose
 * where a runner leaves after depositing and where queens and runners spawn, using game.random and
 * the game state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GameLogic.Interfaces;
using GameLogic.Math;
using GameLogic.Utility;

namespace GameLogic
{
    [GameStateSerializerObject]
    public class Team : ICopyable<Team>
    {
        [GameStateSerializerField]
        public Color color;

        [GameStateSerializerField]
        public bool blackTeam;

        /// <summary>
        /// Ticks up 1 when a berry is deposited
        /// If the berry is the 6th on, a berry becomes worth 2
        /// If the berry is the 11th on, a berry becomes worth 3
        /// 
        /// Ticks down 1 when a queen dies.
        /// The above logic is reset.
        /// If you go below 0, your opponent gains a berry
        /// </summary>
        [GameStateSerializerField(false, 0, false, 0, GameStateSerializer.DeltaEncodingType.Normal)]
        public int berryCount;

        /// <summary>
        /// The total number of queens killed, resets to zero every game
        /// </summary>
        [GameStateSerializerField(false, 0, false, 0, GameStateSerializer.DeltaEncodingType.Normal)]
        public int queenKills;

        [GameStateSerializerField(false, 0, false, 0, GameStateSerializer.DeltaEncodingType.Normal)]
        public bool snailWin;

        [GameStateSerializerField]
        public byte matchPoints;

        [GameStateSerializerField]
        public uint lastBerryDepositEntityId;

        /// <summary>
        /// These lists carry no serializer attribute; CopyTo shares the spawn lists by reference
        /// but copies deposit ids one by one.
        /// </summary>
        public List<SpawnLocation> queenSpawnLocations;
        public List<SpawnLocation> runnerSpawnLocations;
        public List<UInt32> berryDepositIDs;

        [GameStateSerializerField(false, 0, false, 0, GameStateSerializer.DeltaEncodingType.Normal)]
        public Vector2 basePos;

        [GameStateSerializerField(false, 0, false, 0, GameStateSerializer.DeltaEncodingType.Normal)]
        public double lastAlertTime;

        /// <summary>
        /// Compares colors by enum value and hashes their underlying int.
        /// </summary>
        public struct ColorComparer : IEqualityComparer<Color>
        {
            public bool Equals(Color x, Color y)
            {
                return x == y;
            }

            public int GetHashCode(Color obj)
            {
                return ((int)obj).GetHashCode();
            }
        }

        /// <summary>
        /// End is a sentinel used to size the serialized color field, so new colors must go before
        /// it.
        /// </summary>
        public enum Color
        {
            None,
            Red,
            Blue,
            Spectator,
            End
        };

        public static Color Red = Color.Red;
        public static Color Blue = Color.Blue;
        public static Color None = Color.None;


        public static int BitsNeededForTeamColor = GameLogic.Utility.Extensions.Extensions.NumberOfBitsRequiredForEnumExcludingEnd((int)Color.End);

        /// <summary>
        /// Scratch list reused by GetExitBerryDepsoit and emptied at the end of each call.
        /// </summary>
        List<Entity> exitSlots;

        /// <summary>
        /// A team built with Color.None has no spawn lists, so ResetForNewLevel and the spawn
        /// methods need a colored team.
        /// </summary>
        public Team(Team.Color color)
        {
            this.color = color;

            if (this.color != Color.None)
            {
                runnerSpawnLocations = new List<SpawnLocation>();
                queenSpawnLocations = new List<SpawnLocation>();
            }

            berryDepositIDs = new List<uint>();
            exitSlots = new List<Entity>();
        }

        /// <summary>
        /// Clears level data first, then match points.
        /// </summary>
        public void ResetForNewMatch()
        {
            ResetForNewLevel();
            matchPoints = 0;
        }

        public void ResetForNewLevel()
        {
            ResetBerryDeposits();
            runnerSpawnLocations.Clear();
            queenSpawnLocations.Clear();
        }

        public void ResetBerryDeposits()
        {
            berryDepositIDs.Clear();
        }

        /// <summary>
        /// The target's berryDepositIDs list is refilled in place, so it must already exist, as the
        /// constructor ensures.
        /// </summary>
        public void CopyTo(Team team)
        {
            team.color = this.color;
            team.blackTeam = this.blackTeam;
            team.berryCount = this.berryCount;
            team.queenKills = this.queenKills;
            team.snailWin = this.snailWin;
            team.matchPoints = this.matchPoints;
            team.lastBerryDepositEntityId = this.lastBerryDepositEntityId;
            team.queenSpawnLocations = this.queenSpawnLocations;
            team.runnerSpawnLocations = this.runnerSpawnLocations;

            team.berryDepositIDs.Clear();
            for (int i = 0; i < berryDepositIDs.Count; ++i)
            {
                team.berryDepositIDs.Add(berryDepositIDs[i]);
            }

            team.basePos = this.basePos;
            team.lastAlertTime = this.lastAlertTime;
        }

        public override string ToString()
        {
            return color.ToString();
        }

        public void AddBerryDepositID(UInt32 id)
        {
            berryDepositIDs.Add(id);
        }

        /// <summary>
        /// Example: deposits 1, 2 and 3, with 1 entered. If 2 is open and has the same tag, it is
        /// chosen. If only 3, with a different tag, is open, the second pass picks 3. If neither is
        /// open, 1 is returned. Every deposit id must resolve to an entity.
        /// </summary>
        public Entity GetExitBerryDepsoit(Game game, Entity depositEntered)
        {
            // Find an open BerryDeposit. If there is no other team with an open
            // BerryDeposit, pick the BerryDeposit the runner just deposited in.
            Entity ret = null;

            int i;

            for (i = 0; i < this.berryDepositIDs.Count; i++)
            {
                if (depositEntered.id != this.berryDepositIDs[i])
                {
                    Entity slot = game.gameState.GetEntityByEntityID(this.berryDepositIDs[i]);

                    if (slot.isOpen && slot.tag == depositEntered.tag)
                    {
                        this.exitSlots.Add(slot);
                    }
                }
            }

            if (this.exitSlots.Count == 0)
            {
                for (int j = 0; j < this.berryDepositIDs.Count; j++)
                {
                    if (depositEntered.id != this.berryDepositIDs[j])
                    {
                        Entity slot = game.gameState.GetEntityByEntityID(this.berryDepositIDs[j]);

                        if (slot.isOpen)
                        {
                            this.exitSlots.Add(slot);
                        }
                    }
                }
            }

            if (this.exitSlots.Count > 0)
            {
                ret = this.exitSlots[game.random.Next(this.exitSlots.Count)];
            }
            else
            {
                ret = depositEntered;
            }

            exitSlots.Clear();

            return ret;
        }

        /// <summary>
        /// Queen spawns are matched by order, so 0 deaths uses the spawn with order 0 and 1 death
        /// the spawn with order 1; the assert checks that one exists.
        /// </summary>
        public SpawnLocation CurrentQueenSpawn(int queenDeaths)
        {
            SpawnLocation ret = null;

            for (int i = 0; i < queenSpawnLocations.Count; ++i)
            {
                SpawnLocation spawn = queenSpawnLocations[i];
                if (spawn.order == queenDeaths)
                {
                    ret = spawn;
                    break;
                }
            }

            Game.staticPlatform.Assert(ret != null,
                string.Format("Could not find a queen spawn for {0} with {1} queen deaths and {2} queen spawns",
                    color.ToString(), queenDeaths, queenSpawnLocations.Count));

            return ret;
        }

        /// <summary>
        /// In tutorials, AI runners get AI spawns by position: the count of earlier non-queen AI
        /// teammates in the player list. For example, the second such runner gets aiSpawns[1]. The
        /// count is updated after the match check, so the entity never counts itself. Otherwise the
        /// first free non-AI spawn is taken, or spawn 0 as a fallback even if it is busy or
        /// AI-only.
        /// </summary>
        public SpawnLocation NextRunnerSpawn(Game game, Entity entity)
        {
            SpawnLocation ret = null;

            if (game.gameState.gameMode == GameState.GameMode.Tutorial && entity.isAIControlled)
            {
                List<SpawnLocation> aiSpawns = new List<SpawnLocation>();
                foreach (SpawnLocation spawn in game.gameState.teams[entity.teamColor.Index()].runnerSpawnLocations)
                {
                    if (spawn.ai)
                    {
                        aiSpawns.Add(spawn);
                    }
                }

                int playerIndex = 0;
                for (int i = 0; i < game.gameState.playerCount; ++i)
                {
                    Player player = game.gameState.players[i];

                    if (entity.inputID == player.inputID && entity.actorNr == player.actorNr)
                    {
                        ret = aiSpawns[playerIndex];
                        break;
                    }

                    if (!player.IsQueen && player.team == entity.teamColor && player.aiControlled)
                    {
                        playerIndex++;
                    }
                }
            }
            else
            {
                // Find a non-occupied spawn point (but not ai only)
                for (int i = 0; i < runnerSpawnLocations.Count; ++i)
                {
                    SpawnLocation spawn = runnerSpawnLocations[i];
                    if (spawn.InUse(game) == false && spawn.ai == false)
                    {
                        ret = runnerSpawnLocations[i];
                        break;
                    }
                }

                // If none, take the first available spawn
                if (ret == null)
                {
                    ret = runnerSpawnLocations[0];
                }
            }

            // Writes the entity's respawn time onto the chosen spawn, which changes that shared
            // SpawnLocation.
            ret.respawnTime = entity.respawnTime;

            return ret;
        }
    }
}
