using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using GameLogic;
using GameLogic.WebService.Model;
using Xunit;

namespace Tests.GameLogic
{
    /// <summary>
    /// Tests that change the working directory run alone.
    /// </summary>
    [CollectionDefinition("Working directory", DisableParallelization = true)]
    public class WorkingDirectoryCollection { }

    [Collection("Working directory")]
    public class TestSuiteTests
    {
        /// <summary>
        /// The project's own suite reads its data from "Assets", the client project's folder, so it
        /// runs from BradeVik (found from this file's path). A failed check ends the process,
        /// which fails this test.
        /// </summary>
        [Fact]
        public void ProjectSuitePassesOnTheShippedData()
        {
            string saved = Environment.CurrentDirectory;
            Environment.CurrentDirectory = ClientFolder();
            try
            {
                new global::GameLogic.Tests.TestSuite().Run();
            }
            finally
            {
                Environment.CurrentDirectory = saved;
            }
        }

        /// <summary>
        /// Eight players, one of them a Blue party member who keeps his team: the shuffle fills
        /// Red to four and Blue to three more, so the teams come out even.
        /// </summary>
        [Fact]
        public void ShufflingTeamsAroundAPartyMemberOnBlueLeavesTheTeamsEven()
        {
            Game game = MatchTests.NewServerGame();
            var runner = new global::GameLogic.Tests.TestSuite.ReservedPlayerTest();
            for (int i = 0; i < 8; i++)
            {
                runner.StartActor(game, i < 4 ? Team.Color.Blue : Team.Color.Red);
                runner.AddReservedPlayer(i == 0, PreferredRole.Either);
            }
            runner.End(game);

            typeof(Game).GetMethod("ShuffleTeams", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, null);

            Assert.Equal(4, game.gameState.NumberOfPlayersOnTeam(Team.Color.Blue));
            Assert.Equal(4, game.gameState.NumberOfPlayersOnTeam(Team.Color.Red));
        }

        static string ClientFolder([CallerFilePath] string path = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", "..", "BradeVik"));
        }
    }
}
