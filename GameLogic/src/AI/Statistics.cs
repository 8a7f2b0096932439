/*
 * Gathers per-team measurements around one entity for AI decisions. CalculateStatistics first
 * resets every dictionary and list. It then makes one pass over the first 500 entity slots,
 * recording distances from the entity to berries, warriors, runners, queens, transform gates and
 * the snail, and collecting warriors and snail gates. A second pass counts enemy warriors near
 * each queen and runner. Snail progress, queen lives and open berry deposits are filled in next,
 * and finally every list is sorted. All results are public fields keyed by Team.Color Blue and Red
 * and are rebuilt on each call, so readers see the values from the latest call.
 */
using System;
using System.Collections.Generic;

using GameLogic.Math;

namespace GameLogic.AI
{
    public class Statistics
    {
        // Runner Responsiveness
        public Dictionary<Team.Color, List<NumberEntity>> distanceToWarrior;
        /// <summary>
        /// distanceToCherry holds every berry and non-empty berry stack under both colours. The
        /// three transform lists hold gates offering attack, speed or shield upgrades, with neutral
        /// gates listed under both colours.
        /// </summary>
        public Dictionary<Team.Color, List<NumberEntity>> distanceToCherry;
        public Dictionary<Team.Color, List<NumberEntity>> distanceToWarriorTransform;
        public Dictionary<Team.Color, List<NumberEntity>> distanceToSheildTransform;
        public Dictionary<Team.Color, List<NumberEntity>> distanceToSpeedTransform;
        // Snail Urgency
        public Dictionary<Team.Color, List<NumberEntity>> distanceToBase;
        /// <summary>
        /// Both colours get the same snail entry and distance; the entries stay cleared when no
        /// in-use snail is found.
        /// </summary>
        public Dictionary<Team.Color, NumberEntity> distanceToSnail;
        /// <summary>
        /// numRunner and numWarrior count members per team that are alive and not transforming.
        /// </summary>
        public Dictionary<Team.Color, int> numRunner;
        public Dictionary<Team.Color, int> numWarrior;
        // Protection / Assassination
        public Dictionary<Team.Color, List<NumberEntity>> distanceToRunner;
        /// <summary>
        /// Subset of distanceToRunner made up of runners holding a berry, sharing the same entries.
        /// </summary>
        public Dictionary<Team.Color, List<NumberEntity>> distanceToBerryRunner;
        /// <summary>
        /// One entry per runner whose value counts enemy warriors within threshold; after sorting,
        /// the most surrounded runner comes first.
        /// </summary>
        public Dictionary<Team.Color, List<NumberEntity>> surroundingRunner;
        /// <summary>
        /// Horizontal gap between the snail and each team's snail gate.
        /// </summary>
        public Dictionary<Team.Color, double> remainingSnail;
        /// <summary>
        /// Team deposits not yet filled: berryDepositIDs.Count minus berryCount.
        /// </summary>
        public Dictionary<Team.Color, int> remainingResources;
        /// <summary>
        /// True when any runner of that team is riding the snail.
        /// </summary>
        public Dictionary<Team.Color, bool> isRidingSnail;
        // Queen
        public Dictionary<Team.Color, NumberEntity> distanceToQueen;
        /// <summary>
        /// Derived from the opposing team's queenKills rather than the team's own record.
        /// </summary>
        public Dictionary<Team.Color, int> queenLives;
        /// <summary>
        /// Value counts enemy warriors within threshold of that team's queen.
        /// </summary>
        public Dictionary<Team.Color, NumberEntity> surroundingQueen;
        /// <summary>
        /// This starts as an empty entry, and CalculateStatistics calls Clear on it before anything
        /// assigns it. It is only assigned when the entity for actor 1 exists.
        /// </summary>
        public NumberEntity followEntity;

        /// <summary>
        /// Scratch data rebuilt on each call: warriors found in the first pass, and the last snail
        /// gate seen per colour.
        /// </summary>
        private List<Entity> warriors = new List<Entity>();
        private Dictionary<Team.Color, Entity> snailGate = new Dictionary<Team.Color, Entity>();

