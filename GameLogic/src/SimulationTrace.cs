/*
 * Traces swept rects and points against walls and other entities, and handles the screen-wrap
 * warps by also testing shifted copies. Most traces first return early when game.world.cells is
 * null. They then find the warp the swept rect touches with WarpForRect, get candidate entities
 * from the world in a TraceContext, filter them, and run TraceRectVsEntity on each candidate. T,
 * searchT, normal and entered are passed by ref through all candidates, so each test runs against
 * the shortest T found so far. Every TraceContext taken from the world is given back with
 * ReleaseTraceContext before the method returns. The point helpers add or subtract a
 * WarpTraversal's offset to move positions between the two sides of a warp.
 */
using System;
using System.Collections.Generic;
using GameLogic.Math;
using GameLogic.Utility;

namespace GameLogic
{
    /// <summary>
    /// Swept traces against the World's grid and the screen-wrap warps. A rect or entity that
    /// overlaps a warp is also tested as its copy on the far edge.
    /// </summary>
    public static partial class Simulation
    {
        /// <summary>
        /// Walls stop movers; a queen wall stops only queens.
        /// </summary>
        static bool Blocks(Entity mover, Entity other)
        {
            // The self test keeps a mover from stopping on its own collider, since the candidates
            // come from a query built around the mover. A wall on any layer other than QueenWall
            // blocks every mover.
            return other != mover && other.inUse && other.collides && other.isWall
                && (other.interactionLayer != Entity.InteractionLayer.QueenWall || mover.isQueen);
        }

        /// <summary>
        /// The first wall the entity's collider meets when moved by delta; T shrinks to the hit.
        /// </summary>
        static Entity TraceBlocking(Game game, Entity entity, Vector2 delta, ref float T, ref Vector2 normal, Memory memory)
        {
            // With no grid there is nothing to query, so the method reports no hit and leaves T
            // and normal as the caller passed them.
            if (game.world.cells == null)
            {
                return null;
            }
            Rect rect = entity.colliderRect;
            // The warp is found once from the whole swept move and reused for every candidate.
            WarpTraversal rectWarp = WarpForRect(game, rect, delta);
            World.TraceContext tc = game.world.TraceEntity(game, entity, delta);
            Entity hit = null;
            // searchT is local here and starts at the caller's T; it is dropped when the method
            // returns.
            float searchT = T;
            bool entered = false;
            WarpTraversal wt = WarpTraversal.None;
            // hit ends up as the last candidate whose test reported a hit; each later candidate is
            // tested against the T left by earlier ones.
            for (int i = 0; i < tc.entities.Count; i++)
            {
                Entity e = tc.entities[i];
                if (Blocks(entity, e) && TraceRectVsEntity(game, rect, rectWarp, delta, e, false, ref T, ref searchT, ref normal, ref entered, ref wt, memory))
                {
                    hit = e;
                }
            }
            // The context must be released before any return that follows the query, including any
            // early exit added inside the loop.
            game.world.ReleaseTraceContext(tc);
            return hit;
        }

