/*
 * Shared per-tick movement rules for player entities: ground and wall jumps, dashes, wall sliding,
 * flapping flight and diving, glances, bumps and pushes between entities, horizontal acceleration,
 * facing, and speed-boost scaling. Each method reads the current and previous InputCommand and
 * fields on the Entity, then writes velocity (dP), acceleration (ddP) and state flags back onto
 * the entity. Most methods also tighten limits in a MoveSpec passed by ref, so the caller sees the
 * narrowed caps, gravity and drag. State that carries from one tick to the next lives on the
 * Entity: jumpSimTick and didJump for jumps, dashTime (the dash clock while dashing and a cooldown
 * countdown afterwards), and the flaps timer ring for flight. HandleDash sets isDashing, and the
 * flight, facing and horizontal-movement helpers read that flag later.
 */
using System;
using System.Linq;
using GameLogic.Math;
using GameLogic.ServerCommands;
using GameLogic.Utility;
using NetLib;

namespace GameLogic
{

    /// <summary>
    /// Holds no fields of its own; persistent state lives on Entity, Game and
    /// Game.gameConfiguration.
    /// </summary>
    static class BrainHelpers
    {

        /// <summary>
        /// Probes 0.13 units to the left first, and only tries the right when the left probe hits
        /// nothing. If the left probe hits a non-wall entity, the right is never tried and the
        /// method returns false. The jump direction comes from the hit normal's x only: x =
        /// normal.x·cos(a) and y = |normal.x|·sin(a). For a = π/4 and a wall on the left with
        /// normal (1,0), that gives (0.707, 0.707): away from the wall and upward.
        /// </summary>
        public static bool CheckWallJump(Game game, Entity entity, float wallJumpRadians, out Vector2 jumpNormal)
        {
            bool wasJumpNormalSet = false;
            jumpNormal = Vector2.zero;
            // Both trace outputs start at 1, meaning the full length of the probe; TraceRect takes
            // them by ref.
            float deltaHitTime = 1f;
            float timeAlong = 1f;
            Vector2 normal = Vector2.zero;
            Entity wallEntity;
            float testDistance = 0.13f;
            wallEntity = Simulation.TraceRect(game, entity.colliderRect, new Vector2(-testDistance, 0f), ref deltaHitTime, ref timeAlong, ref normal, game.simulationMemory);
            if (wallEntity == null)
            {
                wallEntity = Simulation.TraceRect(game, entity.colliderRect, new Vector2(testDistance, 0f), ref deltaHitTime, ref timeAlong, ref normal, game.simulationMemory);
            }
            if (wallEntity != null && wallEntity.isWall)
            {
                wasJumpNormalSet = true;
                // The x sign follows the normal, so the jump always leaves away from the wall side
                // that was hit.
                jumpNormal.x = normal.x * (float)System.Math.Cos(wallJumpRadians);
                // Abs keeps the vertical part independent of which side the wall is on, so left
                // and right wall jumps rise equally.
                jumpNormal.y = System.Math.Abs(normal.x) * (float)System.Math.Sin(wallJumpRadians);
            }
            return wasJumpNormalSet;
        }

        /// <summary>
        /// Reports a buffered jump press from within jumpWindowSeconds. The press must pass three
        /// filters: it is not an alert or emote; its clientSimTick is newer than entity.jumpSimTick
        /// (StartJump stores that tick, so one press cannot start two jumps); and its serverSimTick
        /// is after the entity spawned, so a press buffered before a respawn is ignored.
        /// </summary>
        public static bool DidPressJump(Game game, Entity entity)
        {
            bool didPress = false;
            var inputCommandNullable = game.gameState.GetPlayer(entity.actorNr, entity.inputID).GetInputDown(game, InputCommand.Btn.JUMP, Game.gameConfiguration.gameParams.jumpWindowSeconds);

            if (inputCommandNullable.HasValue)
            {
                var inputCommand = inputCommandNullable.Value;
                if (!inputCommand.alertOrEmote &&
                    inputCommand.clientSimTick > entity.jumpSimTick &&
                    inputCommand.serverSimTick > entity.simTickSpawned)
                {
                    didPress = true;
                }
            }
            return didPress;
        }

        /// <summary>
        /// Resets flight state so a jump starts with no leftover flap force, then records the jump
        /// direction and the tick it started. HandleJump and GetJumpTime measure the jump's age
        /// from that tick. The jumpParams argument is not read here.
        /// </summary>
        public static void StartJump(Entity entity, GameConfigurationSerializer.JumpParams jumpParams, Vector2 jumpNormal, uint jumpSimTick)
        {
            ClearFlaps(entity);
            entity.flapForce = 0f;
            entity.didJump = true;
            entity.jumpReleased = false;
            entity.inJumpCutoff = false;
            entity.jumpNormal = jumpNormal;
            entity.jumpSimTick = jumpSimTick;

            // Removes only the part of the velocity that points against the jump. Example: normal
            // (0,1) and dP (3,-5) give a dot of -5, so dP becomes (3,0) and a falling jumper
            // starts the rise from zero vertical speed. Velocity already along the normal is kept.
            var currentVelocityAlongNormal = Vector2.Dot(entity.jumpNormal, entity.dP);
            if (currentVelocityAlongNormal <= 0f)
            {
                entity.dP -= currentVelocityAlongNormal * jumpNormal;
            }
        }
        /// <summary>
        /// Runs in two phases each tick. The first may start a jump, only when none is running and
        /// the entity is not glancing. The second applies the sustained upward acceleration while
        /// didJump is set, and handles an early button release by switching to a shorter, weaker
        /// cutoff curve.
        /// </summary>
        public static void HandleJump(Game game, Entity entity, InputCommand currentInputCommand, InputCommand lastInputCommand, GameConfigurationSerializer.JumpParams jumpParams, ref MoveSpec moveSpec)
        {
            if (!entity.didJump && entity.glanceType == Entity.GlanceType.None)
            {
                if (DidPressJump(game, entity))
                {
                    // A time of zero makes WasGrounded accept only an entity that is grounded now
                    // or was grounded on the current tick.
                    float time = 0f;
                    if (entity.isRunner)
                    {
                        // Runner really want to be able to get buffer regardless of imprecision
                        time = Game.gameConfiguration.gameParams.jumpWindowSeconds;
                    }

                    // Only runners get a grace window, so a press made just after leaving a ledge
                    // still counts as a ground jump.
                    if (WasGrounded(game, entity, time))
                    {
                        StartJump(entity, jumpParams, Vector2.up, currentInputCommand.clientSimTick);
                    }
                    else
                    {
                        Vector2 jumpNormal;

                        // canWallJump is checked first, so CheckWallJump's traces only run when
                        // wall jumps are enabled.
                        if (jumpParams.canWallJump && CheckWallJump(game, entity, jumpParams.wallJumpRadians, out jumpNormal))
                        {
                            // We clear our momentum because it felt weird when you are falling pretty fast and you wall jump that is slower velocity.
                            entity.dP = Vector2.zero;
                            // Facing follows the jump normal's x sign, so the entity turns away
                            // from the wall it jumped off.
                            entity.facingRight = jumpNormal.x > 0;
                            // Because dP was just zeroed, StartJump's projection step changes
                            // nothing here.
                            StartJump(entity, jumpParams, jumpNormal, currentInputCommand.clientSimTick);
                        }
                    }
                }
            }

            if (entity.didJump)
            {
                float deacceleration;
                float lerpAmount;
                // While the jump is not in cutoff, the upward acceleration eases from
                // initialJumpForce down to 0 over maxJumpTime seconds.
                if (entity.inJumpCutoff == false)
                {
                    float jumpTime = GetJumpTime(game, entity);

                    // lerpAmount is the jump's progress over maxJumpTime, and EaseOutSine turns
                    // that progress into the current force.
                    lerpAmount = Mathf.Normalize(jumpTime, 0f, jumpParams.maxJumpTime);
                    deacceleration = Mathf.EaseOutSine(lerpAmount, jumpParams.initialJumpForce, 0f, 1f);
                    // jumpReleased stays true once set, so after a release the cutoff test below
                    // runs again on every later tick until it passes, for example once minJumpTime
                    // is reached.
                    if (currentInputCommand.action == false || entity.jumpReleased)
                    {
                        entity.jumpReleased = true;
                        // The cutoff applies only after minJumpTime and only while the current
                        // force is still above the cutoff level. Example: initialJumpForce 40 and
                        // cutoff 0.5 give a level of 20. A release while the force is 30 drops it
                        // to 20; a release when it is already below 20 leaves the normal curve
                        // running.
                        if (jumpTime >= jumpParams.minJumpTime && deacceleration > jumpParams.initialJumpForce * jumpParams.cutoff)
                        {
                            // Restarting the jump clock at this tick makes GetJumpTime measure the
                            // cutoff curve from zero.
                            entity.jumpSimTick = currentInputCommand.clientSimTick;
                            jumpTime = 0f;
                            lerpAmount = 0f;
                            deacceleration = jumpParams.initialJumpForce * jumpParams.cutoff;
                            entity.inJumpCutoff = true;
                        }
                    }
                }
                else
                {
                    // In cutoff the curve eases from initialJumpForce·cutoff to zero over the
                    // shortened time maxJumpTime·cutoff. Its result on the next line is what gets
                    // applied.
                    lerpAmount = Mathf.Normalize(GetJumpTime(game, entity), 0f, jumpParams.maxJumpTime * jumpParams.cutoff);
                    deacceleration = Mathf.Lerp01(jumpParams.initialJumpForce * jumpParams.cutoff, lerpAmount, 0f);
                    deacceleration = Mathf.EaseOutSine(lerpAmount, jumpParams.initialJumpForce * jumpParams.cutoff, 0f, 1f);
                }

                // The force is added to ddP rather than set, so gravity and other acceleration
                // terms still combine with it.
                entity.ddP += new Vector2(0, deacceleration);
                // The jump ends only when lerpAmount equals exactly 1; until then didJump stays
                // set and this block keeps running.
                if (lerpAmount == 1f)
                {
                    entity.didJump = false;
                }
            }
        }
        /// <summary>
        /// Coyote-time check on the actor's clock. Example: UpdateInterval 1/60 and last grounded 5
        /// ticks ago give about 0.083 s, which is inside a 0.1 s window.
        /// </summary>
        public static bool WasGrounded(Game game, Entity entity, float secondsAgo)
        {
            if (entity.isGrounded) return true;
            return ((float)(game.gameState.GetActor(entity.actorNr).simTick - entity.lastGroundedSimTick) * Game.UpdateInterval) <= secondsAgo;
        }

