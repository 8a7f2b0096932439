using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Token = NetCode.IO.Token;
using NetLib;
using Xunit;

namespace Tests.NetLib
{
    using Client = global::NetLib.Client;

    // These tests bind UDP port 5000 on this machine (NetLib.TestSuite's port and the game's local
    // server port), so they run one after the other and apart from every other test.
    [CollectionDefinition("NetLib UDP port 5000", DisableParallelization = true)]
    public class UdpPort5000Collection { }

    [Collection("NetLib UDP port 5000")]
    public class ProjectTestSuiteTests
    {
        [Fact]
        public void NetLibTestSuitePassesEveryCheck()
        {
            // Check ends the process on the first failure, so Run returning is the pass; its report
            // is read as well.
            var output = new StringWriter();
            // Saved so the console is restored even if Run throws.
            var console = Console.Out;
            Console.SetOut(output);
            try { new TestSuite().Run(); }
            finally { Console.SetOut(console); }
            // [1-9]\d* requires at least one test to have run, and the report must show zero
            // failures.
            Assert.Matches(@"Ran [1-9]\d* tests\. \d+ succeeded and 0 failed\.", output.ToString());
        }
    }

    [Collection("NetLib UDP port 5000")]
    public class ServerClientTests : IDisposable
    {
        /// <summary>
        /// The same port is bound by the server and dialled by Connect.
        /// </summary>
        const uint Port = 5000;
        const int Reliable = NetChannel.Reliable;
        readonly ServerConfig config = Constants.GetServerConfig();
        readonly Server server;
        readonly Client client;
        /// <summary>
        /// Simulated seconds, shared by both ends and advanced only in Pump. The server and client
        /// are created at 0.0 to match.
        /// </summary>
        double time;
        /// <summary>
        /// Events are copied into these lists because Drain frees each NetworkEvent right after
        /// reading it.
        /// </summary>
        readonly List<(NetworkEvent.Type type, int channel, byte[] data)> serverEvents = new(), clientEvents = new();

        public ServerClientTests()
        {
            // Called before any Server or Client is created.
            Library.Init(null, "", "");
            server = new Server(config, "127.0.0.1", Port, "0.0.0.0", Constants.PROTOCOL_ID, Constants.NetCodeInsecurePrivateKey, 0.0);
            // The loopback test calls Start again, with true, on this same server.
            server.Start(false);
            client = new Client(config, "0.0.0.0", Constants.PROTOCOL_ID, 0.0);
        }

        public void Dispose()
        {
            // The server is stopped first and the client destroyed after it.
            server.Stop();
            client.Destroy();
        }

        /// <summary>
        /// Deterministic payload where byte i is (i*7 + seed) cut to 8 bits. Seed 3 gives 3, 10,
        /// 17, …, so equal-length messages differ by seed.
        /// </summary>
        static byte[] Bytes(int length, int seed) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();

        /// <summary>
        /// Signed with the server's key unless another key is passed. Each Connect in a test uses a
        /// new clientId (1, then 2).
        /// </summary>
        static Token NewToken(ulong clientId, byte[] key = null, int expireSeconds = Constants.CONNECT_TOKEN_EXPIRY) =>
            Token.Generate(new[] { "127.0.0.1:40000" }, new[] { "127.0.0.1:40000" }, expireSeconds, Constants.CONNECT_TOKEN_TIMEOUT,
                clientId, Constants.PROTOCOL_ID, 0, key ?? Constants.NetCodeInsecurePrivateKey, false);

        // Services both ends in simulated 0.1 s steps, copying out every event, until done() or 300 steps.
        void Pump(Func<bool> done)
        {
            // 300 steps of 0.1 s cover 30 simulated seconds. If done() is never reached, the loop
            // just ends and the caller's assertions fail.
            for (int t = 0; t < 300 && !done(); t++)
            {
                time += 0.1;
                // Each step services the server and then the client at the same time value.
                server.Service(time);
                client.Service(time);
                Drain(server.GetEvent, server.FreeEvent, serverEvents);
                Drain(client.GetEvent, client.FreeEvent, clientEvents);
            }
        }

        delegate bool GetEvent(out NetworkEvent e);

        static void Drain(GetEvent get, Action<NetworkEvent> free, List<(NetworkEvent.Type, int, byte[])> into)
        {
            while (get(out NetworkEvent e))
            {
                // Trims the payload to whole bytes, so bitLength 5600 for a 700-byte message gives
                // 700. Non-receive events store null data and channel -1.
                byte[] data = e.type == NetworkEvent.Type.Receive ? e.message.data.Take(e.message.bitLength / 8).ToArray() : null;
                into.Add((e.type, e.type == NetworkEvent.Type.Receive ? e.message.channel : -1, data));
                // Freed only after the copy, so the recorded bytes stay valid.
                free(e);
            }
        }

        /// <summary>
        /// Payloads received on the reliable channel, in arrival order.
        /// </summary>
        static List<byte[]> Received(List<(NetworkEvent.Type type, int channel, byte[] data)> events) =>
            events.Where(e => e.type == NetworkEvent.Type.Receive && e.channel == Reliable).Select(e => e.data).ToList();

