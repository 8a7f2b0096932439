/*
 * Tests World.RemoveDuplicateEntities, which changes the list in place: the test reads the same
 * list after each call. Each case builds a list from the same two Entity instances in a different
 * order and multiplicity, including adjacent runs and interleaved repeats. Each case checks that
 * two elements remain and that they differ. The test does not check which of the two orders
 * survives.
 */
using System.Collections.Generic;

namespace GameLogic.Tests
{
    public static class WorldTests
    {
        public static void Run(TestSuite testSuite)
        {
            TestRemoveDuplicateEntries(testSuite);
        }

        static void TestRemoveDuplicateEntries(TestSuite testSuite)
        {
            Entity entity1 = new Entity();
            Entity entity2 = new Entity();

            // Duplicates appear here in an interleaved pattern, never next to each other.
            List<Entity> testEntities = new List<Entity> { entity1, entity2, entity1, entity2 };
            World.RemoveDuplicateEntities(testEntities);
            testSuite.Check(testEntities.Count == 2, "Entities list has 2 elements");
            testSuite.Check(testEntities[0] != testEntities[1], "Entities are unique");

            // The duplicate is adjacent and at the end.
            testEntities = new List<Entity> { entity1, entity2, entity2 };
            World.RemoveDuplicateEntities(testEntities);
            testSuite.Check(testEntities.Count == 2, "Entities list has 2 elements");
            testSuite.Check(testEntities[0] != testEntities[1], "Entities are unique");

            // The duplicate of the first element is separated by the other entity.
            testEntities = new List<Entity> { entity2, entity1, entity2 };
            World.RemoveDuplicateEntities(testEntities);
            testSuite.Check(testEntities.Count == 2, "Entities list has 2 elements");
            testSuite.Check(testEntities[0] != testEntities[1], "Entities are unique");

            // Every entity appears as a run of adjacent copies, with counts of two and four.
            testEntities = new List<Entity> { entity1, entity1, entity2, entity2, entity2, entity2 };
            World.RemoveDuplicateEntities(testEntities);
            testSuite.Check(testEntities.Count == 2, "Entities list has 2 elements");
            testSuite.Check(testEntities[0] != testEntities[1], "Entities are unique");

            // Uneven
            testEntities = new List<Entity> { entity1, entity2, entity1, entity2, entity2, entity2 };
            // The repeat counts differ (two of entity1, four of entity2), mixing interleaved and
            // adjacent copies.
            World.RemoveDuplicateEntities(testEntities);
            testSuite.Check(testEntities.Count == 2, "Entities list has 2 elements");
            testSuite.Check(testEntities[0] != testEntities[1], "Entities are unique");

            testEntities = new List<Entity> { entity1, entity2, entity1, entity2, entity1, entity2 };
            // The full alternating pattern is repeated three times, so every removal leaves its
            // neighbours shifted onto positions already checked.
            World.RemoveDuplicateEntities(testEntities);
            testSuite.Check(testEntities.Count == 2, "Entities list has 2 elements");
            testSuite.Check(testEntities[0] != testEntities[1], "Entities are unique");
        }
    }
}