        /// <summary>
        /// Traces the rect (and its warped copy) against e (and e's warped copy). wtOut is the
        /// traversal that takes the rect's space to where e was hit.
        /// </summary>
        static bool TraceRectVsEntity(Game game, Rect rect, WarpTraversal rectWarp, Vector2 delta, Entity e, bool includeExit,
            ref float T, ref float searchT, ref Vector2 normal, ref bool entered, ref WarpTraversal wtOut, Memory memory)
        {
            // Up to three placements are tried: both as they are, the rect shifted by its warp,
            // and e shifted by its own warp. Each later success overwrites wtOut, so wtOut
            // describes the last placement that reported a hit.
            bool hit = false;
            if (SimulationUtility.TraceRectEntity(rect, delta, e, e.pos, includeExit, ref T, ref searchT, ref normal, ref entered, memory))
            {
                hit = true;
                // None means the rect and e met without crossing any warp.
                wtOut = WarpTraversal.None;
            }
            if (rectWarp.isValid)
            {
                // The warped copy keeps the rect's size; only its centre is moved by the warp's
                // offset.
                Rect warped = rect;
                warped.center = TransformPointThroughWarpTraversal(rect.center, rectWarp);
                if (SimulationUtility.TraceRectEntity(warped, delta, e, e.pos, includeExit, ref T, ref searchT, ref normal, ref entered, memory))
                {
                    hit = true;
                    wtOut = rectWarp;
                }
            }
            // e's warp comes from its recorded inWarp, not from the swept path. An entity
            // straddling an edge is therefore also met on the far side.
            WarpTraversal entityWarp = GetWarpTraversalForEntity(game, e);
            if (entityWarp.isValid && SimulationUtility.TraceRectEntity(rect, delta, e, TransformPointThroughWarpTraversal(e.pos, entityWarp), includeExit, ref T, ref searchT, ref normal, ref entered, memory))
            {
                hit = true;
                // Here e was moved, not the rect. Going from the rect's space to where e really is
                // needs the opposite offset, which is the inverse.
                wtOut = entityWarp.inverse;
            }
            return hit;
        }

        /// <summary>
        /// The warp the rect overlaps anywhere along its move by delta.
        /// </summary>
        static WarpTraversal WarpForRect(Game game, Rect rect, Vector2 delta)
        {
            // The box covers the rect at its start and at its end. For example, rect min (0,0) and
            // max (1,1) with delta (-3,2) gives min (-3,0) and max (1,3).
            Rect swept = new Rect(Vector2.Min(rect.min, rect.min + delta), Vector2.Max(rect.max, rect.max + delta));
            // Warps are checked in list order and the first one that touches wins. A rect touching
            // two warps gets only the first.
            for (int i = 0; i < game.world.warps.Count; i++)
            {
                Entity warp = game.world.warps[i];
                if (warp.inUse && swept.Intersects(warp.colliderRect))
                {
                    // The traversal pairs the touched warp with its partner from GetRelatedWarp,
                    // which gives the offset to the far edge.
                    return new WarpTraversal(warp, game.GetRelatedWarp(warp));
                }
            }
            return WarpTraversal.None;
        }

        static bool IsOfType(Entity e, Entity.EntityType type)
        {
            // Wall is matched through the isWall flag so every wall kind counts; any other type
            // must match entityType exactly.
            return type == Entity.EntityType.Wall ? e.isWall : e.entityType == type;
        }

        public static Vector2 TraceRay(Game game, Vector2 p, Vector2 delta)
        {
            // The out traversal is discarded; callers that need it use the overload below.
            WarpTraversal warpTraversal;
            return TraceRay(game, p, delta, out warpTraversal);
        }

        /// <summary>
        /// The point p + delta, stopped short of the first wall and wrapped through the screen
        /// edge it crossed (warpTraversal, or None).
        /// </summary>
        public static Vector2 TraceRay(Game game, Vector2 p, Vector2 delta, out WarpTraversal warpTraversal)
        {
            // T starts at 1, the full delta, and the wall trace shortens it to the first hit.
            float T = 1f;
            Vector2 normal = Vector2.zero;
            // A zero-size rect at p makes the rect trace act as a ray. With includeExit false,
            // leaving a wall the point starts in is not a hit. The hit entity and normal are not
            // used.
            TraceRectAgainstAllEntities(game, Rect.RectDimCenter(Vector2.zero, p), delta, Entity.EntityType.Wall, ref T, ref normal, game.simulationMemory, false);
            // The stop point is wrapped afterwards. For example, p (0,0), delta (10,0) and T 0.4
            // give (4,0), which is then moved through any warp it lies past.
            return WrapPoint(game, p + delta * T, null, out warpTraversal);
        }

