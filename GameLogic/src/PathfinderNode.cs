/*
 * Wraps a graph node as a search entry toward a fixed end node. It stores g, the cost so far plus
 * the node's own cost, and h, the straight-line distance to the end. f is their sum.
 */
using System;
using GameLogic.Math;
using GameLogic.zzzAIOld;

public class PathfinderNode
{
	public float g;
	public float h;
	
	public GameLogic.zzzAIOld.GraphNode graphNode;
	public GameLogic.zzzAIOld.GraphNode endNode;

	public PathfinderNode cameFrom;
	public float f
	{
		get { return g + h; }
	}
	public Vector2 pos
	{
		get { return graphNode.pos; }
	}

	public PathfinderNode(GameLogic.zzzAIOld.GraphNode graphNode, GameLogic.zzzAIOld.GraphNode endNode, float currentCost = 0f)
	{
		this.graphNode = graphNode;
		this.endNode = endNode;
		this.g = currentCost + graphNode.cost;
		this.h = (endNode.pos - graphNode.pos).magnitude;
		if (graphNode.IsWarpNode)
		{
			// Warp nodes scale h by 1/f, and f is taken with the unscaled h. For example, g=2 and
			// h=6 give f=8, so h becomes 0.75.
			this.h /= this.f;
		}
	}

	public int id { get { return graphNode.id; } }
	public bool IsGroundNode { get { return graphNode.IsGroundNode; } }
	public bool IsJumpNode { get { return graphNode.IsJumpNode; } }
	public bool IsDropNode { get { return graphNode.IsDropNode; } }
	public bool IsWarpNode { get { return graphNode.IsWarpNode; } }
	public GameLogic.zzzAIOld.GraphNode.Type type { get { return graphNode.type; } }
}
