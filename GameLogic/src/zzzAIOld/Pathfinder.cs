/*
 * Plans routes over a graph of ground, jump, drop and warp nodes held in lists addressed by index.
 * The public Find overloads snap positions to the nearest ground node, may route through a warp or
 * a random nearby waypoint, and fill the caller's list by running one A* search per leg. Each
 * search reuses the shared open and closed lists and appends its leg from goal back to start. Legs
 * are therefore run last-first, so the finished list holds the goal at index 0 and the start at
 * the end. The blackboard field must be assigned before Find, because the constructor leaves it
 * unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLogic.zzzAIOld {
	public class Pathfinder {
		public List<GraphNode> groundNodes;
		public List<GraphNode> jumpNodes;
		public List<GraphNode> dropNodes;
		public List<GraphNode> warpNodes;
		public List<GraphNode> warpsByStart;
		public List<GraphNode> warpsByEnd;
		internal Blackboard blackboard;
		/// <summary>
		/// Indices into groundNodes of nodes that may be chosen as an intermediate stop near the
		/// goal.
		/// </summary>
		public int[] waypoints;

		private List<int> potentialWaypoints;
		private System.Random rand;

		public Pathfinder(List<GraphNode> groundNodes, List<GraphNode> jumpNodes, List<GraphNode> dropNodes, List<GraphNode> warpNodes, int[] waypoints, System.Random rand) {
			this.groundNodes = groundNodes;
			this.jumpNodes = jumpNodes;
			this.dropNodes = dropNodes;
			this.warpNodes = warpNodes;
			openList = new List<PathfinderNode>();
			closedList = new List<PathfinderNode>();
			warpsByStart = new List<GraphNode>();
			warpsByEnd = new List<GraphNode>();
			this.waypoints = waypoints;
			potentialWaypoints = new List<int>();
			this.rand = rand;
		}
		
		public void Find(GraphNode startGraphNode, GraphNode endGraphNode, List<PathfinderNode> result) {
			// The result is cleared only here; FindAStarPath appends to it, which lets several
			// legs accumulate.
			result.Clear();
			warpsByEnd.Clear();

			// Find warp nodes at the end point.
			foreach(GraphNode graphNode in warpNodes) {
				GameLogic.Math.Vector2 dP = endGraphNode.pos - graphNode.pos;
				// Keeps warps whose exit lies within 10 units of the goal, since 10 * 10 is
				// compared against a squared length.
				if (dP.squareMagnitude <= 10 * 10) {
					warpsByEnd.Add(graphNode);
				}
			}

			// Warping lowers the travel distance?
			GraphNode warpBestFoundColumn = null;
			float warpLowestDistance = 0;
			foreach (GraphNode warpNodeEnd in warpsByEnd) {
				if (warpNodeEnd.warpType != GraphNode.WarpType.VerticalBottom) {

					// The first warp connection of the exit node is taken as the entrance the
					// entity walks to.
					GraphNode warpStart = warpNodes[warpNodeEnd.warpConnections[0]];
					GameLogic.Math.Vector2 whipEnd = endGraphNode.pos - warpNodeEnd.pos;

					// Example: start (0,0), goal (10,0), entrance (1,0), exit (9,0) gives warped 1
					// + 1 = 2 against direct 100, so this warp is kept if no other scores lower.
					float warpedDistance = (warpStart.pos - startGraphNode.pos).squareMagnitude
						+ whipEnd.squareMagnitude;

					float nonWarpedDistance = (endGraphNode.pos - startGraphNode.pos).squareMagnitude;

					if (warpedDistance < nonWarpedDistance) {
						if (warpBestFoundColumn == null || warpedDistance < warpLowestDistance) {
							warpBestFoundColumn = warpNodeEnd;
							warpLowestDistance = warpedDistance;
						}
					}
				}
			}

			// Pick a waypoint close to endGraphNode.
			potentialWaypoints.Clear();
			GraphNode randomWaypoint = null;

			if (blackboard.enabledFeatures.waypoints) {
				// Random draws depend on the feature flag and on whether a warp was found, so the
				// number of calls to rand varies from one Find to the next.
				if (rand.Next(3) == 0) {
					for (int i = 0; i < waypoints.Length; ++i) {
						GraphNode potential = groundNodes[waypoints[i]];
						GameLogic.Math.Vector2 waypointDist = potential.pos - endGraphNode.pos;
						if (waypointDist.squareMagnitude <= 60) {
							// The node's id is used below as an index into groundNodes, so an id
							// must match its position in that list.
							potentialWaypoints.Add(potential.id);
						}
					}
				}
			}
			if (potentialWaypoints.Count > 0)
				randomWaypoint = groundNodes[potentialWaypoints[rand.Next(potentialWaypoints.Count)]];

			// Roll some luck if we found a warp.
			if (warpBestFoundColumn != null && rand.Next(5) == 0) {
				GraphNode startWarpNode = warpNodes[warpBestFoundColumn.warpConnections[0]];
				if (randomWaypoint != null) {
					// Legs run from the goal backwards, so the final list reads start, waypoint,
					// entrance, then exit and goal toward index 0.
					FindAStarPath(warpBestFoundColumn, endGraphNode, result);
					FindAStarPath(randomWaypoint, startWarpNode, result);
					FindAStarPath(startGraphNode, randomWaypoint, result);
				}
				else {
					FindAStarPath(warpBestFoundColumn, endGraphNode, result);
					FindAStarPath(startGraphNode, startWarpNode, result);
				}
			}
			else { // No warping
				if (randomWaypoint != null) {
					FindAStarPath(randomWaypoint, endGraphNode, result);
					FindAStarPath(startGraphNode, randomWaypoint, result);
				}
				else {
					FindAStarPath(startGraphNode, endGraphNode, result);
				}
			}
			
		}

		/// <summary>
		/// Shared by every search and cleared at the start of each one, so only one search can run
		/// on an instance at a time.
		/// </summary>
		List<PathfinderNode> openList;
		List<PathfinderNode> closedList;

		public List<PathfinderNode> FindAStarPath(GraphNode startGraphNode, GraphNode endGraphNode) {
			return FindAStarPath(startGraphNode, endGraphNode, new List<PathfinderNode>());
		}

		public List<PathfinderNode> FindAStarPath(GraphNode startGraphNode, GraphNode endGraphNode, List<PathfinderNode> finalPath) {
			openList.Clear();
			closedList.Clear();

			PathfinderNode pathNode = new PathfinderNode(startGraphNode, endGraphNode);

			openList.Add(pathNode);
			while (openList.Count > 0) {
				PathfinderNode expandedNode = null;
				int removeIndex = 0;

				for (int i = 0; i < openList.Count; ++i) {
					// Don't start the search choosing a jump node.
					if (openList[i].IsJumpNode && closedList.Count == 0)
						continue;
					
					// A linear scan picks the lowest f; on ties the earlier open entry wins.
					if (expandedNode == null || openList[i].f < expandedNode.f) {
						expandedNode = openList[i];
						removeIndex = i;
					}
				}

				// The goal goes into the closed list so that ConstructFinalPath starts from it.
				if (expandedNode.graphNode.Equals(endGraphNode)) {
					closedList.Add(expandedNode);
					break;
				}

				openList.RemoveAt(removeIndex);
				closedList.Add(expandedNode);

				// Add ground-ground successors, make sure no infinite precessors.
				foreach (int adjIndex in expandedNode.graphNode.groundConnections) {
					GraphNode adjInNode = groundNodes[adjIndex];

					PathfinderNode successor = new PathfinderNode(adjInNode, endGraphNode, expandedNode.g);

					// Filter out backwards slides: if ground -> jump -> ground and position of jump and backward ground ~= same.
					//	Works together with go back through node check below.
					if (expandedNode.graphNode.IsJumpNode) {
						// Both halves test the same case: after a jump entered from a node on its
						// right, a ground successor that also lies to the right is skipped.
						if ((expandedNode.cameFrom.pos.x > expandedNode.pos.x  // Facing the slide direction, meaning ground came from right into jump going left.
								&& successor.pos.x > expandedNode.pos.x)
							|| (expandedNode.cameFrom.pos.x > expandedNode.pos.x // Facing the backward direction, meaning ground came from right into jump going left. (Avoid double slides)
								&& successor.pos.x > expandedNode.pos.x))
						{	
							continue; // Skip it. Don't use jumps to slide backward
						}
					}

					ProcessSuccessor(expandedNode, successor);
				}

				// Add ground-jump-ground successors.
				foreach (int adjIndex in expandedNode.graphNode.jumpConnections) {
					// Each connection list holds indices into its own node list: ground, jump,
					// drop or warp.
					GraphNode successorJump = jumpNodes[adjIndex];

					PathfinderNode successor = new PathfinderNode(successorJump, endGraphNode, expandedNode.g);
					ProcessSuccessor(expandedNode, successor);
				}

				// Add ground-drop-highground successors.
				foreach (int adjIndex in expandedNode.graphNode.dropConnections) {

					GraphNode adjInNode = dropNodes[adjIndex];
					PathfinderNode successor = new PathfinderNode(adjInNode, endGraphNode, expandedNode.g);
					ProcessSuccessor(expandedNode, successor);
				}

				// Add other-floor-warp-other-floor successors.
				foreach (int adjIndex in expandedNode.graphNode.warpConnections) {
					GraphNode adjInNode = warpNodes[adjIndex];

					PathfinderNode successor = new PathfinderNode(adjInNode, endGraphNode, expandedNode.g);
					ProcessSuccessor(expandedNode, successor);
				}

			}

			// If the open list empties first, the path is built back from whichever node was
			// closed last instead of the goal.
			return ConstructFinalPath(finalPath);
		}

		public void Find(GameLogic.Math.Vector2 startPos, GraphNode endNode, List<PathfinderNode> result) {
			// Using the ground connections.
			GraphNode startNode = FindClosestNode(startPos);
			Find(startNode, endNode, result);
		}

		public void Find(GameLogic.Math.Vector2 startPos, GameLogic.Math.Vector2 endPos, List<PathfinderNode> result) {
			// Using the ground connections.
			GraphNode startNode = FindClosestNode(startPos);
			GraphNode endNode = FindClosestNode(endPos);
			Find(startNode, endNode, result);
		}

		private List<PathfinderNode> ConstructFinalPath(List<PathfinderNode> result) {
			// After a normal finish, the last closed node is the goal, and following cameFrom
			// yields goal-to-start order.
			PathfinderNode destination = closedList[closedList.Count - 1];
			result.Add(destination);

			// Construct path from destination backwards to get shortest path.
			while (destination.cameFrom != null) {
				destination = destination.cameFrom;
				result.Add(destination);
			}

			return result;
		}

		private void ProcessSuccessor(PathfinderNode current, PathfinderNode successor) {
			// The parent is set before any checks, so even a rejected successor points back to
			// current.
			successor.cameFrom = current;

			bool inClosedList = false;
			foreach (PathfinderNode closedNode in closedList) {
				if (closedNode.graphNode.Equals(successor.graphNode)) {
					inClosedList = true;
					break;
				}
			}

			if (inClosedList) 
				return;
			
				
			// Only a strictly lower g blocks the successor, so entries with equal or higher g for
			// the same graph node can sit in the open list together.
			bool lowerInOpenList = false;
			foreach (PathfinderNode openNode in openList) {
				if (openNode.graphNode.Equals(successor.graphNode) &&
					openNode.g < successor.g) {
					lowerInOpenList = true;
					break;
				}
			}

			if (lowerInOpenList)
				return;

			openList.Add(successor);
		}

		/// <summary>
		/// Returns null when groundNodes is empty.
		/// </summary>
		public GraphNode FindClosestNode(GameLogic.Math.Vector2 pos) {
			GraphNode closest = null;
			GameLogic.Math.Vector2 dP = GameLogic.Math.Vector2.zero;
			float squarey = 0;
			for (int i = 0; i < groundNodes.Count; ++i) {
				GraphNode node = groundNodes[i];
				dP = node.pos - pos;
				float dist = dP.magnitude;
				// Distances are plain lengths rather than squared ones, and using <= makes the
				// later node win a tie.
				if (closest == null || dist <= squarey) {
					closest = node;
					squarey = dist;
				}
			}
			return closest;
		}
	}
}