        /// <summary>
        /// The nearest wall the rect meets when moved by delta.
        /// </summary>
        public static Entity TraceRect(Game game, Rect rect, Vector2 delta, ref float T, ref float searchT, ref Vector2 normal, Memory memory)
        {
            // Unlike TraceBlocking, there is no mover, so every wall kind blocks, queen walls
            // included.
            if (game.world.cells == null)
            {
                return null;
            }
            // The caller's searchT is used and updated here, unlike TraceRectAgainstAllEntities,
            // which keeps its own.
            WarpTraversal rectWarp = WarpForRect(game, rect, delta);
            World.TraceContext tc = game.world.TraceRect(game, rect, delta);
            Entity hit = null;
            bool entered = false;
            WarpTraversal wt = WarpTraversal.None;
            for (int i = 0; i < tc.entities.Count; i++)
            {
                Entity e = tc.entities[i];
                // Only in-use, colliding walls are tested; the queen-wall rule in Blocks does not
                // apply here.
                if (e.inUse && e.collides && e.isWall && TraceRectVsEntity(game, rect, rectWarp, delta, e, false, ref T, ref searchT, ref normal, ref entered, ref wt, memory))
                {
                    hit = e;
                }
            }
            game.world.ReleaseTraceContext(tc);
            return hit;
        }

        /// <summary>
        /// The nearest entity of the type (Wall covers every wall kind) that the rect meets when
        /// moved by delta. includeExit also counts leaving an entity the rect starts in.
        /// </summary>
        public static Entity TraceRectAgainstAllEntities(Game game, Rect rect, Vector2 delta, Entity.EntityType entityType, ref float T, ref Vector2 normal, Memory memory, bool includeExit = true)
        {
            if (game.world.cells == null)
            {
                return null;
            }
            WarpTraversal rectWarp = WarpForRect(game, rect, delta);
            World.TraceContext tc = game.world.TraceRect(game, rect, delta);
            Entity hit = null;
            // searchT is local and seeded from the caller's T.
            float searchT = T;
            bool entered = false;
            WarpTraversal wt = WarpTraversal.None;
            for (int i = 0; i < tc.entities.Count; i++)
            {
                Entity e = tc.entities[i];
                // includeExit defaults to true, so leaving an entity the rect starts in counts
                // unless the caller passes false.
                if (e.inUse && e.collides && IsOfType(e, entityType) && TraceRectVsEntity(game, rect, rectWarp, delta, e, includeExit, ref T, ref searchT, ref normal, ref entered, ref wt, memory))
                {
                    hit = e;
                }
            }
            game.world.ReleaseTraceContext(tc);
            return hit;
        }

        /// <summary>
        /// The candidates are the first count entries of the caller's array, not a grid query, so
        /// there is no cells guard and no context to release. Null slots and unused entities are
        /// skipped; collides and type are not checked.
        /// </summary>
        public static Entity TraceRectAgainstEntities(Game game, Rect rect, Vector2 delta, Entity[] entities, int count, ref float T, ref float searchT, ref Vector2 normal, Memory memory)
        {
            WarpTraversal rectWarp = WarpForRect(game, rect, delta);
            Entity hit = null;
            bool entered = false;
            WarpTraversal wt = WarpTraversal.None;
            for (int i = 0; i < count; i++)
            {
                Entity e = entities[i];
                if (e != null && e.inUse && TraceRectVsEntity(game, rect, rectWarp, delta, e, false, ref T, ref searchT, ref normal, ref entered, ref wt, memory))
                {
                    hit = e;
                }
            }
            return hit;
        }

        /// <summary>
        /// Wraps TraceRectVsEntity for one entity and gives the caller the traversal that reached
        /// it.
        /// </summary>
        public static bool TraceRectAgainstEntity(Game game, Rect rect, Vector2 delta, Entity entity, ref float T, ref float searchT, ref Vector2 normal, ref bool enteredEdge, ref WarpTraversal warpTraversal, Memory memory)
        {
            return TraceRectVsEntity(game, rect, WarpForRect(game, rect, delta), delta, entity, false, ref T, ref searchT, ref normal, ref enteredEdge, ref warpTraversal, memory);
        }

