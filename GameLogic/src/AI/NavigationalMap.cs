/*
 * Plans routes over a coarse grid laid across the screen bounds. The constructor marks every cell
 * touched by an in-use wall's collider as blocked. GetPath converts world points to cells, expands
 * each cell with a fixed set of moves that depend on whether the cell has floor under it, and
 * always expands the open cell with the smallest Manhattan distance to the target. The resulting
 * cell chain is returned as world-space cell centres. NavigationalNode carries each search step
 * with its parent link, and PriorityQueue is a separate array-backed binary heap.
 */
using System;
using System.Collections.Generic;

using GameLogic.Math;

namespace GameLogic.AI
{
    /// <summary>
    /// A search step in grid coordinates. Ordering compares only the remaining Manhattan distance
    /// to target, not the steps already taken, so the search is greedy best-first rather than
    /// shortest-path.
    /// </summary>
    public class NavigationalNode : IComparable<NavigationalNode>
    {
        public NavigationalNode parent;
        public Vector2 location, target;
        public int depth;

        public NavigationalNode(NavigationalNode parent, Vector2 location, Vector2 target) {
            this.parent = parent;
            this.location = new Vector2(location.x, location.y);
            this.target = target;
            this.depth = 0;
            if(this.parent != null) {
                this.depth = this.parent.depth + 1;
            }
        }

        /// <summary>
        /// Produces a cell key such as "3,7" from the truncated coordinates; GetPath uses it to
        /// skip cells already expanded.
        /// </summary>
        public string GetKey() {
            return ((int)location.x).ToString() + "," + ((int)location.y).ToString();
        }
        /// <summary>
        /// For location (2,3) and target (5,1) this gives 3 + 2 = 5; zero means the target cell is
        /// reached.
        /// </summary>
        public int GetDistance() {
            // manhattan distance
            return (int)System.Math.Abs(target.x - location.x) + (int)System.Math.Abs(target.y - location.y);
        }
        /// <summary>
        /// Walks parent links back to the root and stores each location at its depth, so index 0 is
        /// the start cell and the last index is this node.
        /// </summary>
        public Vector2[] GetPath() {
            Vector2[] path = new Vector2[depth + 1];
            for(NavigationalNode node = this; node != null; node = node.parent) {
                path[node.depth] = node.location;
            }
            return path;
        }

        public int CompareTo(NavigationalNode other)
        {
            return System.Math.Sign(this.GetDistance() - other.GetDistance());
        }
    }

    public class NavigationalMap
    {
        /// <summary>
        /// True for cells blocked by a wall, indexed [x, y]; the debug print lists the highest y
        /// row first.
        /// </summary>
        bool[,] staticMap;
        int cellCountH;
        int cellCountV;
        internal Vector2 cellSize;
        Vector2 worldMin;
        /// <summary>
        /// Grid steps tried from each cell: sideways, down, up, the two upward diagonals, and three
        /// moves two cells high.
        /// </summary>
        Vector2[] allowedActions;

        public NavigationalMap(Game game)
        {
            cellCountH = Game.gameConfiguration.ai.algorithmParam.cellNumberX;
            cellCountV = Game.gameConfiguration.ai.algorithmParam.cellNumberY;
            cellSize = new Vector2(game.world.screenBounds.dim.x / (float)cellCountH, game.world.screenBounds.dim.y / (float)cellCountV);
            worldMin = game.world.screenBounds.min;

            this.staticMap = new bool[cellCountH, cellCountV];

            foreach (Entity e in game.gameState.entities)
            {
                if (e.inUse && e.isWall)
                {
                    // Both corners pass through the clamping in GetGridLocation, so walls partly
                    // off-screen still mark edge cells, and the inclusive loops cover every cell
                    // the rectangle spans.
                    Vector2 min = GetGridLocation(new Vector2(e.colliderRect.min.x, e.colliderRect.min.y));
                    Vector2 max = GetGridLocation(new Vector2(e.colliderRect.max.x, e.colliderRect.max.y));
                    for (int xi = (int)min.x; xi <= max.x; xi++)
                    {
                        for(int yi = (int)min.y; yi <= max.y; yi++)
                        {
                            staticMap[xi, yi] = true;
                        }
                    }
                }
            }

            // just debug
            string gridString = "";
            for(int j = cellCountV - 1; j >= 0; j--)
            {
                for(int i = 0; i < cellCountH; i++)
                {
                    gridString += (staticMap[i, j] ? 1 : 0).ToString();
                }
                gridString += "\n";
            }
            Game.staticLogger.Debug(gridString);

            // just manual allowed actions
            this.allowedActions = new Vector2[]
            {
                new Vector2(-1, 0), new Vector2(1, 0), new Vector2(0, -1),
                new Vector2(0, 1), new Vector2(-1, 1), new Vector2(1, 1),
                new Vector2(0, 2), new Vector2(1, 2), new Vector2(-1, 2),
            };
        }

