using System;
using System.Collections.Generic;
using GameLogic.Math;
using GameLogic.Utility;

namespace GameLogic
{
    /// <summary>
    /// The physics core: moves entities under their MoveSpec, stops them at walls, grounds them,
    /// wraps them through the screen-edge warps and keeps attached children on their parents.
    /// Traces and warps are in SimulationTrace.cs, the gameplay contacts in
    /// SimulationInteractions.cs.
    /// </summary>
    public static partial class Simulation
    {
        /// <summary>
        /// A crossing from one warp to its partner on the far screen edge. None is the identity.
        /// </summary>
        public struct WarpTraversal
        {
            public Entity warp;
            public Entity relatedWarp;

            public static WarpTraversal None { get { return new WarpTraversal(); } }

            public WarpTraversal(Entity warp, Entity relatedWarp)
            {
                this.warp = warp;
                this.relatedWarp = relatedWarp;
            }

            public bool isValid { get { return warp != null && relatedWarp != null; } }
            public Vector2 offset { get { return isValid ? relatedWarp.pos - warp.pos : Vector2.zero; } }
            public WarpTraversal inverse { get { return new WarpTraversal(relatedWarp, warp); } }
        }

        /// <summary>
        /// Scratch state the Game keeps for the simulation; the pools are emptied every tick.
        /// </summary>
        public class Memory
        {
            public SimulationUtility.test_edge[] traceTestEdgeMemory;
            public List<WarpTraversal> warpTraversalsCrossed = new List<WarpTraversal>();
            public ObjectPool<PassiveObjectCollisionResponse> passiveCollisionResponses = ObjectPoolFactory.Create<PassiveObjectCollisionResponse>();
            public ObjectPool<CollisionResponse> collisionResponses = ObjectPoolFactory.Create<CollisionResponse>();
            public ObjectPool<AttackSystem.HitBoxEntry> hitBoxEntryPool = ObjectPoolFactory.Create<AttackSystem.HitBoxEntry>();
            public ObjectPool<AttackSystem.HitBoxState> hitBoxStatePool = ObjectPoolFactory.Create<AttackSystem.HitBoxState>();
            public ObjectPool<AttackSystem.HurtBoxEntry> hurtBoxEntryPool = ObjectPoolFactory.Create<AttackSystem.HurtBoxEntry>();
            public ObjectPool<AttackSystem.HurtBoxState> hurtBoxStatePool = ObjectPoolFactory.Create<AttackSystem.HurtBoxState>();

            public Memory(int testEdgeCount)
            {
                traceTestEdgeMemory = new SimulationUtility.test_edge[testEdgeCount];
                for (int i = 0; i < testEdgeCount; i++)
                {
                    traceTestEdgeMemory[i] = new SimulationUtility.test_edge();
                }
            }

            public void ClearObjectPools()
            {
                passiveCollisionResponses.Clear();
                collisionResponses.Clear();
                hitBoxEntryPool.Clear();
                hitBoxStatePool.Clear();
                hurtBoxEntryPool.Clear();
                hurtBoxStatePool.Clear();
            }
        }

        public struct AttackVolumeInteraction
        {
            public Entity attackVolume;
            public Entity attackVolumeOwner;
            public Vector2 attackVolumeOwnerPos;
            public Vector2 attackVolumePos;
            public Entity hitEntity;
            public Entity hitEntityOwner;
            public Vector2 hitEntityPos;
            public WarpTraversal hitEntityWarpTraversal;
        }

        /// <summary>
        /// entity touched hitEntity at fraction t of its move (0 when they already overlapped).
        /// </summary>
        public class PassiveObjectCollisionResponse : IComparable<PassiveObjectCollisionResponse>
        {
            public Entity entity;
            public Entity hitEntity;
            public float t;
            public Vector2 normal;
            public WarpTraversal warpTraversal;

            public int CompareTo(PassiveObjectCollisionResponse other) { return t.CompareTo(other.t); }
        }

        public class CollisionResponse : IComparable<CollisionResponse>
        {
            public Entity entity;
            public float t;
            public Vector2 normal;
            public WarpTraversal warpTraversal;

            public int CompareTo(CollisionResponse other) { return t.CompareTo(other.t); }
        }

        public struct EntityTrace
        {
            public Entity entity;
            public float distance;
        }