        /// <summary>
        /// Creates the Blue and Red keys in every dictionary up front, so CalculateStatistics can
        /// index them directly without existence checks.
        /// </summary>
        public Statistics()
        {
            distanceToWarrior = new Dictionary<Team.Color, List<NumberEntity>>();
            distanceToWarrior.Add(Team.Color.Blue, new List<NumberEntity>());
            distanceToWarrior.Add(Team.Color.Red, new List<NumberEntity>());

            distanceToCherry = new Dictionary<Team.Color, List<NumberEntity>>();
            distanceToCherry.Add(Team.Color.Blue, new List<NumberEntity>());
            distanceToCherry.Add(Team.Color.Red, new List<NumberEntity>());

            distanceToWarriorTransform = new Dictionary<Team.Color, List<NumberEntity>>();
            distanceToWarriorTransform.Add(Team.Color.Blue, new List<NumberEntity>());
            distanceToWarriorTransform.Add(Team.Color.Red, new List<NumberEntity>());

            distanceToSpeedTransform = new Dictionary<Team.Color, List<NumberEntity>>();
            distanceToSpeedTransform.Add(Team.Color.Blue, new List<NumberEntity>());
            distanceToSpeedTransform.Add(Team.Color.Red, new List<NumberEntity>());

            distanceToSheildTransform = new Dictionary<Team.Color, List<NumberEntity>>();
            distanceToSheildTransform.Add(Team.Color.Blue, new List<NumberEntity>());
            distanceToSheildTransform.Add(Team.Color.Red, new List<NumberEntity>());

            distanceToBase = new Dictionary<Team.Color, List<NumberEntity>>();
            distanceToBase.Add(Team.Color.Blue, new List<NumberEntity>());
            distanceToBase.Add(Team.Color.Red, new List<NumberEntity>());

            distanceToSnail = new Dictionary<Team.Color, NumberEntity>();
            distanceToSnail.Add(Team.Color.Blue, new NumberEntity());
            distanceToSnail.Add(Team.Color.Red, new NumberEntity());

            numRunner = new Dictionary<Team.Color, int>();
            numRunner.Add(Team.Color.Blue, 0);
            numRunner.Add(Team.Color.Red, 0);

            numWarrior = new Dictionary<Team.Color, int>();
            numWarrior.Add(Team.Color.Blue, 0);
            numWarrior.Add(Team.Color.Red, 0);

            distanceToRunner = new Dictionary<Team.Color, List<NumberEntity>>();
            distanceToRunner.Add(Team.Color.Blue, new List<NumberEntity>());
            distanceToRunner.Add(Team.Color.Red, new List<NumberEntity>());

            distanceToBerryRunner = new Dictionary<Team.Color, List<NumberEntity>>();
            distanceToBerryRunner.Add(Team.Color.Blue, new List<NumberEntity>());
            distanceToBerryRunner.Add(Team.Color.Red, new List<NumberEntity>());

            surroundingRunner = new Dictionary<Team.Color, List<NumberEntity>>();
            surroundingRunner.Add(Team.Color.Blue, new List<NumberEntity>());
            surroundingRunner.Add(Team.Color.Red, new List<NumberEntity>());

            remainingSnail = new Dictionary<Team.Color, double>();
            remainingSnail.Add(Team.Color.Blue, 0);
            remainingSnail.Add(Team.Color.Red, 0);

            remainingResources = new Dictionary<Team.Color, int>();
            remainingResources.Add(Team.Color.Blue, 20);
            remainingResources.Add(Team.Color.Red, 20);

            isRidingSnail = new Dictionary<Team.Color, bool>();
            isRidingSnail.Add(Team.Color.Blue, false);
            isRidingSnail.Add(Team.Color.Red, false);

            distanceToQueen = new Dictionary<Team.Color, NumberEntity>();
            distanceToQueen.Add(Team.Color.Blue, new NumberEntity());
            distanceToQueen.Add(Team.Color.Red, new NumberEntity());

            queenLives = new Dictionary<Team.Color, int>();
            queenLives.Add(Team.Color.Blue, 3);
            queenLives.Add(Team.Color.Red, 3);

            surroundingQueen = new Dictionary<Team.Color, NumberEntity>();
            surroundingQueen.Add(Team.Color.Blue, new NumberEntity());
            surroundingQueen.Add(Team.Color.Red, new NumberEntity());
        }