        /// <summary>
        /// Truncates the offset from worldMin divided by the cell size, then clamps the result into
        /// the grid. With worldMin (0,0) and cellSize (10,10), (25,37) maps to (2,3), and (-5,130)
        /// on a 12-row grid maps to (0,11).
        /// </summary>
        public Vector2 GetGridLocation(Vector2 worldLoc)
        {
            Vector2 gridLoc = worldLoc - worldMin;
            gridLoc.x = (int)(gridLoc.x / cellSize.x);
            gridLoc.y = (int)(gridLoc.y / cellSize.y);
            // manual clamping
            if (gridLoc.x < 0) gridLoc.x = 0;
            if (gridLoc.y < 0) gridLoc.y = 0;
            if (gridLoc.x >= cellCountH) gridLoc.x = cellCountH - 1;
            if (gridLoc.y >= cellCountV) gridLoc.y = cellCountV - 1;

            return gridLoc;
        }
        /// <summary>
        /// Inverse of GetGridLocation that returns the cell centre; with the same sizes, (2,3)
        /// gives (25,35).
        /// </summary>
        public Vector2 GetWorldLocation(Vector2 gridLoc)
        {
            Vector2 worldLoc = new Vector2(gridLoc.x, gridLoc.y);
            worldLoc.x = worldLoc.x * cellSize.x;
            worldLoc.y = worldLoc.y * cellSize.y;
            worldLoc = worldLoc + worldMin;
            // add half the cell size to make it the center of the cell
            worldLoc.x += cellSize.x / 2.0f;
            worldLoc.y += cellSize.y / 2.0f;
            return worldLoc;
        }
        public bool CheckInBound(Vector2 gridLoc) {
            if(gridLoc.x < 0 || gridLoc.y < 0 || gridLoc.x >= cellCountH || gridLoc.y >= cellCountV) {
                return false;
            }
            return true;
        }

        private void PrintPath(Vector2[] path) {
            string pathString = "";
            foreach(Vector2 loc in path) {
                pathString += loc.ToString() + "   ";
            }
            Game.staticLogger.Debug("Path Nodes: " + pathString);
        }
        /// <summary>
        /// Returns world-space cell centres from the start cell to the target cell. If the open
        /// list empties first, it logs the visited keys and returns only startWorld, unconverted.
        /// </summary>
        public Vector2[] GetPath(Vector2 startWorld, Vector2 endWorld)
        {
            Vector2 startGrid = GetGridLocation(startWorld);
            Vector2 endGrid = GetGridLocation(endWorld);

            var pq = new List<NavigationalNode>();
            pq.Add(new NavigationalNode(null, new Vector2(startGrid.x, startGrid.y), endGrid));
            var visited = new Dictionary<string, bool>();
            while(pq.Count > 0) {
                // Sorting on each pass puts the entry closest to the target at index 0. A cell can
                // be queued more than once, and the visited check drops repeats only when they are
                // popped.
                pq.Sort();
                var parent = pq[0];
                pq.RemoveAt(0);

                // Distance 0 occurs only at the target cell, so this is the single success exit.
                if(parent.GetDistance() == 0) {
                    var path = parent.GetPath();
                    PrintPath(path);
                    for(int i = 0; i < path.Length; i++) {
                        path[i] = GetWorldLocation(path[i]);
                    }
                    return path;
                }
                else if(!visited.ContainsKey(parent.GetKey())) {
                    visited.Add(parent.GetKey(), true);
                    // This reads the cell below. The bottom row rests on the grid edge, which
                    // counts as floor.
                    bool hasFloor = (int)parent.location.y <= 0 || staticMap[(int)parent.location.x, (int)parent.location.y - 1];
                    foreach(Vector2 action in this.allowedActions) {
                        // (0,-1) is the only move with negative y, so a cell with no floor below
                        // can only step straight down.
                        if(!hasFloor && action.y >= 0) continue;
                        Vector2 child = new Vector2(parent.location.x + action.x, parent.location.y + action.y);
                        // CheckInBound has to come first, because indexing staticMap outside the
                        // grid throws.
                        if(CheckInBound(child) && !staticMap[(int)child.x, (int)child.y]) {
                            pq.Add(new NavigationalNode(parent, child, endGrid));
                        }
                    }
                }
            }
            string visitedString = "";
            foreach(string key in visited.Keys) {
                visitedString += key + "   ";
            }
            Game.staticLogger.Debug("Visited Nodes: " + visitedString);
            return new Vector2[] { startWorld };
        }
    }

    /// <summary>
    /// Array-backed binary min-heap whose lowest-comparing element sits at index 0. The size is
    /// fixed at construction, so Insert needs count below capacity and Pop needs a non-empty heap.
    /// </summary>
    public class PriorityQueue<T> where T : IComparable<T>
    {
        public T[] array;
        public int capacity;
        private int count;

        public PriorityQueue(int capacity) {
            this.array = new T[capacity];
            this.capacity = capacity;
        }
        /// <summary>
        /// Sifts up by swapping the new value with its parent until the parent compares lower, so a
        /// value equal to its parent still moves above it.
        /// </summary>
        public void Insert(T value) {
            int i = count++;
            array[i] = value;
            while(i > 0) {
                int parent = this.Parent(i);
                T temp = array[parent];
                if(value.CompareTo(temp) > 0) {
                    break;
                }
                array[parent] = value;
                array[i] = temp;
                i = parent;
            }
        }
        /// <summary>
        /// Resets only the count; old references remain in the array.
        /// </summary>
        public void Clear() {
            count = 0;
        }
        public bool IsEmpty() {
            return count == 0;
        }
        /// <summary>
        /// Takes the root, then sinks the last element down from the top, moving the smaller child
        /// up at each step until the value is no greater than that child.
        /// </summary>
        public T Pop() {
            T result = array[0];
            T value = array[--count];
            int i = 0;
            while(Left(i) < count) {
                int child = Left(i);
                if(Right(i) < count && array[Right(i)].CompareTo(array[child]) < 0) {
                    child = Right(i);
                }
                if(value.CompareTo(array[child]) <= 0) {
                    break;
                }
                array[i] = array[child];
                i = child;
            }
            array[i] = value;
            return result;
        }

        /// <summary>
        /// Index arithmetic for a heap stored level by level: Parent(5) = 2, Left(2) = 5, Right(2)
        /// = 6.
        /// </summary>
        public int Parent(int idx) {
            return (idx - 1) / 2;
        }
        public int Left(int idx) {
            return idx * 2 + 1;
        }
        public int Right(int idx) {
            return idx * 2 + 2;
        }
    }
}