        const int MaxMoveIterations = 4;
        const float FloorNormalY = 0.7f;

        /// <summary>
        /// Integrates velocity (input acceleration, gravity, drag, caps), then sweeps the collider
        /// along dP * dT. A wall stops the move and the rest slides along it; a floor grounds the
        /// entity. Contacts with non-blocking entities on the way are handled segment by segment.
        /// </summary>
        public static void MoveEntity(Game game, Entity entity, float dT, bool simulateChildren, MoveSpec spec, Memory memory)
        {
            uint id = entity.id;
            memory.warpTraversalsCrossed.Clear();

            Vector2 drag = entity.isGrounded ? spec.groundDrag : spec.airDrag;
            Vector2 acceleration = entity.ddP + spec.gravity - Vector2.Hadamard(drag, entity.dP);
            entity.dP = ClampVelocity(entity, entity.dP + acceleration * dT, spec);
            // Vertical forces (jump, flaps) are applied again by the brains every tick.
            entity.ddP.y = 0f;

            Vector2 delta = entity.dP * dT;
            bool hitFloor = false;
            float timeRemaining = 1f;
            Entity perpendicularHurdle = null;

            for (int i = 0; i < MaxMoveIterations; i++)
            {
                float T = 1f;
                Vector2 normal = Vector2.zero;
                Entity wall = entity.collides ? TraceBlocking(game, entity, delta, ref T, ref normal, memory) : null;
                Vector2 destination = entity.pos + delta * T;

                if (entity.collides)
                {
                    memory.passiveCollisionResponses.Clear();
                    if (simulateChildren)
                    {
                        UpdateChildren(game, entity, destination, delta * T, T, dT, memory);
                    }
                    bool keepGoing = HandlePassiveObjectCollisions(game, entity, delta * T, ref perpendicularHurdle, ref timeRemaining, dT, memory.passiveCollisionResponses, spec);
                    if (!entity.IsValid(id) || !keepGoing)
                    {
                        return;
                    }
                }

                SetPosition(game, entity, destination, memory.warpTraversalsCrossed);
                MoveChildren(game, entity);

                if (wall == null)
                {
                    break;
                }

                if (!HandleWallHit(game, entity, wall, normal, spec) || !entity.IsValid(id))
                {
                    return;
                }
                hitFloor |= normal.y > FloorNormalY;

                // The rest of the move slides along the wall.
                delta = delta * (1f - T);
                delta -= normal * Vector2.Dot(delta, normal);
                timeRemaining *= 1f - T;
                if (delta.squareMagnitude < SimulationUtility.Epsilon * SimulationUtility.Epsilon)
                {
                    break;
                }
            }

            if (entity.collides)
            {
                entity.isGrounded = hitFloor;
                if (hitFloor)
                {
                    Actor actor = game.gameState.GetActor(entity.actorNr);
                    if (actor != null)
                    {
                        entity.lastGroundedSimTick = actor.simTick;
                    }
                    // A dive ends when it reaches the ground.
                    if (entity.isDiving)
                    {
                        AttackSystem.EndAttack(game, entity);
                        entity.isDiving = false;
                    }
                }
            }
        }

        static Vector2 ClampVelocity(Entity entity, Vector2 v, MoveSpec spec)
        {
            Vector2 h, vertical;
            if (entity.isGrounded)
            {
                h = entity.hasSpeedBoost ? spec.speedBoostMaxGroundedVelocityH : spec.maxGroundedVelocityH;
                vertical = spec.maxGroundedVelocityV;
            }
            else
            {
                h = entity.hasSpeedBoost ? spec.speedBoostMaxAirVelocityH : spec.maxAirVelocityH;
                vertical = entity.hasSpeedBoost && spec.speedBoostMaxAirVelocityV != Vector2.zero ? spec.speedBoostMaxAirVelocityV : spec.maxAirVelocityV;
            }
            // A zero range means no cap was configured.
            if (h != Vector2.zero)
            {
                v.x = Mathf.Clamp(h.x, v.x, h.y);
            }
            if (vertical != Vector2.zero)
            {
                v.y = Mathf.Clamp(vertical.x, v.y, vertical.y);
            }
            if (entity.isDiving && spec.maxDiveVelocity > 0f)
            {
                v.y = System.Math.Max(v.y, -spec.maxDiveVelocity);
            }
            return v;
        }

