/*
 * Runs a console self-test suite for the game's team setup, queen assignment, AI backfill and
 * priority queue code. Each local test builds a fresh Game, fills it with reserved players through
 * the nested ReservedPlayerTest helper, calls one team or queen operation, and asserts on the
 * result with Check. Run sets the shared platform data directory and the static game logger first,
 * then calls the tests in a fixed order, and passes this instance to WorldTests and
 * ServerCommandSerializerTests so their assertions go through the same Check. Check counts every
 * assertion in shared counters and ends the process with exit code 1 at the first failure. The
 * helper needs StartActor before each AddReservedPlayer and End after the last player.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.IO;
using GameLogic;
using GameLogic.Interfaces;
using GameLogic.WebService.Model;
using GameLogic.AI;
using GameLogic.Utility;

namespace GameLogic.Tests {
    public class TestSuite {
        /// <summary>
        /// Assertion tallies that Check keeps and PrintReport prints. Because a failed check exits
        /// the process at once, a printed report shows at most one failure.
        /// </summary>
        int testsTotal;
        int testsSucceeded;
        int testsFailed;
        /// <summary>
        /// One logger shared by every Game the tests build; Run also installs it as the static Game
        /// logger.
        /// </summary>
        Logger log = new Logger();
        const bool ExitOnFail = true;
        /// <summary>
        /// Handed to every Game constructor in this suite.
        /// </summary>
        IStringSanitizer stringSanitizer = new PassthroughStringSanitizer ();

        public TestSuite () {
        }

        /// <summary>
        /// Both assignments come before any test builds a Game, so every test sees the same data
        /// directory and logger. The order of tests matters for TestBackfillWithAI, which changes
        /// static game configuration that stays set for everything run after it.
        /// </summary>
        public void Run() {
            DotNetGamePlatform.Instance.dataDir = "Assets";
            Game.staticLogger = log;

            TestTeamsWithEitherRolesGetQueen();
            TestTeamsWithQueenRolesGetQueen();
            TestHighestSkilledQueenPlayerAssignedQueenInRanked();
            TestHighestSkilledPlayerEitherAssignedQueenInRanked();
            TestCanEvenTeams();
            TestMakeTeamsEven();
            TestShuffleTeams();
            TestBackfillWithAI();
            TestPriorityQueue();

            // These suites receive this instance and assert through Check, so their results add to
            // the same counters and a failure there also exits the process.
            WorldTests.Run(this);

            ServerCommandSerializerTests.Run(this);

            // Reached only when no check failed, so this report always shows zero failures.
            PrintReport();
        }

        /// <summary>
        /// Four Either players per team, none in a party, already split four against four.
        /// AssignQueens must pick exactly one queen per team without moving anyone, so the teams
        /// stay even.
        /// </summary>
        void TestTeamsWithEitherRolesGetQueen() {

            var game = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner = new ReservedPlayerTest();

            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.End(game);

            game.AssignQueens();

            Check(game.gameState.EachTeamHasOneQueen(), "Each team has one queen");
            Check(game.TeamsAreEven(), "Teams are even");
        }

        /// <summary>
        /// One player per team prefers Queen and the rest prefer Either. With one player per actor
        /// and actor numbers counting up from 1, the blue queen candidate gets player id "3-0" and
        /// the red one "6-0"; AssignQueens must pick exactly those two.
        /// </summary>
        void TestTeamsWithQueenRolesGetQueen() {

            var game = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner = new ReservedPlayerTest();

            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            var blueTeamQueenPlayer = runner.AddReservedPlayer(false, PreferredRole.Queen);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            var goldTeamQueenPlayer = runner.AddReservedPlayer(false, PreferredRole.Queen);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.End(game);

            game.AssignQueens();

            Check(game.gameState.EachTeamHasOneQueen(), "Each team has one queen");
            Check(game.gameState.GetPlayerByPlayerId(blueTeamQueenPlayer.playerId).IsQueen, "Expected queen not queen!");
            Check(game.gameState.GetPlayerByPlayerId(goldTeamQueenPlayer.playerId).IsQueen, "Expected queen not queen!");
        }

        /// <summary>
        /// Every player prefers Queen, with skills 1, 3, 2, 0 on blue and 0, 2, 3, 1 on red. In a
        /// ranked match the expected queens are the skill-3 players, actor 2 ("2-0") on blue and
        /// actor 7 ("7-0") on red.
        /// </summary>
        void TestHighestSkilledQueenPlayerAssignedQueenInRanked() {

            var game = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            // Ranked matches assign the queen based on skill
            game.SetMatchType(MatchType.Ranked);

            var runner = new ReservedPlayerTest();

            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Queen, 1);
            runner.StartActor(game, Team.Color.Blue);
            var blueTeamQueenPlayer = runner.AddReservedPlayer(false, PreferredRole.Queen, 3);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Queen, 2);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Queen, 0);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Queen, 0);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Queen, 2);
            runner.StartActor(game, Team.Color.Red);
            var goldTeamQueenPlayer = runner.AddReservedPlayer(false, PreferredRole.Queen, 3);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Queen, 1);
            runner.End(game);

            game.AssignQueens();

            Check(game.gameState.EachTeamHasOneQueen(), "Each team has one queen");
            Check(game.gameState.GetPlayerByPlayerId(blueTeamQueenPlayer.playerId).IsQueen, "Expected queen not queen!");
            Check(game.gameState.GetPlayerByPlayerId(goldTeamQueenPlayer.playerId).IsQueen, "Expected queen not queen!");
        }

        /// <summary>
        /// Same skill layout as the previous test, but every player prefers Either, so the skill-3
        /// players ("2-0" and "7-0") must become queen even though none asked for the role.
        /// </summary>
        void TestHighestSkilledPlayerEitherAssignedQueenInRanked() {

            var game = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            // Ranked matches assign the queen based on skill
            game.SetMatchType(MatchType.Ranked);

            var runner = new ReservedPlayerTest();

            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either, 1);
            runner.StartActor(game, Team.Color.Blue);
            var blueTeamQueenPlayer = runner.AddReservedPlayer(false, PreferredRole.Either, 3);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either, 2);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either, 0);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either, 0);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either, 2);
            runner.StartActor(game, Team.Color.Red);
            var goldTeamQueenPlayer = runner.AddReservedPlayer(false, PreferredRole.Either, 3);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either, 1);
            runner.End(game);

            game.AssignQueens();

            Check(game.gameState.EachTeamHasOneQueen(), "Each team has one queen");
            Check(game.gameState.GetPlayerByPlayerId(blueTeamQueenPlayer.playerId).IsQueen, "Expected queen not queen!");
            Check(game.gameState.GetPlayerByPlayerId(goldTeamQueenPlayer.playerId).IsQueen, "Expected queen not queen!");
        }

        /// <summary>
        /// Seven scenarios for MakeTeamsEven. Each must end with even teams and one queen per team.
        /// The first has four blue against two red, with the only Queen preference on the larger
        /// blue side, so moving players must not leave red without a queen.
        /// </summary>
        void TestMakeTeamsEven() {
            var game = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner = new ReservedPlayerTest();

            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Queen);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.End(game);

            game.MakeTeamsEven();

            Check(game.TeamsAreEven(), "Teams are even");
            Check(game.gameState.EachTeamHasOneQueen(), "Each team has one queen");

            // Four against two again, but nobody prefers Queen, so queens must still come out of
            // Either players.
            var game2 = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner2 = new ReservedPlayerTest();

            runner2.StartActor(game2, Team.Color.Blue);
            runner2.AddReservedPlayer(false, PreferredRole.Either);
            runner2.StartActor(game2, Team.Color.Blue);
            runner2.AddReservedPlayer(false, PreferredRole.Either);
            runner2.StartActor(game2, Team.Color.Blue);
            runner2.AddReservedPlayer(false, PreferredRole.Either);
            runner2.StartActor(game2, Team.Color.Blue);
            runner2.AddReservedPlayer(false, PreferredRole.Either);
            runner2.StartActor(game2, Team.Color.Red);
            runner2.AddReservedPlayer(false, PreferredRole.Either);
            runner2.StartActor(game2, Team.Color.Red);
            runner2.AddReservedPlayer(false, PreferredRole.Either);
            runner2.End(game2);

            game2.MakeTeamsEven();

            Check(game2.TeamsAreEven(), "Teams are even");
            Check(game2.gameState.EachTeamHasOneQueen(), "Each team has one queen");

            // Mirror case: two blue against four red, with the only Queen preference on the larger
            // red side.
            var game3 = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner3 = new ReservedPlayerTest();

            runner3.StartActor(game3, Team.Color.Blue);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.StartActor(game3, Team.Color.Blue);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.StartActor(game3, Team.Color.Red);
            runner3.AddReservedPlayer(false, PreferredRole.Queen);
            runner3.StartActor(game3, Team.Color.Red);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.StartActor(game3, Team.Color.Red);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.StartActor(game3, Team.Color.Red);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.End(game3);

            game3.MakeTeamsEven();

            Check(game3.TeamsAreEven(), "Teams are even");
            Check(game3.gameState.EachTeamHasOneQueen(), "Each team has one queen");

            // Two against four with only Either players, checking that evening works in the
            // red-to-blue direction.
            var game4 = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner4 = new ReservedPlayerTest();

            runner4.StartActor(game4, Team.Color.Blue);
            runner4.AddReservedPlayer(false, PreferredRole.Either);
            runner4.StartActor(game4, Team.Color.Blue);
            runner4.AddReservedPlayer(false, PreferredRole.Either);
            runner4.StartActor(game4, Team.Color.Red);
            runner4.AddReservedPlayer(false, PreferredRole.Either);
            runner4.StartActor(game4, Team.Color.Red);
            runner4.AddReservedPlayer(false, PreferredRole.Either);
            runner4.StartActor(game4, Team.Color.Red);
            runner4.AddReservedPlayer(false, PreferredRole.Either);
            runner4.StartActor(game4, Team.Color.Red);
            runner4.AddReservedPlayer(false, PreferredRole.Either);
            runner4.End(game4);

            game4.MakeTeamsEven();

            Check(game4.TeamsAreEven(), "Teams are even");
            Check(game4.gameState.EachTeamHasOneQueen(), "Each team has one queen");

            // Blue has a party of two (the Queen-preferring player and one Either player) plus two
            // solo players, against two red. Moving one player is enough for three against three,
            // and the party members must stay on blue, so only a solo blue player may move.
            var game5 = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner5 = new ReservedPlayerTest();

            runner5.StartActor(game5, Team.Color.Blue);
            var bluePartyQueen = runner5.AddReservedPlayer(true, PreferredRole.Queen);
            runner5.StartActor(game5, Team.Color.Blue);
            var blueParty2 = runner5.AddReservedPlayer(true, PreferredRole.Either);
            runner5.StartActor(game5, Team.Color.Blue);
            runner5.AddReservedPlayer(false, PreferredRole.Either);
            runner5.StartActor(game5, Team.Color.Blue);
            runner5.AddReservedPlayer(false, PreferredRole.Either);
            runner5.StartActor(game5, Team.Color.Red);
            runner5.AddReservedPlayer(false, PreferredRole.Queen);
            runner5.StartActor(game5, Team.Color.Red);
            runner5.AddReservedPlayer(false, PreferredRole.Either);
            runner5.End(game5);

            game5.MakeTeamsEven();

            Check(game5.TeamsAreEven(), "Teams are even");
            Check(game5.gameState.EachTeamHasOneQueen(), "Each team has one queen");
            // Looks the players up again in the game state, because the team that counts is the
            // one the game holds after MakeTeamsEven.
            Check(game5.gameState.GetPlayerByPlayerId(bluePartyQueen.playerId).team == Team.Color.Blue, "Party member does not change teams");
            Check(game5.gameState.GetPlayerByPlayerId(blueParty2.playerId).team == Team.Color.Blue, "Party member does not change teams");

            // Four against two with a Queen preference on each side, so evening has to keep both
            // preferred queens on different teams.
            var game6 = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner6 = new ReservedPlayerTest();

            runner6.StartActor(game6, Team.Color.Blue);
            runner6.AddReservedPlayer(false, PreferredRole.Queen);
            runner6.StartActor(game6, Team.Color.Blue);
            runner6.AddReservedPlayer(false, PreferredRole.Either);
            runner6.StartActor(game6, Team.Color.Blue);
            runner6.AddReservedPlayer(false, PreferredRole.Either);
            runner6.StartActor(game6, Team.Color.Blue);
            runner6.AddReservedPlayer(false, PreferredRole.Either);
            runner6.StartActor(game6, Team.Color.Red);
            runner6.AddReservedPlayer(false, PreferredRole.Queen);
            runner6.StartActor(game6, Team.Color.Red);
            runner6.AddReservedPlayer(false, PreferredRole.Either);
            runner6.End(game6);

            game6.MakeTeamsEven();

            Check(game6.TeamsAreEven(), "Teams have only one queen");
            Check(game6.gameState.EachTeamHasOneQueen(), "Each team has one queen");

            // Two blue players and no red players at all; evening must give one against one, and
            // each lone player must count as its team's queen.
            var game7 = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner7 = new ReservedPlayerTest();

            runner7.StartActor(game7, Team.Color.Blue);
            runner7.AddReservedPlayer(false, PreferredRole.Queen);
            runner7.StartActor(game7, Team.Color.Blue);
            runner7.AddReservedPlayer(false, PreferredRole.Either);
            runner7.End(game7);

            game7.MakeTeamsEven();

            Check(game7.TeamsAreEven(), "Teams are even");
            Check(game7.gameState.EachTeamHasOneQueen(), "Each team has one queen");
        }

        /// <summary>
        /// Asks CanEvenTeams only, without changing the teams. In the first game all four blue
        /// players are in a party and red has two, so no blue player can move and the answer must
        /// be false.
        /// </summary>
        void TestCanEvenTeams() {
            var game = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner = new ReservedPlayerTest();

            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(true, PreferredRole.Queen);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(true, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(true, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(true, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Queen);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.End(game);

            Check(!game.CanEvenTeams(), "Teams should not be able to be made even");

            // Three blue party members plus one solo blue player against two red. Moving the solo
            // player gives three against three, so the answer must be true.
            var game2 = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner2 = new ReservedPlayerTest();

            runner2.StartActor(game2, Team.Color.Blue);
            runner2.AddReservedPlayer(true, PreferredRole.Queen);
            runner2.StartActor(game2, Team.Color.Blue);
            runner2.AddReservedPlayer(true, PreferredRole.Either);
            runner2.StartActor(game2, Team.Color.Blue);
            runner2.AddReservedPlayer(true, PreferredRole.Either);
            runner2.StartActor(game2, Team.Color.Blue);
            runner2.AddReservedPlayer(false, PreferredRole.Either);
            runner2.StartActor(game2, Team.Color.Red);
            runner2.AddReservedPlayer(false, PreferredRole.Queen);
            runner2.StartActor(game2, Team.Color.Red);
            runner2.AddReservedPlayer(false, PreferredRole.Either);
            runner2.End(game2);

            Check(game2.CanEvenTeams(), "Teams should be able to be made even");

            // Already four against four, so the answer must be true without any move.
            var game3 = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner3 = new ReservedPlayerTest();

            runner3.StartActor(game3, Team.Color.Blue);
            runner3.AddReservedPlayer(false, PreferredRole.Queen);
            runner3.StartActor(game3, Team.Color.Blue);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.StartActor(game3, Team.Color.Blue);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.StartActor(game3, Team.Color.Blue);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.StartActor(game3, Team.Color.Red);
            runner3.AddReservedPlayer(false, PreferredRole.Queen);
            runner3.StartActor(game3, Team.Color.Red);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.StartActor(game3, Team.Color.Red);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.StartActor(game3, Team.Color.Red);
            runner3.AddReservedPlayer(false, PreferredRole.Either);
            runner3.End(game3);

            Check(game3.CanEvenTeams(), "Teams should be able to be made even");

            // Two blue and no red players, which must count as fixable by moving one player to
            // give one against one.
            var game4 = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner4 = new ReservedPlayerTest();

            runner4.StartActor(game4, Team.Color.Blue);
            runner4.AddReservedPlayer(false, PreferredRole.Queen);
            runner4.StartActor(game4, Team.Color.Blue);
            runner4.AddReservedPlayer(false, PreferredRole.Either);
            runner4.End(game4);

            Check(game4.CanEvenTeams(), "Teams should be able to be made even");
        }

        /// <summary>
        /// Calls ShuffleTeams 100 times on the same four-against-four game. After every shuffle the
        /// teams must be even with one queen each, queens must have EntitySkin.None and every other
        /// player some other skin.
        /// </summary>
        void TestShuffleTeams() {
            var game = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);

            var runner = new ReservedPlayerTest();

            runner.StartActor(game, Team.Color.Blue);
            var bluePartyQueen = runner.AddReservedPlayer(false, PreferredRole.Queen);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            var goldParty = runner.AddReservedPlayer(false, PreferredRole.Queen);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.End(game);

            // Despite their names these count the rounds where a team's queen differs from the
            // round before; each must end above zero, so the queen must change at least once in
            // 100 shuffles.
            int lastBlueTeamQueenChanged = 0;
            int lastGoldTeamQueenChanged = 0;
            // Starting references are the Queen-preferring players of each team, looked up in the
            // game state so they can be compared with GetQueenPlayerForTeam results.
            var blueQueenPlayer = game.gameState.GetPlayerByPlayerId(bluePartyQueen.playerId);
            var goldQueenPlayer = game.gameState.GetPlayerByPlayerId(goldParty.playerId);
            for (int i = 0; i < 100; ++i) {
                game.ShuffleTeams();
                Check(game.TeamsAreEven(), "Teams are even");
                Check(game.gameState.EachTeamHasOneQueen(), "Each team has one queen");

                var newBlueTeamQueenPlayer = game.gameState.GetQueenPlayerForTeam(Team.Color.Blue);
                var newGoldTeamQueenPlayer = game.gameState.GetQueenPlayerForTeam(Team.Color.Red);

                if (newBlueTeamQueenPlayer != blueQueenPlayer) {
                    ++lastBlueTeamQueenChanged;
                }
                if (newGoldTeamQueenPlayer != goldQueenPlayer) {
                    ++lastGoldTeamQueenChanged;
                }

                // Walks the first playerCount entries of the players array, so only players the
                // game currently counts are checked.
                for (int j = 0; j < game.gameState.playerCount; ++j) {
                    var cur = game.gameState.players[j];
                    if (cur.IsQueen) {
                        Check(cur.entitySkin == Entity.EntitySkin.None, "Queen has no skin");
                    }
                    else {
                        Check(cur.entitySkin != Entity.EntitySkin.None, "Runner has skin");
                    }
                }

                // Each round is compared with the queen of the round before, not with the starting
                // queen.
                blueQueenPlayer = newBlueTeamQueenPlayer;
                goldQueenPlayer = newGoldTeamQueenPlayer;
            }

            Check(lastBlueTeamQueenChanged > 0, "Blue team queen changed");
            Check(lastGoldTeamQueenChanged > 0, "Gold team queen changed");
        }

        /// <summary>
        /// Enables AI and slot filling on the static Game.gameConfiguration, which stays set after
        /// this test. Loads the level with shorthand "pod", adds two players per team, spawns AI
        /// players, then adds two more players per team and expects exactly four players on each
        /// team after AssignQueens.
        /// </summary>
        void TestBackfillWithAI() {
            var game = new Game(log, DotNetGamePlatform.Instance, stringSanitizer);
            Game.gameConfiguration.ai.enabled = true;
            Game.gameConfiguration.ai.fillSlots = true;
            Level level = Level.GetLevelByShortHand("pod");
            game.LoadLevel(level);

            var runner = new ReservedPlayerTest();

            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Queen);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Queen);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.End(game);

            // AI players are spawned while each team has only two reserved players.
            game.SpawnAIPlayers();

            // Blue side adding players
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Blue);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            // And gold side adding more players
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.StartActor(game, Team.Color.Red);
            runner.AddReservedPlayer(false, PreferredRole.Either);
            runner.End(game);

            game.AssignQueens();

            // Four players per team are human reserved players here, so the AI players spawned
            // earlier must not push either team above four.
            Check(game.gameState.NumberOfPlayersOnTeam(Team.Color.Blue) == 4, "4 players on blue team");
            Check(game.gameState.NumberOfPlayersOnTeam(Team.Color.Red) == 4, "4 players on red team");
        }

        /// <summary>
        /// Builds a queue with capacity 100 and inserts 100 down to 1, so each new value is smaller
        /// than all the values already in it. The test then checks that no parent is larger than
        /// either child, using Left and Right over the backing array, and that popping gives
        /// non-decreasing values.
        /// </summary>
        void TestPriorityQueue() {
            int n = 100;
            PriorityQueue<int> p = new PriorityQueue<int>(n);
            for (int i = n; i >= 1; --i) {
                p.Insert(i);
            }

            for (int i = 0; i < n; ++i) {
                int pi = p.array[i];
                var l = p.Left(i);
                var r = p.Right(i);
                // Child indices of 100 or more are outside the 100 stored values and are skipped.
                if (l < n) {
                    var li = p.array[l];
                    Check(pi <= li, "parent is less than left child. parent: " + pi.ToString() + " child " + li.ToString());
                }
                if (r < n) {
                    var ri = p.array[r];
                    Check(pi <= ri, "parent is less than right child. parent: " + pi.ToString() + " child " + ri.ToString());
                }
            }

            // The first pop seeds the comparison. With 100 values the loop then checks 99 more
            // pops, each not smaller than the one before.
            int lastPopped = p.Pop();
            while (!p.IsEmpty()) {
                int cur = p.Pop();
                Check(cur >= lastPopped, "Priority queue elements are popped in correct order");
                lastPopped = cur;
            }
        }

        /// <summary>
        /// Builds reserved players grouped both by actor and by team, then hands them to a Game in
        /// End. Actor numbers count up from 1 across the whole helper; within an actor, input ids
        /// restart at 0.
        /// </summary>
        public class ReservedPlayerTest {
            public int nextActorNr = 1;
            public int nextInputId = 0;
            public List<ActorEntry> actorEntries = new List<ActorEntry>();
            public List<ReservedPlayer> blueReservedPlayers = new List<ReservedPlayer>();
            public List<ReservedPlayer> goldReservedPlayers = new List<ReservedPlayer>();
            /// <summary>
            /// Null until the first StartActor, so AddReservedPlayer must not be called before it.
            /// </summary>
            public ActorEntry currentActorEntry;

            /// <summary>
            /// Stores the previous entry before starting a new one; the entry for the last actor is
            /// stored only by End. Actor numbers keep counting after End, so a second round of
            /// actors continues the numbering.
            /// </summary>
            public void StartActor(Game game, Team.Color team) {
                if (currentActorEntry != null) {
                    actorEntries.Add(currentActorEntry);
                }

                currentActorEntry = new ActorEntry(nextActorNr++, team);
                nextInputId = 0;
            }

            /// <summary>
            /// Player ids join the actor number and the input index, so the second player added for
            /// actor 3 gets "3-1". The player's team is taken from the current actor, not passed
            /// in.
            /// </summary>
            public ReservedPlayer AddReservedPlayer(bool inParty, PreferredRole role, double skill = 0) {
                var playerId = currentActorEntry.playerId + "-" + (nextInputId++).ToString();
                var reservedPlayer = new ReservedPlayer() {
                    inParty = inParty,
                    team = currentActorEntry.team,
                    preferredRole = role,
                    skill = skill,
                };
                reservedPlayer.SetPlayerId(playerId);
                currentActorEntry.reservedPlayers.Add(reservedPlayer);
                // A team other than Blue or Red would be kept only in the actor entry and never
                // reach AddReservedPlayers.
                switch (currentActorEntry.team) {
                    case Team.Color.Blue:
                        blueReservedPlayers.Add(reservedPlayer);
                        break;
                    case Team.Color.Red:
                        goldReservedPlayers.Add(reservedPlayer);
                        break;
                }
                return reservedPlayer;
            }

            /// <summary>
            /// Blue players are added before gold players.
            /// </summary>
            void AddPlayers(Game game) {
                game.AddReservedPlayers(blueReservedPlayers);
                game.AddReservedPlayers(goldReservedPlayers);
            }

            /// <summary>
            /// Assigns each stored actor's players in the order the actors were stored.
            /// </summary>
            void AssignPlayers(Game game) {
                foreach (var x in actorEntries) {
                    game.AssignReservedPlayers(x.actorNr, x.reservedPlayers, "");
                }
            }

            /// <summary>
            /// Stores the last actor entry, since StartActor only stores the entry before the new
            /// one, then adds all reserved players to the game before any actor is assigned.
            /// </summary>
            public void End(Game game) {
                actorEntries.Add(currentActorEntry);
                AddPlayers(game);
                AssignPlayers(game);
            }

            /// <summary>
            /// One actor with its team and players; playerId holds the actor number as text and is
            /// the prefix for its players' ids.
            /// </summary>
            public class ActorEntry {
                public int actorNr;
                public Team.Color team;
                public string playerId;
                public List<ReservedPlayer> reservedPlayers = new List<ReservedPlayer>();

                public ActorEntry(int actorNr, Team.Color team) {
                    this.actorNr = actorNr;
                    playerId = actorNr.ToString();
                    this.team = team;
                }
            }
        }

        /// <summary>
        /// Counts every call. On failure it prints the message, the current stack trace and the
        /// report, then exits with code 1, so later checks and tests do not run.
        /// </summary>
        public void Check(bool condition, string msg) {
            ++testsTotal;
            if (condition) {
                ++testsSucceeded;
            } else {
                ++testsFailed;
                Console.WriteLine("FAILED: " + msg);
                Console.WriteLine(Environment.StackTrace);
                PrintReport();
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Prints a blank line, then the totals from the three counters.
        /// </summary>
        void PrintReport() {
            Console.WriteLine();
            Console.WriteLine("Ran " + testsTotal.ToString() + " tests. " +
                testsSucceeded.ToString() + " succeeded and " +
                testsFailed.ToString() + " failed.");
        }
    }
}