        /// <summary>
        /// Fills memory.collisionResponses with every colliding entity the rect overlaps or meets
        /// along delta, nearest first.
        /// </summary>
        public static void TraceRectThroughEntities(Game game, Rect rect, Vector2 delta, bool includeExit, Memory memory)
        {
            if (game.world.cells == null)
            {
                return;
            }
            // A box the size of the rect is used for the overlap test at the start of the move.
            WarpTraversal rectWarp = WarpForRect(game, rect, delta);
            Entity.ColliderVolume volume = Entity.ColliderVolume.BoxCollider(rect.dim);
            World.TraceContext tc = game.world.TraceRect(game, rect, delta);
            for (int i = 0; i < tc.entities.Count; i++)
            {
                Entity e = tc.entities[i];
                // Warps are skipped so the wrap triggers never appear as collisions.
                if (!e.inUse || !e.collides || e.isWarp)
                {
                    continue;
                }
                // Each entity gets a fresh T and searchT, so every entity records its own hit time
                // instead of competing for the nearest.
                float T = 1f, searchT = 1f;
                Vector2 normal = Vector2.zero;
                bool entered = false;
                WarpTraversal wt = WarpTraversal.None;
                // An overlap at the start counts as a hit at T 0, and its normal stays zero. Only
                // when there is no overlap is the swept trace run.
                bool hit = Intersect(rectWarp, GetWarpTraversalForEntity(game, e), volume, rect.center, e.colliderVolume, e.colliderCenter, ref wt, memory);
                if (hit)
                {
                    T = 0f;
                }
                else
                {
                    hit = TraceRectVsEntity(game, rect, rectWarp, delta, e, includeExit, ref T, ref searchT, ref normal, ref entered, ref wt, memory);
                }
                if (hit)
                {
                    // Entries are appended. The list is not cleared here, so whatever it already
                    // holds is sorted together with the new ones.
                    CollisionResponse response = memory.collisionResponses.New();
                    response.entity = e;
                    response.t = T;
                    response.normal = normal;
                    response.warpTraversal = wt;
                }
            }
            game.world.ReleaseTraceContext(tc);
            memory.collisionResponses.Sort();
        }

        /// <summary>
        /// Traces a along delta against b (each through its own warp). A wall hit earlier than the
        /// one already in collisionResponse replaces it; anything else is queued in pool.
        /// </summary>
        public static void TraceCollision(Game game, WarpTraversal warpTraversalA, WarpTraversal warpTraversalB, Entity a, Entity b, Vector2 delta,
            ref PassiveObjectCollisionResponse collisionResponse, ObjectPool<PassiveObjectCollisionResponse> pool, Memory memory)
        {
            // Seeding T from an existing wall response means the trace starts from that earlier
            // hit time instead of the full move.
            float T = collisionResponse.hitEntity != null ? collisionResponse.t : 1f;
            float searchT = T;
            Vector2 normal = Vector2.zero;
            bool entered = false;
            WarpTraversal wt = WarpTraversal.None;
            // An overlap at the start gives T 0, which is earlier than any swept hit.
            bool hit = Intersect(warpTraversalA, warpTraversalB, a.colliderVolume, a.colliderCenter, b.colliderVolume, b.colliderCenter, ref wt, memory);
            if (hit)
            {
                T = 0f;
            }
            else
            {
                // a is traced with the caller's warpTraversalA. Inside TraceRectVsEntity, b's copy
                // uses b's recorded inWarp rather than warpTraversalB.
                hit = TraceRectVsEntity(game, a.colliderRect, warpTraversalA, delta, b, false, ref T, ref searchT, ref normal, ref entered, ref wt, memory);
            }
            if (!hit)
            {
                return;
            }
            // A wall hit is written into collisionResponse; any other hit takes a new entry from
            // pool.
            PassiveObjectCollisionResponse response = b.isWall ? collisionResponse : pool.New();
            response.entity = a;
            response.hitEntity = b;
            response.t = T;
            response.normal = normal;
            response.warpTraversal = wt;
        }

