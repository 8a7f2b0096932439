/*
 * Builds an undirected link graph and supporting records: rectangle colliders tagged with an id, a
 * path record pairing a visited map with an ordered node list, and graph nodes that hold links to
 * other nodes. Links are normally made and removed in pairs, so AddLink or RemoveLink on one node
 * also updates the node at the other end unless inOther is false. Each node keeps a linkCount that
 * is adjusted on both ends separately from its links list.
 */
using System;
using System.Collections.Generic;
using GameLogic.Math;

namespace GameLogic.AI
{
    public struct RectCollider
    {
        public Rect rect;
        public uint id;

        public RectCollider(Rect rect, uint id) {
            this.rect = rect;
            this.id = id;
        }
    }

    public class Path
    {
        /// <summary>
        /// Keyed by node reference; Clear empties it together with nodes so one Path object can be
        /// reused.
        /// </summary>
        public Dictionary<GraphNode, bool> visited = new Dictionary<GraphNode, bool>();
        public List<GraphNode> nodes = new List<GraphNode>();

        public void Clear() {
            this.visited.Clear();
            this.nodes.Clear();
        }
    }

    public class GraphNode
    {
        public Vector2 location;
        public List<Link> links;
        public uint entityID;

        public bool edgeNode;
        public int linkCount;

        public GraphNode() { }
        public GraphNode(Vector2 location, uint entityID = uint.MaxValue, bool edgeNode = false) {
            this.Set(location, entityID, edgeNode);
        }
        /// <summary>
        /// Gives the node a new empty links list, dropping any links it had, while nodes on the far
        /// side keep their links back to it.
        /// </summary>
        public void Set(Vector2 location, uint entityID, bool edgeNode) {
            this.location = location;
            this.links = new List<Link>();
            this.entityID = entityID;
            this.edgeNode = edgeNode;
        }

        #region Link Methods
        /// <summary>
        /// Equality and hash code use only the target node, so two links to the same node with
        /// different locations compare equal.
        /// </summary>
        public struct Link : IEquatable<Link>
        {
            public GraphNode node;
            public Vector2 location;

            public override int GetHashCode() {
                return node.GetHashCode();
            }

            public override bool Equals(object obj) {
                return this.Equals((Link)obj);
            }
            public bool Equals(Link obj) {
                return this.node == obj.node;
            }
        }

        /// <summary>
        /// The stored location is the target's location plus offset, and the reverse link gets the
        /// negated offset. With inOther true the call recurses once with inOther false; that inner
        /// call adds the reverse link and also raises this node's linkCount, so after A.AddLink(B)
        /// A's linkCount has risen by 2 and B's by 1. A call for an existing link returns at once.
        /// </summary>
        public void AddLink(GraphNode node, Vector2 offset, bool inOther = true) {
            if (this.ContainsLink(node)) return;
            links.Add(new Link { node = node, location = node.location + offset });
            linkCount++;
            if (inOther) {
                node.AddLink(this, -offset, false);
            } else {
                node.linkCount++;
            }
        }
        public void AddLink(GraphNode node, bool inOther = true) {
            AddLink(node, Vector2.zero, inOther);
        }
        /// <summary>
        /// The reverse link is removed only when inOther is true and it still exists; otherwise the
        /// other node's linkCount is just lowered. For a paired link, A.RemoveLink(i) lowers A's
        /// linkCount by 2 and B's by 1, mirroring AddLink.
        /// </summary>
        public void RemoveLink(int index, bool inOther = true) {
            GraphNode node = links[index].node;
            links.RemoveAt(index);
            linkCount--;
            if (inOther && node.ContainsLink(this)) {
                node.RemoveLink(this, false);
            } else {
                node.linkCount--;
            }
        }

        public void RemoveLink(GraphNode node, bool inOther = true) {
            for (int i = this.links.Count - 1; i >= 0; i--) {
                if (this.links[i].node == node) {
                    this.RemoveLink(i);
                    break;
                }
            }
        }

        public bool ContainsLink(GraphNode node) {
            return this.ContainsLink(node, out _);
        }
        /// <summary>
        /// Linear scan; index is the first match, or -1 when there is none.
        /// </summary>
        public bool ContainsLink(GraphNode node, out int index) {
            bool foundLink = false;
            index = -1;

            for (int i = 0; i < links.Count; i++) {
                if (links[i].node == node) {
                    foundLink = true;
                    index = i;
                    break;
                }
            }

            return foundLink;
        }
        #endregion
    }
}
