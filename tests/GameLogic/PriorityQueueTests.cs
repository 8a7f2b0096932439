/*
 * Checks that a PriorityQueue of A* nodes always pops the lowest gScore, even when inserts come
 * between pops, including with a duplicate score.
 */
using System.Collections.Generic;
using GameLogic.AI;
using Xunit;

namespace Tests.GameLogic
{
    public class PriorityQueueTests
    {
        static AStarNode Node(float gScore)
        {
            return new AStarNode { gScore = gScore };
        }

        [Fact]
        public void PopsLowestScoreFirstWhileNodesAreAddedBetweenPops()
        {
            // As in the A* loop: pop the cheapest node, then push its successors.
            var queue = new PriorityQueue<AStarNode>(32);
            foreach (var g in new[] { 7f, 3f, 9f, 3f, 5f })
                queue.Insert(Node(g));

            var popped = new List<float>();
            // Pops one of the two 3s. The later pop of 1 shows that newly inserted nodes are
            // ordered in as well.
            popped.Add(queue.Pop().gScore);
            queue.Insert(Node(4f));
            queue.Insert(Node(1f));
            popped.Add(queue.Pop().gScore);
            queue.Insert(Node(8f));
            while (!queue.IsEmpty())
                popped.Add(queue.Pop().gScore);

            // Trace: 3 is popped first, 4 and 1 are added, then 1 comes out, and the remaining 3,
            // 4, 5, 7, 8, 9 follow in ascending order.
            Assert.Equal(new[] { 3f, 1f, 3f, 4f, 5f, 7f, 8f, 9f }, popped);
        }
    }
}
