/*
 * Drives one AI entity by turning planning, pathing and combat checks into an integer action each
 * time GetAction is called. Decisions happen in macro steps, and between them the last direction,
 * attack and dive are replayed. At each step, UpdateNextTarget refreshes statistics and runs the
 * role's condition planner on its own slower countdown. UpdatePath then rebuilds or prunes the
 * path on the chosen graph, UpdateAttack sets attack or dive from enemy positions, and movement
 * rules turn the offset to the head path node into direction input. The prev fields, timers and
 * path carry state between calls.
 */
using System;
using System.Linq;
using GameLogic.Math;
using GameLogic.Utility;

namespace GameLogic.AI.HeuristicAgent
{
    using Math = System.Math;

    public class Agent : AgentInterface
    {
        /// <summary>
        /// When set, GetAction returns 0 at once and leaves every timer and saved value as it was.
        /// </summary>
        public bool idle;
        public Vector2 nextPos;
        /// <summary>
        /// Output of the previous macro step. It is replayed on every call until the next decision,
        /// and the jump, flight and transformation rules also read it.
        /// </summary>
        public Vector2 prevDirection = new Vector2();
        public bool prevAttack = false;
        public bool prevDive = false;
        /// <summary>
        /// Position at the last macro decision. UpdatePath compares it with the current position to
        /// detect passed nodes, and a gap above 5 units forces a replan.
        /// </summary>
        public Vector2 prevLoc = new Vector2();
        public uint prevGate = 0;

        /// <summary>
        /// Countdowns measured in calls. The action countdown counts GetAction calls outside
        /// spawning. The plan and target countdowns count macro steps, because UpdatePath and
        /// UpdateNextTarget only run when a new macro action starts.
        /// </summary>
        public double currentPlanUpdateTime;
        public double maxPlanUpdateTime;
        public double maxTargetUpdateTime;
        public double currentTargetUpdateTime;
        public double currentActionUpdateTime;
        public double maxActionUpdateTime;

        public Entity entity;
        public bool attack;
        /// <summary>
        /// Dead zone used by most offset comparisons and node-reached tests: an offset of 0.2 or
        /// less on an axis is treated as zero.
        /// </summary>
        public float epsilon = 0.2f;
        public bool wasGrounded;
        public bool longJump;
        /// <summary>
        /// Counts airborne macro steps with jump held before a short hop releases jump; the
        /// grounded jump rules set it to 2.
        /// </summary>
        public int shortHopTimer;

        /// <summary>
        /// The attack latch is set to 10 on a new attack. The flight timer spaces out the flaps of
        /// flying agents and is reloaded from configuration after each flap.
        /// </summary>
        public int attackTimer;
        public int flightTimer;
        /// <summary>
        /// Per-agent slack added to the attack boxes in UpdateAttack. It is set only in the
        /// constructor, so it stays fixed for the agent's lifetime.
        /// </summary>
        public double currentAttackDistanceNoise;

        public bool dive;
        public int diveTimer;

        /// <summary>
        /// +1 for Red and -1 for any other team colour; used as the forced horizontal input while
        /// riding the snail.
        /// </summary>
        public int correctSnailDirection;

        /// <summary>
        /// Remaining nodes to visit. Index 0 is the node being steered toward, and UpdatePath
        /// removes nodes from the front.
        /// </summary>
        public Path path = new Path();

        public RunnerConditions runnerConditions;
        public WarriorConditions warriorConditions;
        public QueenConditions queenConditions;

        /// <summary>
        /// Assigned by UpdateNextTarget according to role and passed to UpdatePath when the path is
        /// rebuilt.
        /// </summary>
        public NavigationalGraph usedGraph;
        public Statistics stats;
        public Plan currentPlan;

        public GraphNode lastEdgeNode;

        /// <summary>
        /// Reads the update limits and the noise range from the global configuration. The three
        /// role condition objects all share the manager's random generator.
        /// </summary>
        public Agent(Game game, Entity entity, AIManager manager)
        {
            
            this.entity = entity;
            this.maxTargetUpdateTime = Game.gameConfiguration.ai.algorithmParam.maxTargetUpdate;
            this.maxPlanUpdateTime = Game.gameConfiguration.ai.algorithmParam.maxPlanUpdate;
            this.maxActionUpdateTime = Game.gameConfiguration.ai.algorithmParam.maxMacroActions;
            // Next(20) gives 0 to 19, so the first decision lands on the 5th to 24th non-spawning
            // call and agents created together need not decide on the same call.
            this.currentActionUpdateTime = 5 + manager.random.Next(20);
            this.runnerConditions = new RunnerConditions(manager.random);
            this.warriorConditions = new WarriorConditions(manager.random);
            this.queenConditions = new QueenConditions(manager.random);
            this.stats = new Statistics();

            this.correctSnailDirection = entity.teamColor == Team.Color.Red ? 1 : -1;

            this.attackTimer = 0;
            this.diveTimer = 0;
            double range = game.gameState.inTutorial ? Game.gameConfiguration.ai.algorithmParam.tutorialAttackDistanceNoise : Game.gameConfiguration.ai.algorithmParam.defaultAttackDistanceNoise;
            // Noise is uniform between half and all of the range. With a range of 1 and NextDouble
            // 0.4 it is 0.5 + 0.2 = 0.7.
            this.currentAttackDistanceNoise = (0.5f + 0.5f * manager.random.NextDouble()) * range;
        }

