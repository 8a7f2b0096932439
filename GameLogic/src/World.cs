/*
 * Keeps a uniform grid over the bounding box of all in-use entities and records which entity ids
 * lie in which cells, so traces can gather nearby entities without scanning the whole entity
 * array. BuildWorld must run first: until cells exists, partitioning and dirty marking do nothing
 * and CellAt returns null. Entities are placed by tracing their collider rect into cell indices
 * and storing the result in two matching maps, ids per cell and cells per id, which SetEntityCells
 * keeps in step. Moved entities can be queued as dirty and are repartitioned lazily before the
 * next trace, and traces also follow warp entities, such as the four screen-edge warps CreateWarps
 * builds, into cells on the far side.
 */
using System;
using System.Collections.Generic;
using GameLogic.Math;
using GameLogic.Utility;

namespace GameLogic
{
    public class World
    {
        // We assume 44 pixels = 1 unit. 1920 x 1080 = 43.636364 x 24.545454
        public const float PixelsPerUnit = 44.0f;
        public const float DesignScreenWidthPx = 1920;
        public const float DesignScreenHeightPx = 1080;
        public const float DesignScreenWidthUnits = DesignScreenWidthPx / PixelsPerUnit;
        public const float DesignScreenHeightUnits = DesignScreenHeightPx / PixelsPerUnit;

        #region class definitions
        /// <summary>
        /// A grid cell; index is its row-major position in cells, and entityIds serves as a set,
        /// since only its keys are read.
        /// </summary>
        public class Cell
        {
            // key = entity id
            public Dictionary<uint, bool> entityIds;
            public int index;
        }

        /// <summary>
        /// Array-backed list with a fixed capacity; Clear resets count without zeroing the array,
        /// so only the first count entries are meaningful.
        /// </summary>
        public class FixedList
        {
            public int[] cellIndices;
            public int count;

            public FixedList(int max)
            {
                cellIndices = new int[max];
                count = 0;
            }

            public void Clear()
            {
                count = 0;
            }
        }

        /// <summary>
        /// Scratch state for one trace or partition, taken from traceContextPool and reset by
        /// Clear. traceRectCellsAdded holds only the direct trace of the rect, cellsAdded also
        /// receives the warped traces, and openList and closedList serve the neighbor search
        /// helpers, where closedList marks every cell ever queued.
        /// </summary>
        public class TraceContext
        {
            public FixedList openList;
            public FixedList traceRectCellsAdded;
            // All the cells that are being added to for this context.
            public FixedList cellsAdded;
            public bool[] closedList;
            public List<Entity> entities;

            public TraceContext(int cellCount)
            {
                openList = new FixedList(cellCount);
                cellsAdded = new FixedList(cellCount);
                traceRectCellsAdded = new FixedList(cellCount);
                closedList = new bool[cellCount];
                entities = new List<Entity>();
            }

            public void Clear()
            {
                openList.Clear();
                traceRectCellsAdded.Clear();
                cellsAdded.Clear();
                entities.Clear();
                ClearClosedList();
            }

            /// <summary>
            /// Runs over every cell on each Clear, so resetting a context costs cellCount steps no
            /// matter how many cells were used.
            /// </summary>
            private void ClearClosedList()
            {
                for (var i = 0; i < closedList.Length; i++)
                {
                    closedList[i] = false;
                }
            }
        }
        #endregion

        #region public member variables
        public Cell[] cells;
        /// <summary>
        /// The constructor computes cellCount from these once, and pooled TraceContext arrays are
        /// sized by that value.
        /// </summary>
        public int cellCountH = 15;
        public int cellCountV = 15;
        public Vector2 cellSize;

        public Rect screenBounds;
        public Rect worldBounds;
        public Vector2 worldOrigin;

        public List<Entity> warps;
        public List<Simulation.WarpTraversal> warpTraversals;
        public Entity leftWarp;
        public Entity topWarp;
        public Entity bottomWarp;
        public Entity rightWarp;
        public int cellCount;
        public ObjectPool<TraceContext> traceContextPool;
        #endregion