        /// <summary>
        /// Seconds since jumpSimTick on the owning actor's clock. The assert catches a jump tick
        /// ahead of the actor's tick, which would not give a meaningful elapsed time.
        /// </summary>
        private static float GetJumpTime(Game game, Entity entity)
        {
            var actor = game.gameState.GetActor(entity.actorNr);
            game.platform.Assert(actor.simTick >= entity.jumpSimTick, "Jump occured in the future");
            return (float)(actor.simTick - entity.jumpSimTick) * Game.UpdateInterval;
        }
        /// <summary>
        /// Chooses the ease-out polynomial by curvePolynomialOrder; any order outside 2–5 falls
        /// back to quintic. A duration of zero or less returns speed 0, which RunDash then uses as
        /// the dash speed.
        /// </summary>
        private static float GetDashSpeed(int curveDegree, float time, float startSpeed, float endSpeed, float duration)
        {
            if (duration > 0f)
            {
                switch (curveDegree)
                {
                    case 2: // Quadratic
                        return Mathf.QuadraticEaseOutCurve(time, startSpeed, endSpeed, duration);
                    case 3: // Cubic
                        return Mathf.CubicEaseOutCurve(time, startSpeed, endSpeed, duration);
                    case 4: // Quartic
                        return Mathf.QuarticEaseOutCurve(time, startSpeed, endSpeed, duration);
                    case 5: // Quintic
                        return Mathf.QuinticEaseOutCurve(time, startSpeed, endSpeed, duration);
                    default:
                        return Mathf.QuinticEaseOutCurve(time, startSpeed, endSpeed, duration);
                }
            }
            return 0f;
        }
        /// <summary>
        /// A new dash needs four things: an attack that may be initiated now, a dash attack, no
        /// dash already running, and dashTime at exactly 0. After EndDash, dashTime holds the
        /// remaining cooldown, so 0 means the cooldown is over. The dashParams argument is not
        /// read.
        /// </summary>
        private static bool CanDash(Game game, Entity entity, GameConfigurationSerializer.DashParams dashParams)
        {
            bool canDash = false;

            if (AttackSystem.CanInitiateAttack(entity))
            {
                if (entity.attack.dashAttack)
                {
                    if (!entity.isDashing && entity.dashTime == 0f)
                    {
                        canDash = true;
                    }
                }
            }
            return canDash;
        }
        /// <summary>
        /// Marks the entity as dashing and clears any glance. In directional mode it picks a unit
        /// direction from input, grounded state and configuration, and stores it in jumpNormal,
        /// where RunDash reads it as the dash direction. For a queen, OrientateQueenForDash may
        /// still cancel the dash, so the return value reports whether dashing survived.
        /// </summary>
        public static bool StartDash(Game game, Entity entity, ClientInputFrame inputFrame, GameConfigurationSerializer.DashParams dashParams, MoveSpec moveSpec)
        {
            var currentInputCommand = inputFrame.currentInputCommand;
            entity.isDashing = true;
            entity.glanceType = Entity.GlanceType.None;
            entity.glanceTime = 0f;

            // Both stay zero when there is no directional input, which leads to the deadzone case
            // below.
            float dashX = 0f;
            float dashY = 0f;

            if (dashParams.directional)
            {
                // Any stick deflection selects the analog path; a centred stick falls through to
                // the digital left and right checks.
                if ((currentInputCommand.leftAnalogX != 0) || (currentInputCommand.leftAnalogY != 0))
                {
                    dashX = currentInputCommand.leftAnalogX;
                    dashY = currentInputCommand.leftAnalogY;

                    // Clamp upward input
                    if (dashY > 0)
                        dashY = 0;
                }
                else if (currentInputCommand.left)
                {
                    dashX = -1;
                }
                else if (currentInputCommand.right)
                {
                    dashX = 1;
                }

                // Dash towards facing direction by default
                var dashVelocity = new Vector2(dashX, dashY);
                // Squared threshold compared with squareMagnitude, which avoids a square root;
                // with the default zeros it is always in the deadzone.
                float deadzone = Mathf.Square(0.01f);
                bool inDeadzone = dashVelocity.squareMagnitude < deadzone;

                // radius holds π, and stepRadians equals it, so snapping below can only land on
                // multiples of π.
                float radius = (float)System.Math.PI;
                float stepRadians = radius;

                float dashRadians;
                if (entity.isGrounded)
                {
                    // Grounded dashes ignore the stick and go straight along facing: angle 0 for
                    // right, π for left.
                    dashRadians = entity.facingRight ? 0 : radius;
                }
                // Unify dash behaviors for analog vs. digital controls
                else if (inDeadzone)
                {
                    if (Game.gameConfiguration.dashControls == GameConfigurationSerializer.DashControlBothDirectionsTriggerDive)
                    {
                        // 1.5π has cosine 0 and sine -1, so an airborne dash with no input under
                        // this setting goes straight down.
                        dashRadians = 1.5f * radius; // Up equivalent to Queen dive dash
                    }
                    else
                    {
                        dashRadians = entity.facingRight ? 0 : radius;
                    }
                }
                else // Analog always handles this way
                {
                    // atan2 returns angles in (-π, π]; with dashY clamped to zero or below, the
                    // result lies in the lower half or on the horizontal axis.
                    dashRadians = (float)System.Math.Atan2(dashY, dashX);
                }

                // Adjust rounding selection for atan2(...) negative quadrants
                if (dashRadians < 0)
                {
                    // Shifts negative angles into [0, 2π) so the rounding steps below work with
                    // non-negative values.
                    dashRadians += 2f * radius;
                }

                if (dashParams.directionalSnap)
                {
                    // Rounds to the nearest multiple of π. Example: 4.0 rad gives 4.0/π ≈ 1.27,
                    // plus 0.5 is 1.77, which truncates to 1, so the angle becomes π, a left dash.
                    dashRadians = ((int)((dashRadians / stepRadians) + 0.5f)) * stepRadians;
                }

                if (dashParams.bottomDirectionalOnly && dashRadians < radius)
                {
                    // Angles in the upper half circle are rounded to 0 or π. Example: 1.0 rad
                    // gives 0.32 + 0.5 = 0.82, which truncates to 0, so the dash goes right.
                    dashRadians = ((int)((dashRadians / radius) + 0.5f)) * radius;
                }

                // Converting back through cos and sin yields a unit vector whatever the input
                // magnitude was.
                float dashXInt = (float)System.Math.Cos(dashRadians);
                float dashYInt = (float)System.Math.Sin(dashRadians);

                // May switch the queen to her horizontal collider, move her off walls, or clear
                // isDashing.
                OrientateQueenForDash(game, entity, inputFrame, dashXInt, dashYInt, moveSpec);

                if (entity.isDashing)
                {
                    // Stored only while still dashing, so a dash the queen check cancelled leaves
                    // jumpNormal untouched.
                    entity.jumpNormal = new Vector2(dashXInt, dashYInt);
                }
            }

            if (entity.isDiving)
            {
                entity.isDiving = false;
                // Leaving a dive for a dash moves the entity vertically by diveDashOffset, through
                // ChangeEntityPosition rather than a direct assignment.
                Simulation.ChangeEntityPosition(game, entity, new Vector2(entity.pos.x, entity.pos.y + Game.gameConfiguration.queen.diveDashOffset), true);
            }

            // Runs the queen check again using facingVector. This also covers non-directional
            // dashes, which skip the block above.
            OrientateQueenForDash(game, entity, inputFrame, entity.facingVector.x, entity.facingVector.y, moveSpec);

            return entity.isDashing;
        }