        /// <summary>
        /// Maps Red to Blue and Blue to Red, and any other colour to None. UpdateAttack uses it to
        /// pick the enemy entries in the statistics.
        /// </summary>
        internal Team.Color GetOppositeTeamColor()
        {
            if (entity.teamColor == Team.Color.Red)
                return Team.Color.Blue;
            else if (entity.teamColor == Team.Color.Blue)
                return Team.Color.Red;
            else
                return Team.Color.None;
        }
        
        /// <summary>
        /// Builds a readable label such as [Team: Red - Type: Runner - ID: 3]; any entity that is
        /// neither warrior nor queen is labelled Runner.
        /// </summary>
        string GetIdentifier(Entity e)
        {
            return "[Team: " + e.teamColor.ToString() + " - Type: " + (e.isWarrior ? "Warrior" : (e.isQueen ? "Queen" : "Runner")) + " - ID: " + e.inputID.ToString() + "]";
        }

        /// <summary>
        /// Returns the encoded action for this call and re-decides only when the macro countdown
        /// has run out.
        /// </summary>
        public int GetAction(Game game, Entity entity, AIManager manager)
        {
            if (idle)
            {
                return 0;
            }
            int action = 0;
            Vector2 direction = Vector2.zero;

            // The entity passed in replaces the stored one, so every helper below works on the
            // instance handed in this call.
            this.entity = entity;

            // The reference point is the middle of the collider on x and its min edge on y, and
            // every offset below is measured from it.
            Vector2 currentPos = entity.colliderRect.min;
            currentPos.x += entity.colliderRect.width / 2;

            Entity targetEntity;
            // The target is read before UpdateNextTarget runs in this call, so a path rebuilt in
            // this step heads for the target stored at the start of the call.
            Vector2 target = GetTargetLocationPosition(manager, entity, currentPos, out targetEntity);
            // Velocity times the duration of one macro action (dT times its length in calls). This
            // is the expected displacement before the next decision, used by the flyers' overshoot
            // check.
            Vector2 update = entity.dP * (float) (manager.dT * maxActionUpdateTime);
            // Spawning
            if (!entity.isSpawning && currentActionUpdateTime > 0)
            {
                // The countdown pauses while spawning. With a value of 5, the fifth non-spawning
                // call brings it to 0, and that same call takes the decision branch.
                currentActionUpdateTime--;
            }
            if (entity.isSpawning || currentActionUpdateTime > 0)
            {
                // While spawning or inside a macro action, the last decision is replayed unchanged
                // and the path and timers are not touched.
                direction = prevDirection;
                action = manager.DirectionToInteger(prevDirection, prevAttack, prevDive);
            }
            else
            {
                // New macro action.
                currentActionUpdateTime = maxActionUpdateTime;

                // A move of more than 5 units since the last decision means the stored path no
                // longer starts near the agent. Zeroing the plan countdown here makes UpdatePath
                // rebuild in this same step, unless the agent is an airborne runner.
                if ((prevLoc - currentPos).magnitude > 5)
                {
                    ForceNewPlan();
                }

                // Update all the decision making aspects.
                UpdateNextTarget(manager, game);
                // UpdateNextTarget runs first because it assigns usedGraph, which UpdatePath
                // needs, and refreshes the statistics that UpdateAttack reads.
                UpdatePath(usedGraph, currentPos, target, update, targetEntity);
                UpdateAttack(game, currentPos, entity.dP);

                var nodes = path.nodes;

                // The flight timer ticks once per macro step, not once per call.
                if (flightTimer > 0)
                {
                    flightTimer--;
                }

                //Convert the next node's coordinate to a
                //directional vector from the current position.

                Vector2 diff = nextPos - currentPos;

                // Behaviour processing.

                if (entity.isGrounded)
                {
                    // Ground contact ends any dive or long jump from the previous step. The ranges
                    // below are thresholds on horizontal offset (jumps, low hop) and on vertical
                    // offset (high hop).
                    dive = false;
                    longJump = false;
                    float flatJumpRange = 4.0f;
                    float highJumpRange = 3.4f;
                    float lowHopRange = 3.0f;
                    float highHopRange = 2.65f;
                    if (entity.isRunner)
                    {
                        // Jump classification applies only when the head node has entityID
                        // uint.MaxValue and is more than epsilon above. With dx 3.6 and dy 2 the
                        // result is a long jump cut short by the hop timer. With dx 2.5 and dy 2
                        // it is just a short hop. With dx 3.2, or with dy 3, it is neither.
                        if (diff.y > epsilon && nodes.Count > 0 && nodes[0].entityID == uint.MaxValue)
                        {
                            if (Math.Abs(diff.x) > flatJumpRange)
                                longJump = true;
                            else if (Math.Abs(diff.x) > highJumpRange && diff.y < highHopRange)
                            {
                                longJump = true;
                                shortHopTimer = 2;
                            }
                            else if (Math.Abs(diff.x) < lowHopRange && diff.y < highHopRange)
                                shortHopTimer = 2;

                        }
                    }

                    // A long jump only sets horizontal input here, and while airborne it keeps
                    // steering by the plain sign of dx.
                    if (longJump)
                    {
                        direction.x = Math.Sign(diff.x);
                    }
                    else
                    {
                        if (entity.isRunner)
                        {
                            // Horizontal movement modulation
                            if (nodes.Count > 0 && nodes[0].entityID == uint.MaxValue)
                            {
                                // Toward a head node with entityID uint.MaxValue, the runner
                                // ignores horizontal offsets up to 1 unit; toward any other node,
                                // only offsets up to epsilon.
                                if (Math.Abs(diff.x) > 1f)
                                {
                                    direction.x = Math.Sign(diff.x);
                                }
                            }
                            else
                            {
                                if (Math.Abs(diff.x) > epsilon)
                                {
                                    direction.x = Math.Sign(diff.x);
                                }
                            }
                            // Vertical movement modulation
                            if (diff.y > epsilon)
                            {
                                // With more nodes ahead, the runner jumps only if already moving
                                // toward the node (non-negative dot product) and is either running
                                // faster than 1 unit horizontally or within 1 unit of being
                                // beneath it. On the last node it jumps regardless.
                                if (nodes.Count > 1)
                                {
                                    float perpRange = 1f;

                                    bool isPerp = Math.Abs(diff.x) < perpRange;
                                    if (Vector2.Dot(entity.dP, diff) >= 0 && (Math.Abs(entity.dP.x) > 1f | isPerp))
                                        direction.y = 1;
                                }
                                else
                                {
                                    direction.y = 1;
                                }

                            }
                            else if (diff.y < -epsilon)
                            {
                                // When the node is below, jump is pressed only for a head node
                                // with entityID uint.MaxValue; other nodes below get no vertical
                                // input.
                                if (nodes.Count > 0 && nodes[0].entityID == uint.MaxValue)
                                {
                                    direction.y = 1;
                                }
                            }
                            else
                            {
                                // When the node is roughly level, the runner jumps across gaps
                                // wider than 3 units if the head node is an edge node. For a snail
                                // target it also jumps when the gap is between 2 and 3 units.
                                float maxHalfBerryJumpX = 3f;
                                float minHalfBerryJumpX = 2f;
                                if (Math.Abs(diff.x) > maxHalfBerryJumpX)
                                {
                                    if (nodes.Count > 0 && nodes[0].edgeNode)
                                        direction.y = 1;
                                }
                                else if (targetEntity != null && targetEntity.entityType == Entity.EntityType.Snail &&
                                    Math.Abs(diff.x) > minHalfBerryJumpX)
                                {
                                    direction.y = 1;
                                }
                            }
                        }
                        else
                        {
                            // Warriors and queens on the ground steer by sign with the epsilon
                            // dead zone and press up whenever the node is above.
                            if (Math.Abs(diff.x) > epsilon)
                            {
                                direction.x = Math.Sign(diff.x);
                            }
                            if (diff.y > epsilon)
                            {
                                direction.y = 1;
                            }
                        }
                    }
                }
                else
                {
                    // In the air, outside a long jump and toward a node with entityID
                    // uint.MaxValue, the agent steers when more than 0.75 off horizontally, or
                    // when falling within 0.5 vertically of the node.
                    if (!longJump)
                    {
                        if (nodes.Count > 0 && nodes[0].entityID == uint.MaxValue)
                        {
                            if (Math.Abs(diff.x) > 0.75f ||
                             (entity.dP.y < 0 && Math.Abs(diff.y) < 0.5f))
                            {
                                direction.x = Math.Sign(diff.x);
                            }
                            else if (entity.isRunner && nodes.Count == 1)
                            {
                                // A runner on its final node and close horizontally brakes or
                                // corrects. If already moving toward the node faster than 4 it
                                // pushes the other way, and if moving away it steers back. With
                                // dP.x 5 and dx 0.5 the input is -1; with dP.x -2 and dx 0.5 it is
                                // +1.
                                if (Math.Sign(entity.dP.x) == Math.Sign(diff.x))
                                {
                                    if (Math.Abs(entity.dP.x) > 4)
                                        direction.x = -Math.Sign(diff.x);
                                }
                                else
                                {
                                    direction.x = Math.Sign(diff.x);
                                }
                            }
                        }
                        else if (Math.Abs(diff.x) > epsilon)
                        {
                            direction.x = Math.Sign(diff.x);
                        }
                    }
                    else if (Math.Abs(diff.x) > epsilon)
                    {
                        direction.x = Math.Sign(diff.x);
                    }
                    if (diff.y > epsilon)
                    {
                        // Runners hold jump for as long as the node is above them.
                        if (entity.isRunner)
                        {
                            direction.y = 1;
                        }
                        else
                        {
                            // Flyers flap only when the flight timer has run out and up was not
                            // pressed in the last step, so this branch never sets up on two macro
                            // steps in a row. Each flap reloads the timer.
                            if ((flightTimer == 0 && prevDirection.y != 1))
                            {
                                direction.y = 1;
                                flightTimer = Game.gameConfiguration.ai.algorithmParam.flightTimer;
                            }

                            // Overshoot check: if the node's side flips after the expected
                            // displacement, the node would be passed before the next decision, so
                            // horizontal input is dropped. For example, a node 1 unit to the right
                            // with update.x 1.5 gives signs +1 and -1.
                            if (Math.Sign(nextPos.x - currentPos.x) != Math.Sign(nextPos.x - currentPos.x - update.x))
                            {
                                direction.x = 0;
                            }
                        }
                    }
                    else
                    {
                        // A queen more than 2 units above the node and within 1 unit of it
                        // horizontally dives.
                        if (entity.isQueen && diff.y < -2f && Math.Abs(diff.x) < 1f)
                        {
                            dive = true;
                        }
                    }
                }
                if (entity.isRunner)
                {
                    // For runners, an attack decision becomes jump input and is cleared, so it
                    // does not start the attack latch below.
                    if (attack)
                    {
                        attack = false;
                        direction.y = 1;
                    }

                    // On the ground, jump is not held for two macro steps in a row; the second
                    // press is turned into a release.
                    if (entity.isGrounded && prevDirection.y == 1 && direction.y == 1)
                    {
                        direction.y = 0;
                    }

                    // Once airborne after a jump press, jump stays held until landing or until the
                    // short-hop countdown below releases it.
                    if (!entity.isGrounded && prevDirection.y == 1)
                    {
                        direction.y = 1;
                    }

                    // With the timer at 2, jump stays held on the first airborne step (timer goes
                    // to 1) and is released on the second (timer goes to 0).
                    if (!entity.isGrounded && shortHopTimer > 0 && direction.y == 1)
                    {
                        shortHopTimer--;
                        if (shortHopTimer == 0)
                            direction.y = 0;
                    }

                    // While riding the snail, jump is suppressed and the horizontal input is fixed
                    // to the team direction set in the constructor.
                    if (entity.isRidingSnail)
                    {
                        direction.y = 0;
                        direction.x = correctSnailDirection;
                    }

                    // During transformation the runner neither jumps nor attacks, and its
                    // horizontal input alternates between -1 and 0 each macro step based on the
                    // previous step.
                    if (entity.IsTransforming())
                    {
                        direction.y = 0;
                        if (prevDirection.x == -1)
                        {
                            direction.x = 0;
                        }
                        else
                        {
                            direction.x = -1;
                        }
                        attack = false;
                    }
                }

                // A rising edge of attack starts a 10-step latch, and the flag then stays true for
                // 10 macro steps including this one, whatever UpdateAttack decides. The dive latch
                // below works the same way.
                if (attack && !prevAttack)
                {
                    attackTimer = 10;
                }

                if (attackTimer > 0)
                {
                    attackTimer--;
                    attack = true;
                }

                if (dive && !prevDive)
                {
                    diveTimer = 10;
                }

                if (diveTimer > 0)
                {
                    diveTimer--;
                    dive = true;
                }

                // The same encoder replays this decision on the following calls until the
                // countdown expires.
                action = manager.DirectionToInteger(direction, attack, dive);
            
                // Set the direction a previous direction to see
                //whether it changed.
                prevDirection = direction;
                // These saved values feed the replay branch and the latch edge detection, and
                // prevLoc feeds the passed-node tests and the 5-unit jump check at the next
                // decision.
                prevDive = dive;
                prevAttack = attack;

                prevLoc = currentPos;
                prevGate = entity.gateEnteredId;
                wasGrounded = entity.isGrounded;
            }
            return action;
        }