        /// <summary>
        /// The warp the entity's collider overlaps after a move by delta. With no move this also
        /// records it as the entity's inWarp.
        /// </summary>
        public static WarpTraversal CheckForWarp(Game game, Entity entity, Vector2 delta)
        {
            WarpTraversal traversal = WarpTraversal.None;
            if (!entity.isWarp)
            {
                // A warp entity never gets a traversal. The rect is taken at the destination with
                // zero delta, so the swept box is just that rect.
                traversal = WarpForRect(game, entity.GetColliderRect(entity.pos + delta), Vector2.zero);
            }
            // Only a call with no move records the result, so a look-ahead with a non-zero delta
            // leaves inWarp unchanged.
            if (delta == Vector2.zero)
            {
                entity.inWarp = traversal.warp;
            }
            return traversal;
        }

        public static WarpTraversal GetWarpTraversalForEntity(Game game, Entity entity)
        {
            Entity warp = entity.inWarp;
            // A stale inWarp that is no longer in use, or no longer a warp, gives None.
            if (warp != null && warp.inUse && warp.isWarp)
            {
                return new WarpTraversal(warp, game.GetRelatedWarp(warp));
            }
            return WarpTraversal.None;
        }

        /// <summary>
        /// The point seen from origin, wrapped back onto the screen if it lies past an edge.
        /// </summary>
        public static Vector2 GetWarpedPoint(Game game, Vector2 origin, Vector2 point, out WarpTraversal warpTraversal)
        {
            // No list is kept, since only the last traversal is needed.
            return WrapPoint(game, point, null, out warpTraversal);
        }

        /// <summary>
        /// A point is past a warp when it lies behind the warp along warpNormal. For example, a
        /// warp at x 0 with normal (1,0) and pos (-2,5) gives a dot product of -2, so pos is
        /// shifted. Later warps test the shifted pos, so a point past a corner can wrap twice, and
        /// last holds only the final traversal.
        /// </summary>
        static Vector2 WrapPoint(Game game, Vector2 pos, List<WarpTraversal> crossed, out WarpTraversal last)
        {
            last = WarpTraversal.None;
            for (int i = 0; i < game.world.warps.Count; i++)
            {
                Entity warp = game.world.warps[i];
                if (warp.inUse && Vector2.Dot(pos - warp.pos, warp.warpNormal) < 0f)
                {
                    last = new WarpTraversal(warp, game.GetRelatedWarp(warp));
                    pos = TransformPointThroughWarpTraversal(pos, last);
                    if (crossed != null)
                    {
                        crossed.Add(last);
                    }
                }
            }
            return pos;
        }

        public static Vector2 TransformPointThroughWarpTraversal(Vector2 p, WarpTraversal warpTraversal)
        {
            // The forward move adds the offset, and the reverse below subtracts it, so applying
            // both returns p.
            return p + warpTraversal.offset;
        }

        public static Vector2 ReverseTransformPointThroughWarpTraversal(Vector2 p, WarpTraversal warpTraversal)
        {
            return p - warpTraversal.offset;
        }