        void Connect(Token token)
        {
            client.Connect("127.0.0.1:" + Port, token);
            // Stops once both sides report connected, or once the client has dropped back to
            // NotConnected, which is how a refused token ends the wait.
            Pump(() => (server.IsClientConnected(0) && client.isConnected) || client.state == Client.State.NotConnected);
        }

        [Fact]
        public void ReliableOrderedMessagesAndABlockCrossBothWaysAndEachSideSeesTheOtherDisconnect()
        {
            Connect(NewToken(1));
            // Single requires exactly one event on each side, and that event must be the connect.
            Assert.Equal(NetworkEvent.Type.Connect, serverEvents.Single().type);
            Assert.Equal(NetworkEvent.Type.Connect, clientEvents.Single().type);

            // Small messages, more in one tick than a packet holds (maxPacketSize), then a block of
            // several fragments (each packet carries one) and a last small message.
            byte[] block = Bytes(config.channelConfigs[Reliable].blockFragmentSize * 6 + 100, 3);
            var sent = new List<byte[]> { Bytes(40, 1) };
            // The count scales with maxPacketSize, so these messages exceed one packet whatever
            // size is configured.
            sent.AddRange(Enumerable.Range(0, config.maxPacketSize / 700 + 10).Select(i => Bytes(700, i)));
            sent.Add(block);
            sent.Add(Bytes(20, 4));
            // Each message goes both ways with identical bytes, so both received lists compare to
            // the same sent list.
            foreach (var m in sent)
            {
                client.SendMessage(Reliable, m, m.Length * 8);
                server.SendMessage(0, Reliable, m, m.Length * 8);
            }
            Pump(() => Received(serverEvents).Count == sent.Count && Received(clientEvents).Count == sent.Count);
            // Assert.Equal compares the lists element by element and the byte arrays by content,
            // so both order and bytes must match.
            Assert.Equal(sent, Received(serverEvents));
            Assert.Equal(sent, Received(clientEvents));

            client.Disconnect();
            // Waits until the server's latest event is a disconnect.
            Pump(() => serverEvents.Last().type == NetworkEvent.Type.Disconnect);
            Assert.Equal(NetworkEvent.Type.Disconnect, serverEvents.Last().type);
            Assert.False(server.IsClientConnected(0));

            // The same client reconnects with a new token, and the server slot checked is again 0.
            Connect(NewToken(2));
            Assert.True(client.isConnected);
            server.DisconnectClient(0);
            Pump(() => clientEvents.Last().type == NetworkEvent.Type.Disconnect);
            Assert.Equal(NetworkEvent.Type.Disconnect, clientEvents.Last().type);
            // The server-side disconnect returns the client to NotConnected.
            Assert.Equal(Client.State.NotConnected, client.state);
        }

        [Fact]
        public unsafe void LoopbackClientExchangesMessagesAndTheServerServesANewOneAfterDisconnectingIt()
        {
            server.Start(true);
            void ConnectLoopback()
            {
                // Each side's send callback feeds the other side's ProcessLoopbackPacket directly.
                // The context and index arguments are ignored.
                server.ConnectLoopbackClient((context, index, data, bytes, sequence) => client.ProcessLoopbackPacket(data, bytes, sequence));
                client.ConnectLoopback((context, index, data, bytes, sequence) => server.ProcessLoopbackPacket(data, bytes, sequence));
                Pump(() => server.IsClientConnected(0) && client.isConnected);
            }
            ConnectLoopback();
            // A one-byte-scale message plus a block of exactly two fragments.
            var sent = new List<byte[]> { Bytes(10, 1), Bytes(config.channelConfigs[Reliable].blockFragmentSize * 2, 2) };
            foreach (var m in sent)
            {
                client.SendMessage(Reliable, m, m.Length * 8);
                server.SendMessage(0, Reliable, m, m.Length * 8);
            }
            Pump(() => Received(serverEvents).Count == sent.Count && Received(clientEvents).Count == sent.Count);
            Assert.Equal(sent, Received(serverEvents));
            Assert.Equal(sent, Received(clientEvents));

            // Loopback sends no disconnect packets: each side is told by its own caller.
            server.DisconnectClient(0);
            client.Disconnect();
            // Only the client's disconnect event is waited for. The server's state is checked
            // directly after.
            Pump(() => clientEvents.Last().type == NetworkEvent.Type.Disconnect);
            Assert.False(server.IsClientConnected(0));
            // Reconnecting lands in slot 0 again, which shows the slot was freed.
            ConnectLoopback();
            Assert.True(server.IsClientConnected(0) && client.isConnected);
        }

        [Theory]
        [InlineData(true, Constants.CONNECT_TOKEN_EXPIRY)] // signed with another key
        [InlineData(false, 0)]                             // expired
        public void TokenWithAnotherKeyOrPastItsExpiryIsRefused(bool otherKey, int expireSeconds)
        {
            // A 32-byte key of all 1s, which differs from the key the server holds.
            byte[] key = otherKey ? Enumerable.Repeat((byte)1, 32).ToArray() : null;
            Connect(NewToken(1, key, expireSeconds));
            Assert.Equal(Client.State.NotConnected, client.state);
            // The refused token raises no event on the server, and the client sees exactly one
            // disconnect.
            Assert.Empty(serverEvents);
            Assert.Equal(NetworkEvent.Type.Disconnect, clientEvents.Single().type);
        }
    }
}
