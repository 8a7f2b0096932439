/*
 * Checks the game-state serializer in its two modes: per-actor snapshots written against a tick
 * the actor has acknowledged, and whole states written with no base. NewGame climbs from the test
 * binary's folder to the shared asset directory and builds a server or client Game. Snapshot
 * writes one snapshot into an in-memory bit stream and returns its bytes. The first test sends a
 * client the tick-1 snapshot before the tick-2 delta, because the delta is written against tick 1
 * and the client needs that state in its own history to apply it.
 */
using System;
using System.IO;
using GameLogic;
using GameLogic.Math;
using GameLogic.Utility;
using Xunit;

namespace Tests.GameLogic
{
    /// <summary>
    /// Games share static configuration, so these run in the collection that runs alone.
    /// </summary>
    [Collection("Working directory")]
    public class GameStateSerializerTests
    {
        static Game NewGame(bool isClient)
        {
            string dir = AppContext.BaseDirectory;
            // Climbs one parent folder at a time. If no ancestor holds BradeVik/Assets,
            // GetDirectoryName eventually returns null and Path.Combine throws, so the test fails
            // instead of looping forever.
            while (!Directory.Exists(Path.Combine(dir, "BradeVik", "Assets")))
                dir = Path.GetDirectoryName(dir);
            var platform = new DotNetGamePlatform { dataDir = Path.Combine(dir, "BradeVik", "Assets") };
            return new Game(new Logger("test"), platform, new PassthroughStringSanitizer(), isClient);
        }

        /// <summary>
        /// An acknowledgedTick of 0 is used here as "nothing acknowledged", which is how the test
        /// produces the no-base snapshot it compares sizes against.
        /// </summary>
        static byte[] Snapshot(GameStateSerializer serializer, Game game, GameHistory history, int actorNr, uint acknowledgedTick)
        {
            var writer = new BitStreamWriter(new MemoryStream());
            serializer.GenerateSnapshotForActor(writer, game, history, actorNr, acknowledgedTick, false, out _);
            return writer.GetFullStream();
        }

        [Fact]
        public void DeltaAgainstAnAcknowledgedStateReadsBackEqualOnTheOtherSide()
        {
            const int actorNr = 1;
            Game server = NewGame(false);
            var serverHistory = new GameHistory(10);
            var serverSerializer = new GameStateSerializer();

            // The tick is set on the server actor, and the client must read it back from the
            // snapshot (asserted as 2 below).
            server.GetServerActor().simTick = 1;
            // Owned by actor 1, so it is the entity the loop below expects at full precision.
            Entity own = server.AddEntity(actorNr, 0);
            own.entityType = Entity.EntityType.Berry;
            own.pos = new Vector2(3.3f, -7.1f);
            Entity other = server.AddEntity();
            other.entityType = Entity.EntityType.Berry;
            other.pos = new Vector2(10.5f, 2.25f);
            // Exists only at tick 1 and is removed at tick 2, so the delta must carry the removal.
            Entity removed = server.AddEntity();
            removed.entityType = Entity.EntityType.Snail;
            // The tick-1 state goes into history before the delta is generated, so there is a base
            // for acknowledgedTick 1 to refer to.
            serverHistory.AddHistory(server.gameState);
            byte[] first = Snapshot(serverSerializer, server, serverHistory, actorNr, 0);

            // Tick 2: entities move, one goes and one comes; the actor has acknowledged tick 1.
            server.GetServerActor().simTick = 2;
            own.pos = new Vector2(3.4f, -7.0f);
            own.dP = new Vector2(0.1f, 0.2f);
            other.pos = new Vector2(11f, 2.5f);
            other.rotationInRadians = 1.5f;
            Entity added = server.AddEntity();
            added.entityType = Entity.EntityType.Berry;
            added.pos = new Vector2(-4f, 0.125f);
            server.gameState.RemoveEntity(removed.id);
            serverHistory.AddHistory(server.gameState);
            byte[] delta = Snapshot(serverSerializer, server, serverHistory, actorNr, 1);
            // Same tick-2 state with no base, used only to show that the delta is smaller.
            byte[] withoutBase = Snapshot(serverSerializer, server, serverHistory, actorNr, 0);

            Game client = NewGame(true);
            var clientHistory = new GameHistory(10);
            var clientSerializer = new GameStateSerializer();
            // Order matters: the full snapshot fills the client's history at tick 1, and the delta
            // below applies on top of it.
            clientSerializer.ReceiveSnapshot(new BitStreamReader(first), client, clientHistory, actorNr, client.gameState, first.Length, false);
            clientSerializer.ReceiveSnapshot(new BitStreamReader(delta), client, clientHistory, actorNr, client.gameState, delta.Length, false);

            Assert.True(delta.Length < withoutBase.Length);
            Assert.Equal(2u, client.GetServerActor().simTick);
            // The actor's own entity comes at full precision, the others in 1/512 steps.
            for (int i = server.gameState.staticEntityCount; i < server.gameState.entities.Length; i++)
            {
                Entity s = server.gameState.entities[i], c = client.gameState.entities[i];
                // Flagged noSerialize entities are never sent, so the client slot is expected to
                // be free even though the server slot is in use.
                Assert.Equal(s.inUse && !s.noSerialize, c.inUse);
                if (!c.inUse)
                    continue;
                // A step of 0 makes InRange demand exact equality. For the others, 1/512 is about
                // 0.00195, so a read-back x of 11 may differ by up to that much.
                float step = s.actorNr == actorNr ? 0f : 1f / 512f;
                Assert.Equal(s.id, c.id);
                Assert.Equal(s.entityType, c.entityType);
                Assert.InRange(c.pos.x - s.pos.x, -step, step);
                Assert.InRange(c.pos.y - s.pos.y, -step, step);
                Assert.InRange(c.dP.x - s.dP.x, -step, step);
                Assert.InRange(c.rotationInRadians - s.rotationInRadians, -step, step);
            }
            // EntityIndex maps the removed entity's id to its slot, which must now be free on the
            // client.
            Assert.False(client.gameState.entities[Entity.EntityIndex(removed.id)].inUse);
        }

        /// <summary>
        /// The debug recorder writes whole states (no base, full) and reads them back the same way.
        /// </summary>
        [Fact]
        public void WholeStateWithoutBaseReadsBackWhole()
        {
            Game server = NewGame(false);
            server.GetServerActor().simTick = 7;
            server.gameState.totalTime = 2.5;
            Entity entity = server.AddEntity(2, 1);
            entity.entityType = Entity.EntityType.Berry;
            entity.pos = new Vector2(3.3f, -7.1f);
            var writer = new BitStreamWriter(new MemoryStream());
            // Writes from the server actor's view with a null base and the full flag set, the same
            // shape the debug recorder uses.
            new GameStateSerializer().DeltaCompressGameState(writer, Game.ServerActorNr, server, null, server.gameState, true);

            Game client = NewGame(true);
            // Read with the same null base and full flag, so no history is needed on the client
            // side.
            new GameStateSerializer().DeltaUncompressGameState(new BitStreamReader(writer.GetFullStream()), Game.ServerActorNr, client, null, client.gameState, true);

            Assert.Equal(7u, client.GetServerActor().simTick);
            Assert.Equal(2.5, client.gameState.totalTime);
            Entity read = client.gameState.entities[Entity.EntityIndex(entity.id)];
            Assert.True(read.inUse);
            // Positions must match exactly here, unlike the quantized values in the delta test
            // above.
            Assert.Equal(entity.pos, read.pos);
            Assert.Equal(2, read.actorNr);
        }
    }
}