        /// <summary>
        /// threshold is compared with strict less-than: with threshold 100, a warrior 60 units from
        /// a queen counts and one exactly 100 away does not.
        /// </summary>
        public void CalculateStatistics(Game game, Entity entity, double threshold)
        {
            // Every per-team result is reset first, so entities that no longer qualify do not
            // carry over from an earlier call.
            distanceToWarrior[Team.Color.Blue].Clear();
            distanceToWarrior[Team.Color.Red].Clear();

            distanceToCherry[Team.Color.Blue].Clear();
            distanceToCherry[Team.Color.Red].Clear();

            distanceToWarriorTransform[Team.Color.Blue].Clear();
            distanceToWarriorTransform[Team.Color.Red].Clear();

            distanceToSpeedTransform[Team.Color.Blue].Clear();
            distanceToSpeedTransform[Team.Color.Red].Clear();

            distanceToSheildTransform[Team.Color.Blue].Clear();
            distanceToSheildTransform[Team.Color.Red].Clear();

            distanceToBase[Team.Color.Blue].Clear();
            distanceToBase[Team.Color.Red].Clear();

            Entity snail = null;

            NumberEntity temp = distanceToSnail[Team.Color.Blue];
            temp.Clear();
            temp = distanceToSnail[Team.Color.Red];
            temp.Clear();

            numRunner[Team.Color.Blue] = 0;
            numRunner[Team.Color.Red] = 0;

            numWarrior[Team.Color.Blue] = 0;
            numWarrior[Team.Color.Red] = 0;

            distanceToRunner[Team.Color.Blue].Clear();
            distanceToRunner[Team.Color.Red].Clear();

            distanceToBerryRunner[Team.Color.Blue].Clear();
            distanceToBerryRunner[Team.Color.Red].Clear();

            surroundingRunner[Team.Color.Blue].Clear();
            surroundingRunner[Team.Color.Red].Clear();

            remainingSnail[Team.Color.Blue] = 0;
            remainingSnail[Team.Color.Red] = 0;

            // Placeholder values; remainingResources and queenLives are recomputed from team state
            // further down.
            remainingResources[Team.Color.Blue] = 20;
            remainingResources[Team.Color.Red] = 20;

            isRidingSnail[Team.Color.Blue] = false;
            isRidingSnail[Team.Color.Red] = false;

            temp = distanceToQueen[Team.Color.Blue];
            temp.Clear();
            temp = distanceToQueen[Team.Color.Red];
            temp.Clear();

            queenLives[Team.Color.Blue] = 3;
            queenLives[Team.Color.Red] = 3;

            temp = surroundingQueen[Team.Color.Blue];
            temp.Clear();
            temp = surroundingQueen[Team.Color.Red];
            temp.Clear();

            followEntity.Clear();

            warriors.Clear();
            snailGate.Clear();

            // Reference point is the horizontal centre of the collider at its min y. The scan
            // measures other entities the same way, while berry deposits and the snail gap use pos
            // instead.
            Vector2 entityPos = entity.colliderRect.min;
            entityPos.x += entity.colliderRect.width / 2.0f;
            
            // When an entity is found, followEntity is built from it with value 0.
            Entity session = game.gameState.GetEntityByActorNr(1, 0);
            if(session != null)
            {
                followEntity = new NumberEntity(session, 0);
            }

            // do EVERYTHING
            for (int ei = 0; ei < 500; ei++)
            {
                // Walks a fixed 500 slots of gameState.entities, so that list must hold at least
                // 500 entries; slots with inUse false are skipped.
                Entity e = game.gameState.entities[ei];
                if (e.inUse)
                {
                    Vector2 pos = e.colliderRect.min;
                    pos.x += e.colliderRect.width / 2.0f;
                    // Cherry / berrystack
                    if (e.isBerry || (e.isBerryStack && e.berryCount > 0))
                    {
                        // This check sits outside the died test, so berries are listed even from
                        // dead or transforming entities. The same entry is added under both
                        // colours.
                        NumberEntity cherry = new NumberEntity();

                        cherry.value = (pos - entityPos).magnitude;
                        cherry.SetEntity(e);

                        distanceToCherry[Team.Color.Red].Add(cherry);
                        distanceToCherry[Team.Color.Blue].Add(cherry);
                    }
                    // Warriors, runners and queens are recorded only while alive and not
                    // transforming; berries, gates and the snail are not filtered this way.
                    if (!e.died && !e.IsTransforming())
                    {
                        if (e.isWarrior)
                        {
                            NumberEntity warrior = new NumberEntity();

                            warrior.value = (pos - entityPos).magnitude;
                            warrior.SetEntity(e);

                            // Listed under the warrior's own team; the entity is also kept in
                            // warriors for the threat pass after the loop.
                            distanceToWarrior[e.teamColor].Add(warrior);
                            numWarrior[e.teamColor]++;
                            warriors.Add(e);
                        }
                        if (e.isRunner)
                        {
                            NumberEntity runner = new NumberEntity();

                            runner.value = (pos - entityPos).magnitude;
                            runner.SetEntity(e);

                            distanceToRunner[e.teamColor].Add(runner);
                            numRunner[e.teamColor]++;
                            // One riding runner is enough to set the team flag.
                            if (e.isRidingSnail)
                            {
                                isRidingSnail[e.teamColor] = true;
                            }
                            if (e.isHoldingBerry)
                            {
                                distanceToBerryRunner[e.teamColor].Add(runner);
                            }
                            // A second entry with no distance set goes to surroundingRunner; its
                            // value is later raised as a warrior count, independent of the
                            // distance entry above.
                            runner = new NumberEntity();
                            runner.SetEntity(e);
                            surroundingRunner[e.teamColor].Add(runner);
                        }
                        if (e.isQueen)
                        {
                            // If a team has several queens, the last one scanned replaces the
                            // earlier ones; the distance entry and the threat-count entry are kept
                            // apart.
                            distanceToQueen[e.teamColor] = new NumberEntity(e, (pos - entityPos).magnitude);

                            NumberEntity queen = new NumberEntity();
                            queen.SetEntity(e);
                            surroundingQueen[e.teamColor] = queen;
                        }
                    }
                    if (e.isTransformGate)
                    {
                        // Reads the gate record by entity id to check its upgrades; one gate can
                        // set any combination of the three flags.
                        TransformGate gate = game.gameState.GetGateByEntityID(e.id);

                        bool speedTransform = false,
                            shieldTransform = false,
                            attackTransform = false;

                        foreach (Upgrade upgrade in gate.upgrades)
                        {
                            if (upgrade.type == Upgrade.Type.Speed)
                                speedTransform = true;
                            if (upgrade.type == Upgrade.Type.Shield)
                                shieldTransform = true;
                            // Any of these five weapon upgrades counts as an attack transform.
                            if (upgrade.type == Upgrade.Type.Lance
                                || upgrade.type == Upgrade.Type.Sword
                                || upgrade.type == Upgrade.Type.Laser
                                || upgrade.type == Upgrade.Type.MorningStar
                                || upgrade.type == Upgrade.Type.PhysicalMorningStar)
                                attackTransform = true;
                        }

                        // Check upgrades
                        NumberEntity numberEntity = new NumberEntity();
                        numberEntity.value = (pos - entityPos).magnitude;
                        numberEntity.SetEntity(e);

                        // A gate with Team.Color.None goes into both colours' lists, and an owned
                        // gate goes only into its own colour's.
                        if (e.teamColor == Team.Color.None)
                        {
                            if (attackTransform)
                            {
                                distanceToWarriorTransform[Team.Color.Blue].Add(numberEntity);
                                distanceToWarriorTransform[Team.Color.Red].Add(numberEntity);
                            }
                            if (speedTransform)
                            {
                                distanceToSpeedTransform[Team.Color.Blue].Add(numberEntity);
                                distanceToSpeedTransform[Team.Color.Red].Add(numberEntity);
                            }
                            if (shieldTransform)
                            {
                                distanceToSheildTransform[Team.Color.Blue].Add(numberEntity);
                                distanceToSheildTransform[Team.Color.Red].Add(numberEntity);
                            }
                        }
                        else
                        {
                            if (attackTransform)
                            {
                                distanceToWarriorTransform[e.teamColor].Add(numberEntity);
                            }
                            if (speedTransform)
                            {
                                distanceToSpeedTransform[e.teamColor].Add(numberEntity);
                            }
                            if (shieldTransform)
                            {
                                distanceToSheildTransform[e.teamColor].Add(numberEntity);
                            }
                        }
                    }
                    if (e.isSnailGate)
                    {
                        // This reads snailGate for both colours after the loop. If no gate of one
                        // colour exists, that key is never added and remainingSnail stays 0.
                        snailGate[e.teamColor] = e;
                    }
                    // The last snail scanned is kept. Both colours get the same distance, computed
                    // as entityPos - pos, which has the same magnitude as pos - entityPos.
                    if (e.isSnail)
                    {
                        snail = e;
                        distanceToSnail[Team.Color.Red] = new NumberEntity(e, (entityPos - pos).magnitude);
                        distanceToSnail[Team.Color.Blue] = new NumberEntity(e, (entityPos - pos).magnitude);
                    }
                }
            }

            // Second pass: each warrior adds 1 to the enemy queen's count and to each enemy
            // runner's count when within threshold. For example, two Blue warriors 40 and 150
            // units from the Red queen with threshold 100 raise the Red queen's value by one.
            foreach(Entity warrior in warriors)
            {
                Vector2 warriorPos = warrior.colliderRect.min;
                warriorPos.x += warrior.colliderRect.width / 2.0f;

                // Runner counting sits inside the queen check, so a team's runners are scored only
                // when that team's queen was found in the scan.
                if ((warrior.teamColor == Team.Color.Blue) && (surroundingQueen[Team.Color.Red].entity != null))
                {
                    if ((surroundingQueen[Team.Color.Red].pos - warriorPos).magnitude < threshold)
                    {
                        // The entry is read out, incremented and written back into the dictionary.
                        NumberEntity queen = surroundingQueen[Team.Color.Red];
                        queen.value++;
                        surroundingQueen[Team.Color.Red] = queen;
                    }
                    for (int ei = 0; ei < surroundingRunner[Team.Color.Red].Count; ei++)
                    {
                        NumberEntity runner = surroundingRunner[Team.Color.Red][ei];
                        if ((runner.pos - warriorPos).magnitude < threshold)
                        {
                            runner.value++;
                            // Stores the incremented entry back at index ei.
                            surroundingRunner[Team.Color.Red][ei] = runner;
                        }
                    }
                }
                if ((warrior.teamColor == Team.Color.Red) && (surroundingQueen[Team.Color.Blue].entity != null))
                {
                    if ((surroundingQueen[Team.Color.Blue].pos - warriorPos).magnitude < threshold)
                    {
                        NumberEntity queen = surroundingQueen[Team.Color.Blue];
                        queen.value++;
                        surroundingQueen[Team.Color.Blue] = queen;
                    }
                    for (int ei = 0; ei < surroundingRunner[Team.Color.Blue].Count; ei++)
                    {
                        NumberEntity runner = surroundingRunner[Team.Color.Blue][ei];
                        if ((runner.pos - warriorPos).magnitude < threshold)
                        {
                            runner.value++;
                            surroundingRunner[Team.Color.Blue][ei] = runner;
                        }
                    }
                }
            }
            
            // Example: a snail at x 400 with the Blue gate at x 100 and the Red gate at x 900
            // gives Blue 300 and Red 500.
            if (snail != null && snailGate.ContainsKey(Team.Color.Blue) && snailGate.ContainsKey(Team.Color.Red)
                && snailGate[Team.Color.Blue] != null && snailGate[Team.Color.Red] != null)
            {
                remainingSnail[Team.Color.Blue] = System.Math.Abs(snail.pos.x - snailGate[Team.Color.Blue].pos.x);
                remainingSnail[Team.Color.Red] = System.Math.Abs(snail.pos.x - snailGate[Team.Color.Red].pos.x);
            }

            // QUEEN
            queenLives[Team.Color.Blue] = MatchGameMode.MaxQueenLives - game.gameState.redTeam.queenKills;
            // Each side's lives are MaxQueenLives minus the queen kills scored by the other team;
            // if MaxQueenLives is 3 and Blue has 2 kills, Red has 1 left.
            queenLives[Team.Color.Red] = MatchGameMode.MaxQueenLives - game.gameState.blueTeam.queenKills;


            // BERRY
            Team.Color[] colors = { Team.Color.Red, Team.Color.Blue };

            // The same steps run for Red and then Blue. For example, 12 deposit ids with a
            // berryCount of 5 give 7 remaining, and only unoccupied deposits get an entry in
            // distanceToBase.
            Team team = game.gameState.redTeam;
            remainingResources[team.color] = team.berryDepositIDs.Count - team.berryCount;
            foreach (uint id in team.berryDepositIDs)
            {
                // Measured from entityLoop.pos rather than the collider centre used in the scan.
                Entity entityLoop = game.gameState.GetEntityByEntityID(id);

                if (!entityLoop.isOccupied)
                {
                    NumberEntity numberEntity = new NumberEntity();
                    numberEntity.value = (entityLoop.pos - entityPos).magnitude;
                    numberEntity.SetEntity(entityLoop);

                    distanceToBase[team.color].Add(numberEntity);
                }
            }
            team = game.gameState.blueTeam;
            remainingResources[team.color] = team.berryDepositIDs.Count - team.berryCount;
            foreach (uint id in team.berryDepositIDs)
            {
                Entity entityLoop = game.gameState.GetEntityByEntityID(id);
                if (!entityLoop.isOccupied)
                {
                    NumberEntity numberEntity = new NumberEntity();
                    numberEntity.value = (entityLoop.pos - entityPos).magnitude;
                    numberEntity.SetEntity(entityLoop);

                    distanceToBase[team.color].Add(numberEntity);
                }
            }

            // The distance lists are sorted nearest first using the sign of the difference, so
            // fractional gaps such as 0.4 still order correctly. surroundingRunner alone is sorted
            // descending, most surrounded runner first.
            foreach (Team.Color c in colors)
            {
                distanceToCherry[c].Sort(new Comparison<NumberEntity>((a, b) => {
                    return System.Math.Sign(a.value - b.value);
                }));
                distanceToRunner[c].Sort(new Comparison<NumberEntity>((a, b) => {
                    return System.Math.Sign(a.value - b.value);
                }));
                distanceToWarrior[c].Sort(new Comparison<NumberEntity>((a, b) => {
                    return System.Math.Sign(a.value - b.value);
                }));
                distanceToWarriorTransform[c].Sort(new Comparison<NumberEntity>((a, b) => {
                    return System.Math.Sign(a.value - b.value);
                }));
                distanceToSpeedTransform[c].Sort(new Comparison<NumberEntity>((a, b) => {
                    return System.Math.Sign(a.value - b.value);
                }));
                distanceToSheildTransform[c].Sort(new Comparison<NumberEntity>((a, b) => {
                    return System.Math.Sign(a.value - b.value);
                }));
                distanceToBase[c].Sort(new Comparison<NumberEntity>((a, b) => {
                    return System.Math.Sign(a.value - b.value);
                }));
                distanceToBerryRunner[c].Sort(new Comparison<NumberEntity>((a, b) => {
                    return System.Math.Sign(a.value - b.value);
                }));
                surroundingRunner[c].Sort(new Comparison<NumberEntity>((a, b) => {
                    return System.Math.Sign(b.value - a.value);
                }));
            }
        }
    }
}
