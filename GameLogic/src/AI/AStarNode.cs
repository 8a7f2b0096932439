/*
 * A* search node over GraphNode graphs. Set links a node to its parent and derives the step cost,
 * a wrap-aware distance heuristic and their sum gScore, which CompareTo uses for ordering. GetPath
 * walks the parent chain back to the root to rebuild the route.
 */
using GameLogic.Math;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLogic.AI
{
    public class AStarNode : IComparable<AStarNode>
    {
        public AStarNode parent;
        public GraphNode node;
        public Vector2 location;
        public GraphNode target;
        public int depth;
        public bool canFly;

        public float cost;
        public float heuristic;
        public float gScore;

        /// <summary>
        /// Depth and cost build on the parent's values, so the parent must already be set;
        /// screenBounds feeds only the heuristic.
        /// </summary>
        public void Set(Rect screenBounds, AStarNode parent, GraphNode node, Vector2 location, GraphNode target, bool canFly = false)
        {
            this.parent = parent;
            this.node = node;
            this.location = location;
            this.target = target;
            depth = 0;

            if (this.parent != null)
            {
                depth = this.parent.depth + 1;
            }

            this.canFly = canFly;

            cost = CalculateCost();
            heuristic = CalculateHeuristic(screenBounds);
            gScore = cost + heuristic;
        }

        public List<GraphNode> GetPath()
        {
            List<GraphNode> path = new List<GraphNode>();

            AStarNode current = this;

            while (current != null)
            {
                // Inserting at index 0 yields root-first order. Each entry is a new GraphNode
                // built from the stored location, so the result does not depend on later reuse of
                // these search nodes.
                path.Insert(0, new GraphNode(current.location,
                                             current.node.entityID,
                                             current.node.edgeNode));
                current = current.parent;
            }

            return path;
        }

        public int CompareTo(AStarNode obj)
        {
            return gScore.CompareTo(obj.gScore);
        }

        private float CalculateCost()
        {
            float cost = 0.0f;

            // Only track the depth if this node parent is linked
            if (parent != null)
            {
                cost = parent.cost;

                // Example: a parent cost of 3 gives 3.5 for a flying search entering a node whose
                // entityID is uint.MaxValue, and 4 otherwise.
                if (canFly && node.entityID == uint.MaxValue)
                {
                    cost += 0.5f;
                }
                else
                {
                    cost += 1f;
                }
            }

            return cost;
        }

        /// <summary>
        /// Measures from node.location rather than location. Example with width 20: a node at x 8
        /// and a target at x -8 are 16 apart directly, but the target shifted to x 12 is only 4
        /// away, so the heuristic is 4.
        /// </summary>
        private float CalculateHeuristic(Rect screenBounds)
        {
            // if there are two results, return the smaller one
            float warpedDist = CalculateWarpedDist(screenBounds, node.location, target.location);
            float directDist = (node.location - target.location).magnitude;
            return System.Math.Min(warpedDist, directDist);
        }

        private float CalculateWarpedDist(Rect screenBounds, Vector2 a, Vector2 b)
        {
            Vector2 warpedB = b;

            if (a.x > 0)
            {
                warpedB += new Vector2(screenBounds.width, 0);
            }
            else
            {
                warpedB -= new Vector2(screenBounds.width, 0);
            }

            return (a - warpedB).magnitude;
        }
    }

}