        /// <summary>
        /// Sets collider size and offset from the brain type's constants. Only the queen has a
        /// second, horizontal shape, and its x offset is mirrored when she faces left. Entity types
        /// not listed keep their current collider.
        /// </summary>
        public static void UpdatePlayerCollider(Game game, Entity entity, bool horizontal = false)
        {
            switch (entity.entityType)
            {
                case Entity.EntityType.Runner:
                    {
                        Simulation.SetEntityDim(game, entity, RunnerBrain.dim);
                        Simulation.SetEntityColliderOffset(game, entity, RunnerBrain.colliderOffset);
                    }
                    break;
                case Entity.EntityType.Warrior:
                    {
                        Simulation.SetEntityDim(game, entity, WarriorBrain.dim);
                        Simulation.SetEntityColliderOffset(game, entity, WarriorBrain.colliderOffset);
                    }
                    break;
                case Entity.EntityType.Queen:
                    {
                        if (horizontal)
                        {
                            var horizontalColliderOffset = QueenBrain.horizontalColliderOffset;
                            if (!entity.facingRight)
                            {
                                horizontalColliderOffset.x = -horizontalColliderOffset.x;
                            }
                            Simulation.SetEntityDim(game, entity, QueenBrain.horizontalDim);
                            Simulation.SetEntityColliderOffset(game, entity, horizontalColliderOffset);
                        }
                        else
                        {
                            Simulation.SetEntityDim(game, entity, QueenBrain.dim);
                            Simulation.SetEntityColliderOffset(game, entity, QueenBrain.colliderOffset);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Applies only to a queen dashing straight left or right (|dashX| exactly 1). She takes
        /// the horizontal collider, then is tested in place for wall overlaps. The first
        /// overlapping wall that triggers an action decides the outcome: slide off a floor or
        /// ceiling edge, step back from a vertical wall, or cancel the dash. break leaves only the
        /// for loop, so ReleaseTraceContext still runs on every path through this branch.
        /// </summary>
        private static void OrientateQueenForDash(Game game, Entity entity, ClientInputFrame inputFrame, float dashX, float dashY, MoveSpec moveSpec)
        {
            if (entity.isQueen)
            {
                if (System.Math.Abs(dashX) == 1f)
                {
                    var currentInputCommand = inputFrame.currentInputCommand;
                    var lastInputCommand = inputFrame.lastInputCommand;
                    UpdatePlayerCollider(game, entity, true);

                    var warpTraversal = Simulation.WarpTraversal.None;
                    // A zero-length trace collects the entities that overlap the new collider
                    // where it stands.
                    var traceContext = game.world.TraceRect(game, entity.colliderRect, Vector2.zero);
                    for (int i = 0; i < traceContext.entities.Count(); i++)
                    {
                        var eA = traceContext.entities[i];
                        if ((eA.id != entity.id) && eA.inUse && eA.isWall && Simulation.IntersectEntityEntity(game, entity, eA, ref warpTraversal, game.simulationMemory))
                        {
                            var edgeAlignedRect = eA.colliderRect;
                            // The wall's centre is mapped back through the warp traversal, so
                            // later comparisons use the queen's side of a warp.
                            edgeAlignedRect.center = Simulation.ReverseTransformPointThroughWarpTraversal(edgeAlignedRect.center, warpTraversal);
                            const float theta = 0.01f;
                            var destination = entity.pos;

                            // A wall wider than it is tall is treated as a floor or ceiling. The
                            // queen is pushed sideways past whichever end she sticks out of.
                            // Example: queen spans x 4–6 and the wall spans 5–20, so she moves
                            // left by 6−5+0.01 = 1.01 and ends at 2.99–4.99.
                            if (edgeAlignedRect.dim.x > edgeAlignedRect.dim.y)
                            {
                                if (entity.colliderRect.min.x < edgeAlignedRect.min.x)
                                {
                                    destination.x -= entity.colliderRect.max.x - edgeAlignedRect.min.x + theta;
                                }
                                else if (entity.colliderRect.max.x > edgeAlignedRect.max.x)
                                {
                                    destination.x += edgeAlignedRect.max.x - entity.colliderRect.min.x + theta;
                                }
                                // Called even when neither end condition matched, in which case
                                // the destination equals the current position.
                                Simulation.ChangeEntityPosition(game, entity, destination, true);
                                break;
                            }
                            else
                            {
                                // delta.x tells which side of the queen the tall wall's centre
                                // lies on.
                                var delta = edgeAlignedRect.center - entity.pos;
                                if (entity.attack.dashParams.allowDashIntoVerticalCollider)
                                {
                                    // A wall to the right moves her left until her right edge is
                                    // theta clear of the wall, and a wall to the left does the
                                    // reverse.
                                    if (delta.x > 0f)
                                    {
                                        destination.x -= entity.colliderRect.max.x - edgeAlignedRect.min.x + theta;
                                    }
                                    else if (delta.x < 0f)
                                    {
                                        destination.x += edgeAlignedRect.max.x - entity.colliderRect.min.x + theta;
                                    }
                                    // Perform trace to grant updated dP to ContinueDash attempt on next frame
                                    AttackSystem.Update(game, entity, currentInputCommand, lastInputCommand, true);
                                    // Perform trace to detect new collision danger after releveling position

                                    float timeRemaining = 1f;
                                    Entity perpendicularHurdle = null;
                                    Vector2 traversalVector = destination - entity.pos;

                                    bool keepGoing = true;
                                    // Passive-object collisions are checked only when the
                                    // corrective move points in the facing direction; a move in
                                    // the other direction is applied without that check.
                                    if (traversalVector.x > 0f && entity.facingRight || traversalVector.x < 0f && !entity.facingRight)
                                    {
                                        // The shared response list is cleared first because
                                        // game.simulationMemory is reused across calls.
                                        game.simulationMemory.passiveCollisionResponses.Clear();
                                        if (inputFrame.simulateChildren)
                                        {
                                            Simulation.UpdateChildren(game, entity, destination, traversalVector, timeRemaining, currentInputCommand.deltaTime, game.simulationMemory);
                                        }
                                        // Passive collisions can stop the correction: when
                                        // keepGoing comes back false, the queen stays where she
                                        // is.
                                        keepGoing = Simulation.HandlePassiveObjectCollisions(game, entity, traversalVector, ref perpendicularHurdle, ref timeRemaining, currentInputCommand.deltaTime, game.simulationMemory.passiveCollisionResponses, moveSpec);
                                    }

                                    if (keepGoing)
                                    {
                                        Simulation.ChangeEntityPosition(game, entity, destination, true);
                                    }
                                    break;
                                }
                                else
                                {
                                    // Queen should signal the end of her dash whenever you are about to hit a wall
                                    // to avoid bad edge cases of getting stuck against walls, adhering to the direction dash logic.
                                    if ((dashX < 0f && delta.x < 0f) || (dashX > 0f && delta.x > 0f))
                                    {
                                        // Dashing toward the wall's centre ends the dash at once
                                        // and restores the upright collider. A wall behind the
                                        // dash direction is ignored, and the loop moves on.
                                        entity.isDashing = false;
                                        UpdatePlayerCollider(game, entity, false);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    game.world.ReleaseTraceContext(traceContext);
                }
            }
        }
        /// <summary>
        /// Only a queen can be blocked from ending a dash. A zero-height strip as wide as her
        /// upright collider, placed at her normal collider offset, is swept half her upright height
        /// up and then down. If either sweep is free of walls, there is room to stand up again and
        /// the dash may end.
        /// </summary>
        private static bool CheckIfDashCanEnd(Game game, Entity entity)
        {
            bool canEnd = false;

            if (entity.isQueen)
            {
                float outerYOffset = QueenBrain.dim.y * 0.5f;
                var queenRect = Rect.RectDimCenter(new Vector2(QueenBrain.dim.x, 0f), QueenBrain.colliderOffset);
                queenRect.center += entity.pos;
                float timeAlong = 1f;
                Vector2 normal = Vector2.zero;
                if (Simulation.TraceRectAgainstAllEntities(game, queenRect, new Vector2(0f, outerYOffset), Entity.EntityType.Wall, ref timeAlong, ref normal, game.simulationMemory, false) == null)
                {
                    canEnd = true;
                }
                else
                {
                    // timeAlong is reset because the first trace may have shortened it through the
                    // ref.
                    timeAlong = 1f;
                    if (Simulation.TraceRectAgainstAllEntities(game, queenRect, new Vector2(0f, -outerYOffset), Entity.EntityType.Wall, ref timeAlong, ref normal, game.simulationMemory, false) == null)
                    {
                        canEnd = true;
                    }
                }
            }
            else
            {
                canEnd = true;
            }
            return canEnd;
        }

        /// <summary>
        /// Advances one dash tick. It sets the velocity directly from the speed curve, opens the
        /// MoveSpec caps to the dash's top speed, and ends the dash on timeout or cancel. Returning
        /// false tells the caller to skip the rest of its MoveSpec logic for this tick.
        /// </summary>
        private static bool RunDash(Game game, Entity entity, InputCommand currentInputCommand, ref MoveSpec moveSpec, GameConfigurationSerializer.DashParams dashParams)
        {
            bool continueMoveSpecLogic = true;
            var dt = currentInputCommand.deltaTime;

            float startSpeed = dashParams.startSpeed;
            float endSpeed = dashParams.endSpeed;
            float duration = dashParams.duration;
            int order = dashParams.curvePolynomialOrder;

            // The caps use the larger of start and end speed with the speed boost applied. The
            // curve speed below is not boosted; only the limit is.
            float maxSpeed = System.Math.Max(startSpeed, endSpeed);
            maxSpeed = BrainHelpers.CalculateSpeed(entity, maxSpeed);

            // dashTime counts up while dashing, and RunDash compares it with duration to end the
            // dash.
            entity.dashTime += dt;

            moveSpec.maxAirVelocityH = new Vector2(-maxSpeed, maxSpeed);
            moveSpec.maxGroundedVelocityH = moveSpec.maxAirVelocityH;
            moveSpec.speedBoostMaxGroundedVelocityH = moveSpec.maxGroundedVelocityH;
            // Both boost caps copy the grounded cap, which equals the air cap set above, so every
            // horizontal limit matches the dash.
            moveSpec.speedBoostMaxAirVelocityH = moveSpec.maxGroundedVelocityH;
            // Zero ground drag stops friction from slowing a grounded dash below the curve speed.
            moveSpec.groundDrag = Vector2.zero;

            float curveSpeed = GetDashSpeed(order, entity.dashTime, startSpeed, endSpeed, duration);

            if (dashParams.directional && !dashParams.allowDiveDash)
            {
                moveSpec.maxAirVelocityV = new Vector2(-maxSpeed, maxSpeed);
                // With gravity zeroed and dP set directly, the dash follows jumpNormal exactly at
                // the curve speed.
                moveSpec.gravity = Vector2.zero;
                entity.dP = curveSpeed * entity.jumpNormal;
                // We want to slightly alter the dash vector if you are up against a wall and it is a downward dash 
                if (System.Math.Abs(Vector2.Dot(entity.jumpNormal, Vector2.down) - 1.0f) < 0.1)
                {
                    var angleMax = Vector2.Dot(entity.jumpNormal, currentInputCommand.leftAnalogVector);
                    // For unit vectors, a dot between 0 and 0.866 means the stick is between 30
                    // and 90 degrees off straight down. In that case the dash is rotated 0.2617994
                    // rad (15 degrees), with a positive angle when the stick leans right and a
                    // negative one otherwise.
                    if (angleMax > 0f && angleMax < 0.866f)
                    {
                        if (currentInputCommand.leftAnalogX > 0)
                        {
                            entity.dP = entity.dP.Rotate(0.2617994f);
                        }
                        else
                        {
                            entity.dP = entity.dP.Rotate(-0.2617994f);
                        }
                    }
                }
            }
            else if (entity.attack.DashVector(entity) == Vector2.zero)
            {
                // With no attack dash vector, only dP.x is set, so gravity still acts vertically.
                // Held input keeps its side only while the current velocity does not point the
                // other way; otherwise the dash follows facing.
                if (currentInputCommand.right && entity.dP.x >= 0)
                {
                    entity.dP.x = curveSpeed;
                }
                else if (currentInputCommand.left && entity.dP.x <= 0)
                {
                    entity.dP.x = -curveSpeed;
                }
                else
                {
                    entity.dP.x = curveSpeed * entity.facingVector.x;
                }
            }
            else
            {
                moveSpec.maxAirVelocityV = new Vector2(-maxSpeed, maxSpeed);
                entity.dP = curveSpeed * entity.attack.DashVector(entity);
            }

            // Zeroing horizontal acceleration stops HandleHorizontalMovement's input force from
            // adding to the curve speed.
            entity.ddP.x = 0;

            bool wantsToCancel = false;

            // Always end once the duration has elapsed
            if (entity.dashTime >= (dashParams.duration))
            {
                wantsToCancel = true;
            }
            else
            {
                if (Game.gameConfiguration.dashControls == GameConfigurationSerializer.DashControlDashForwardDownDive)
                {
                    // Under this dash control scheme, holding down also keeps the dash going, as
                    // well as the secondary action.
                    wantsToCancel = !currentInputCommand.secondaryAction && !currentInputCommand.down && entity.attack.canCancel;
                }
                else
                {
                    // Releasing the secondary action cancels early, but only when the attack
                    // allows canceling.
                    wantsToCancel = !currentInputCommand.secondaryAction && entity.attack.canCancel;
                }
            }

            if (wantsToCancel)
            {
                // EndDash can refuse when a queen has no room to stand, leaving isDashing set;
                // this method still returns false for the tick.
                EndDash(game, entity);
                continueMoveSpecLogic = false;
            }

            return continueMoveSpecLogic;
        }

        /// <summary>
        /// Per-tick dash entry point. It runs the post-dash cooldown countdown, may start a dash,
        /// and runs the active dash on the same tick it starts. entity.attack is read while
        /// attackType is switched to mainAttackType, and the previous attackType is restored before
        /// returning.
        /// </summary>
        public static bool HandleDash(Game game, Entity entity, ClientInputFrame inputFrame, ref MoveSpec moveSpec)
        {
            InputCommand currentInputCommand = inputFrame.currentInputCommand;
            Attack.Type preDashAttackType = entity.attackType;
            entity.attackType = entity.mainAttackType;
            bool isDashing = false;
            var dashParams = entity.attack.dashParams;
            var dT = currentInputCommand.deltaTime;

            if (!entity.isDashing)
            {
                if (entity.dashTime > 0f)
                {
                    // The countdown is clamped at 0, and CanDash needs exactly 0 before another
                    // dash may start.
                    entity.dashTime = System.Math.Max(entity.dashTime - dT, 0f);
                }

                if (entity.attack.dashAttack && entity.triggeredNewAttack)
                {
                    if (CanDash(game, entity, dashParams))
                    {
                        // When down-and-attack is configured as a dive, down plus attack leaves
                        // the dash to HandleFlight's dive logic.
                        if (!Game.gameConfiguration.downAndAttackDive || !currentInputCommand.down)
                        {
                            isDashing = StartDash(game, entity, inputFrame, dashParams, moveSpec);
                        }
                    }
                }
            }

            if (entity.isDashing)
            {
                // Replaces the result from StartDash, so a dash that starts this tick is also
                // advanced this tick.
                isDashing = RunDash(game, entity, currentInputCommand, ref moveSpec, dashParams);
            }

            entity.attackType = preDashAttackType;
            return isDashing;
        }

        /// <summary>
        /// Ends the dash only when CheckIfDashCanEnd allows it. dashTime then becomes a cooldown:
        /// the smaller of the dash cooldown and attackCooldown, minus any time the dash overran its
        /// duration. Example: cooldown 0.5, attackCooldown 1.0, duration 0.3 and dashTime 0.35 give
        /// an overrun of 0.05, so dashTime becomes 0.45.
        /// </summary>
        public static void EndDash(Game game, Entity entity)
        {
            if (entity.isDashing && CheckIfDashCanEnd(game, entity))
            {
                entity.isDashing = false;
                float remainingDash = System.Math.Max(entity.dashTime - entity.attack.dashParams.duration, 0f);
                // If you dash during an active ability, then you will enter the dash cooldown, up to the cooldown of the downAndUp ability.
                // Planned moves that are cut short will now wait the remaining period to perform again to avoid exploitative berry ninja move sets.
                float trueCooldown = entity.attack.dashParams.cooldown;
                trueCooldown = System.Math.Min(trueCooldown, entity.attackCooldown);
                entity.dashTime = System.Math.Max(trueCooldown - remainingDash, 0f);
                // Clearing jumpNormal stops later jump or movement checks from reading the old
                // dash direction.
                entity.jumpNormal = Vector2.zero;

                // We have stopped dashing but can't leave the ground because we would overpenetrate
                if (!entity.died && entity.isQueen)
                {
                    // The collider centre height before switching back to the upright shape
                    // decides, for each wall, whether to push down or up.
                    var originalHeight = entity.colliderCenter.y;
                    UpdatePlayerCollider(game, entity, false);
                    var traceContext = game.world.TraceRect(game, entity.colliderRect, Vector2.zero);
                    var warpTraversal = Simulation.WarpTraversal.None;
                    var dV = 0f;
                    for (int i = 0; i < traceContext.entities.Count(); i++)
                    {
                        var eA = traceContext.entities[i];
                        // Walls are collected only if they are in use, able to interact with the
                        // queen and actually overlapping her upright collider.
                        if (eA.id != entity.id && eA.inUse && eA.isWall && Simulation.EntitiesInteract(game, entity, eA) && Simulation.IntersectEntityEntity(game, entity, eA, ref warpTraversal, game.simulationMemory))
                        {
                            // Go through warp...how exciting!
                            var transformedWallPosition = Simulation.ReverseTransformPointThroughWarpTraversal(eA.pos, warpTraversal);
                            var wallRect = eA.colliderRect;
                            wallRect.center = Simulation.ReverseTransformPointThroughWarpTraversal(wallRect.center, warpTraversal);

                            const float theta = 0.01f;
                            // A wall above her old centre pushes her down so her top sits theta
                            // below its bottom. A wall below pushes her up. Downward pushes take
                            // the minimum with dV and upward pushes the maximum.
                            if (originalHeight < transformedWallPosition.y)
                            {
                                float delta = -(entity.colliderRect.max.y - wallRect.min.y + theta);
                                dV = System.Math.Min(dV, delta);
                            }
                            else if (originalHeight >= transformedWallPosition.y)
                            {
                                float delta = wallRect.max.y - entity.colliderRect.min.y + theta;
                                dV = System.Math.Max(dV, delta);
                            }
                        }
                    }
                    game.world.ReleaseTraceContext(traceContext);

                    AttackSystem.EndAttack(game, entity);
                    // The vertical correction is applied after the attack ends, moving her clear
                    // of the overlaps her taller collider caused.
                    Simulation.ChangeEntityPosition(game, entity, entity.pos + new Vector2(0f, dV), true);
                }
            }
        }

        /// <summary>
        /// Active only when wall sliding is enabled, the entity is not rising, and left or right is
        /// held. It probes 0.01 units in the held direction. On a wall hit it sets vertical air
        /// drag from gravity and wallSlideVelocity, and zeroes horizontal acceleration. Example:
        /// gravity.y -30 and wallSlideVelocity 3 give airDrag.y 10.
        /// </summary>
        public static bool HandleWallSlide(Game game, Entity entity, float wallSlideVelocity, InputCommand currentInputCommand, ref MoveSpec moveSpec)
        {
            var wallSliding = false;
            if (Game.gameConfiguration.gameParams.wallSlideEnabled && entity.dP.y <= 0)
            {
                float deltaHitTime = 1f;
                float timeAlong = 1f;
                Vector2 normal = Vector2.zero;
                Entity wallEntity;
                const float testDistance = 0.01f;

                var horizontalDir = 0f;
                if (currentInputCommand.left) horizontalDir = -testDistance;
                else if (currentInputCommand.right) horizontalDir = testDistance;

                if (horizontalDir != 0f)
                {
                    wallEntity = Simulation.TraceRect(game, entity.colliderRect, new Vector2(horizontalDir, 0f), ref deltaHitTime, ref timeAlong, ref normal, game.simulationMemory);

                    if (wallEntity != null && wallEntity.isWall)
                    {
                        wallSliding = true;
                        moveSpec.airDrag.y = moveSpec.gravity.y / -wallSlideVelocity;
                        entity.ddP.x = 0f;
                    }
                }
            }
            return wallSliding;
        }
        /// <summary>
        /// 100 seconds since the last flap stands for "no recent flap"; zeroing every timer removes
        /// all active flap force.
        /// </summary>
        public static void ClearFlaps(Entity entity)
        {
            entity.timeSinceLastFlap = 100f;
            for (int i = 0; i < entity.flaps.Length; i++)
            {
                entity.flaps[i] = 0f;
            }
        }

        /// <summary>
        /// Airborne-only flight step. It advances the flap animation counter, decides whether to
        /// start, continue or stop a dive, and then runs ClassicFlight. Grounded entities get none
        /// of this, including gravity changes.
        /// </summary>
        public static void HandleFlight(Game game, Entity entity, InputCommand currentInputCommand, InputCommand lastInputCommand, ref MoveSpec moveSpec, bool canDive, int flapAnimationFrames, ref GameConfigurationSerializer.FlightParams flightParams)
        {
            if (!entity.isGrounded)
            {
                // Approximation of space bar button down.
                if (InputCommand.ButtonPressed(InputCommand.Btn.JUMP, currentInputCommand, lastInputCommand))
                {
                    entity.isFlapping = true;
                }

                if (entity.isFlapping)
                {
                    // Counts animation frames for a flap started by a JUMP press and clears
                    // isFlapping after flapAnimationFrames.
                    entity.flapFrames++;
                    if (entity.flapFrames >= flapAnimationFrames)
                    {
                        entity.isFlapping = false;
                        entity.flapFrames = 0;
                    }
                }

                bool diving = false;
                // Dive input is checked in priority order: a fresh quaternary press when square
                // dive is allowed; continuing a dive while quaternary or down is held; down plus a
                // fresh secondary press when that scheme is configured; otherwise a fresh down
                // press.
                if (Game.gameConfiguration.allowSquareDive && InputCommand.ButtonPressed(InputCommand.Btn.QUATERNARY_ACTION, currentInputCommand, lastInputCommand))
                {
                    diving = true;
                }
                else if (entity.isDiving)
                {
                    if (Game.gameConfiguration.allowSquareDive && currentInputCommand.quaternaryAction ||
                        currentInputCommand.down)
                        diving = true;
                }
                else if (Game.gameConfiguration.downAndAttackDive)
                {
                    diving = currentInputCommand.down && InputCommand.ButtonPressed(InputCommand.Btn.SECONDARY_ACTION, currentInputCommand, lastInputCommand);
                }
                else
                {
                    diving = InputCommand.ButtonPressed(InputCommand.Btn.DOWN, currentInputCommand, lastInputCommand);
                }

                if (!entity.isGrounded && diving && canDive)
                {
                    var allowDashDive = entity.attack.dashParams.allowDashDive;
                    // A dive may start while dashing only if the dash allows it, and only with no
                    // glance or a Bump glance. A running dash is ended and its attack finished
                    // first. This branch runs on every tick the dive input holds, re-setting
                    // isDiving and the animation.
                    if ((!entity.isDashing || allowDashDive) && (entity.glanceType == Entity.GlanceType.None || entity.glanceType == Entity.GlanceType.Bump))
                    {
                        if (entity.isDashing)
                        {
                            EndDash(game, entity);
                            AttackSystem.FinishAttack(game, entity);
                        }
                        entity.isDiving = true;
                        game.UpdatePlayerAnimation(entity, 0f, currentInputCommand, lastInputCommand);
                    }
                }
                // Stop diving
                else if (entity.isDiving && (!diving || !canDive))
                {
                    AttackSystem.EndAttack(game, entity);
                    entity.isDiving = false;
                    game.UpdatePlayerAnimation(entity, 0f, currentInputCommand, lastInputCommand);
                }
                BrainHelpers.ClassicFlight(game, entity, currentInputCommand, lastInputCommand, ref moveSpec, ref flightParams);
            }
        }
        /// <summary>
        /// Berry and Shield glances have their own tunings; every other type, including None and
        /// Bump, uses the default glance parameters.
        /// </summary>
        public static GameConfigurationSerializer.GlanceParams GlanceParamsForType(Entity.GlanceType glanceType)
        {
            GameConfigurationSerializer.GlanceParams glanceParams;
            // Shield glance is tunable for various stylistic bonuses
            switch (glanceType)
            {
                case Entity.GlanceType.Berry:
                    {
                        glanceParams = Game.gameConfiguration.runner.berryThrow.glanceParams;
                        break;
                    }
                case Entity.GlanceType.Shield:
                    {
                        glanceParams = Game.gameConfiguration.shieldGlanceParams;
                        break;
                    }
                default:
                    {
                        glanceParams = Game.gameConfiguration.glanceParams;
                        break;
                    }
            }
            return glanceParams;
        }
        /// <summary>
        /// Starts a glance between two entities unless the pair is already in matchState.glances,
        /// in either order. A new glance is either queued with AddGlance or processed at once,
        /// depending on the debug flag. Then the bump impulse, the glance event at the collision
        /// point and both players' glance stats follow.
        /// </summary>
        public static void InitiateGlance(Game game, Entity entityA, Entity entityB, Vector2 collisionPoint,
            Vector2 edgeNormal, Entity.GlanceType glanceType, float dT)
        {
            bool glanceImmediately = true;
            for (int i = 0; i < game.gameState.matchState.glances.Count; i++)
            {
                var glanceInfo = game.gameState.matchState.glances.ElementAt(i);
                if (glanceInfo.entityAID == entityA.id && glanceInfo.entityBID == entityB.id ||
                    glanceInfo.entityAID == entityB.id && glanceInfo.entityBID == entityA.id)
                {
                    // We stop early to avoid sending multiple events from the same glance
                    glanceImmediately = false;
                    break;
                }
            }

            if (glanceImmediately)
            {
                var glance = new GlanceInfo()
                {
                    glanceType = glanceType,
                    entityAID = entityA.id,
                    entityBID = entityB.id
                };

                if (Game.gameConfiguration.debugParams.endAttackOnGlanceAtEndOfFrame)
                {
                    game.AddGlance(glance);
                }
                else
                {
                    game.ProcessGlance(glance);
                }

                // The bump runs whether the glance was queued or processed immediately.
                BrainHelpers.InitiateBump(game, entityA, entityB, edgeNormal, glanceType, dT);

                game.AddGlanceEvent(collisionPoint, 0f, glanceType);

                game.statTracker.IncrementGlanceCount(entityA.actorNr, entityA.inputID);
                game.statTracker.IncrementGlanceCount(entityB.actorNr, entityB.inputID);
            }
        }
        /// <summary>
        /// Both player entities get the glance timer and type, equal impulses pushed apart along
        /// edgeNormal (A along -normal, B along +normal), and an ended dash. A collision response
        /// with the glance restitution follows. entityB may be null; entityA is used without a null
        /// check.
        /// </summary>
        private static void InitiateBump(Game game, Entity entityA, Entity entityB, Vector2 edgeNormal, Entity.GlanceType glanceType, float dT)
        {
            game.platform.Assert(glanceType != Entity.GlanceType.None, "Glance type == entity.glancetype.none");

            var glanceParams = BrainHelpers.GlanceParamsForType(glanceType);

            if (entityA.isPlayerEntity)
            {
                entityA.glanceTime = glanceParams.glanceTime;
                entityA.glanceType = glanceType;
                // BaseImpulse must be applied prior to HandleCollisionResponse because velocity is blended
                entityA.dP += -edgeNormal * glanceParams.baseImpulse;
                BrainHelpers.EndDash(game, entityA);
            }

            if (entityB != null && entityB.isPlayerEntity)
            {
                entityB.glanceTime = glanceParams.glanceTime;
                entityB.glanceType = glanceType;
                // BaseImpulse must be applied prior to HandleCollisionResponse because velocity is blended
                entityB.dP += edgeNormal * glanceParams.baseImpulse;
                BrainHelpers.EndDash(game, entityB);
            }

            Simulation.HandleCollisionResponse(game, entityA, entityB, glanceParams.restitution, 0f, dT, edgeNormal);
        }

        /// <summary>
        /// Makes A briefly ten times as heavy as B so that, in the collision response, A is barely
        /// moved and B takes the push. Only B gets the impulse and glance state. A's mass is
        /// restored afterwards. entityB may be null; A's mass then stays as it is.
        /// </summary>
        public static void InitiatePush(Game game, Entity entityA, Entity entityB, Vector2 edgeNormal, Entity.GlanceType glanceType, float dT)
        {
            game.platform.Assert(glanceType != Entity.GlanceType.None, "Glance type == entity.glancetype.none");

            var glanceParams = BrainHelpers.GlanceParamsForType(glanceType);

            // ASYMMETRIC BEHAVIOR: ACTIVE VS. PASSIVE PARTY
            float prevMass = entityA.mass;
            // Example: B's mass 2 sets A's mass to 20 for the collision response.
            if (entityB != null)
                entityA.mass = entityB.mass * 10f;

            // BaseImpulse must be applied prior to HandleCollisionResponse because velocity is blended
            if (entityB != null && entityB.isPlayerEntity)
            {
                entityB.glanceTime = glanceParams.glanceTime;
                entityB.glanceType = glanceType;
                // BaseImpulse must be applied prior to HandleCollisionResponse because velocity is blended
                entityB.dP += edgeNormal * glanceParams.baseImpulse;
                BrainHelpers.EndDash(game, entityB);
            }

            // The response must run while A's mass is still raised; the restore below has to come
            // after it.
            Simulation.HandleCollisionResponse(game, entityA, entityB, glanceParams.restitution, 0f, dT, edgeNormal);

            // ASYMMETRIC BEHAVIOR: POST ACTIVITY PHASE
            entityA.mass = prevMass;
        }
        /// <summary>
        /// Sets horizontal input acceleration and adjusts the MoveSpec caps. During an attack, or
        /// during its cooldown when the multiplier lasts through it, the caps are scaled. While
        /// glancing, input is ignored and the glance's drag and caps apply instead. A dashing
        /// entity without a glance gets no changes here.
        /// </summary>
        public static void HandleHorizontalMovement(Game game, Entity entity, InputCommand currentInputCommand, float speed, ref MoveSpec moveSpec)
        {
            var glanceParams = BrainHelpers.GlanceParamsForType(entity.glanceType);
            if (entity.glanceType == Entity.GlanceType.None)
            {
                if (!entity.isDashing)
                {
                    var attack = entity.attack;
                    if (AttackSystem.InAttackPhase(entity) || attack.moveSpeedMultiplierLastsThroughCooldown && AttackSystem.InCoolDownPhase(entity))
                    {
                        var progress = attack.SpeedMultiplierPercentage(game, entity);

                        // The multiplier blends from 1 toward the attack's multiplier by progress,
                        // then scales each cap component by component. Example: multiplier (0.5,
                        // 0.5), progress 0.5 and cap (-10, 10) give a scale of (0.75, 0.75) and a
                        // cap of (-7.5, 7.5).
                        var speedMultiplierH = Vector2.Lerp(Vector2.one, attack.moveSpeedMultiplierH, progress);
                        moveSpec.maxAirVelocityH = Vector2.Hadamard(speedMultiplierH, moveSpec.maxAirVelocityH);
                        moveSpec.maxGroundedVelocityH = Vector2.Hadamard(speedMultiplierH, moveSpec.maxGroundedVelocityH);
                        moveSpec.speedBoostMaxGroundedVelocityH = Vector2.Hadamard(speedMultiplierH, moveSpec.speedBoostMaxGroundedVelocityH);
                        moveSpec.speedBoostMaxAirVelocityH = Vector2.Hadamard(speedMultiplierH, moveSpec.speedBoostMaxAirVelocityH);

                        var speedMultiplierV = Vector2.Lerp(Vector2.one, attack.moveSpeedMultiplierV, progress);
                        moveSpec.maxAirVelocityV = Vector2.Hadamard(speedMultiplierV, moveSpec.maxAirVelocityV);
                        moveSpec.maxGroundedVelocityV = Vector2.Hadamard(speedMultiplierV, moveSpec.maxGroundedVelocityV);
                        moveSpec.speedBoostMaxAirVelocityV = Vector2.Hadamard(speedMultiplierV, moveSpec.speedBoostMaxAirVelocityV);
                    }

                    var xSpeed = speed;
                    if (currentInputCommand.right)
                    {
                        // Ground jumps use Vector2.up, so jumpNormal.x is nonzero only after a
                        // wall jump. Pushing back toward the wall is then ignored until the entity
                        // starts falling (dP.y < 0).
                        if (!entity.didJump || entity.jumpNormal.x >= 0f || entity.dP.y < 0)
                        {
                            entity.ddP.x = xSpeed;
                        }
                    }
                    else if (currentInputCommand.left)
                    {
                        // The mirror case for a rightward wall jump only accepts left input once
                        // the entity is falling faster than 5 units.
                        if (!entity.didJump || entity.jumpNormal.x <= 0f || entity.dP.y < -5f)
                        {
                            entity.ddP.x = -xSpeed;
                        }
                    }
                    else
                    {
                        entity.ddP.x = 0f;
                    }
                }
            }
            else
            {
                // Glance drag and velocity caps replace the normal values, and ddP.x is zeroed so
                // input cannot steer during the glance.
                moveSpec.groundDrag = new Vector2(glanceParams.groundDrag, 0f); // Drag brings to a stop more slowly
                // Serious cap
                moveSpec.maxAirVelocityH = new Vector2(-glanceParams.maxAirVelocity, glanceParams.maxAirVelocity);
                moveSpec.maxGroundedVelocityH = new Vector2(-glanceParams.maxGroundedVelocity, glanceParams.maxGroundedVelocity);
                entity.ddP.x = 0;
            }
        }

        /// <summary>
        /// hasFacingChanged first holds the old facing, and the return value compares it with the
        /// new one. When both directions are held, right wins. Facing is frozen while dashing or
        /// glancing.
        /// </summary>
        public static bool UpdateFacingDirection(Game game, Entity entity, InputCommand currentInputCommand)
        {
            bool hasFacingChanged = entity.facingRight;

            if (!entity.isDashing && entity.glanceType == Entity.GlanceType.None)
            {
                if (currentInputCommand.right)
                {
                    entity.facingRight = true;
                }
                else if (currentInputCommand.left)
                {
                    entity.facingRight = false;
                }
            }

            return hasFacingChanged != entity.facingRight;
        }
        /// <summary>
        /// Flight is blocked while diving or glancing. For dash attacks, flapping during a dash
        /// depends on allowFlight. After a dash, the time since it ended (cooldown minus the
        /// remaining dashTime) must reach flightRecoveryTime. Example: cooldown 0.5 and recovery
        /// 0.2: right after the dash, dashTime 0.5 gives 0 and no flap; 0.2 s later, dashTime 0.3
        /// gives 0.2 and flapping is allowed.
        /// </summary>
        private static bool CanFlap(Game game, Entity entity)
        {
            bool canFlap = true;
            if (entity.attack.dashAttack)
            {
                if (entity.isDashing)
                {
                    canFlap = entity.attack.dashParams.allowFlight;
                }
                else
                {
                    var flightRecoveryTime = entity.attack.dashParams.flightRecoveryTime;
                    var restTime = System.Math.Max(entity.attack.dashParams.cooldown - entity.dashTime, 0f);
                    canFlap = flightRecoveryTime <= restTime;
                }
            }

            return !entity.isDiving && canFlap && entity.glanceType == Entity.GlanceType.None;
        }

        /// <summary>
        /// A flap needs a fresh action press that is not an alert or emote, with a valid previous
        /// command. longFlap is set instead while the action is held across ticks.
        /// </summary>
        private static void ShouldFlap(Game game, Entity entity, InputCommand currentInputCommand, InputCommand lastInputCommand, out bool flap, out bool longFlap)
        {
            flap = false;
            longFlap = false;

            if (CanFlap(game, entity))
            {
                if (currentInputCommand.action && !currentInputCommand.alertOrEmote && lastInputCommand.IsValid())
                {
                    if (!lastInputCommand.action)
                    {
                        flap = true;
                    }
                    else
                    {
                        longFlap = true;
                    }
                }
            }
        }

        /// <summary>
        /// Flap force is tracked in a ring of timers. Each new flap fills the next slot with
        /// flapDuration and adds flapForce; each expiring slot subtracts it. Example: 3 slots,
        /// force 10, duration 0.2: two flaps 0.1 s apart give 20 until the first expires, then 10.
        /// Diving replaces flap force with dive acceleration.
        /// </summary>
        private static void ClassicFlight(Game game, Entity entity, float dT, bool flap, ref MoveSpec moveSpec, ref GameConfigurationSerializer.FlightParams flightParams)
        {
            // Flight gravity is not applied during a jump, or during a directional dash that
            // disallows flight.
            if (!entity.didJump && (!entity.isDashing || !entity.attack.dashParams.directional || entity.attack.dashParams.allowFlight))
            {
                moveSpec.gravity = flightParams.gravity;
            }

            bool hasFlaps = false;
            for (int i = 0; i < entity.flaps.Length; i++)
            {
                float flapTime = entity.flaps[i];
                if (flapTime > 0f)
                {
                    float f = flapTime - dT;
                    if (f <= 0)
                    {
                        // The expiring flap's force is removed, and its slot is zeroed so later
                        // passes skip it.
                        entity.flapForce -= flightParams.flapForce;
                        f = 0f;
                    }
                    else
                    {
                        hasFlaps = true;
                    }
                    entity.flaps[i] = f;
                }
            }

            if (!hasFlaps)
            {
                // With no flap still active, flapForce is forced back to zero. This runs before a
                // new flap is added, so a flap from idle starts at exactly one flapForce.
                entity.flapForce = 0f;
            }

            entity.timeSinceLastFlap += dT;
            if (flap)
            {
                // UPDATE CURRENT FLAP
                entity.isFlapping = true;
                entity.timeSinceLastFlap = 0f;
                // The new timer is written after the countdown loop, so it is not reduced on the
                // tick it starts.
                entity.flaps[entity.flapCount] = flightParams.flapDuration;
                // The modulo wraps flapCount back to slot 0 after the last slot.
                entity.flapCount = (entity.flapCount + 1) % entity.flaps.Length;
                entity.flapForce += flightParams.flapForce;
            }

            if (entity.isDiving)
            {
                entity.ddP.y += flightParams.diveAcceleration;
            }
            else if (BrainHelpers.CanFlap(game, entity))
            {
                entity.ddP.y += entity.flapForce;
            }
        }
        /// <summary>
        /// Takes the frame time from the current command, decides whether this tick flaps, and then
        /// runs the flight step.
        /// </summary>
        private static void ClassicFlight(Game game, Entity entity, InputCommand currentInputCommand, InputCommand lastInputCommand, ref MoveSpec moveSpec, ref GameConfigurationSerializer.FlightParams flightParams)
        {
            float dT = currentInputCommand.deltaTime;

            BrainHelpers.ShouldFlap(game, entity, currentInputCommand, lastInputCommand, out bool flap, out bool longFlap);
            BrainHelpers.ClassicFlight(game, entity, dT, flap, ref moveSpec, ref flightParams);
        }

        /// <summary>
        /// Grounded takes priority over diving, and diving over air; the chosen base speed is then
        /// scaled by any speed boost.
        /// </summary>
        internal static float GetHorizontalSpeed(Entity entity, float groundSpeed, float airSpeed, float diveSpeed)
        {
            var horizontalSpeed = entity.isGrounded ? BrainHelpers.CalculateSpeed(entity, groundSpeed) : entity.isDiving ? BrainHelpers.CalculateSpeed(entity, diveSpeed) : BrainHelpers.CalculateSpeed(entity, airSpeed);

            return horizontalSpeed;
        }

        /// <summary>
        /// Example: base speed 6 with hasSpeedBoost and a multiplier of 1.5 gives 9; without the
        /// boost the base speed is returned unchanged.
        /// </summary>
        internal static float CalculateSpeed(Entity entity, float baseSpeed)
        {
            float speedModifier = entity.hasSpeedBoost ? Game.gameConfiguration.speedBoostMultiplier : 1f;
            return baseSpeed * speedModifier;
        }
    }

}