        /// <summary>
        /// Prunes this agent's candidate lists using the targets that allies have already claimed
        /// in the shared table.
        /// </summary>
        private void FilterStatistics(AIManager manager, Entity entity, Statistics stats)
        {
            // Entries keyed by this agent's own inputID are skipped, so only allies' choices
            // filter the lists.
            foreach (var targeted in manager.targetLocations[this.entity.teamColor])
            {
                if (entity.inputID != targeted.Key)
                {
                    // Removes each candidate that an ally targets. Stepping i back after RemoveAt
                    // keeps the element that slid into slot i from being skipped; cherries and
                    // bases below are filtered the same way.
                    for (int i = 0; i < stats.distanceToWarriorTransform[this.entity.teamColor].Count; i++)
                    {
                        Entity e = stats.distanceToWarriorTransform[this.entity.teamColor][i].entity;
                        if (targeted.Value.EqualToEntity(e.id))
                        {
                            stats.distanceToWarriorTransform[this.entity.teamColor].RemoveAt(i);
                            i--;
                        }
                    }

                    // Only when neither team's riding flag is set and a snail is known does an
                    // ally targeting that snail set this team's riding flag in these statistics.
                    NumberEntity snailInfo = stats.distanceToSnail[this.entity.teamColor];
                    if (!stats.isRidingSnail[Team.Color.Red] && !stats.isRidingSnail[Team.Color.Blue] && snailInfo.entity != null)
                    {
                        if (targeted.Value.EqualToEntity(snailInfo.entity.id))
                        {
                            stats.isRidingSnail[this.entity.teamColor] = true;
                        }
                    }

                    for (int i = 0; i < stats.distanceToCherry[this.entity.teamColor].Count; i++)
                    {
                        Entity e = stats.distanceToCherry[this.entity.teamColor][i].entity;
                        if (targeted.Value.EqualToEntity(e.id))
                        {
                            stats.distanceToCherry[this.entity.teamColor].RemoveAt(i);
                            i--;
                        }
                    }
                    for (int i = 0; i < stats.distanceToBase[this.entity.teamColor].Count; i++)
                    {
                        Entity e = stats.distanceToBase[this.entity.teamColor][i].entity;
                        if (targeted.Value.EqualToEntity(e.id))
                        {
                            stats.distanceToBase[this.entity.teamColor].RemoveAt(i);
                            i--;
                        }
                    }

                }
            }
        }