        /// <summary>
        /// The copy of p (as is or through any one warp) nearest to closestTo.
        /// </summary>
        public static Vector2 TranslatePointClosestTo(Game game, Vector2 p, Vector2 closestTo)
        {
            // p itself is the first candidate, and ties keep the earlier one. For example, with an
            // offset of (-100,0), p (95,0) and closestTo (2,0), the copy (-5,0) is 7 away against
            // 93, so it is chosen.
            Vector2 best = p;
            List<WarpTraversal> traversals = game.world.warpTraversals;
            for (int i = 0; i < traversals.Count; i++)
            {
                Vector2 q = TransformPointThroughWarpTraversal(p, traversals[i]);
                if ((q - closestTo).squareMagnitude < (best - closestTo).squareMagnitude)
                {
                    best = q;
                }
            }
            return best;
        }

        public static Vector2[] GetRectPoints(Rect rect, WarpTraversal warpTraversal)
        {
            // The corners run around the rect starting at min, each shifted by the traversal's
            // offset.
            Vector2 offset = warpTraversal.offset;
            return new Vector2[]
            {
                rect.min + offset,
                new Vector2(rect.max.x, rect.min.y) + offset,
                rect.max + offset,
                new Vector2(rect.min.x, rect.max.y) + offset
            };
        }

        /// <summary>
        /// Overlap of two collider volumes at their centres, also trying A's warped copy and B's.
        /// warpTraversal is set to the traversal that takes A's space to where B was touched.
        /// </summary>
        public static bool Intersect(WarpTraversal warpTraversalA, WarpTraversal warpTraversalB, Entity.ColliderVolume a, Vector2 centerA,
            Entity.ColliderVolume b, Vector2 centerB, ref WarpTraversal warpTraversal, Memory memory)
        {
            // The unshifted test comes first, then A's copy, then B's copy; the first match wins.
            // Both copies are never shifted at once.
            if (Overlaps(a, centerA, b, centerB))
            {
                warpTraversal = WarpTraversal.None;
                return true;
            }
            if (warpTraversalA.isValid && Overlaps(a, TransformPointThroughWarpTraversal(centerA, warpTraversalA), b, centerB))
            {
                warpTraversal = warpTraversalA;
                return true;
            }
            if (warpTraversalB.isValid && Overlaps(a, centerA, b, TransformPointThroughWarpTraversal(centerB, warpTraversalB)))
            {
                // B was moved, so going from A's space to B takes the inverse.
                warpTraversal = warpTraversalB.inverse;
                return true;
            }
            return false;
        }

        static bool Overlaps(Entity.ColliderVolume a, Vector2 centerA, Entity.ColliderVolume b, Vector2 centerB)
        {
            // dim is used as the box's full size around its centre; radius is used for circles.
            bool circleA = a.type == Entity.ColliderVolumeType.Circle;
            bool circleB = b.type == Entity.ColliderVolumeType.Circle;
            if (circleA && circleB)
            {
                return SimulationUtility.IntersectsCircleCircle(centerA, a.radius, centerB, b.radius);
            }
            if (circleA)
            {
                // When only A is a circle, B's box is built at B's centre and tested against A's
                // circle.
                return SimulationUtility.IntersectsCircleAABB(Rect.RectDimCenter(b.dim, centerB), centerA, a.radius);
            }
            if (circleB)
            {
                return SimulationUtility.IntersectsCircleAABB(Rect.RectDimCenter(a.dim, centerA), centerB, b.radius);
            }
            return Rect.RectDimCenter(a.dim, centerA).Intersects(Rect.RectDimCenter(b.dim, centerB));
        }

        /// <summary>
        /// Both entities use their recorded inWarp traversals.
        /// </summary>
        public static bool IntersectEntityEntity(Game game, Entity a, Entity b, ref WarpTraversal warpTraversal, Memory memory)
        {
            return Intersect(GetWarpTraversalForEntity(game, a), GetWarpTraversalForEntity(game, b), a.colliderVolume, a.colliderCenter,
                b.colliderVolume, b.colliderCenter, ref warpTraversal, memory);
        }