        /// <summary>
        /// Returns false when the mover is gone or must stop. Velocity into the wall is removed; a
        /// ceiling bounces back at most maxCeilingBounce.
        /// </summary>
        static bool HandleWallHit(Game game, Entity entity, Entity wall, Vector2 normal, MoveSpec spec)
        {
            if (entity.isLaserShot)
            {
                if (!game.isClient)
                {
                    MatchGameMode.KillEntity(game, entity, wall, entity.pos);
                }
                return false;
            }
            if (entity.isAttackVolume)
            {
                entity.dP = Vector2.zero;
                return false;
            }

            float intoWall = Vector2.Dot(entity.dP, normal);
            if (normal.y < -FloorNormalY && entity.dP.y > 0f)
            {
                entity.dP.y = -System.Math.Min(entity.dP.y, spec.maxCeilingBounce);
            }
            else if (intoWall < 0f)
            {
                entity.dP -= normal * intoWall;
            }

            if (entity.isDashing && System.Math.Abs(normal.x) > FloorNormalY && Game.gameConfiguration.gameParams.hittingWallEndsDash)
            {
                BrainHelpers.EndDash(game, entity);
            }
            return true;
        }

        public static void ChangeEntityPosition(Game game, Entity entity, Vector2 pos, bool updateChildren = true)
        {
            SetPosition(game, entity, pos, null);
            if (updateChildren)
            {
                MoveChildren(game, entity);
            }
        }

        /// <summary>
        /// Sets the child's offset from its parent; with updatePosition false the child is only
        /// placed when the parent next moves.
        /// </summary>
        public static void ChangeLocalPosition(Game game, Entity parent, Entity child, Vector2 localPos, bool updatePosition = true)
        {
            child.localPos = localPos;
            if (updatePosition)
            {
                SetPosition(game, child, parent.pos + localPos, null);
            }
        }

        public static void SetEntityDim(Game game, Entity entity, Vector2 dim)
        {
            entity.dim = dim;
            game.world.MarkEntityDirty(entity);
        }

        /// <summary>
        /// A circle also gets a square dim of its diameter, so its collider rect (used by the world
        /// grid and the traces) covers it.
        /// </summary>
        public static void SetEntityRadius(Game game, Entity entity, float radius)
        {
            entity.radius = radius;
            if (entity.colliderVolume.type == Entity.ColliderVolumeType.Circle)
            {
                entity.dim = new Vector2(radius * 2f, radius * 2f);
            }
            game.world.MarkEntityDirty(entity);
        }

        public static void SetEntityColliderOffset(Game game, Entity entity, Vector2 offset)
        {
            entity._colliderOffset = offset;
            game.world.MarkEntityDirty(entity);
        }

        /// <summary>
        /// Places the entity at pos and drops it by up to traceDistance (negative is down) onto the
        /// first wall below, grounded.
        /// </summary>
        public static void GroundEntity(Game game, Entity entity, Vector2 pos, int traceDistance = -10)
        {
            ChangeEntityPosition(game, entity, pos);
            float T = 1f;
            Vector2 normal = Vector2.zero;
            Vector2 drop = new Vector2(0f, traceDistance);
            if (TraceBlocking(game, entity, drop, ref T, ref normal, game.simulationMemory) != null)
            {
                ChangeEntityPosition(game, entity, entity.pos + drop * T);
                entity.isGrounded = true;
                entity.dP.y = 0f;
                Actor actor = game.gameState.GetActor(entity.actorNr);
                if (actor != null)
                {
                    entity.lastGroundedSimTick = actor.simTick;
                }
            }
        }