        // Shares targeting with other allies to prevent mutual farming.
        private Vector2 GetTargetLocationPosition(AIManager manager, Entity entity, Vector2 currentLocation, out Entity targetEntity)
        {
            // Falls back to the agent's own position and no entity when there is no entry for its
            // inputID or the entry is not valid, so the path then leads to where it already
            // stands.
            Vector2 target = currentLocation;
            targetEntity = null;
            NumberEntity number;
            if (manager.targetLocations[entity.teamColor].TryGetValue(entity.inputID, out number))
            {
                if (number.valid)
                {
                    target = number.pos;
                    targetEntity = number.entity;
                }
            }
            return target;
        }

        /// <summary>
        /// Runs the role's planner once every maxTargetUpdateTime + 1 macro steps: each run sets
        /// the countdown to the maximum, and each following step only decrements it. With 3, it
        /// runs on steps 1, 5 and 9. UpdatePath zeroes the countdown to force a run on the next
        /// step.
        /// </summary>
        private void UpdateNextTarget(AIManager manager, Game game)
        {
            // Next target plan
            if (currentTargetUpdateTime > 0)
            {
                currentTargetUpdateTime--;
                return;
            }
            currentTargetUpdateTime = maxTargetUpdateTime;

            stats.CalculateStatistics(game, entity, 4d);

            // Only runners have their statistics filtered by allies' targets before planning, and
            // they navigate on the run graph; warriors and queens use the fly graph.
            if (entity.isRunner)
            {
                FilterStatistics(manager, entity, stats);
                runnerConditions.PlanAhead(game, stats, entity, manager);
                usedGraph = manager.runGraph;
            }
            if (entity.isWarrior)
            {
                warriorConditions.PlanAhead(game, stats, entity, manager);
                usedGraph = manager.flyGraph;
            }
            if (entity.isQueen)
            {
                queenConditions.PlanAhead(game, stats, entity, manager);
                usedGraph = manager.flyGraph;
            }
        }

