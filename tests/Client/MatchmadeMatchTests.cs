using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;
using GameLogic;
using GameLogic.Stats;
using GameLogic.WebService.Model;
using Microsoft.AspNetCore.Builder;
using NetCode.IO;
using Tests.GameLogic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using MatchType = GameLogic.MatchType;
using Player = GameLogic.WebService.Model.Player;
using Constants = global::NetLib.Constants;
using NetChannelError = global::NetLib.NetChannelError;

namespace Tests.Client
{
    /// <summary>
    /// A ranked match as the hosting service runs it: the game server registers with the web
    /// service stand-in, which places two clients' tickets on it as one game session. This client
    /// matchmakes through MatchFinder with a party of four local players; the second client is a
    /// party of four on one user, matchmaking through its own MatchmakerClient and connecting its
    /// own RemoteNetworkManager (the engine stand-in holds one GameManager).
    /// </summary>
    [Collection("Working directory")]
    public class MatchmadeMatchTests : IDisposable
    {
        readonly GameManager gameManager = ClientRun.Started();
        MatchFinder matchFinder;
        readonly string baseUrl = AWS.baseUrl;
        readonly WebApplication webService = global::WebService.Program.Create(new[] { "--urls", "http://127.0.0.1:0" });
        readonly TestGameServer gameServer;
        readonly RemoteNetworkManager second = new RemoteNetworkManager(), stranger = new RemoteNetworkManager();
        // The second client's party.
        readonly List<Player> players = Enumerable.Range(0, 4).Select(i => new Player("other-" + i, "", PreferredRole.Either, i == 0, new List<LatencyInfo>())).ToList();

        public MatchmadeMatchTests()
        {
            gameManager.Reset();
            gameManager.platformClient.CreatePlaceholderAccount();
            MainMenu();
            webService.StartAsync().Wait();
            AWS.baseUrl = webService.Urls.First();
            gameServer = new TestGameServer(Application.dataPath, null, AWS.baseUrl);
        }

        public void Dispose()
        {
            gameManager.Reset();
            gameManager.partyManager.GetActiveParty().partyMembers.RemoveAll(m => m.inputId > 0);
            UnityEngine.Object.Destroy(matchFinder.gameObject);
            ClientRun.Steps(1);
            second.Shutdown();
            stranger.Shutdown();
            AWS.baseUrl = baseUrl;
            webService.StopAsync().Wait();
            gameServer.Dispose();
        }

        // The main menu's match finder, set up as UIManager.Initialize does.
        void MainMenu()
        {
            matchFinder = new GameObject("MatchFinder").AddComponent<MatchFinder>();
            matchFinder.Initialize(gameManager);
            matchFinder.OnJoinedRoomSuccess += gameManager.StartNetworkMatch;
        }

