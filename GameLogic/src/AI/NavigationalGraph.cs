/*
 * Builds a waypoint graph over the level's walls and runs A* on it. InitializeRunnerGraph places
 * nodes along the tops of horizontal walls, then adds neighbour, wrap-around, jump, fall and berry
 * stack or deposit links, pruning redundant links and unreachable or unlinked nodes.
 * InitializeFlyingGraph starts from that graph, strips its diagonal links and adds a grid of free
 * nodes. One of the initializers must run before GetPath, because it creates the priority queue
 * and sets isFlyGraph, which changes step costs. GetPath snaps both ends to the nearest nodes and
 * fills a Path using the shared AStarNode pool.
 */
using GameLogic.Math;
using GameLogic.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLogic.AI
{
    public class NavigationalGraph
    {
        /// <summary>
        /// Every node of the graph across all build steps; GetClosest and GetNodeInDistance scan it
        /// linearly.
        /// </summary>
        public List<GraphNode> nodes;
        /// <summary>
        /// Corner nodes at both top ends of each platform, added in left-then-right pairs, so
        /// before any removal an even index marks a left end and an odd index a right end.
        /// </summary>
        public List<GraphNode> edgeNodes;

        /// <summary>
        /// Passed to every AStarNode, so flying searches price entries into nodes with entityID
        /// uint.MaxValue at half cost.
        /// </summary>
        private bool isFlyGraph;
        private Rect screenBounds;

        /// <summary>
        /// Search nodes come from this pool, and the whole pool is cleared at the start of each
        /// GetPath.
        /// </summary>
        private ObjectPool<AStarNode> aStarNodePool = ObjectPoolFactory.Create<AStarNode>();
        /// <summary>
        /// Created at the end of each initializer with the node count as its capacity; null before
        /// then.
        /// </summary>
        private PriorityQueue<AStarNode> priorityQueue;

        private AIManager.Memory memory;

        /// <summary>
        /// Screen bounds are captured once here; edgeNodes and priorityQueue stay unset until an
        /// initializer runs.
        /// </summary>
        public NavigationalGraph(Game game, AIManager.Memory memory)
        {
            nodes = new List<GraphNode>();
            screenBounds = game.world.screenBounds;
            this.memory = memory;
        }

        public void InitializeFlyingGraph(Game game)
        {
            // Walls are gathered again here because InitializeRunnerGraph fills its own wall
            // dictionary, which its merging step alters.
            Dictionary<uint, Rect> solidTiles = new Dictionary<uint, Rect>();
            List<GraphNode> freeNodes = new List<GraphNode>();

            // Iterate the entities to look for walls and stacks
            foreach (var entity in game.gameState.entities)
            {
                if (!entity.inUse)
                {
                    continue;
                }

                switch (entity.entityType)
                {
                    case Entity.EntityType.Wall:
                        solidTiles.Add(entity.id, entity.colliderRect);
                        break;
                }
            }

            // Before removing the links, create the graph with collider as reference
            InitializeRunnerGraph(game);

            // Remove the diagonal links to be able to generate the complete array of vertices,
            // enabling a proper flight into the entire search region
            foreach (var node in nodes)
            {
                // Iterating backwards keeps indices valid while RemoveLink shrinks the list. A
                // link survives only when its x or its y is within 0.1 of the node's.
                for (int i = node.links.Count - 1; i >= 0; i--)
                {
                    GraphNode.Link link = node.links[i];

                    // Check is there is a horizontal or vertical link
                    if (System.Math.Abs(node.location.x - link.location.x) < 0.1f ||
                        System.Math.Abs(node.location.y - link.location.y) < 0.1f)
                    {
                        continue;
                    }

                    node.RemoveLink(i);
                }
            }

            // Example: a 40 by 20 screen with 20 by 10 cells gives 2 by 2 cells, so the neighbour
            // radius used below is about 2.83 plus 0.1.
            FlyingGraphParams param = new FlyingGraphParams
            {
                screenBounds = screenBounds,
                solidTiles = solidTiles,
                cellCountH = Game.gameConfiguration.ai.algorithmParam.cellNumberX,
                cellCountV = Game.gameConfiguration.ai.algorithmParam.cellNumberY,
                cellSizeH = screenBounds.dim.x / Game.gameConfiguration.ai.algorithmParam.cellNumberX,
                cellSizeV = screenBounds.dim.y / Game.gameConfiguration.ai.algorithmParam.cellNumberY
            };

            // Grid points step from min toward max by accumulated float sizes, and max itself is
            // never a grid point.
            for (float x = screenBounds.min.x; x < screenBounds.max.x; x += param.cellSizeH)
            {
                for (float y = screenBounds.min.y; y < screenBounds.max.y; y += param.cellSizeV)
                {
                    Vector2 location = new Vector2(x, y);

                    // Check if tile already there
                    bool alreadyThere = false;
                    // A grid point within 1 unit of a runner node is skipped, so the two graphs
                    // never place nodes at nearly the same spot.
                    foreach (GraphNode node in nodes)
                    {
                        Vector2 dif = node.location - location;
                        if (dif.magnitude < 1.0f)
                        {
                            alreadyThere = true;
                            break;
                        }
                    }

                    if (!alreadyThere)
                    {
                        bool onEdge = false;
                        // Wide walls reject points inside their x span that lie within 1 unit of
                        // their top or bottom; tall walls do the same along their y span with
                        // their left and right sides.
                        foreach (KeyValuePair<uint, Rect> a in solidTiles)
                        {
                            // Link walls
                            if (a.Value.width >= a.Value.height)
                            {
                                if (location.x >= a.Value.min.x && location.x <= a.Value.max.x)
                                {
                                    if (System.Math.Abs(location.y - a.Value.min.y) < 1.0f ||
                                        System.Math.Abs(location.y - a.Value.max.y) < 1.0f)
                                    {
                                        onEdge = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (location.y >= a.Value.min.y && location.y <= a.Value.max.y)
                                {
                                    if (System.Math.Abs(location.x - a.Value.min.x) < 1.0f ||
                                        System.Math.Abs(location.x - a.Value.max.x) < 1.0f)
                                    {
                                        onEdge = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!onEdge)
                        {
                            // Only points that are neither near an existing node nor on a wall
                            // outline become free nodes.
                            freeNodes.Add(new GraphNode(location));
                        }
                    }
                }
            }

            // Connect the nearest nodes horizontally, vertically and diagonally
            LinkCloseNodes(param, freeNodes, Vector2.zero);
            // The width and height offsets link free nodes near one border to nodes one screen
            // further on, and the negated offset is passed into each link.
            LinkCloseNodes(param, freeNodes, new Vector2(screenBounds.width, 0));
            LinkCloseNodes(param, freeNodes, new Vector2(0, screenBounds.height));

            // Remove the impossible connections (through walls)
            // Make a single link for each node, the one that is closest to the border
            foreach (GraphNode node in freeNodes)
            {
                // GetNodeInDistance searches the field nodes, which does not yet contain
                // freeNodes, so each free node is tied into the runner graph. The 0 to 60 degree
                // bands admit only candidates level with it or below it.
                List<GraphNode> nearNodes = GetNodeInDistance(node,
                                                              System.Math.Sqrt(param.cellSizeH * param.cellSizeH +
                                                                               param.cellSizeV * param.cellSizeV) + 0.1f, 0, 60);
                // Candidates are sorted nearest first, so the first one with an unblocked line
                // wins.
                nearNodes.Sort((GraphNode a, GraphNode b) =>
                {
                    return System.Math.Sign((a.location - node.location).magnitude - (b.location - node.location).magnitude);
                });

                int addedLink = 0;

                foreach (GraphNode closer in nearNodes)
                {
                    // Check for collision with a Wall
                    bool valid = true;

                    foreach (KeyValuePair<uint, Rect> rect in solidTiles)
                    {
                        if (CheckLineRectCollision(node.location, closer.location, rect.Value))
                        {
                            valid = false;
                            break;
                        }
                    }

                    if (valid)
                    {
                        node.AddLink(closer);
                        addedLink++;
                    }

                    // The loop stops after the first valid link, so each free node gains at most
                    // one link into the runner graph.
                    if (addedLink >= 1)
                    {
                        break;
                    }
                }
            }

            // Free nodes join the main list only after this linking, which is why the lookup above
            // could not return them.
            nodes.AddRange(freeNodes);

            // Overrides the runner settings left by InitializeRunnerGraph and rebuilds the queue
            // for the larger node count.
            isFlyGraph = true;
            priorityQueue = new PriorityQueue<AStarNode>(nodes.Count);
        }

        public void InitializeRunnerGraph(Game game)
        {
            // Lifts generated nodes just above each platform top.
            const float epsilon = 0.01f;

            // Gather all walls, except the walls on both side,
            // because they will be cyclic connected
            List<RectCollider> colliders = new List<RectCollider>();
            edgeNodes = new List<GraphNode>();

            Dictionary<uint, List<GraphNode>> groups = new Dictionary<uint, List<GraphNode>>();
            Dictionary<uint, Rect> solidTiles = new Dictionary<uint, Rect>();

            List<Entity> berryStacks = new List<Entity>();
            List<Entity> berryHoles = new List<Entity>();

            // Iterate the entities to look for walls and stacks
            foreach (var entity in game.gameState.entities)
            {
                if (!entity.inUse)
                {
                    continue;
                }

                switch (entity.entityType)
                {
                    case Entity.EntityType.Wall:
                        solidTiles.Add(entity.id, entity.colliderRect);
                        // Every wall blocks lines of sight, but only walls whose top is more than
                        // 1 unit below the screen top and that are at least as wide as tall get
                        // nodes.
                        if (entity.colliderRect.max.y < screenBounds.max.y - 1.0f &&
                            entity.colliderRect.width >= entity.colliderRect.height)
                        {
                            colliders.Add(new RectCollider(entity.colliderRect,
                                                           entity.id));
                        }
                        break;
                    case Entity.EntityType.BerryStack:
                        // Stacks with a rotation of approximately zero are left out of jump node
                        // generation.
                        if (Mathf.Approximately(entity.rotationInRadians, 0f))
                        {
                            break;
                        }
                        berryStacks.Add(entity);
                        break;
                    case Entity.EntityType.BerryDeposit:
                        berryHoles.Add(entity);
                        break;
                }
            }

            // Order matters: merging must precede node generation so a platform made of several
            // tiles gets one pair of end nodes, and links must exist before pruning, falls and
            // jumps build on them.
            MergeColliders(colliders, solidTiles);
            GenerateNodesForColliders(colliders, solidTiles, groups, epsilon);
            LinkColliderNodes(game, solidTiles);

            // Pruning and unreachable-node removal run before falls, so falls start only from
            // surviving edgeNodes. PruneOrphanNodes runs last and drops any node whose linkCount
            // is zero.
            PruneConnections(groups);
            RemoveUnreachableNodes(solidTiles);
            GenerateFallNodes(solidTiles);
            GenerateJumpNodes(solidTiles, berryStacks, berryHoles);
            PruneOrphanNodes(solidTiles);

            isFlyGraph = false;
            // Capacity matches the final node count after pruning.
            priorityQueue = new PriorityQueue<AStarNode>(nodes.Count);
        }

        private void RemoveNode(int index)
        {
            GraphNode node = nodes[index];
            // Removes each of the node's links from last to first before dropping the node from
            // nodes; edgeNodes is left for the caller to update.
            for (int i = node.links.Count - 1; i >= 0; i--)
            {
                node.RemoveLink(i);
            }
            nodes.RemoveAt(index);
        }

        /// <summary>
        /// Linear scan. Returns null when nodes is empty, and the earliest node on a distance tie
        /// because the comparison is strict.
        /// </summary>
        public GraphNode GetClosest(Vector2 point)
        {
            GraphNode closestNode = null;
            double closestDist = double.MaxValue;

            foreach (GraphNode node in nodes)
            {
                double dist = ((point) - node.location).magnitude;

                if (dist < closestDist)
                {
                    closestDist = dist;
                    closestNode = node;
                }
            }

            return closestNode;
        }

        /// <summary>
        /// A* with path.visited as the closed set. Several copies of a node may sit in the queue,
        /// and later copies are skipped when popped. If the queue empties without reaching the
        /// goal, path.nodes holds only the raw start point.
        /// </summary>
        public void GetPath(Path path, Vector2 start, Vector2 end)
        {
            // Both ends snap to their nearest graph node, so start and end themselves never appear
            // in a found path.
            GraphNode closestToStart = GetClosest(start);
            GraphNode closestToEnd = GetClosest(end);

            // Clearing the pool lets this search reuse the previous search's nodes; returned paths
            // hold fresh GraphNodes and are unaffected.
            aStarNodePool.Clear();
            priorityQueue.Clear();
            path.Clear();

            AStarNode beginNode = aStarNodePool.New();
            beginNode.Set(screenBounds, null, closestToStart,
                          closestToStart.location, closestToEnd, isFlyGraph);
            priorityQueue.Insert(beginNode);

            while (!priorityQueue.IsEmpty())
            {
                AStarNode q = priorityQueue.Pop();

                // The goal test runs on pop, before the visited check, so the first popped copy of
                // the target ends the search.
                if (q.node == closestToEnd)
                {
                    path.nodes = q.GetPath();
                    return;
                }

                // Check if it's visited
                if (path.visited.ContainsKey(q.node))
                {
                    continue;
                }
                else
                {
                    path.visited.Add(q.node, true);
                }

                foreach (GraphNode.Link link in q.node.links)
                {
                    // Each link spawns a search node carrying the link's stored location, which
                    // AStarNode.GetPath later copies into the result.
                    AStarNode node = aStarNodePool.New();
                    node.Set(screenBounds, q, link.node, link.location, closestToEnd, isFlyGraph);
                    priorityQueue.Insert(node);
                }
            }

            path.nodes = new List<GraphNode>
            {
                new GraphNode(start)
            };
        }

        private List<GraphNode> GetNodeInDistance(GraphNode node, double distance, double minAngle = 0, double maxAngle = 60)
        {
            return GetNodeInDistance(node, Vector2.zero, distance, minAngle, maxAngle);
        }

        /// <summary>
        /// Returns nodes other than node whose difference to the offset location has |dy| below
        /// distance, length below twice distance, and an angle in [minAngle, maxAngle] or its
        /// mirror [180 - maxAngle, 180 - minAngle]. Because dif points from the candidate to the
        /// location, accepted candidates lie level with the location or below it.
        /// </summary>
        private List<GraphNode> GetNodeInDistance(GraphNode node, Vector2 offset, double distance,
                                                  double minAngle = 0, double maxAngle = 60)
        {
            Vector2 location = node.location + offset;
            List<GraphNode> nearResults = new List<GraphNode>();
            foreach (GraphNode a in nodes)
            {
                if (a != node)
                {
                    Vector2 dif = location - a.location;
                    double distanceNear = dif.magnitude;
                    // Example with the default 60 degrees: location (0,2) and candidate (2,0) give
                    // dif (-2,2) at 135 degrees, inside 120 to 180; candidate (1,0) gives about
                    // 116.6 degrees and is rejected.
                    double angle = System.Math.Atan2(dif.y, dif.x) * 180 / System.Math.PI;

                    if (System.Math.Abs(dif.y) < distance && distanceNear < distance * 2)
                    {
                        // Check if contains in bounds 0 - 60 and 120 - 180
                        if ((angle >= minAngle && angle <= maxAngle) ||
                            (angle >= 180 - maxAngle && angle <= 180 - minAngle))
                        {
                            nearResults.Add(a);
                        }
                    }
                }
            }

            return nearResults;
        }

        /// <summary>
        /// Matches the pair in either order, comparing references.
        /// </summary>
        private bool IsPairInList(GraphNode[] pair, List<GraphNode[]> list)
        {
            foreach (GraphNode[] p in list)
            {
                if ((pair[0] == p[0] && pair[1] == p[1]) ||
                    (pair[0] == p[1] && pair[1] == p[0]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns every link from a g1 node to a g2 node except the single shortest one for each
        /// g1 node; PruneConnections removes what is returned.
        /// </summary>
        private List<GraphNode[]> IsConnectedToAnotherGroup(List<GraphNode> g1, List<GraphNode> g2)
        {
            List<GraphNode[]> nodes = new List<GraphNode[]>();
            List<GraphNode[]> shortestNodes = new List<GraphNode[]>();

            foreach (GraphNode node in g1)
            {
                GraphNode[] closestNodes = new GraphNode[2] { null, null };
                double distance = double.MaxValue;

                foreach (GraphNode other in g2)
                {
                    int index;
                    if (node.ContainsLink(other, out index))
                    {
                        GraphNode.Link link = node.links[index];
                        nodes.Add(new GraphNode[2] { node, other });
                        // Length is measured to the link's stored location, not to other's
                        // position.
                        double linkDistance = (node.location - link.location).magnitude;
                        if (linkDistance < distance)
                        {
                            distance = linkDistance;
                            closestNodes[0] = node;
                            closestNodes[1] = other;
                        }
                    }
                }

                if (closestNodes[0] != null)
                {
                    shortestNodes.Add(closestNodes);
                }
            }

            // Stepping i back after RemoveAt stops the next pair from being skipped; matching is
            // order-free, so a reversed copy of a kept pair is removed too.
            for (int i = 0; i < nodes.Count; i++)
            {
                GraphNode[] pair = nodes[i];
                if (IsPairInList(pair, shortestNodes))
                {
                    nodes.RemoveAt(i);
                    i--;
                }
            }

            return nodes;
        }

        /// <summary>
        /// Treats each segment as start plus t times dir and reports a crossing only when both
        /// parameters lie strictly between 0 and 1, so endpoint touches and parallel segments count
        /// as no hit. Example: (0,0) with dir (2,0) against (1,-1) with dir (0,2) gives d1 -4 and
        /// u1 = u2 = 0.5, a hit.
        /// </summary>
        private bool CheckLinesCollision(Vector2 start1, Vector2 dir1, Vector2 start2, Vector2 dir2)
        {
            double d1 = (dir2.x * dir1.y) - (dir2.y * dir1.x);

            // Collinear
            if (d1 == 0)
            {
                return false;
            }

            double u1 = ((start1.x - start2.x) * dir1.y - (start1.y - start2.y) * dir1.x) / d1;
            double u2 = ((start1.x - start2.x) * dir2.y - (start1.y - start2.y) * dir2.x) / d1;

            // There will be an intersection if 0 < u1 < 1 && 0 < u2 < 1
            return u1 > 0 && u1 < 1 && u2 > 0 && u2 < 1;
        }

        /// <summary>
        /// Tests the segment against the four sides. A segment lying wholly inside the rectangle,
        /// or ending exactly on a side, crosses no side and reports no collision.
        /// </summary>
        private bool CheckLineRectCollision(Vector2 start, Vector2 end, Rect rect)
        {
            Vector2 dir = end - start;

            // Compute the two directions for the rect
            Vector2 rectDirX = new Vector2(rect.max.x - rect.min.x, 0);
            Vector2 rectDirY = new Vector2(0, rect.max.y - rect.min.y);

            if (CheckLinesCollision(start, dir, rect.min, rectDirX))
            {
                return true;
            }
            if (CheckLinesCollision(start, dir, rect.min, rectDirY))
            {
                return true;
            }
            if (CheckLinesCollision(start, dir,
                                    new Vector2(rect.min.x, rect.max.y),
                                    rectDirX))
            {
                return true;
            }
            if (CheckLinesCollision(start, dir,
                                    new Vector2(rect.max.x, rect.min.y),
                                    rectDirY))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strict bounds: points on the border count as outside.
        /// </summary>
        private bool CheckPointRectCollision(Vector2 point, Rect rect)
        {
            if (point.x > rect.min.x &&
                point.x < rect.max.x &&
                point.y > rect.min.y &&
                point.y < rect.max.y)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For each edge node, finds nodes near its offset position and links left ends to right
        /// ends or plain platform nodes further left. Right ends get the mirror case and link
        /// toward nodes further right.
        /// </summary>
        private void CreateJumpNodesForEdgeNodes(Dictionary<uint, Rect> solidTiles, Vector2 offset)
        {
            for (int i = 0; i < edgeNodes.Count; i++)
            {
                GraphNode node = edgeNodes[i];
                Vector2 location = node.location + offset;

                // Search radius 3 with angles up to 65 degrees: |dy| under 3, distance under 6,
                // candidate level or below; the next test also limits |dx| to under 3.
                List<GraphNode> nearNodes = GetNodeInDistance(node,
                                                              offset,
                                                              3.0f,
                                                              0,
                                                              65.0f);

                Vector2 dirOffset = -offset;
                foreach (GraphNode near in nearNodes)
                {
                    if (System.Math.Abs(near.location.x - location.x) < 3)
                    {
                        // IndexOf gives -1 for nodes outside edgeNodes. In C# -1 % 2 is -1, so the
                        // parity tests never match those nodes, and the -1 branches handle them
                        // with a wall check against the near node's own wall.
                        int nearIndex = edgeNodes.IndexOf(near);

                        // If is left
                        if (i % 2 == 0)
                        {
                            if (location.x - near.location.x > 0)
                            {
                                // If is right
                                if (nearIndex % 2 == 1)
                                {
                                    node.AddLink(near, dirOffset);
                                }
                                // Exists a crossing node and is not colliding
                                if (nearIndex == -1 &&
                                    !CheckLineRectCollision(location, near.location, solidTiles[near.entityID]))
                                {
                                    node.AddLink(near, dirOffset);
                                }
                            }
                        }
                        else
                        {
                            // Is right
                            if (location.x - near.location.x < 0)
                            {
                                // If is left
                                if (nearIndex % 2 == 0)
                                {
                                    node.AddLink(near, dirOffset);
                                }
                                // Exists a crossing node and is not colliding
                                if (nearIndex == -1 &&
                                    !CheckLineRectCollision(location, near.location, solidTiles[near.entityID]))
                                {
                                    node.AddLink(near, dirOffset);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repeats full passes until a pass makes no merge. Two colliders merge when their centers
        /// share a y and one's right side meets the other's left; the survivor keeps collider i's
        /// id, and solidTiles is updated to match. Example: spans 0 to 4 and 4 to 8 at one height
        /// become 0 to 8.
        /// </summary>
        private void MergeColliders(List<RectCollider> colliders, Dictionary<uint, Rect> solidTiles)
        {
            bool firstIteration = true;

            while (firstIteration)
            {
                firstIteration = false;
                for (int i = colliders.Count - 1; i >= 0; i--)
                {
                    for (int j = i - 1; j >= 0; j--)
                    {
                        RectCollider collider = colliders[i];
                        RectCollider other = colliders[j];

                        if (Mathf.Approximately(collider.rect.center.y,
                                                other.rect.center.y))
                        {
                            if (Mathf.Approximately(collider.rect.max.x,
                                                    other.rect.min.x))
                            {
                                firstIteration = true;
                                collider.rect = new Rect(collider.rect.min, other.rect.max);
                                // RemoveAt(j) with j below i shifts the survivor down one slot, so
                                // writing at i and then decrementing leaves i on the survivor's
                                // new index.
                                colliders[i--] = collider;
                                colliders.RemoveAt(j);

                                solidTiles[collider.id] = collider.rect;
                                solidTiles.Remove(other.id);
                            }
                            else if (Mathf.Approximately(collider.rect.min.x,
                                                         other.rect.max.x))
                            {
                                firstIteration = true;
                                collider.rect = new Rect(other.rect.min, collider.rect.max);
                                colliders[i--] = collider;
                                colliders.RemoveAt(j);

                                solidTiles[collider.id] = collider.rect;
                                solidTiles.Remove(other.id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses colliders as a work queue and leaves the caller's list empty.
        /// </summary>
        private void GenerateNodesForColliders(List<RectCollider> colliders,
                                               Dictionary<uint, Rect> solidTiles,
                                               Dictionary<uint, List<GraphNode>> groups,
                                               float epsilon)
        {
            foreach (RectCollider coll in colliders)
            {
                RectCollider collider = coll;
                groups.Add(collider.id, new List<GraphNode>());

                Rect node = collider.rect;
                // Each collider wider than 1 gets two edge nodes at its top corners, raised by
                // epsilon and flagged true.
                if (node.dim.x > 1)
                {
                    // Add the edge nodes
                    nodes.Add(new GraphNode(new Vector2(collider.rect.min.x, collider.rect.max.y + epsilon), collider.id, true));
                    edgeNodes.Add(nodes[nodes.Count - 1]);
                    groups[collider.id].Add(nodes[nodes.Count - 1]);
                    nodes.Add(new GraphNode(new Vector2(collider.rect.max.x, collider.rect.max.y + epsilon), collider.id, true));
                    edgeNodes.Add(nodes[nodes.Count - 1]);
                    groups[collider.id].Add(nodes[nodes.Count - 1]);
                }
            }

            // Breadth-first halving: each piece adds a center node if it is wider than 1 and
            // queues halves wider than 2. Example: width 8 gives centers at 4, then 2 and 6, and
            // its 2-wide quarters stop, so with the corners there is a node every 2 units. Pieces
            // keep the parent id, so their nodes join its group.
            while (colliders.Count > 0)
            {
                RectCollider collider = colliders[0];
                colliders.RemoveAt(0);

                Vector2 center = new Vector2((collider.rect.min.x + collider.rect.max.x) / 2,
                                             collider.rect.max.y + epsilon);

                if (collider.rect.width > 1)
                {
                    // Add base node at center
                    nodes.Add(new GraphNode(center, collider.id, false));
                    groups[collider.id].Add(nodes[nodes.Count - 1]);
                }

                // Split and add remaining
                Rect left = new Rect(new Vector2(collider.rect.min.x, collider.rect.min.y),
                                     new Vector2(center.x, collider.rect.max.y));
                Rect right = new Rect(new Vector2(center.x, collider.rect.min.y),
                                      new Vector2(collider.rect.max.x, collider.rect.max.y));

                if (left.width > 2)
                {
                    colliders.Add(new RectCollider(left, collider.id));
                }
                if (right.width > 2)
                {
                    colliders.Add(new RectCollider(right, collider.id));
                }
            }
        }

        /// <summary>
        /// Order: same-height neighbours first, then horizontal warp links between edge nodes, then
        /// jump links both directly and across the vertical wrap.
        /// </summary>
        private void LinkColliderNodes(Game game, Dictionary<uint, Rect> solidTiles)
        {
            // Connect the collider nodes horizontally
            foreach (GraphNode node in nodes)
            {
                LinkLeftAndRightNodes(node, solidTiles);
            }

            CreateHorizontalLinksThroughWarps();
            CreateJumpNodesForEdgeNodes(solidTiles, Vector2.zero);
            CreateJumpNodesForEdgeNodes(solidTiles, new Vector2(0, screenBounds.height));
        }

        /// <summary>
        /// Candidates must be at the same height within 0.1 and, from the 3-unit search, under 6
        /// units away. The nearest one with larger x (held in leftNodes) and the nearest with
        /// smaller x (held in rightNodes) are each linked if no wall blocks the line.
        /// </summary>
        private void LinkLeftAndRightNodes(GraphNode n, Dictionary<uint, Rect> solidTiles)
        {
            List<GraphNode> near = GetNodeInDistance(n, 3, 0, 60);

            List<GraphNode> rightNodes = new List<GraphNode>();
            List<GraphNode> leftNodes = new List<GraphNode>();

            foreach (var node in near)
            {
                if (System.Math.Abs(n.location.y - node.location.y) < 0.1f)
                {
                    if (n.location.x - node.location.x < 0)
                    {
                        leftNodes.Add(node);
                    }
                    else if (n.location.x - node.location.x > 0)
                    {
                        rightNodes.Add(node);
                    }
                }
            }

            rightNodes.Sort((GraphNode a, GraphNode b) =>
            {
                return System.Math.Sign(System.Math.Abs(a.location.x - n.location.x) - System.Math.Abs(b.location.x - n.location.x));
            });
            leftNodes.Sort((GraphNode a, GraphNode b) =>
            {
                return System.Math.Sign(System.Math.Abs(a.location.x - n.location.x) - System.Math.Abs(b.location.x - n.location.x));
            });

            if (rightNodes.Count > 0)
            {
                AddLinkIfNoCollision(solidTiles, n, rightNodes[0]);
            }
            if (leftNodes.Count > 0)
            {
                AddLinkIfNoCollision(solidTiles, n, leftNodes[0]);
            }
        }

        /// <summary>
        /// Adds a link from node to otherNode only when the segment crosses no side of any wall.
        /// </summary>
        private void AddLinkIfNoCollision(Dictionary<uint, Rect> solidTiles,
                                          GraphNode node, GraphNode otherNode)
        {
            bool collide = false;
            foreach (var tile in solidTiles)
            {
                Rect rect = tile.Value;

                // Check collision
                if (CheckLineRectCollision(node.location, otherNode.location, rect))
                {
                    collide = true;
                    break;
                }
            }

            if (!collide)
            {
                node.AddLink(otherNode);
            }
        }

        /// <summary>
        /// Links an edge node to another when its position shifted right by one screen width lands
        /// within 0.1 in x and at approximately the same y. Example with width 40: an edge at x -20
        /// pairs with one at x 20, and the link offset is (-42, 0), the width plus 2 more units.
        /// </summary>
        private void CreateHorizontalLinksThroughWarps()
        {
            // Connect all nodes that are in the line of the screen width when offset
            Vector2 dimOffset = new Vector2(screenBounds.width, 0);

            foreach (GraphNode edge in edgeNodes)
            {
                foreach (GraphNode edge2 in edgeNodes)
                {
                    if (edge == edge2)
                        continue;

                    Vector2 location = edge.location + dimOffset;
                    if (Mathf.Approximately(location.x - edge2.location.x, 0.0f, 0.1f) &&
                        Mathf.Approximately(location.y - edge2.location.y, 0.0f))
                    {
                        Vector2 jumpOffset = new Vector2(2, 0);
                        edge.AddLink(edge2, -(dimOffset + jumpOffset));
                    }
                }
            }
        }

        /// <summary>
        /// Here nodes is the caller's free-node list, which hides the field. Every node within one
        /// cell diagonal plus 0.1 of the offset source position gets a link from source unless a
        /// wall side crosses the line.
        /// </summary>
        private void LinkCloseNodes(FlyingGraphParams graphParams, List<GraphNode> nodes, Vector2 offset)
        {
            foreach (GraphNode source in nodes)
            {
                Vector2 location = source.location + offset;

                foreach (GraphNode node in nodes)
                {
                    // Check if the node is the closest
                    if ((location - node.location).magnitude <= System.Math.Sqrt(graphParams.cellSizeH * graphParams.cellSizeH +
                                                                                 graphParams.cellSizeV * graphParams.cellSizeV) + 0.1f)
                    {
                        // Check for collision with a Wall
                        bool valid = true;

                        foreach (KeyValuePair<uint, Rect> rect in graphParams.solidTiles)
                        {
                            if (CheckLineRectCollision(location, node.location, rect.Value))
                            {
                                valid = false;
                                break;
                            }
                        }

                        if (valid)
                        {
                            source.AddLink(node, -offset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each ordered pair of distinct groups, keeps only each node's shortest link into the
        /// other group. Example: A linked to B at 3 and to C at 5 in another group loses its link
        /// to C.
        /// </summary>
        private void PruneConnections(Dictionary<uint, List<GraphNode>> groups)
        {
            foreach (var group1 in groups)
            {
                foreach (var group2 in groups)
                {
                    if (group1.Key == group2.Key)
                        continue;

                    List<GraphNode[]> shortestConnections = IsConnectedToAnotherGroup(group1.Value, group2.Value);
                    foreach (GraphNode[] connection in shortestConnections)
                    {
                        // Remove link
                        connection[0].RemoveLink(connection[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Walks backwards so RemoveNode never shifts unvisited indices. A node is dropped from
        /// both nodes and edgeNodes when any wall intersects the thin box Rect.RectDimCenter builds
        /// from selfDim and node.location plus (0, 1).
        /// </summary>
        private void RemoveUnreachableNodes(Dictionary<uint, Rect> solidTiles)
        {
            Vector2 selfDim = new Vector2(0.1f, 2.0f);

            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                GraphNode node = nodes[i];

                foreach (var tile in solidTiles)
                {
                    if (tile.Value.Intersects(Rect.RectDimCenter(selfDim, node.location + new Vector2(0, selfDim.y * .5f))))
                    {
                        edgeNodes.Remove(node);
                        RemoveNode(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stack nodes sit at the collider center and are tried both directly and across the
        /// vertical wrap, with fallback edges required below them. Deposit nodes are tried only
        /// without offset and accept fallback edges in any direction. The links are added from
        /// existing nodes to the new ones.
        /// </summary>
        private void GenerateJumpNodes(Dictionary<uint, Rect> solidTiles,
                                       List<Entity> berryStacks, List<Entity> berryHoles)
        {
            foreach (Entity stack in berryStacks)
            {
                GraphNode node = new GraphNode(stack.colliderRect.center);
                nodes.Add(node);
                ConnectNodesForJump(node, Vector2.zero, solidTiles, false);
                ConnectNodesForJump(node, new Vector2(0, screenBounds.height), solidTiles, false);
            }

            foreach (Entity hole in berryHoles)
            {
                GraphNode node = new GraphNode(hole.colliderRect.center);
                nodes.Add(node);
                ConnectNodesForJump(node, Vector2.zero, solidTiles, true);
            }
        }

        /// <summary>
        /// Runs last, so it sees links from every earlier step; iterating backwards keeps indices
        /// valid.
        /// </summary>
        private void PruneOrphanNodes(Dictionary<uint, Rect> solidTiles)
        {
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                if (nodes[i].linkCount == 0)
                {
                    RemoveNode(i);
                }
            }
        }

        /// <summary>
        /// First casts a 5-unit segment straight down from location. At the first wall, in
        /// dictionary order, that it crosses and that owns nodes, it links up to that wall's two
        /// nearest nodes to node. Only if that finds nothing does it fall back to edge nodes within
        /// 6 units.
        /// </summary>
        private void ConnectNodesForJump(GraphNode node, Vector2 offset,
                                         Dictionary<uint, Rect> solidTiles, bool allowAbove)
        {
            Vector2 location = node.location + offset;

            List<GraphNode> linkedNodes = new List<GraphNode>();

            foreach (var tile in solidTiles)
            {
                if (CheckLineRectCollision(location, location - new Vector2(0, 5), tile.Value))
                {
                    foreach (GraphNode graphNode in nodes)
                    {
                        if (graphNode.entityID == tile.Key)
                        {
                            linkedNodes.Add(graphNode);
                        }
                    }

                    if (linkedNodes.Count > 0)
                    {
                        linkedNodes.Sort((GraphNode a, GraphNode b) =>
                        {
                            Vector2 difA = a.location - location;
                            float diffAsqrMag = difA.squareMagnitude;
                            return diffAsqrMag.CompareTo((b.location - location).squareMagnitude);
                        });

                        // Adds at most two links, from the two nodes nearest by squared distance.
                        for (int i = 0; i < linkedNodes.Count; i++)
                        {
                            if (i >= 2)
                                break;

                            linkedNodes[i].AddLink(node, offset, false);
                        }
                        break;
                    }
                }
            }

            if (linkedNodes.Count == 0)
            {
                List<GraphNode> closestEdges = new List<GraphNode>();
                foreach (GraphNode edgeNode in edgeNodes)
                {
                    Vector2 dif = edgeNode.location - location;
                    if (dif.magnitude < 6.0f)
                    {
                        // Unless allowAbove is set, an edge must lie 2 to 6 units below the
                        // location.
                        if (allowAbove || (dif.y <= -2 && dif.y >= -6))
                        {
                            closestEdges.Add(edgeNode);
                        }
                    }
                }

                if (closestEdges.Count > 0)
                {
                    closestEdges.Sort((GraphNode a, GraphNode b) =>
                    {
                        Vector2 difA = a.location - location;
                        float diffAsqrMag = difA.squareMagnitude;
                        return diffAsqrMag.CompareTo((b.location - location).squareMagnitude);
                    });

                    closestEdges[0].AddLink(node, offset, false);

                    float maxDist = (closestEdges[0].location - location).magnitude;

                    // A second edge is linked only when its distance is within 0.1 of the nearest
                    // edge's. Example: a stack at (0,10) with edges at (-3,6) and (3,6) sees both
                    // 5 away and links both.
                    if (closestEdges.Count > 1)
                    {
                        float distB = (closestEdges[1].location - location).magnitude;
                        if (System.Math.Abs(maxDist - distB) < 0.1f)
                        {
                            closestEdges[1].AddLink(node, offset, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Falls are generated directly and across the vertical wrap of one screen height.
        /// </summary>
        private void GenerateFallNodes(Dictionary<uint, Rect> solidTiles)
        {
            GenerateFallNodesWithOffset(solidTiles, Vector2.zero);
            GenerateFallNodesWithOffset(solidTiles, new Vector2(0, screenBounds.height));
        }

        /// <summary>
        /// Links each edge node to platform nodes that lie 1 to 2 units sideways on the outer side
        /// of its wall and less than 10 units lower, when the line between them crosses no wall
        /// side.
        /// </summary>
        private void GenerateFallNodesWithOffset(Dictionary<uint, Rect> solidTiles, Vector2 offset)
        {
            for (int i = 0; i < edgeNodes.Count; i++)
            {
                GraphNode node = edgeNodes[i];
                // Each remaining edge node's entityID must be a key in solidTiles, which holds
                // because merging keeps the ids of surviving colliders.
                Rect tileRect = solidTiles[node.entityID];
                Vector2 loc1 = node.location + offset;

                foreach (GraphNode node2 in nodes)
                {
                    if (node2 == node)
                        continue;

                    // Nodes with entityID uint.MaxValue are never fall targets.
                    if (node2.entityID != uint.MaxValue)
                    {
                        float xDist = System.Math.Abs(loc1.x - node2.location.x);
                        float yDist = System.Math.Abs(loc1.y - node2.location.y);

                        // Example: an edge at (8, 5) on a wall centered at x 4 and a node at (9.5,
                        // 1) give xDist 1.5 and yDist 4, with the edge higher, and the node lies
                        // to the outer right.
                        if (xDist > 1 && xDist < 2 && yDist < 10 && loc1.y > node2.location.y)
                        {
                            // If the same side of the edge points are fationg to each other...
                            if ((loc1.x > tileRect.center.x && node2.location.x > loc1.x) ||
                                (loc1.x < tileRect.center.x && node2.location.x < loc1.x))
                            {
                                // Check for collisions
                                bool valid = true;

                                foreach (var tile in solidTiles)
                                {
                                    if (CheckLineRectCollision(loc1, node2.location, tile.Value))
                                    {
                                        valid = false;
                                        break;
                                    }
                                    // Let's also try with the extra offset, in case we have a wraparound offset
                                    else if (offset != Vector2.zero)
                                    {
                                        Rect other = tile.Value;
                                        other.center += offset;
                                        if (CheckLineRectCollision(loc1, node2.location, other))
                                        {
                                            valid = false;
                                            break;
                                        }
                                    }
                                }

                                if (valid)
                                {
                                    // The link stores the negated offset, as the other wrap-aware
                                    // linkers do.
                                    node.AddLink(node2, -offset);
                                }
                            }

                        }
                    }
                }
            }
        }
    }
}