        #region private member variables
        /// <summary>
        /// Ids waiting for PartitionDirtyEntities in a 500-slot array; MarkEntityDirty adds an id
        /// only when the entity's _colliderDirty flag is clear, so each entity appears at most once
        /// between resolves.
        /// </summary>
        uint[] dirtyEntities;
        int dirtyEntityCount;
        /// <summary>
        /// Reverse map from entity id to the cells holding it, so an entity can be taken out of its
        /// old cells without scanning the grid.
        /// </summary>
        Dictionary<uint, List<Cell>> entityCellsByEntityID = new Dictionary<uint, List<Cell>>();
        #endregion

        /// <summary>
        /// With the default 15 by 15 grid, cellCount is 225, which sizes each pooled TraceContext's
        /// lists and closed array.
        /// </summary>
        public World()
        {
            this.cellCount = this.cellCountH*this.cellCountV;
            warps = new List<Entity>();
            warpTraversals = new List<Simulation.WarpTraversal>();

            dirtyEntities = new uint[500];

            traceContextPool = new ObjectPool<TraceContext>(() => new TraceContext(cellCount));

            // Most of the world simulation area is off the screen. We should only partition world rects that overlap the screen.
            this.screenBounds = Rect.RectDimCenter(
                new Vector2(World.DesignScreenWidthUnits, World.DesignScreenHeightUnits),
                Vector2.zero);
        }

        /// <summary>
        /// Worked example: if in-use colliders span (-20, -12) to (20, 12), GetWorldBoundingBox
        /// pads this to (-21, -13) to (21, 13), worldOrigin becomes (-21, -13) and cellSize is (42
        /// / 15, 26 / 15) = (2.8, about 1.733). Every cell is rebuilt with an empty id set before
        /// PartitionWorld refills them.
        /// </summary>
        public void BuildWorld(Game game)
        {
            // Figure out the player bounding rectangle (plus a small offset).

            // Then figure out the world origin (top left for now), the cell size based on that, and cellCountH/cellCountV.

            // Then partition the entities.
            this.worldBounds = GetWorldBoundingBox(game);
            this.worldOrigin = worldBounds.min;

            this.cellSize = new Vector2(worldBounds.dim.x/cellCountH, worldBounds.dim.y/cellCountV);

            var cellCount = cellCountH*cellCountV;
            cells = new Cell[cellCount];
            for (var i = 0; i < cellCount; i++)
            {
                var cell = new Cell();
                cell.entityIds = new Dictionary<uint, bool>();
                cell.index = i;
                cells[i] = cell;
            }

            PartitionWorld(game);
        }

        /// <summary>
        /// Partitions all 500 entity slots; does nothing before BuildWorld.
        /// </summary>
        public void PartitionWorld(Game game)
        {
            if (cells != null)
            {
                PartitionEntities(game, 0, 500);
            }
        }

        /// <summary>
        /// Clears the dirty flag first so PartitionDirtyEntities skips this entity if it is still
        /// queued. The trace runs with a zero delta and resolveDirtyEntities false, since resolving
        /// here would call PartitionDirtyEntities from inside itself. SetEntityCells takes every
        /// entry in cellsAdded as the entity's full cell set, so the context must be freshly
        /// cleared.
        /// </summary>
        public void PartitionEntity(Game game, World.TraceContext traceContext, Entity entity)
        {
            if (cells != null)
            {
                entity._colliderDirty = false;

                // We ignore CellsAdded because we're going to remove any old ones for now.
                // Partition all the cells for this entity.
                TraceEntityCells(game, traceContext, entity, Vector2.zero, resolveDirtyEntities: false);

                // Remove the old entity ids and set new ones.
                SetEntityCells(entity.id, traceContext.cellsAdded);

                Simulation.CheckForWarp(game, entity, Vector2.zero);
            }
        }

