/*
 * Bundles the pathfinding graph's node lists by node type, plus a list of waypoint integers.
 */
using System.Collections.Generic;

namespace GameLogic.zzzAIOld
{
    public class Graph
    {
        public List<GraphNode> groundNodes;
        public List<GraphNode> jumpNodes;
        public List<GraphNode> dropNodes;
        public List<GraphNode> warpNodes;

        public List<int> waypoints;

        /// <summary>
        /// Keeps the given lists as they are, so later changes made through either reference show
        /// in both places.
        /// </summary>
        public Graph(List<GraphNode> groundNodes, List<GraphNode> jumpNodes, List<GraphNode> dropNodes,
                     List<GraphNode> warpNodes, List<int> waypoints)
        {
            this.groundNodes = groundNodes;
            this.jumpNodes = jumpNodes;
            this.dropNodes = dropNodes;
            this.warpNodes = warpNodes;

            this.waypoints = waypoints;
        }
    }
}
