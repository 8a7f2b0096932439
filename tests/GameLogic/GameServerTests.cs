using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using GameLogic;
using GameLogic.Utility;
using NetLib;
using Xunit;
using Token = NetCode.IO.Token;

namespace Tests.GameLogic
{
    using Client = global::NetLib.Client;

    /// <summary>
    /// The game server, set up as GameServerStart's start does, hosts a match on the first free UDP
    /// port of 5600-5610 on 127.0.0.1; a NetLib client joins it as the game's client does. Games
    /// share static configuration, so these run in the collection that runs alone.
    /// </summary>
    [Collection("Working directory")]
    public class GameServerTests : IDisposable
    {
        readonly TestGameServer.Log log = new TestGameServer.Log();
        readonly TestGameServer server;
        readonly Client client = new Client(Constants.GetServerConfig(), "0.0.0.0", Constants.PROTOCOL_ID, 0.0);
        readonly Stopwatch clock = Stopwatch.StartNew();

        // The shipped data, found above the test binary or this source file.
        static string DataDir([CallerFilePath] string source = "")
        {
            foreach (string start in new[] { AppContext.BaseDirectory, source })
                for (string dir = start; dir != null; dir = Path.GetDirectoryName(dir))
                    if (Directory.Exists(Path.Combine(dir, "BradeVik", "Assets")))
                        return Path.Combine(dir, "BradeVik", "Assets");
            throw new DirectoryNotFoundException("BradeVik/Assets");
        }

        public GameServerTests()
        {
            Library.Init(log, Constants.NextCustomerPublicKey, "");
            Game.splunkLogger = new SplunkLogger(log, null);
            server = new TestGameServer(DataDir(), log);
            Assert.NotNull(server.address);
        }

        public void Dispose()
        {
            server.Dispose();
            client.Destroy();
        }

        // Services the client in real time for up to 10 s until done(), handing each message it
        // receives (channel, bytes) to receive.
        void Run(Func<bool> done, Action<int, byte[]> receive)
        {
            for (double until = clock.Elapsed.TotalSeconds + 10; !done() && clock.Elapsed.TotalSeconds < until; Thread.Sleep(5))
            {
                client.Service(clock.Elapsed.TotalSeconds);
                while (client.GetEvent(out NetworkEvent e))
                {
                    if (e.type == NetworkEvent.Type.Receive)
                        receive(e.message.channel, e.message.data.Take(e.message.bitLength / 8).ToArray());
                    client.FreeEvent(e);
                }
            }
        }

        // Connects with a connect token (it lists the address where NetLib.Server's netcode layer
        // listens, behind the server's UDP port), reads the actor number the server sends first
        // (channel 1) and answers with the handshake of one player in the given version.
        int Join(string version)
        {
            string[] addresses = { "127.0.0.1:40000" };
            client.Connect(server.address, Token.Generate(addresses, addresses, Constants.CONNECT_TOKEN_EXPIRY, Constants.CONNECT_TOKEN_TIMEOUT,
                1, Constants.PROTOCOL_ID, 0, Constants.NetCodeInsecurePrivateKey, false));
            int actorNr = -1;
            Run(() => actorNr != -1, (channel, data) => { if (channel == NetChannel.Reliable) new BitStreamReader(data).SerializeInt(ref actorNr, 32); });
            Assert.True(actorNr > Game.ServerActorNr);

            var handshake = new ConnectionHandshake();
            handshake.nickname.stringValue = "tester";
            handshake.version.stringValue = version;
            var player = new ConnectionHandshake.Player();
            player.playerId.stringValue = "tester-0";
            player.playerSessionId.stringValue = "";
            handshake.players.Add(player);
            var writer = new BitStreamWriter(new MemoryStream());
            Assert.True(handshake.Serialize(writer));
            byte[] bytes = writer.GetFullStream();
            client.SendMessage(NetChannel.Reliable, bytes, bytes.Length * 8);
            return actorNr;
        }

        [Fact]
        public void ClientOfTheServersVersionGetsItsActorAndThenSnapshotsWithItsPlayerOnATeam()
        {
            var platform = new DotNetGamePlatform { dataDir = DataDir() };
            int actorNr = Join(global::GameLogic.Utility.Version.GetVersion(platform));
            byte[] snapshot = null;
            Run(() => snapshot != null, (channel, data) => { if (channel == NetChannel.Unreliable) snapshot = data; });
            Assert.NotNull(snapshot);

            var game = new Game(log, platform, new PassthroughStringSanitizer(), true);
            new GameStateSerializer().ReceiveSnapshot(new BitStreamReader(snapshot), game, new GameHistory(10), actorNr, game.gameState, snapshot.Length, false);
            Assert.Contains(game.gameState.GetPlayer(actorNr, 0).team, new[] { Team.Color.Blue, Team.Color.Red });
        }

        [Fact]
        public void ClientOfAnotherVersionIsRefusedWithInvalidClientVersion()
        {
            Join("0.0.0-other");
            byte[] error = null, snapshot = null;
            Run(() => error != null, (channel, data) => { if (channel == NetChannel.Error) error = data; else if (channel == NetChannel.Unreliable) snapshot = data; });
            Assert.Equal((byte)NetChannelError.InvalidClientVersion, error[0]);
            Assert.Null(snapshot);
        }
    }
}