        /// <summary>
        /// Repartitions in-use entities in slots startIndex up to but not including endIndex, each
        /// with its own pooled context, then drops map entries for ids that GetEntityByEntityID no
        /// longer finds.
        /// </summary>
        public void PartitionEntities(Game game, int startIndex, int endIndex)
        {
            if (cells != null)
            {
                // Only look for things that have changed, that are new, or have been deleted.
                // Make sure to mark it in my bookePartition all the cells for this entity. Also be sure to unmark it from all other cells in the grid.
                for (var i = startIndex; i < endIndex; i++)
                {
                    var entity = game.gameState.entities[i];
                    if (entity.inUse)
                    {
                        var traceContext = CreateTraceContext();
                        PartitionEntity(game, traceContext, entity);
                        ReleaseTraceContext(traceContext);
                    }
                }

                // Clean up entities that aren't in game state anymore.
                var removedEntities = new List<uint>();
                foreach (var entityID in entityCellsByEntityID.Keys)
                {
                    if (game.gameState.GetEntityByEntityID(entityID) == null)
                    {
                        removedEntities.Add(entityID);
                    }
                }

                foreach (var removedEntityID in removedEntities)
                {
                    RemoveEntity(removedEntityID);
                }
            }
        }

        /// <summary>
        /// Does nothing before BuildWorld. The entity's cells stay as they were until
        /// PartitionDirtyEntities runs, which every TraceRectCells call does by default.
        /// </summary>
        public void MarkEntityDirty(Entity entity)
        {
            if (cells != null)
            {
                if (!entity._colliderDirty)
                {
                    dirtyEntities[dirtyEntityCount++] = entity.id;
                    entity._colliderDirty = true;
                }
            }
        }

