using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using GameLogic;
using GameLogic.WebService.Model;
using Microsoft.AspNetCore.Builder;
using NetLib;
using Newtonsoft.Json;
using Xunit;
using Connection = GameLogic.WebService.Model.Connection;
using Player = GameLogic.WebService.Model.Player;
using Token = NetCode.IO.Token;

namespace Tests.WebService
{
    using Client = global::NetLib.Client;

    /// <summary>
    /// The web service stand-in (stubs/WebService) on a free port of 127.0.0.1, reached through
    /// AWS.CreateUrl with the JSON the client's MatchmakerClient sends. It hands out a game server
    /// on UDP port 5000, where the first test starts a NetLib server.
    /// </summary>
    [Collection("NetLib UDP port 5000")]
    public class MatchmakingTests : IDisposable
    {
        readonly WebApplication app = global::WebService.Program.Create(new[] { "--urls", "http://127.0.0.1:0", "--gameServer", "127.0.0.1:5000" });
        readonly HttpClient http = new HttpClient();
        /// <summary>
        /// AWS.baseUrl is static, so its previous value is kept for Dispose to restore.
        /// </summary>
        readonly string baseUrl = AWS.baseUrl;
        /// <summary>
        /// A single player "abc-0", sent with the start and connection-info requests. Its id comes
        /// back in the connection's player list.
        /// </summary>
        readonly List<Player> players = new() { new Player("abc-0", "", PreferredRole.Either, true, new List<LatencyInfo>()) };

        public MatchmakingTests()
        {
            // Waited on so that app.Urls holds the bound address, with the real port in place of
            // 0.
            app.StartAsync().Wait();
            AWS.baseUrl = app.Urls.First();
        }

        public void Dispose()
        {
            // Restored before the app stops.
            AWS.baseUrl = baseUrl;
            http.Dispose();
            app.StopAsync().Wait();
        }