        /// <summary>
        /// Places the entity at pos and pushes it out of any wall it overlaps there, along the
        /// shallower axis.
        /// </summary>
        public static void SafePlaceEntity(Game game, Entity entity, Vector2 pos)
        {
            ChangeEntityPosition(game, entity, pos);
            if (game.world.cells == null)
            {
                return;
            }
            for (int pass = 0; pass < MaxMoveIterations; pass++)
            {
                Vector2 push = Vector2.zero;
                World.TraceContext tc = game.world.TraceEntity(game, entity, Vector2.zero);
                for (int i = 0; i < tc.entities.Count; i++)
                {
                    Entity wall = tc.entities[i];
                    WarpTraversal wt = WarpTraversal.None;
                    if (Blocks(entity, wall) && IntersectEntityEntity(game, entity, wall, ref wt, game.simulationMemory))
                    {
                        Rect a = entity.colliderRect;
                        Rect b = wall.colliderRect;
                        b.center = ReverseTransformPointThroughWarpTraversal(b.center, wt);
                        float left = a.max.x - b.min.x, right = b.max.x - a.min.x;
                        float down = a.max.y - b.min.y, up = b.max.y - a.min.y;
                        float x = left < right ? -left : right;
                        float y = down < up ? -down : up;
                        push = System.Math.Abs(x) < System.Math.Abs(y)
                            ? new Vector2(x + System.Math.Sign(x) * SimulationUtility.Epsilon, 0f)
                            : new Vector2(0f, y + System.Math.Sign(y) * SimulationUtility.Epsilon);
                        break;
                    }
                }
                game.world.ReleaseTraceContext(tc);
                if (push == Vector2.zero)
                {
                    break;
                }
                ChangeEntityPosition(game, entity, entity.pos + push);
            }
        }

        /// <summary>
        /// Moves the children to destination plus their local offsets (a spinning morning star
        /// first advances its angle), collecting what traceable children touch on the way.
        /// </summary>
        public static void UpdateChildren(Game game, Entity entity, Vector2 destination, Vector2 delta, float T, float dT, Memory memory)
        {
            for (int i = 0; i < entity.entityReferenceCount; i++)
            {
                Entity child = game.gameState.GetEntityByEntityID(entity.entityReferenceIds[i]);
                if (!FollowsParent(game, entity, child))
                {
                    continue;
                }
                if (child.isAttackVolume && child.isTraceableChild && entity.attack.spins && AttackSystem.InAttackPhase(entity))
                {
                    Vector2 localPos;
                    AttackSystem.CalculateMorningStarPosition(game, entity, child, destination, T, dT, memory, out localPos);
                    child.localPos = localPos;
                }
                if (child.collides && child.isTraceableChild)
                {
                    // The copy of the new spot nearest the child, in case one of them wrapped.
                    Vector2 target = TranslatePointClosestTo(game, destination + child.localPos, child.pos);
                    CollectPassiveCollisions(game, child, target - child.pos, memory.passiveCollisionResponses, memory);
                }
            }
        }

        static void MoveChildren(Game game, Entity entity)
        {
            for (int i = 0; i < entity.entityReferenceCount; i++)
            {
                Entity child = game.gameState.GetEntityByEntityID(entity.entityReferenceIds[i]);
                if (FollowsParent(game, entity, child))
                {
                    SetPosition(game, child, entity.pos + child.localPos, null);
                }
            }
        }

        /// <summary>
        /// Attack volumes, hit boxes, snail heads and laser visuals hang off the entity that owns
        /// them (their first reference). A KFP3 shot in flight moves on its own.
        /// </summary>
        static bool FollowsParent(Game game, Entity parent, Entity child)
        {
            if (child == null || child.entityReferenceCount == 0 || child.entityReferenceIds[0] != parent.id)
            {
                return false;
            }
            switch (child.entityType)
            {
                case Entity.EntityType.AttackVolume:
                    return !(parent.isPlayerEntity && parent.attack.type == Attack.Type.KFP3 && AttackSystem.InAttackPhase(parent));
                case Entity.EntityType.HitBox:
                case Entity.EntityType.SnailHead:
                case Entity.EntityType.LaserShotViz:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The owner of a child entity, or the entity itself.
        /// </summary>
        static Entity RootOf(Game game, Entity entity)
        {
            bool childType = entity.isAttackVolume || entity.isHitBox || entity.isSnailHead || entity.isLaserShotViz;
            if (childType && entity.entityReferenceCount > 0)
            {
                return game.gameState.GetEntityByEntityID(entity.entityReferenceIds[0]) ?? entity;
            }
            return entity;
        }

        /// <summary>
        /// Sets the position, wrapping it through any screen edge it has crossed. The world grid
        /// (and the entity's inWarp) catch up before the next trace.
        /// </summary>
        static void SetPosition(Game game, Entity entity, Vector2 pos, List<WarpTraversal> crossed)
        {
            WarpTraversal last;
            entity.pos = WrapPoint(game, pos, crossed, out last);
            game.world.MarkEntityDirty(entity);
        }
    }
}
