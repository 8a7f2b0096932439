/*
 * Runs self-checking tests over SequenceBuffer and over a client and server that talk over the
 * loopback address. Time is simulated: each service step adds 0.1 to a time value that the test
 * passes by ref. Each connection test builds a fresh client and server, connects with a generated
 * token, and repeats service-and-drain steps until a condition holds or 1000 steps pass. It then
 * asserts the outcome through Check, which ends the process on the first failure. The message test
 * builds random traffic plans with RunBuilder and sends filler bytes whose pattern the receiving
 * side recomputes and compares byte by byte.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NetCode.IO;

namespace NetLib
{
    public partial class TestSuite
    {
        /// <summary>
        /// memcmp is taken from the C runtime, so CompareBytes only works where libc can be loaded.
        /// </summary>
        [DllImport("libc", CallingConvention = CallingConvention.Cdecl)]
        private static extern int memcmp(byte[] b1, byte[] b2, long count);
        
        /// <summary>
        /// The counters only grow. Because Check exits on the first failure, the final report shows
        /// at most one failure.
        /// </summary>
        private int testsTotal;
        private int testsSucceeded;
        private int testsFailed;
        private string serverAddress = "127.0.0.1";
        private UInt32 serverPort = 5000;
        const bool ExitOnFail = true;

        /// <summary>
        /// Starts the native libraries before any test runs, with the console logger and empty
        /// keys, so no key bytes are copied.
        /// </summary>
        public TestSuite()
        {
            Library.Init(null, "", "");
        }

        private bool CompareBytes(byte[] b1, byte[] b2, long count)
        {
            // memcmp returns zero only when the first count bytes are equal.
            return memcmp(b1, b2, count) == 0;
        }

        /// <summary>
        /// Every call counts one test. On failure it prints the message and the report, then exits
        /// with code 1, so later tests never run.
        /// </summary>
        private void Check(bool condition, string msg)
        {
            testsTotal++;
            if (condition)
            {
                testsSucceeded++;
            }
            else
            {
                testsFailed++;
                Console.WriteLine("FAILED: " + msg);
                PrintReport();
                Environment.Exit(1);
            }
        }

        private void PrintReport()
        {
            Console.WriteLine();
            Console.WriteLine("Ran " + testsTotal + " tests. " + testsSucceeded + " succeeded and " + testsFailed + " failed.");
        }

        /// <summary>
        /// Each connection test creates a server on the same port. It relies on the previous test
        /// having called server.Stop before it returns.
        /// </summary>
        public void Run()
        {
            TestSequenceBuffer();
            TestSequenceBufferOutOfOrder();
            TestConnectionSendAndReceive();
            TestClientServerMessages();
            TestClientDisconnect();
            TestServerDisconnect();
            TestClientServerReconnect();
            TestClientServerDisconnectOnSerializationError();
            
            PrintReport();
        }

        /// <summary>
        /// Checks that a new buffer holds no entries, that inserting sequences 0 through 1024 (1025
        /// inserts) keeps GetSequence at the last value plus one, and that only the newest 256
        /// remain findable. Reset must empty the buffer again.
        /// </summary>
        public void TestSequenceBuffer()
        {
            int testBufferSize = 256;
            SequenceBuffer<TestSequenceBufferEntry> buffer = new SequenceBuffer<TestSequenceBufferEntry>(testBufferSize);
            for (ushort i = 0; i < testBufferSize; i++)
            {
                Check(buffer.Find(i) == null, "Entry is initialized to NULL");
            }
            for (int i = 0; i <= testBufferSize * 4; i++)
            {
                TestSequenceBufferEntry entry = buffer.Insert((ushort)i);
                Check(entry != null, "Item is not null");
                entry.sequence = i;
                Check(buffer.GetSequence() == (i + 1), "Sequence number is correct");
            }
            // For example, index starts at 1024 and counts down 256 times to 769, which covers the
            // 256 most recent inserts.
            ushort index = (ushort)(testBufferSize * 4);
            for (int i = 0; i < testBufferSize; i++)
            {
                TestSequenceBufferEntry entry = buffer.Find(index);
                Check(entry != null, "Item is in the buffer");
                index--;             
            }
            buffer.Reset();
            for (ushort i = 0; i < testBufferSize; i++)
            {
                Check(buffer.Find(i) == null, "Entry is initialized to NULL");
            }
        }

        /// <summary>
        /// Inserting sequence 0 after sequence 1 must still return an entry, so a slightly older
        /// sequence is accepted.
        /// </summary>
        public void TestSequenceBufferOutOfOrder()
        {
            int testBufferSize = 256;
            SequenceBuffer<TestSequenceBufferEntry> buffer = new SequenceBuffer<TestSequenceBufferEntry>(testBufferSize);
            TestSequenceBufferEntry entry1 = buffer.Insert((ushort)1);
            Check(entry1 != null, "Item is not null");
            TestSequenceBufferEntry entry0 = buffer.Insert((ushort)0);
            Check(entry0 != null, "Item is not null");
        }

        /// <summary>
        /// Repeats 1000 randomized rounds of traffic on one connection. In each round every planned
        /// run first sends all its messages and then services both ends until the sent and received
        /// totals match on both sides, for at most 1000 steps.
        /// </summary>
        public void TestClientServerMessages()
        {
            double time = 0.0;
            CreateClientAndServer(out Client client, out Server server, time);
            server.Start(false);
            client.Connect(serverAddress + ":" + serverPort, GenerateToken(false));
            WaitForConnection(client, server, ref time);
            Check(server.IsClientConnected(0), "Server is connected to client");
            Check(client.isConnected, "Client is connected to server");
            // Three, as set in CreateClientAndServer.
            int numServerConfigChannels = server.serverConfig.numChannels;
            // fuzz test client and server messages sent + received with randomly generated client/server channel traffic.
            System.Random rng = new System.Random();
            // do N runs with randomly generated channel traffic
            int numTestRuns = 1000;
            for (int r = 0; r < numTestRuns; r++)
            {
                RunBuilder rb = new RunBuilder();
                // Gives 0 to 9 runs; a round with 0 runs sends nothing.
                int numRuns = rng.Next(0, 10);
                for (int i = 0; i < numRuns; i++)
                {
                    rb.AddRun();
                    for (int j = 0; j < numServerConfigChannels; j++)
                    {
                        // server to client
                        if (rng.Next(0, 2) == 0)
                        {
                            // Each direction of each channel has a 50% chance of traffic, and when
                            // chosen it sends 1 to 3 messages.
                            rb.AddServerChannel(j, rng.Next(1, 4));
                        }
                        // client to server
                        if (rng.Next(0, 2) == 0)
                        {
                            rb.AddClientChannel(j, rng.Next(1, 4));
                        }
                    }
                }
                List<ClientServerRun> runs = rb.runs;
                // do the run generated
                for (int i = 0; i < runs.Count; i++)
                {
                    ClientServerRun run = runs[i];
                    // send all messages for each run specified, on each channel
                    foreach (ClientServerRun.ChannelSpec cs in run.client.channelSpecs)
                    {
                        // All messages of a run are queued before any servicing, so several
                        // messages per channel can be in flight together.
                        SendClientToServerMessages(client, cs.channelIndex, cs.numMessagesSent);
                    }
                    foreach (ClientServerRun.ChannelSpec cs in run.server.channelSpecs)
                    {
                        SendServerToClientMessages(server, cs.channelIndex, cs.numMessagesSent);
                    }
                    // service client and server connections
                    // process messages sent to them from client/server
                    int maxTries = 1000;
                    // At most 1000 steps, which is 100 units of simulated time, before the checks
                    // below decide.
                    for (int t = 0; t < maxTries; t++)
                    {
                        bool allMessagesProcessed = true;
                        ServiceClientAndServer(client, server, ref time, 0.1f);
                        ProcessClientToServerMessages(server, run);
                        if (run.server.totalMessagesReceived != run.client.totalMessagesSent)
                        {
                            allMessagesProcessed = false;
                        }
                        ProcessServerToClientMessages(client, run);
                        if (run.client.totalMessagesReceived != run.server.totalMessagesSent)
                        {
                            allMessagesProcessed = false;
                        }
                        if (allMessagesProcessed)
                        {
                            break;
                        }
                    }
                    // make sure each run completed properly
                    Check(run.server.totalMessagesReceived == run.client.totalMessagesSent, "Server received all messages");
                    Check(run.client.totalMessagesReceived == run.server.totalMessagesSent, "Client received all messages");      
                }
            }
            client.Disconnect();
            server.Stop();
        }

        /// <summary>
        /// The client starts the disconnect, and both sides must see it within 1000 service steps.
        /// </summary>
        public void TestClientDisconnect()
        {
            double time = 0.0;
            CreateClientAndServer(out Client client, out Server server, time);
            server.Start(false);
            client.Connect(serverAddress + ":" + serverPort, GenerateToken(false));
            WaitForConnection(client, server, ref time);
            Check(server.IsClientConnected(0), "Server is connected to client");
            Check(client.isConnected, "Client is connected to server");
            client.Disconnect();
            // wait until the client has processed the client side disconnect and sent its disconnect packets to the server.
            int maxTries = 1000;
            for (int t = 0; t < maxTries; t++)
            {
                ServiceClientAndServer(client, server, ref time, 0.1f);
                PumpEventsClientAndServer(client, server);
                if (!client.isConnected && !server.IsClientConnected(0))
                {
                    break;
                }
            }
            Check(!server.IsClientConnected(0), "Server has client as disconnected");
            Check(!client.isConnected, "Client is in disconnected state");
            server.Stop();
        }

        public void TestServerDisconnect()
        {
            double time = 0.0;
            CreateClientAndServer(out Client client, out Server server, time);
            server.Start(false);
            client.Connect(serverAddress + ":" + serverPort, GenerateToken(false));
            WaitForConnection(client, server, ref time);
            Check(server.IsClientConnected(0), "Server is connected to client");
            Check(client.isConnected, "Client is connected to server");
            // The first connected client sits in slot 0. The wait below stops once the client sees
            // the disconnect, and the server state is asserted afterward.
            server.DisconnectClient(0);
            // wait until the client has processed the disconnect packets from the server.
            int maxTries = 1000;
            for (int t = 0; t < maxTries; t++)
            {
                ServiceClientAndServer(client, server, ref time, 0.1f);
                PumpEventsClientAndServer(client, server);
                if (!client.isConnected)
                {
                    break;
                }
            }
            Check(!server.IsClientConnected(0), "Server has client as disconnected");
            Check(!client.isConnected, "Client is in disconnected state");
            server.Stop();
        }

        /// <summary>
        /// Checks that a client can connect to a restarted server, and can then disconnect and
        /// connect again to the same server.
        /// </summary>
        public void TestClientServerReconnect()
        {
            double time = 0.0;
            CreateClientAndServer(out Client client, out Server server, time);
            server.Start(false);
            client.Connect(serverAddress + ":" + serverPort, GenerateToken(false));
            WaitForConnection(client, server, ref time);
            Check(server.IsClientConnected(0), "Server is connected to client");
            Check(client.isConnected, "Client is connected to server");
            client.Disconnect();
            server.Stop();
            // restart the server and connect the client again.
            server.Start(false);
            client.Connect(serverAddress + ":" + serverPort, GenerateToken(false));
            WaitForConnection(client, server, ref time);
            Check(server.IsClientConnected(0), "Server is connected to client");
            Check(client.isConnected, "Client is connected to server");
            client.Disconnect();
            // try and connect a second time
            client.Connect(serverAddress + ":" + serverPort, GenerateToken(false));
            WaitForConnection(client, server, ref time);
            Check(server.IsClientConnected(0), "Server is connected to client");
            Check(client.isConnected, "Client is connected to server");
            client.Disconnect();
            server.Stop();
        }

        public void TestClientServerDisconnectOnSerializationError()
        {
            double time = 0.0;
            CreateClientAndServer(out Client client, out Server server, time);
            server.Start(false);
            client.Connect(serverAddress + ":" + serverPort, GenerateToken(false));
            // NOTE: our TestConnection will disconnect the client rather than processing a large message that
            // could cause memory corruption in the receiving application - instead gracefully disconnect and
            // expect the application to handle and log the client/server disconnection appropriately.
            server.connections[0] = new TestConnection(server.serverConfig, server.messageFactory);
            // The connection slot is replaced before the handshake finishes, so the client is
            // attached to the test connection.
            WaitForConnection(client, server, ref time);
            // 5000 bytes give 40000 bits.
            byte[] testBigMessage = new byte[5000];
            int testBigMessageBits = testBigMessage.Length * 8;
            // this will be serialized just fine on the client, but deserialization will fail on the server.      
            client.SendMessage(0, testBigMessage, testBigMessageBits);
            int maxTries = 1000;
            // Events are drained every step so that the disconnect events are consumed while the
            // loop waits for both sides.
            for (int t = 0; t < maxTries; t++)
            {
                ServiceClientAndServer(client, server, ref time, 0.1f);
                PumpEventsClientAndServer(client, server);
                if (!server.IsClientConnected(0) && !client.isConnected)
                {
                    break;
                }
            }
            Check(!server.IsClientConnected(0), "Server disconnected the client");
            Check(!client.isConnected, "Client is not connected");
            client.Disconnect();
            server.Stop();
        }

        /// <summary>
        /// Channel 0 is unreliable and unordered, and channels 1 and 2 are reliable and ordered.
        /// Client and server receive the same config and the same 64-bit value, which GenerateToken
        /// also uses. The server listens on serverAddress:serverPort.
        /// </summary>
        private void CreateClientAndServer(out Client client, out Server server, double time)
        {
            ServerConfig serverConfig = Constants.GetServerConfig();
            serverConfig.numChannels = 3;
            serverConfig.channelConfigs[0].channelType = ChannelType.UnreliableUnordered;
            serverConfig.channelConfigs[1].channelType = ChannelType.ReliableOrdered;
            serverConfig.channelConfigs[2].channelType = ChannelType.ReliableOrdered;
            server = new Server(serverConfig, serverAddress, serverPort, "0.0.0.0", 0x1122334455667788, Constants.NetCodeInsecurePrivateKey, time);
            client = new Client(serverConfig, "0.0.0.0", 0x1122334455667788, time);
        }

        /// <summary>
        /// This method asserts nothing itself; callers check the connection state after it returns,
        /// whether or not the 1000 steps ran out.
        /// </summary>
        private void WaitForConnection(Client client, Server server, ref double time)
        {
            int maxTries = 1000;
            for (int tryNum = 0; tryNum < maxTries; tryNum++)
            {
                ServiceClientAndServer(client, server, ref time, 0.1f);
                PumpEventsClientAndServer(client, server);
                if (server.IsClientConnected(0) && client.isConnected)
                {
                    break;
                }
            }
        }

        private void ServiceClientAndServer(Client client, Server server, ref double time, float deltaTime)
        {
            time += deltaTime;
            // Yields the rest of the time slice. The server is then serviced before the client at
            // the same time value.
            System.Threading.Thread.Sleep(0);
            server.Service(time);
            client.Service(time);
        }

        /// <summary>
        /// Frees every pending event on both sides without looking at it, so the queues are empty
        /// before the next step.
        /// </summary>
        private void PumpEventsClientAndServer(Client client, Server server)
        {
            NetworkEvent e;
            while (server.GetEvent(out e))
            {
                server.FreeEvent(e);
            }
            while (client.GetEvent(out e))
            {
                client.FreeEvent(e);
            }
        }

        /// <summary>
        /// Byte j of message i holds i + channelIndex*3 + j, truncated to a byte. For example,
        /// channel 1, message 2, byte 5 gives 2+3+5 = 10, and channel 2, message 2, byte 99 gives
        /// 107.
        /// </summary>
        private void SendClientToServerMessages(Client client, int channelIndex, int numMessages)
        {
            byte[] testMessage = new byte[100];
            int testMessageBits = testMessage.Length * 8;
            for (int i = 0; i < numMessages; i++)
            {
                for (int j = 0; j < testMessage.Length; j++)
                {
                    testMessage[j] = (byte)(i + (channelIndex * 3) + j); // add some unique filler
                }
                client.SendMessage(channelIndex, testMessage, testMessageBits);
            }
        }

        private void SendServerToClientMessages(Server server, int channelIndex, int numMessages)
        {
            byte[] testMessage = new byte[100];
            int testMessageBits = testMessage.Length * 8;
            for (int i = 0; i < numMessages; i++)
            {
                for (int j = 0; j < testMessage.Length; j++)
                {
                    testMessage[j] = (byte)(i + (channelIndex * 3) + j); // add some unique filler
                }
                // Slot 0 is the only client in these tests.
                server.SendMessage(0, channelIndex, testMessage, testMessageBits);
            }
        }

        /// <summary>
        /// Drains the client's events. For each received message it recomputes the filler pattern,
        /// using the count already received on that channel as the message number. The k-th message
        /// to arrive on a channel must therefore be the k-th one sent. Non-receive events are only
        /// freed.
        /// </summary>
        private void ProcessServerToClientMessages(Client client, ClientServerRun run)
        {
            NetworkEvent e;
            while (client.GetEvent(out e))
            {
                if (e.type == NetworkEvent.Type.Receive)
                {
                    Message message = e.message;
                    // The test messages are 800 bits, so 100 bytes are checked.
                    int numBytes = message.bitLength / 8;
                    // Looks up the receive spec that RunBuilder registered on the client for the
                    // server's channel.
                    ClientServerRun.ChannelReceiveSpec cs = run.client.GetChannelReceiveSpec(message.channel);
                    for (int i = 0; i < numBytes; i++)
                    {
                        if (message.data[i] != (byte)(i + (message.channel * 3) + cs.numMessagesReceived))
                        {
                            // The first wrong byte fails the check and ends the process.
                            Check(false, "Data received from server is valid");
                        }
                    }
                    cs.numMessagesReceived++;
                    run.client.totalMessagesReceived++;
                }
                client.FreeEvent(e);
            }
        }

        /// <summary>
        /// Mirrors ProcessServerToClientMessages on the server side, counting into the server's
        /// receive specs and totals.
        /// </summary>
        private void ProcessClientToServerMessages(Server server, ClientServerRun run)
        {
            NetworkEvent e;
            while (server.GetEvent(out e))
            {
                if (e.type == NetworkEvent.Type.Receive)
                {
                    Message message = e.message;
                    int numBytes = message.bitLength / 8;
                    ClientServerRun.ChannelReceiveSpec cs = run.server.GetChannelReceiveSpec(message.channel);
                    for (int i = 0; i < numBytes; i++)
                    {
                        if (message.data[i] != (byte)(i + (message.channel * 3) + cs.numMessagesReceived))
                        {
                            Check(false, "Data received from client is valid");
                        }
                    }
                    cs.numMessagesReceived++;
                    run.server.totalMessagesReceived++;
                }
                server.FreeEvent(e);
            }
        }

        /// <summary>
        /// Builds a token whose two address lists are the same one-element array, using the shared
        /// 64-bit value and the insecure private key. useNext is passed through, and every test
        /// passes false.
        /// </summary>
        private NetCode.IO.Token GenerateToken(bool useNext)
        {
            string[] serverAddresses = {"127.0.0.1:40000"};
            return NetCode.IO.Token.Generate(
                serverAddresses,
                serverAddresses,
                30,
                15,
                0,
                0x1122334455667788,
                0x0,
                Constants.NetCodeInsecurePrivateKey,
                useNext);
        }

        /// <summary>
        /// One planned run. Each side's RunData lists the channels it sends on and the channels it
        /// expects to receive on.
        /// </summary>
        private class ClientServerRun
        {
            public RunData server = new RunData();
            public RunData client = new RunData();

            public class ChannelSpec
            {
                public int channelIndex = 0;
                public int numMessagesSent = 0;
            }

            public class ChannelReceiveSpec
            {
                public int channelIndex = 0;
                public int numMessagesReceived = 0;
            }

            public class RunData
            {
                public List<ChannelSpec> channelSpecs = new List<ChannelSpec>();
                public List<ChannelReceiveSpec> channelReceiveSpecs = new List<ChannelReceiveSpec>();
                public int totalMessagesSent = 0;
                public int totalMessagesReceived = 0;

                /// <summary>
                /// Linear search that returns the first spec with a matching channel index, or null
                /// when none was registered.
                /// </summary>
                public ChannelReceiveSpec GetChannelReceiveSpec(
                    int channelIndex)
                {
                    for (int i = 0; i < channelReceiveSpecs.Count; i++)
                    {
                        ChannelReceiveSpec rcs = channelReceiveSpecs[i];
                        if (rcs.channelIndex == channelIndex)
                            return rcs;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// AddRun must be called before either Add*Channel method, because those write into
        /// currentRun.
        /// </summary>
        private class RunBuilder
        {
            public List<ClientServerRun> runs = new List<ClientServerRun>();
            ClientServerRun currentRun;

            public void AddRun()
            {
                currentRun = new ClientServerRun();
                runs.Add(currentRun);
            }

            /// <summary>
            /// Server traffic on a channel is recorded as a send spec on the server and as a
            /// matching receive spec on the client. AddClientChannel does the reverse.
            /// </summary>
            public void AddServerChannel(
                int channelIndex,
                int numMessagesSent)
            {
                AddChannelSpec(currentRun.server, channelIndex, numMessagesSent);
                AddChannelReceiveSpec(currentRun.client, channelIndex);
            }

            public void AddClientChannel(
                int channelIndex,
                int numMessagesSent)
            {
                AddChannelSpec(currentRun.client, channelIndex, numMessagesSent);
                AddChannelReceiveSpec(currentRun.server, channelIndex);
            }

            void AddChannelSpec(
                ClientServerRun.RunData runData,
                int channelIndex,
                int numMessagesSent)
            {
                ClientServerRun.ChannelSpec cs = new ClientServerRun.ChannelSpec();
                cs.channelIndex = channelIndex;
                cs.numMessagesSent = numMessagesSent;
                runData.channelSpecs.Add(cs);
                // The total is the sum over channels. For example, 2 messages on channel 0 plus 3
                // on channel 2 give 5, and this is the figure the receiving side's total must
                // reach.
                runData.totalMessagesSent += numMessagesSent;
            }

            void AddChannelReceiveSpec(
                ClientServerRun.RunData runData,
                int channelIndex)
            {
                // The received count starts at zero and is the message number that the first
                // incoming message's filler is checked against.
                ClientServerRun.ChannelReceiveSpec cs = new ClientServerRun.ChannelReceiveSpec();
                cs.channelIndex = channelIndex;
                runData.channelReceiveSpecs.Add(cs);
            }
        }
    }
}