        // Steps this client and the test's network managers at the wall clock's pace until done()
        // or the seconds are up.
        void Run(Func<bool> done, float seconds)
        {
            var clock = Stopwatch.StartNew();
            for (int frame = 0; !done() && clock.Elapsed.TotalSeconds < seconds; frame++)
            {
                EngineLoop.Step(ClientRun.FrameTime);
                second.AdvanceTime(ClientRun.FrameTime);
                stranger.AdvanceTime(ClientRun.FrameTime);
                int wait = (int)((frame + 1) * ClientRun.FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
        }

        T Post<T>(string path, object request) where T : class
        {
            T response = null;
            gameManager.StartCoroutine(MatchmakerClient.Post<T>(path, request, r => response = r, e => { }));
            Run(() => response != null, 5);
            return response;
        }

        GameState Shown => gameManager.currentClient?.gameLogic.gameState;

        // This client's party of four and the second client's matchmake Ranked
        // and are placed as one game session; the second client's connection.
        Connection MatchmakeTwoParties()
        {
            string me = gameManager.platformClient.GetAccount().playerId;
            // Three more controllers join this client's party.
            gameManager.partyManager.GetActiveParty().AddPartyMembers(me, "me", new List<int> { 1, 2, 3 }, PreferredRole.Either);
            var matchmaker = new MatchmakerClient();
            Connection connection = null;

            matchFinder.StartMatchmaking(MatchType.Ranked);
            matchFinder.StartCoroutine(matchmaker.FindMatch(players, MatchType.Ranked, null, ticket => { },
                ticket => matchFinder.StartCoroutine(matchmaker.GetConnection(players, ticket, MatchType.Ranked, c => connection = c, e => { })), e => { }));
            Run(() => connection != null, 20);
            return connection;
        }

        [Fact]
        public void TwoPartiesArePlacedInOneRankedMatchWhoseLeaverIsTimedOutWhoseResultsAreRatedAndWhoseRecordingIsSpectated()
        {
            string me = gameManager.platformClient.GetAccount().playerId;
            Connection connection = MatchmakeTwoParties();

            // A player session that the game session does not hold is refused.
            var address = new[] { connection.ipAddress + ":" + connection.port };
            string token = Token.Generate(address, new[] { "127.0.0.1:40000" }, Constants.CONNECT_TOKEN_EXPIRY, Constants.CONNECT_TOKEN_TIMEOUT,
                7, Constants.PROTOCOL_ID, 0, Constants.NetCodeInsecurePrivateKey, false).TokenString;
            stranger.SetNickname("stranger");
            stranger.OnConnectedToServer += () => { };
            stranger.ConnectToServer(new Connection { token = token, ipAddress = connection.ipAddress, port = connection.port, players = { new Player("other-0", "not-a-session", PreferredRole.Either, true, null) } }, false);
            Run(() => stranger.PeekLastError() != NetChannelError.None, 10);
            Assert.Equal(NetChannelError.General, stranger.PeekLastError());

            // With the second client the reserved teams fill and the match starts; it then leaves
            // for good.
            second.SetNickname("other");
            second.OnConnectedToServer += () => { };
            second.ConnectToServer(connection, false);
            Run(() => Shown?.gameMode == GameState.GameMode.SkinSelection, 30);
            Assert.Equal(GameState.GameMode.SkinSelection, Shown?.gameMode);
            Assert.Equal(MatchType.Ranked, Shown.matchType);
            // Each party has a team of its own.
            Assert.Single(Enumerable.Range(0, 4).Select(i => Shown.GetPlayer(gameManager.currentClient.actorNr, i).team).Distinct());
            Assert.Equal((4, 4), (Shown.NumberOfPlayersOnTeam(Team.Blue), Shown.NumberOfPlayersOnTeam(Team.Red)));
            second.Disconnect();

            // Once its reconnect time is up, its team has abandoned the match: this client's team
            // wins, and the post-match stats carry the profiles the web service rated.
            Tracker stats = null;
            Run(() => (stats = gameManager.currentClient?.clientState.postMatchStats ?? stats) != null, 150);
            Assert.Equal(GameState.GameMode.PostMatch, Shown.gameMode);
            global::GameLogic.Profile winner = stats.profiles.Single(p => p.playerId == me), leaver = stats.profiles.Single(p => p.playerId == "other");
            Assert.True(winner.rankedRankingData.rating > 1500);
            Assert.True(leaver.rankedRankingData.rating < 1500);
            Assert.Equal((1, 0, 0, 1), (winner.rankedRecord.win, winner.rankedRecord.loss, leaver.rankedRecord.win, leaver.rankedRecord.loss));

            // The leaver was put in a time-out, and its next ticket is refused.
            var refused = Post<StartMatchmaking.Response>("/startMatchmaking", new StartMatchmaking.Request { players = players, matchType = MatchType.Ranked });
            Assert.Equal(StartMatchmaking.Status.InTimeout, refused.status);
            Assert.Equal("other", refused.profilesInTimeout.Single().playerId);

            // The match was recorded. As the Spectate screen does: SpectateManager fetches it from
            // /spectateRandom and reads its description, it plays back, and at its end the next is asked for.
            gameManager.SpectateRandom();
            SpectateManager.SpectateRandomMatch();
            Run(() => SpectateManager.recordingData != null, 10);
            var recording = SpectateManager.recordingData;
            Assert.Equal(stats.mapPool[0], recording.firstMapId);
            Assert.Equal(8, recording.playerData.Length);
            var mine = recording.playerData.First(p => p.playerID == me);
            Assert.Equal((winner.rankedRankingData.roundedRating.ToString(), stats.playerMatchStats.First(p => p.externalPlayerId == me).team == Team.Blue ? "Blue" : "Red"), (mine.rankedRating, mine.team));
            SpectateManager.StartPlayback(recording.stream);
            int shownPlayers = 0, shownLevel = 0;
            for (int frame = 0; frame < 60 * 600 && SpectateManager.recordingData == recording; frame++)
            {
                EngineLoop.Step(ClientRun.FrameTime);
                shownPlayers = Math.Max(shownPlayers, Shown?.NumberOfPlayers() ?? 0);
                shownLevel = Shown?.levelId == recording.firstMapId ? recording.firstMapId : shownLevel;
            }
            // The leaver's players had gone before the first game, where the recording begins.
            Assert.Equal((4, recording.firstMapId), (shownPlayers, shownLevel));
            // Its end: the next is being fetched.
            Assert.Null(SpectateManager.recordingData);
            Assert.False(gameManager.isPlayingSpectateRecording);
        }

        [Fact]
        public void ARankedPlayerWhoDropsGetsItsGameBackFromTheReconnectCheckAndRejoins()
        {
            second.SetNickname("other");
            second.OnConnectedToServer += () => { };
            second.ConnectToServer(MatchmakeTwoParties(), false);
            Run(() => Shown?.gameMode == GameState.GameMode.Match, 120);
            Team.Color team = Shown.GetPlayer(gameManager.currentClient.actorNr, 0).team;

            // Dropped: the reconnect check, as the reconnect alert makes it for a signed-in player, finds
            // the game and joins it. The service knows the caller by the signed-in player's id, which the
            // sign-in stand-in never gives.
            typeof(GameSparksBasePlatformClient).GetField("gameSparksPlayerId", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(gameManager.platformClient, gameManager.platformClient.GetAccount().playerId);
            gameManager.remoteNetworkManager.Disconnect();
            Run(() => SceneManager.GetActiveScene().name == GameManager.SceneNameMainMenu && !gameManager.loadingScene, 10);
            MainMenu();
            string found = null;
            matchFinder.StartCoroutine(matchFinder.CheckForRankedReconnect(c => { found = "available"; matchFinder.ConnectToServer(c); },
                () => found = "unavailable", () => found = "error"));
            Run(() => found != null, 5);
            Assert.Equal("available", found);
            Run(() => gameManager.remoteNetworkManager.connected && Shown?.GetPlayer(gameManager.currentClient.actorNr, 3) != null, 20);

            Assert.Equal(MatchType.Ranked, Shown.matchType);
            Assert.Equal(GameState.GameMode.Match, Shown.gameMode);
            Assert.Equal(team, Shown.GetPlayer(gameManager.currentClient.actorNr, 3).team);
            Assert.Equal(4, Shown.NumberOfPlayersOnTeam(team));
        }
    }
}