        // The answer, or null where the service refuses.
        T Post<T>(string path, object body) where T : class
        {
            var reply = http.PostAsync(AWS.CreateUrl(Env.Prod, path), new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            // Any non-2xx status gives null. The cancelled-ticket test relies on this for its
            // connection-info check.
            return reply.IsSuccessStatusCode ? JsonConvert.DeserializeObject<T>(reply.Content.ReadAsStringAsync().Result) : null;
        }

        /// <summary>
        /// ticketId is read straight off the reply, so a refused start throws here and does not
        /// return null.
        /// </summary>
        string StartTicket() => Post<StartMatchmaking.Response>("/startMatchmaking", new StartMatchmaking.Request { players = players, matchType = MatchType.Unranked }).ticketId;

        string Status(string ticketId) => Post<MatchmakingStatus.Response>("/matchmakingStatus", new MatchmakingStatus.Request { ticketId = ticketId, matchType = MatchType.Unranked }).status;

        GetMatchConnectionInfo.Response ConnectionInfo(string ticketId) =>
            Post<GetMatchConnectionInfo.Response>("/getMatchConnectionInfo", new GetMatchConnectionInfo.Request { players = players, ticketId = ticketId, matchType = MatchType.Unranked });

        [Fact]
        public void ATicketIsFoundWhilePolledAndItsConnectTokenJoinsTheGameServer()
        {
            string ticketId = StartTicket();
            // Before any status poll, the reply exists but carries no connection.
            Assert.Null(ConnectionInfo(ticketId).connection);
            // Two polls in a row must report PLACING and then COMPLETED.
            Assert.Equal(new[] { "PLACING", "COMPLETED" }, new[] { Status(ticketId), Status(ticketId) });
            Connection connection = ConnectionInfo(ticketId).connection;
            Assert.Equal(("127.0.0.1", (ushort)5000, "abc-0"), (connection.ipAddress, connection.port, connection.players.Single().playerId));

            Library.Init(null, "", "");
            var config = Constants.GetServerConfig();
            // The server binds the handed-out address and port with the same key used for tokens,
            // so the token from the app must verify.
            var server = new Server(config, connection.ipAddress, connection.port, "0.0.0.0", Constants.PROTOCOL_ID, Constants.NetCodeInsecurePrivateKey, 0.0);
            var client = new Client(config, "0.0.0.0", Constants.PROTOCOL_ID, 0.0);
            try
            {
                server.Start(false);
                // The token arrives as base64 in JSON and is rebuilt from its bytes.
                client.Connect(connection.ipAddress + ":" + connection.port, new Token(Convert.FromBase64String(connection.token)));
                // Up to 30 simulated seconds in 0.1 s steps. Events are freed unread, since only
                // the connected state is checked.
                for (double time = 0.1; time < 30 && !(client.isConnected && server.IsClientConnected(0)); time += 0.1)
                {
                    server.Service(time);
                    client.Service(time);
                    while (server.GetEvent(out NetworkEvent e)) server.FreeEvent(e);
                    while (client.GetEvent(out NetworkEvent e)) client.FreeEvent(e);
                }
                Assert.True(client.isConnected && server.IsClientConnected(0));
            }
            finally
            {
                // Cleanup sits in finally so port 5000 is released even when an assertion fails.
                client.Destroy();
                server.Stop();
            }
        }

        [Fact]
        public void ACancelledTicketReportsCancelledAndGetsNoConnection()
        {
            string ticketId = StartTicket();
            // Here status is an HttpStatusCode carried in the reply body.
            Assert.Equal(System.Net.HttpStatusCode.OK, Post<CancelMatchmaking.Response>("/cancelMatchmaking", new CancelMatchmaking.Request { ticketId = ticketId }).status);
            Assert.Equal("CANCELLED", Status(ticketId));
            // The whole reply is null, meaning the app refuses. The pending ticket earlier got a
            // non-null reply with a null connection.
            Assert.Null(ConnectionInfo(ticketId));
        }

        // Blue, one user with four local players, wins; of Red's two users with two players each,
        // x drops and y stays. Red lost more players to drops than Blue, so y's loss is a tie.
        [Fact]
        public void TheStatsReporterCountsEachUsersPlayersSoAStayingLoserTies()
        {
            var tracker = new global::GameLogic.Stats.Tracker { matchType = MatchType.Ranked };
            tracker.gameWinners.Add(Team.Blue);
            foreach (var (user, team, count) in new[] { ("w", Team.Blue, 4), ("x", Team.Red, 2), ("y", Team.Red, 2) })
                for (int i = 0; i < count; i++)
                    tracker.playerMatchStats.Add(new global::GameLogic.Stats.PlayerMatchStats { playerId = user + "-" + i, team = team, dropped = user == "x" });
            // Only webserviceUrl is set. This server is never started, and its event queue just
            // collects what the updater posts.
            var gameServer = new GameServer { webserviceUrl = AWS.baseUrl };
            // The private queue is read by reflection to get the updater's response.
            var events = (System.Collections.Generic.Queue<GameServer.ServerEvent>)typeof(GameServer).GetField("serverEventQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gameServer);

            new PlayerStatsUpdater().UpdateStats(gameServer, tracker);
            // Waits up to 5 s (500 × 10 ms) for the first queued event.
            for (int i = 0; i < 500 && events.Count == 0; i++) Thread.Sleep(10);

            var response = (UpdatePlayerStats.Response)events.Single(e => e.type == GameServer.ServerEvent.Type.UpdatePlayerStats).data;
            global::GameLogic.Profile y = response.profiles.Single(p => p.playerId == "y"), x = response.profiles.Single(p => p.playerId == "x");
            // y's rating matches its original profile and no win or loss is added, which is the
            // tie.
            Assert.Equal(response.originalProfiles.Single(p => p.playerId == "y").rankedRankingData.rating, y.rankedRankingData.rating);
            Assert.Equal((0, 0), (y.rankedRecord.win, y.rankedRecord.loss));
            // x, who dropped, gets the loss.
            Assert.Equal(1, x.rankedRecord.loss);
        }
    }
}
