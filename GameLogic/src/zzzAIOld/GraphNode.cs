/*
 * Describes one pathfinding graph node: position, node type, warp kind and the integer connection
 * lists grouped by the kind of link. Its cost property gives a fixed weight per node type for
 * route costs, with jumps the most expensive.
 */
using GameLogic.Math;
using System.Collections.Generic;

namespace GameLogic.zzzAIOld
{
    public class GraphNode
    {
        /// <summary>
        /// Compared together with type in Equals, so an id only has to be unique within one node
        /// type.
        /// </summary>
        public int id;
        public Vector2 pos;

        public enum Type
        {
            Ground,
            Jump,
            Drop,
            Warp
        }

        public enum WarpType
        {
            Horizontal,
            VerticalTop,
            VerticalBottom
        }

        public Type type;
        public WarpType warpType;
        public List<int> groundConnections;
        public List<int> jumpConnections;
        public List<int> dropConnections;
        public List<int> warpConnections;
        /// <summary>
        /// Filled apart from the four outgoing lists, which start empty.
        /// </summary>
        public List<int> fromConnections;

        public GraphNode()
        {
            groundConnections = new List<int>();
            jumpConnections = new List<int>();
            dropConnections = new List<int>();
            warpConnections = new List<int>();

            fromConnections = new List<int>();
        }

        /// <summary>
        /// An overload, not an override of object.Equals, so List.Contains, dictionaries and ==
        /// still use reference equality.
        /// </summary>
        public bool Equals(GraphNode node)
        {
            return type == node.type && id == node.id;
        }

        /// <summary>
        /// Fixed per-type weights: ground 1, drop 1.25, jump 4 and warp 0. A path of two ground
        /// nodes and one jump costs 6, while a warp adds nothing.
        /// </summary>
        public float cost
        {
            get
            {
                switch (type)
                {
                    case Type.Ground: return 1;
                    case Type.Jump: return 4;
                    case Type.Drop: return 1.25f;
                    case Type.Warp: return 0;
                    default: return 1;
                }
            }
        }

        public bool IsGroundNode { get { return type == Type.Ground; } }
        public bool IsJumpNode { get { return type == Type.Jump; } }
        public bool IsDropNode { get { return type == Type.Drop; } }
        public bool IsWarpNode { get { return type == Type.Warp; } }
    }
}