        /// <summary>
        /// Row-major decode; with cellCountH 15, index 33 gives (33 % 15, 33 / 15) = (3, 2).
        /// </summary>
        public Vector2 CellPositionInGrid(Cell cell)
        {
            if (cellCountH == 0)
            {
                return Vector2.zero;
            }

            var x = cell.index%cellCountH;

            var y = cell.index/cellCountH;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Returns the cell's min corner: worldOrigin plus grid position times cellSize
        /// componentwise. With origin (-21, -13) and cellSize (2.8, 1.733), cell (3, 2) starts at
        /// about (-12.6, -9.53).
        /// </summary>
        public Vector2 CellPositionInWorld(Cell cell)
        {
            var p = CellPositionInGrid(cell);
            return this.worldOrigin + Vector2.Hadamard(p, this.cellSize);
        }

        public Rect CellBounds(Cell cell)
        {
            var bounds = new Rect();
            var pos = CellPositionInWorld(cell);
            bounds.min = pos;
            bounds.max = bounds.min + this.cellSize;
            return bounds;
        }

        // Can return null
        public Cell CellAt(int x, int y)
        {
            if (cells != null)
            {
                if (x < 0 || x >= cellCountH || y < 0 || y >= cellCountV)
                {
                    return null;
                }

                return cells[y*cellCountH + x];
            }

            return null;
        }

        /// <summary>
        /// Moves the entity and repartitions it at once rather than marking it dirty; the result is
        /// true when the new position maps to at least one cell.
        /// </summary>
        public bool ChangeEntityPosition(Game game, Entity entity, Vector2 pos)
        {
            entity.pos = pos;

            var traceContext = CreateTraceContext();
            PartitionEntity(game, traceContext, entity);
            ReleaseTraceContext(traceContext);

            Simulation.CheckForWarp(game, entity, Vector2.zero);

            return traceContext.cellsAdded.count > 0;
        }

        public void RemoveEntity(uint id)
        {
            SetEntityCells(id, null);
        }

        #region collision functions

        /// <summary>
        /// Cell coordinates are floor((p - worldOrigin) / cellSize) and can be negative or past the
        /// grid, which CellAt turns into null. With origin (-21, -13) and cellSize (2.8, 1.733), p
        /// = (0, 0) gives floor(7.5) and floor(7.5), that is (7, 7). Before BuildWorld it returns
        /// (0, 0).
        /// </summary>
        public Vector2 GridPositionFromWorldPosition(Vector2 p)
        {
            var position = Vector2.zero;

            // Check to make sure we didn't get here without a world being built.
            if (cells != null)
            {
                var pos = p - this.worldOrigin;
                var x = (int) System.Math.Floor(pos.x/cellSize.x);
                var y = (int) System.Math.Floor(pos.y/cellSize.y);
                position.x = x;
                position.y = y;
            }

            return position;
        }

        public Cell CellAtWorldPosition(Vector2 p)
        {
            var pos = GridPositionFromWorldPosition(p);
            return CellAt((int) pos.x, (int) pos.y);
        }

        /// <summary>
        /// Gathers every other entity sharing a cell with the entity's collider swept by delta,
        /// including cells reached through warps, and removes repeats. The context comes from the
        /// pool and is returned to the caller, who hands it back with ReleaseTraceContext.
        /// </summary>
        public TraceContext TraceEntity(Game game, Entity entity, Vector2 delta)
        {
            TraceContext traceContext = CreateTraceContext();

            TraceEntityCells(game, traceContext, entity, delta);

            // Cells are empty unless the entity is actually partitioned I think.
            for (var i = 0; i < traceContext.cellsAdded.count; i++)
            {
                foreach (var pair in cells[traceContext.cellsAdded.cellIndices[i]].entityIds)
                {
                    var entityID = pair.Key;
                    var entityHit = game.gameState.GetEntityByEntityID(entityID);

                    if (entityHit != null && entityHit.id != entity.id)
                    {
                        traceContext.entities.Add(entityHit);
                    }
                }
            }
            // This discards results that are potentially added multiple times.
            World.RemoveDuplicateEntities(traceContext.entities);
            return traceContext;
        }

        public void TraceEntityCells(Game game, TraceContext traceContext, Entity entity, Vector2 delta, bool resolveDirtyEntities = true)
        {
            TraceRectCells(game, entity.colliderRect, delta, traceContext, resolveDirtyEntities);
        }

        /// <summary>
        /// Same gathering as TraceEntity for an arbitrary rect, without excluding any entity.
        /// </summary>
        public TraceContext TraceRect(Game game, Rect rect, Vector2 delta)
        {
            TraceContext traceContext = CreateTraceContext();
            TraceRectCells(game, rect, delta, traceContext);

            // Cells are empty unless the entity is actually partitioned I think.
            for (var i = 0; i < traceContext.cellsAdded.count; i++)
            {
                foreach (var entityID in cells[traceContext.cellsAdded.cellIndices[i]].entityIds.Keys)
                {
                    var entityHit = game.gameState.GetEntityByEntityID(entityID);
                    if (entityHit != null)
                    {
                        traceContext.entities.Add(entityHit);
                    }
                }
            }
            World.RemoveDuplicateEntities(traceContext.entities);
            return traceContext;
        }

        /// <summary>
        /// Appends to the context's lists without clearing them, so it expects a context fresh from
        /// CreateTraceContext. cellsAdded may hold the same index more than once when a warped
        /// trace overlaps the direct one.
        /// </summary>
        public void TraceRectCells(Game game, Rect rect, Vector2 delta, TraceContext traceContext, bool resolveDirtyEntities = true)
        {
            if (resolveDirtyEntities)
            {
                PartitionDirtyEntities(game);
            }

            {
                // First trace the rect as-is
                TraceRectCells_(game, rect, delta, traceContext.traceRectCellsAdded, traceContext, false);
                // The direct cells are copied into cellsAdded here because the warp loop below
                // reads only traceRectCellsAdded and appends warped cells straight to cellsAdded.
                for (var i = 0; i < traceContext.traceRectCellsAdded.count; i++)
                {
                    traceContext.cellsAdded.cellIndices[traceContext.cellsAdded.count++] =
                        traceContext.traceRectCellsAdded.cellIndices[i];
                }
            }


            {
                // Then if there are any warps, TraceRect() again, shifted. 
                for (var i = 0; i < traceContext.traceRectCellsAdded.count; i++)
                {
                    // Each warp entity found in the directly traced cells moves the rect's center
                    // through its traversal to the linked warp, and that shifted rect is traced
                    // with bounds checks off, so an entity at a screen edge also lands in cells on
                    // the far side.
                    foreach (var entityIdPair in cells[traceContext.traceRectCellsAdded.cellIndices[i]].entityIds)
                    {
                        var entityHitId = entityIdPair.Key;
                        var entityHit = game.gameState.GetEntityByEntityID(entityHitId);
                        if (entityHit != null && entityHit.isWarp)
                        {
                            var relatedWarp = game.GetRelatedWarp(entityHit);
                            var traversal = new Simulation.WarpTraversal(entityHit, relatedWarp);

                            // Transform the entity through the traversal
                            var xformedCenter = Simulation.TransformPointThroughWarpTraversal(rect.center, traversal);

                            // Keep the rect the same, but just change its center.
                            var xformedRect = rect;

                            xformedRect.center = xformedCenter;

                            TraceRectCells_(game, xformedRect, delta, traceContext.cellsAdded, traceContext, true);
                        }
                    }
                }
            }
        }


        public TraceContext CreateTraceContext()
        {
            // Pooled contexts keep their old contents, so Clear runs on every hand-out.
            var traceContext = traceContextPool.New();
            traceContext.Clear();
            return traceContext;
        }

        public void ReleaseTraceContext(TraceContext traceContext)
        {
            traceContextPool.Free(traceContext);
        }

        /// <summary>
        /// Repartitions queued entities whose dirty flag is still set, skipping ids that no longer
        /// resolve, then empties the queue.
        /// </summary>
        public void PartitionDirtyEntities(Game game)
        {
            // resolve dirty entities
            for (var i = 0; i < dirtyEntityCount; i++)
            {
                var entity = game.gameState.GetEntityByEntityID(dirtyEntities[i]);
                if (entity != null && entity._colliderDirty)
                {
                    var traceContext = CreateTraceContext();
                    PartitionEntity(game, traceContext, entity);
                    ReleaseTraceContext(traceContext);
                }
            }
            dirtyEntityCount = 0;
        }

        /// <summary>
        /// Removes later repeats by moving the last element into the matching slot and trimming the
        /// end; j is stepped back so the moved element is checked too. Order is not kept: [A, B, A,
        /// C, D] becomes [A, B, D, C] after D fills slot 2, and [A, A, B] becomes [A, B].
        /// </summary>
        public static void RemoveDuplicateEntities(List<Entity> entities)
        {
            // O(n*n/2). No reason yet to use anything more complex or make
            // a fancy comparer.
            for (int end = entities.Count - 1, i = 0; i <= end; ++i)
            {
                Entity entity = entities[i];
                for (int j = i + 1; j <= end; ++j)
                {
                    if (entities[j] == entity)
                    {
                        entities[j--] = entities[end];
                        entities.RemoveAt(end);
                        --end;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Marks the rectangle of cells covering both rect and rect + delta. For example, a rect
        /// spanning cells (2, 2) to (3, 3) with a delta that lands it on (4, 4) to (5, 5) adds the
        /// 16 cells from (2, 2) to (5, 5), row by row. Rects off the world box are skipped unless
        /// allowRectOutOfBounds is set, which the warped traces use.
        /// </summary>
        void TraceRectCells_(Game game, Rect rect, Vector2 delta, FixedList cellsAdded, TraceContext traceContext, bool allowRectOutOfBounds)
        {
            if (allowRectOutOfBounds || rect.Intersects(worldBounds))
            {
                // If the rect goes out of bounds, then we forget these bounds as if they never existed.
                // In other words, you're in a new cell (or warp) if you go out of bounds.
                if (!allowRectOutOfBounds)
                {
                    // Don't let such a rect extend any further than the outer world bounds.
                    rect.min.Clamp(new Vector2(worldBounds.min.x, worldBounds.max.x),
                        new Vector2(worldBounds.min.y, worldBounds.max.y));
                    rect.max.Clamp(new Vector2(worldBounds.min.x, worldBounds.max.x),
                        new Vector2(worldBounds.min.y, worldBounds.max.y));
                }

                // Compute cell rect by adding rect and adding delta to it.
                // Also take note of where the rects are when added to the projection of the delta.
                var rectCell1 = GridPositionFromWorldPosition(rect.min);
                var rectCell2 = GridPositionFromWorldPosition(rect.max);
                var projectedCell1 = GridPositionFromWorldPosition(rect.min + delta);
                var projectedCell2 = GridPositionFromWorldPosition(rect.max + delta);
                var cell1 = new Vector2();
                cell1.x = System.Math.Min(rectCell1.x, projectedCell1.x);
                cell1.y = System.Math.Min(rectCell1.y, projectedCell1.y);
                var cell2 = new Vector2();
                cell2.x = System.Math.Max(rectCell2.x, projectedCell2.x);
                cell2.y = System.Math.Max(rectCell2.y, projectedCell2.y);

                cell1.x = Mathf.Clamp(0f, cell1.x, cellCountH - 1);
                cell1.y = Mathf.Clamp(0f, cell1.y, cellCountV - 1);

                cell2.x = Mathf.Clamp(0f, cell2.x, cellCountH - 1);
                cell2.y = Mathf.Clamp(0f, cell2.y, cellCountV - 1);

                for (var y = (int) cell1.y; y <= (int) cell2.y; y++)
                {
                    for (var x = (int) cell1.x; x <= (int) cell2.x; x++)
                    {
                        cellsAdded.cellIndices[cellsAdded.count++] = y*cellCountH + x;
                    }
                }
            }
        }

        public static float UnitsToPixels(float units)
        {
            return units*PixelsPerUnit;
        }

        /// <summary>
        /// Grows a box over the collider rect of each in-use entity among the 500 slots using
        /// Vector2.Min and Vector2.Max, then pads it by one unit on every side.
        /// </summary>
        public Rect GetWorldBoundingBox(Game game)
        {
            Rect worldBoundingRect = new Rect();
            worldBoundingRect.min = Vector2.max;
            worldBoundingRect.max = Vector2.min;

            // Iterate through the whole entity list.
            for (var i = 0; i < 500; i++)
            {
                var entity = game.gameState.entities[i];
                if (entity.inUse)
                {
                    worldBoundingRect.min = Vector2.Min(entity.colliderRect.min, worldBoundingRect.min);
                    worldBoundingRect.max = Vector2.Max(entity.colliderRect.max, worldBoundingRect.max);
                }
            }

            // Add a bit of padding to the world
            {
                var padding = new Vector2(1, 1);
                worldBoundingRect.min -= padding;
                worldBoundingRect.max += padding;
            }
            return worldBoundingRect;
        }

        #region pathfinding

        /// <summary>
        /// A cell is marked closed as soon as it is queued, so within one context each cell enters
        /// openList at most once; null cells from CellAt off the grid are skipped.
        /// </summary>
        private void AddCellToOpenList(Cell cell, FixedList openList, bool[] closedList)
        {
            if (cell != null && !closedList[cell.index])
            {
                openList.cellIndices[openList.count++] = cell.index;
                closedList[cell.index] = true;
            }
        }

        /// <summary>
        /// Takes slot 0 and moves the last entry into it, so removal is constant time but the list
        /// is not first-in first-out.
        /// </summary>
        private Cell PopFirst(FixedList openList)
        {
            Game.staticPlatform.Assert(openList.count > 0, null);
            var cell = cells[openList.cellIndices[0]];
            openList.cellIndices[0] = openList.cellIndices[openList.count - 1];
            openList.count--;
            return cell;
        }

        /// <summary>
        /// Queues the eight surrounding cells, diagonals included.
        /// </summary>
        private void AddNeighborsToOpenList(Vector2 cellPos, FixedList openList, bool[] closedList)
        {
            AddCellToOpenList(CellAt((int) cellPos.x - 1, (int) cellPos.y - 1), openList, closedList);
            AddCellToOpenList(CellAt((int) cellPos.x - 1, (int) cellPos.y), openList, closedList);
            AddCellToOpenList(CellAt((int) cellPos.x - 1, (int) cellPos.y + 1), openList, closedList);
            AddCellToOpenList(CellAt((int) cellPos.x, (int) cellPos.y + 1), openList, closedList);
            AddCellToOpenList(CellAt((int) cellPos.x + 1, (int) cellPos.y + 1), openList, closedList);
            AddCellToOpenList(CellAt((int) cellPos.x + 1, (int) cellPos.y), openList, closedList);
            AddCellToOpenList(CellAt((int) cellPos.x + 1, (int) cellPos.y - 1), openList, closedList);
            AddCellToOpenList(CellAt((int) cellPos.x, (int) cellPos.y - 1), openList, closedList);
        }

        #endregion

        /// <summary>
        /// Removes the id from every cell recorded for it, then records the new cells in both maps;
        /// a null list instead deletes the id's entry, which is how RemoveEntity works. Setting a
        /// cell's flag twice is harmless, so repeated indices only repeat in the entity's own list.
        /// </summary>
        private void SetEntityCells(uint entityID, World.FixedList cellsToSet)
        {
            List<Cell> entityCells = null;
            entityCellsByEntityID.TryGetValue(entityID, out entityCells);
            if (entityCells == null)
            {
                entityCells = new List<World.Cell>();
                entityCellsByEntityID[entityID] = entityCells;
            }
            foreach (var cell in entityCells)
            {
                cell.entityIds.Remove(entityID);
            }
            if (cellsToSet != null)
            {
                entityCells.Clear();
                for (var i = 0; i < cellsToSet.count; i++)
                {
                    var cell = cells[cellsToSet.cellIndices[i]];
                    cell.entityIds[entityID] = true;
                    entityCells.Add(cell);
                }
            }
            else
            {
                entityCellsByEntityID.Remove(entityID);
            }
        }

        /// <summary>
        /// Builds two pairs of linked warp entities on the edges of screenBounds: left and right
        /// are zero-width strips spanning its height, top and bottom are zero-height strips
        /// spanning its width, each referencing the other of its pair. Four one-way traversals are
        /// recorded, one per direction. For a screenBounds of 43.64 by 24.55 units centered on
        /// zero, the left warp sits at x = -21.82 and the top at y = 12.27.
        /// </summary>
        public void CreateWarps(Game game)
        {
            // Clear all the warps so we can recreate them.
            warps.Clear();
            warpTraversals.Clear();

            var designWorldRect = screenBounds;

            // Left warp.
            leftWarp = game.AddWarpEntity();
            rightWarp = game.AddWarpEntity();

            leftWarp.AddEntityReferenceId(rightWarp.id);
            rightWarp.AddEntityReferenceId(leftWarp.id);

            leftWarp.warpDirection = Entity.WarpDirection.Positive;
            rightWarp.warpDirection = Entity.WarpDirection.Negative;

            var leftPos = new Vector2(designWorldRect.min.x, designWorldRect.center.y);
            var rightPos = new Vector2(designWorldRect.max.x, designWorldRect.center.y);

            var leftDim = new Vector2(0.0f, designWorldRect.dim.y);

            leftWarp.pos = leftPos;
            leftWarp.dim = leftDim;

            rightWarp.pos = rightPos;
            rightWarp.dim = leftDim;

            // Top warp.
            topWarp = game.AddWarpEntity();
            bottomWarp = game.AddWarpEntity();

            topWarp.AddEntityReferenceId(bottomWarp.id);
            bottomWarp.AddEntityReferenceId(topWarp.id);

            // Reverse from Left/Right because the y-axis is flipped.
            topWarp.warpDirection = Entity.WarpDirection.Negative;
            bottomWarp.warpDirection = Entity.WarpDirection.Positive;

            var topPos = new Vector2(designWorldRect.center.x, designWorldRect.max.y);
            var bottomPos = new Vector2(designWorldRect.center.x, designWorldRect.min.y);

            var topDim = new Vector2(designWorldRect.dim.x, 0.0f);

            topWarp.pos = topPos;
            topWarp.dim = topDim;
            bottomWarp.pos = bottomPos;
            bottomWarp.dim = topDim;

            // Add them to the list.
            warps.Add(leftWarp);
            warps.Add(rightWarp);
            warps.Add(topWarp);
            warps.Add(bottomWarp);

            warpTraversals.Add(new Simulation.WarpTraversal(leftWarp, rightWarp));
            warpTraversals.Add(new Simulation.WarpTraversal(rightWarp, leftWarp));
            warpTraversals.Add(new Simulation.WarpTraversal(topWarp, bottomWarp));
            warpTraversals.Add(new Simulation.WarpTraversal(bottomWarp, topWarp));
        }
    }
}