        /// <summary>
        /// Walls meet everything (a queen wall only queens); other entities meet only while both
        /// have an interaction layer.
        /// </summary>
        public static bool EntitiesInteract(Game game, Entity a, Entity b)
        {
            // An entity never interacts with itself.
            if (a == b)
            {
                return false;
            }
            if (a.isWall || b.isWall)
            {
                // When both are walls, a is taken as the wall and b as the other.
                Entity wall = a.isWall ? a : b;
                Entity other = a.isWall ? b : a;
                return wall.interactionLayer != Entity.InteractionLayer.QueenWall || other.isQueen;
            }
            // Between two non-walls, only None on either side prevents interaction; the layer
            // values are otherwise not compared.
            return a.interactionLayer != Entity.InteractionLayer.None && b.interactionLayer != Entity.InteractionLayer.None;
        }

        public static void EntitiesWithinRadius(Game game, Vector2 center, float radius, List<EntityTrace> entities, Func<Entity, bool> filter)
        {
            if (game.world.cells == null)
            {
                return;
            }
            // The grid query over a square around center narrows the candidates; the circle
            // overlap test below makes the exact choice.
            World.TraceContext tc = game.world.TraceRect(game, Rect.Square(center, radius * 2f), Vector2.zero);
            Entity.ColliderVolume circle = Entity.ColliderVolume.CircleCollider(radius);
            for (int i = 0; i < tc.entities.Count; i++)
            {
                Entity e = tc.entities[i];
                // filter runs before the overlap test. distance is measured between centres, not
                // to the collider's edge, and results are appended without clearing the list.
                if (e.inUse && filter(e) && Overlaps(circle, center, e.colliderVolume, e.colliderCenter))
                {
                    entities.Add(new EntityTrace { entity = e, distance = (e.colliderCenter - center).magnitude });
                }
            }
            game.world.ReleaseTraceContext(tc);
        }

        /// <summary>
        /// Rays of length dist left, right, down and up from center find the free reach on each
        /// side. A short side pushes the centre away from it; when both sides of an axis are short
        /// the reach shrinks to half the free span.
        /// </summary>
        public static void FitMorningStar(Game game, Vector2 center, float dist, out Vector2 closestPoint, out float length, Memory memory)
        {
            // The reach starts at dist and only shrinks; closestPoint starts at center.
            closestPoint = center;
            length = dist;
            // The x axis is handled first, then y. The shift on each axis is independent, but
            // length keeps the smaller limit.
            Vector2[] axes = { Vector2.right, Vector2.up };
            for (int i = 0; i < axes.Length; i++)
            {
                float negative = FreeReach(game, center, -axes[i] * dist, memory);
                float positive = FreeReach(game, center, axes[i] * dist, memory);
                // For example, dist 4 with a free reach of 1 on the negative side and 4 on the
                // positive side gives a sum of 5, which is less than 8. length becomes min(4, 2.5)
                // = 2.5, and the centre moves +1.5 to the middle of the free span from -1 to 4.
                if (negative + positive < 2f * dist)
                {
                    length = System.Math.Min(length, (negative + positive) * 0.5f);
                    closestPoint += axes[i] * ((positive - negative) * 0.5f);
                }
                else if (negative < dist)
                {
                    closestPoint += axes[i] * (dist - negative);
                }
                else if (positive < dist)
                {
                    closestPoint -= axes[i] * (dist - positive);
                }
            }
        }

        /// <summary>
        /// The distance to the first wall along delta, or the full length of delta when nothing
        /// blocks it. For example, a length of 4 with T 0.25 gives 1. A zero-size rect with
        /// includeExit false makes this a ray that ignores a wall it starts inside.
        /// </summary>
        static float FreeReach(Game game, Vector2 p, Vector2 delta, Memory memory)
        {
            float T = 1f;
            Vector2 normal = Vector2.zero;
            TraceRectAgainstAllEntities(game, Rect.RectDimCenter(Vector2.zero, p), delta, Entity.EntityType.Wall, ref T, ref normal, memory, false);
            return delta.magnitude * T;
        }
    }
}
