using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;
using GameLogic;
using GameLogic.ServerCommands;
using GameLogic.Utility;
using GameLogic.WebService.Model;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Tests.GameLogic;
using Xunit;
using MatchType = GameLogic.MatchType;

namespace Tests.Client
{
    /// <summary>
    /// The client plays over NetLib: local play against the game server on a thread over loopback,
    /// joining a game server started apart on a free UDP port of 5600-5610, and matchmaking through
    /// the web service stand-in. The main menu (UIManager, whose screens are prefabs that do not
    /// ship) is not up, so the tests hand MatchFinder what the menu's items and screens hand it.
    /// The servers run on the wall clock, so the client is stepped at its pace.
    /// </summary>
    [Collection("Working directory")]
    public class NetworkPlayTests : IDisposable
    {
        readonly GameManager gameManager = ClientRun.Started();
        readonly MatchFinder matchFinder;
        readonly string baseUrl = AWS.baseUrl;
        TestGameServer gameServer;
        WebApplication webService;

        public NetworkPlayTests()
        {
            gameManager.Reset();
            // A sign-in that fails (the services are not reachable) leaves a placeholder account.
            gameManager.platformClient.CreatePlaceholderAccount();
            // As the main menu's UIManager.Initialize sets up its match finder, and OnJoinedRoomSuccess.
            matchFinder = new GameObject("MatchFinder").AddComponent<MatchFinder>();
            matchFinder.Initialize(gameManager);
            matchFinder.OnJoinedRoomSuccess += gameManager.StartNetworkMatch;
        }

        public void Dispose()
        {
            gameManager.Reset();
            UnityEngine.Object.Destroy(matchFinder.gameObject);
            ClientRun.Steps(1);
            AWS.baseUrl = baseUrl;
            webService?.StopAsync().Wait();
            gameServer?.Dispose();
        }