        /// <summary>
        /// Either follows the stored path, pruning reached nodes from the front, or rebuilds it
        /// from the graph. The countdown is decremented before the test, so with maxPlanUpdateTime
        /// 3 a rebuild happens every third macro step. Airborne runners never rebuild, so a rebuild
        /// that falls due mid-air waits until landing.
        /// </summary>
        private void UpdatePath(NavigationalGraph graph, Vector2 currentPos, Vector2 target, Vector2 update, Entity targetEntity)
        {
            if (currentPlanUpdateTime > 0)
            {
                currentPlanUpdateTime--;
            }
            if (currentPlanUpdateTime > 0 || (entity.isRunner && !entity.isGrounded))
            {
                // Remove any node where its either at the current location or we have passed it already.
                for (int nodeIndex = 0; nodeIndex < path.nodes.Count; nodeIndex--, nodeIndex++)
                {
                    // The loop index is stepped back and then forward, so it stays 0. Each pass
                    // examines the current head, and the loop ends at the first head that is kept
                    // or when the list is empty.
                    var curNode = path.nodes[0];
                    GraphNode nextNode = null;
                    Vector2 nodeLoc = curNode.location;
                    Vector2 diff = nodeLoc - currentPos;
                    float distance = diff.magnitude;

                    if (nodeIndex + 1 < path.nodes.Count)
                    {
                        nextNode = path.nodes[nodeIndex + 1];
                    }

                    bool removeNode = false;
                    if (entity.isRunner)
                    {
                        // An airborne runner skips a head node when all of these hold: it and the
                        // next node both have an entityID other than uint.MaxValue; they are not
                        // both edge nodes; the segment between them is level; and the agent is
                        // already past the head along that segment.
                        if (nextNode != null && curNode.entityID != uint.MaxValue && nextNode.entityID != uint.MaxValue)
                        {
                            if (!curNode.edgeNode || !nextNode.edgeNode)
                            {
                                if (!entity.isGrounded)
                                {
                                    Vector2 d = nextNode.location - nodeLoc;
                                    if (Math.Abs(d.y) < epsilon && Vector2.Dot(d, diff) < 0)
                                    {
                                        removeNode = true;
                                    }
                                }
                            }
                        }
                        // A grounded runner has reached a head node within epsilon. For a node
                        // whose entityID is not uint.MaxValue, the node also counts as reached
                        // once its x lies on the other side from where it was at the last
                        // decision. With node x 10, prevLoc x 9.5 and current x 10.4, the signs
                        // are +1 and -1, so the node is removed.
                        if (entity.isGrounded)
                        {
                            removeNode = distance < epsilon || (curNode.entityID != uint.MaxValue  && Math.Sign(nodeLoc.x - currentPos.x) != Math.Sign(nodeLoc.x - prevLoc.x));
                        }
                    }
                    else
                    {
                        // Flyers drop a node within epsilon, or one lying between the previous and
                        // current positions, where the vectors to it from those two points face
                        // opposite ways.
                        removeNode = distance < epsilon || Vector2.Dot(curNode.location - currentPos, curNode.location - prevLoc) < 0;
                    }


                    if (!removeNode)
                    {
                        break;
                    }

                    path.nodes.RemoveAt(0);
                }

                if (path.nodes.Count > 0)
                {
                    nextPos = path.nodes[0].location;
                }
                else
                {
                    // With the path empty, the agent holds position and a rebuild is scheduled for
                    // the next macro step.
                    nextPos = currentPos;
                    ForceNewPlan();
                }
            }
            else
            {
                // Generate a new path.
                currentPlanUpdateTime = maxPlanUpdateTime;
                // GetPath receives the path object itself, and the adjustments below work on the
                // nodes it leaves there.
                graph.GetPath(path, currentPos, target);

                // If a target is not an entity then it its position itself. (Explode ability)
                if(targetEntity == null)
                {
                    GraphNode targetNode = new GraphNode(target, 0u, true);
                    path.nodes.Add(targetNode);
                }
                else
                {
                    // If the target is a snail and the final two points are both edges
                    // Remove the last node to make sure its not confused on it on the side of the map.
                    if (targetEntity.entityType == Entity.EntityType.Snail)
                    {
                        var count = path.nodes.Count;
                        if (count >= 2 && path.nodes[count - 1].edgeNode
                            && path.nodes[count -2].edgeNode)
                        {
                            path.nodes.RemoveAt(count - 1);
                        }
                    }

                    // For these target types, the target's own position is appended as the final
                    // node after the graph nodes.
                    if (targetEntity.entityType == Entity.EntityType.TransformGate ||
                            targetEntity.entityType == Entity.EntityType.Berry ||
                            targetEntity.entityType == Entity.EntityType.Runner ||
                            targetEntity.entityType == Entity.EntityType.Warrior ||
                            targetEntity.entityType == Entity.EntityType.Runner)
                    {
                        var targetNode = new GraphNode(target, 0u, true);
                        path.nodes.Add(targetNode);
                    }
                }

                // When more than one node remains, the first is dropped so steering starts at the
                // second. With one node or none, the agent heads straight for the target.
                if (path.nodes.Count > 1)
                {
                    path.nodes.RemoveAt(0);
                    nextPos = path.nodes[0].location;
                }
                else
                {
                    nextPos = target;
                    // Re-evaluate, we could not get to the target location, or we are already *there*.
                    currentTargetUpdateTime = 0;
                }
            }
        }

        /// <summary>
        /// Clears attack and dive, then tests the enemy queen, then the first entry of the enemy
        /// warrior list, then the first of the enemy runner list against the boxes for this
        /// entity's weapon. The first hit sets one flag and returns. Boxes come from the tutorial
        /// or default parameters.
        /// </summary>
        private void UpdateAttack(Game game, Vector2 pos, Vector2 dir)
        {
            attack = false;
            dive = false;

            // find nearest target

            var runnerList = stats.distanceToRunner[GetOppositeTeamColor()];
            var warriorList = stats.distanceToWarrior[GetOppositeTeamColor()];
            var queenEntity = stats.distanceToQueen[GetOppositeTeamColor()];

            GameConfigurationSerializer.AIAttackParams aIAttackParams = game.gameState.inTutorial ? Game.gameConfiguration.ai.tutorialAttackParams : Game.gameConfiguration.ai.defaultAttackParams;

            // Sword: the enemy must be within box.y vertically, within box.x plus noise
            // horizontally, and in the direction of current horizontal velocity. With box (2, 1)
            // and noise 0.3, an enemy 2.1 ahead and 0.5 higher is hit, since 2.1 < 2.3. A zero
            // velocity has sign 0, which only matches an enemy at the same x.
            if (entity.mainAttackType == Attack.Type.Sword)
            {
                GameConfigurationSerializer.AIAttackTypeParams aIAttackTypeParams = aIAttackParams.sword;
                Vector2 connectBoxQ = aIAttackTypeParams.queen;
                Vector2 connectBoxK = aIAttackTypeParams.warrior;
                Vector2 connectBoxR = aIAttackTypeParams.runner;

                Vector2 enemyLoc = Vector2.zero;
                if (queenEntity.entity != null)
                {
                    enemyLoc = queenEntity.pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxQ.y && Math.Abs(pos.x - enemyLoc.x) < connectBoxQ.x + currentAttackDistanceNoise
                        && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                    
                }
                if(warriorList.Count > 0)
                {
                    enemyLoc = warriorList[0].pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxK.y && Math.Abs(pos.x - enemyLoc.x) < connectBoxK.x + currentAttackDistanceNoise
                        && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
                if(runnerList.Count > 0)
                {
                    enemyLoc = runnerList[0].pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxR.y && Math.Abs(pos.x - enemyLoc.x) < connectBoxR.x + currentAttackDistanceNoise
                        && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
            }
            // Lance uses the same box and facing tests as the sword, with its own parameters.
            if (entity.mainAttackType == Attack.Type.Lance)
            {
                GameConfigurationSerializer.AIAttackTypeParams aIAttackTypeParams = aIAttackParams.lance;
                Vector2 connectBoxQ = aIAttackTypeParams.queen;
                Vector2 connectBoxK = aIAttackTypeParams.warrior;
                Vector2 connectBoxR = aIAttackTypeParams.runner;

                Vector2 enemyLoc = Vector2.zero;
                if (queenEntity.entity != null)
                {
                    enemyLoc = queenEntity.pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxQ.y && Math.Abs(pos.x - enemyLoc.x) < connectBoxQ.x + currentAttackDistanceNoise
                        && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                    
                }
                if(warriorList.Count > 0)
                {
                    enemyLoc = warriorList[0].pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxK.y && Math.Abs(pos.x - enemyLoc.x) < connectBoxK.x + currentAttackDistanceNoise
                        && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
                if(runnerList.Count > 0)
                {
                    enemyLoc = runnerList[0].pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxR.y && Math.Abs(pos.x - enemyLoc.x) < connectBoxR.x + currentAttackDistanceNoise
                        && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
            }

            // Morning star has no facing test, and the noise widens its box on both axes.
            if (entity.mainAttackType == Attack.Type.MorningStar)
            {
                GameConfigurationSerializer.AIAttackTypeParams aIAttackTypeParams = aIAttackParams.morningStar;
                Vector2 connectBoxQ = aIAttackTypeParams.queen;
                Vector2 connectBoxK = aIAttackTypeParams.warrior;
                Vector2 connectBoxR = aIAttackTypeParams.runner;

                Vector2 enemyLoc = Vector2.zero;
                if (queenEntity.entity != null)
                {
                    enemyLoc = queenEntity.pos;
                    if (queenEntity.entity != null && Math.Abs(pos.y - enemyLoc.y) < connectBoxQ.y + currentAttackDistanceNoise && Math.Abs(pos.x - enemyLoc.x) < connectBoxQ.x + currentAttackDistanceNoise)
                    {
                        attack = true;
                        return;
                    }
                    
                }
                if(warriorList.Count > 0)
                {
                    enemyLoc = warriorList[0].pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxK.y + currentAttackDistanceNoise && Math.Abs(pos.x - enemyLoc.x) < connectBoxK.x + currentAttackDistanceNoise)
                    {
                        attack = true;
                        return;
                    }
                }
                if(runnerList.Count > 0)
                {
                    enemyLoc = runnerList[0].pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxR.y + currentAttackDistanceNoise && Math.Abs(pos.x - enemyLoc.x) < connectBoxR.x + currentAttackDistanceNoise)
                    {
                        attack = true;
                        return;
                    }
                }
            }

            // Laser checks only a vertical band and the facing test; horizontal distance is not
            // checked.
            if (entity.mainAttackType == Attack.Type.Laser)
            {
                GameConfigurationSerializer.AIAttackTypeParams aIAttackTypeParams = aIAttackParams.laser;
                Vector2 connectBoxQ = aIAttackTypeParams.queen;
                Vector2 connectBoxK = aIAttackTypeParams.warrior;
                Vector2 connectBoxR = aIAttackTypeParams.runner;

                Vector2 enemyLoc = Vector2.zero;
                if (queenEntity.entity != null)
                {
                    enemyLoc = queenEntity.pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxQ.y && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
                if(warriorList.Count > 0)
                {
                    enemyLoc = warriorList[0].pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxK.y && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
                if(runnerList.Count > 0)
                {
                    enemyLoc = runnerList[0].pos;
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxR.y && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
            }

            // Queen sword first tests each target for a dive: the target must be between 1 and
            // box.y below on the dive box and within box.x horizontally. The queen's dive box has
            // no noise, while the others have noise on y. If the dive test fails, the sword-style
            // test applies.
            if (entity.mainAttackType == Attack.Type.QueenSword)
            {
                GameConfigurationSerializer.AIAttackTypeParams aIAttackTypeParams = aIAttackParams.queenSword;
                Vector2 connectBoxQ = aIAttackTypeParams.queen;
                Vector2 connectBoxK = aIAttackTypeParams.warrior;
                Vector2 connectBoxR = aIAttackTypeParams.runner;
                GameConfigurationSerializer.AIAttackTypeParams aIAttackTypeParams2 = aIAttackParams.queenDive;
                Vector2 doveBoxQ = aIAttackTypeParams2.queen;
                Vector2 doveBoxK = aIAttackTypeParams2.warrior;
                Vector2 doveBoxR = aIAttackTypeParams2.runner;

                Vector2 enemyLoc = Vector2.zero;
                if (queenEntity.entity != null)
                {
                    enemyLoc = queenEntity.pos;
                    if (pos.y - enemyLoc.y > 1f && pos.y - enemyLoc.y < doveBoxQ.y && Math.Abs(pos.x - enemyLoc.x) < doveBoxQ.x)
                    {
                        dive = true;
                        return;
                    }
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxQ.y && Math.Abs(pos.x - enemyLoc.x) < connectBoxQ.x + currentAttackDistanceNoise
                        && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
                if(warriorList.Count > 0)
                {
                    enemyLoc = warriorList[0].pos;
                    if (pos.y - enemyLoc.y > 1f && pos.y - enemyLoc.y < doveBoxK.y + currentAttackDistanceNoise && Math.Abs(pos.x - enemyLoc.x) < doveBoxK.x)
                    {
                        dive = true;
                        return;
                    }
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxK.y && Math.Abs(pos.x - enemyLoc.x) < connectBoxK.x + currentAttackDistanceNoise
                        && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
                if(runnerList.Count > 0)
                {
                    enemyLoc = runnerList[0].pos;
                    if (pos.y - enemyLoc.y > 1f && pos.y - enemyLoc.y < doveBoxR.y + currentAttackDistanceNoise && Math.Abs(pos.x - enemyLoc.x) < doveBoxR.x)
                    {
                        dive = true;
                        return;
                    }
                    if (Math.Abs(pos.y - enemyLoc.y) < connectBoxR.y && Math.Abs(pos.x - enemyLoc.x) < connectBoxR.x + currentAttackDistanceNoise
                        && Math.Sign(dir.x) == Math.Sign(enemyLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
            }

            // Berry throw uses straight-line distance under box.x plus noise, together with the
            // facing test. box.y is not used, and enemy runners riding the snail are ignored.
            if (entity.mainAttackType == Attack.Type.BerryThrow)
            {
                GameConfigurationSerializer.AIAttackTypeParams aIAttackTypeParams = aIAttackParams.berryThrow;
                Vector2 connectBoxQ = aIAttackTypeParams.queen;
                Vector2 connectBoxK = aIAttackTypeParams.warrior;
                Vector2 connectBoxR = aIAttackTypeParams.runner;

                Vector2 targetLoc = Vector2.zero;
                if (queenEntity.entity != null)
                {
                    targetLoc = queenEntity.pos;
                    Vector2 diff = pos - targetLoc;
                    if (diff.magnitude < connectBoxQ.x + currentAttackDistanceNoise && Math.Sign(dir.x) == Math.Sign(targetLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                    
                }
                if(warriorList.Count > 0)
                {
                    targetLoc = warriorList[0].pos;
                    Vector2 diff = pos - targetLoc;
                    if (diff.magnitude < connectBoxK.x + currentAttackDistanceNoise && Math.Sign(dir.x) == Math.Sign(targetLoc.x - pos.x))
                    {
                        attack = true;
                        return;
                    }
                }
                if(runnerList.Count > 0)
                {
                    targetLoc = runnerList[0].pos;

                    if (!runnerList[0].entity.isRidingSnail)
                    {
                        Vector2 diff = pos - targetLoc;
                        if (diff.magnitude < connectBoxR.x + currentAttackDistanceNoise && Math.Sign(dir.x) == Math.Sign(targetLoc.x - pos.x))
                        {
                            attack = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes the plan countdown. The next UpdatePath call then rebuilds, except for an
        /// airborne runner, which keeps pruning until it lands.
        /// </summary>
        private void ForceNewPlan()
        {
            currentPlanUpdateTime = 0;
        }
    }
}