        // Steps the client at the wall clock's pace until done() or the seconds are up.
        static void Run(Func<bool> done, float seconds)
        {
            var clock = Stopwatch.StartNew();
            for (int frame = 0; !done() && clock.Elapsed.TotalSeconds < seconds; frame++)
            {
                EngineLoop.Step(ClientRun.FrameTime);
                int wait = (int)((frame + 1) * ClientRun.FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
        }

        // A game server as its start sets it up, on the first free port of 5600-5610; its address.
        string StartGameServer()
        {
            gameServer = new TestGameServer(Application.dataPath);
            return gameServer.address;
        }

        // The web service stand-in on a free port, handing out the game server's address.
        void StartWebService(string gameServerAddress)
        {
            webService = global::WebService.Program.Create(new[] { "--urls", "http://127.0.0.1:0", "--gameServer", gameServerAddress });
            webService.StartAsync().Wait();
            AWS.baseUrl = webService.Urls.First();
        }

        GameState Shown => gameManager.currentClient?.gameLogic.gameState;

        bool InMatch => Shown?.gameMode == GameState.GameMode.Match && MatchManager.Instance?.matchGameMode is MatchGameMode;

        void Send(CustomMatchLobbyControl command) => gameManager.currentClient.SendCommand(command.Pack());

        [Fact]
        public void LocalPlayRunsTheGameServerOnAThreadOverLoopbackAndItsLobbyStartsAMatchWithBots()
        {
            // As StartLocalServerMatch does; the menu's local play screen connects after its outro.
            gameManager.StartLocalServer("127.0.0.1", "127.0.0.1", MatchType.Local);
            Run(() => false, 0.5f);
            matchFinder.DirectConnectToServer("127.0.0.1", 5000, true);
            Run(() => Shown?.gameMode == GameState.GameMode.CustomMatchLobby, 10);
            Assert.Equal(GameState.GameMode.CustomMatchLobby, Shown?.gameMode);

            // The lobby screen's buttons: fill with bots, the player to the blue team and ready, remove the
            // red Queen bot (entry 1, emptied ahead of the other bots), start. Each lobby update is a new state.
            Send(new CustomMatchLobbyControlFillWithBots());
            Send(new CustomMatchLobbyControlMovePlayer { team = Team.Blue, slotIndex = -3 });
            Send(new CustomMatchLobbyControlSetReady { ready = true });
            Func<CustomMatchLobbyState> lobby = () => gameManager.currentClient.gameLogic.customMatchLobbyState;
            var ready = Stopwatch.StartNew();
            Run(() => lobby().players.Count(p => p.IsReady) == 8, 10);
            Assert.True(ready.Elapsed.TotalSeconds < 5);
            Send(new CustomMatchLobbyControlRemovePlayer { playerIndex = 1 });
            Run(() => lobby().players[1].state == CustomMatchLobbyState.Player.State.Empty, 5);
            Send(CustomMatchLobbyControl.Create(CustomMatchLobbyControl.Type.StartSkinSelect));
            Run(() => InMatch, 60);

            Assert.True(InMatch);
            Assert.False(gameManager.isLocalMatch);
            Assert.Equal(MatchType.Local, Shown.matchType);
            Assert.Equal(7, Shown.NumberOfPlayers());
            Assert.Equal(3, Shown.NumberOfAIPlayersOnTeam(Team.Red));
            Assert.Equal(Team.Blue, Shown.GetPlayer(gameManager.currentClient.actorNr, 0).team);
        }

        [Fact]
        public void TheConsolesJoinServerTakesAnAddressAndJoinsAGameServerStartedApartWithAConnectToken()
        {
            string[] address = StartGameServer().Split(':');

            // As the developer console's JoinServer hands it on through the menu.
            matchFinder.DirectConnectToServer(address[0], ushort.Parse(address[1]), false);
            Run(() => InMatch, 30);

            Assert.True(InMatch);
            Assert.Equal(MatchType.Unranked, Shown.matchType);
            Assert.Equal(8, Shown.NumberOfPlayers());
            Assert.Contains(Shown.GetPlayer(gameManager.currentClient.actorNr, 0).team, new[] { Team.Blue, Team.Red });
        }

        [Fact]
        public void AMatchmakingTicketGoesFromSearchingToFoundAndConnectsToItsGameServer()
        {
            StartWebService(StartGameServer());
            var states = new List<MatchmakerClient.State>();
            matchFinder.OnStateUpdate += states.Add;
            bool joined = false;
            matchFinder.OnJoinedRoomSuccess += () => joined = true;

            matchFinder.StartMatchmaking(MatchType.Unranked);
            Run(() => joined, 20);

            Assert.True(joined);
            Assert.Equal(new[] { MatchmakerClient.State.Searching, MatchmakerClient.State.Placing, MatchmakerClient.State.Found }, states.Distinct());
            Assert.True(gameManager.remoteNetworkManager.connected);
            Assert.Same(gameManager.remoteNetworkManager, gameManager.currentClient.networkManager);
        }

        [Fact]
        public void ACancelledTicketIsWithdrawnAndNeverConnects()
        {
            StartWebService("127.0.0.1:5600");
            var states = new List<MatchmakerClient.State>();
            matchFinder.OnStateUpdate += states.Add;
            MatchmakerClient.Error? failed = null;
            matchFinder.OnJoinedRoomFailure += e => failed = e;

            matchFinder.StartMatchmaking(MatchType.Unranked);
            // The ticket is made once Searching is told a second time.
            Run(() => states.Count == 2, 5);
            matchFinder.Cancel();
            Run(() => false, 3 * MatchmakerClient.PollIntervalSeconds);

            Assert.Equal(new[] { MatchmakerClient.State.Searching, MatchmakerClient.State.Searching }, states);
            Assert.Null(failed);
            Assert.Null(gameManager.currentClient);
            // The service no longer counts the cancelled ticket: a new one is its only current ticket.
            StartMatchmaking.Response response = null;
            var coroutine = MatchmakerClient.Post<StartMatchmaking.Response>("/startMatchmaking", new StartMatchmaking.Request { matchType = MatchType.Unranked, players = new() }, r => response = r, e => { });
            matchFinder.StartCoroutine(coroutine);
            Run(() => response != null, 5);
            Assert.Equal(1, response.currentTickets);
        }
    }
}
