using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BradeVik.KillerQueenX;
using GameLogic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// The client from its start (ClientStart.Program): the launch to its ownership check, and the
    /// jobs that run behind that check, a local match against bots and a tutorial level, started as
    /// the editor and the tutorial screen start them.
    /// </summary>
    [Collection("Working directory")]
    public class ClientStartTests
    {
        const float Frame = ClientStart.Program.FrameTime;

        /// <summary>
        /// Unlike ClientRun.Started, this steps no frames after opening, so the first test's
        /// StepUntil does the launch stepping itself. The assets path is built from the calling
        /// file's path, two directories up and then into BradeVik/Assets, so the tests find the
        /// assets from any working directory.
        /// </summary>
        static GameManager Client([CallerFilePath] string source = "")
        {
            if (GameManager.GMInstance == null)
            {
                Application.dataPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "BradeVik", "Assets"));
                ClientStart.Program.Open();
            }
            return GameManager.GMInstance;
        }

        /// <summary>
        /// The condition is checked before each frame, so a condition that already holds costs no
        /// frames. Reaching the cap simply returns.
        /// </summary>
        static void StepUntil(System.Func<bool> done, int frames)
        {
            for (int i = 0; i < frames && !done(); i++)
                EngineLoop.Step(Frame);
        }

        [Fact]
        public void TheLaunchStopsAtTheOwnershipCheckWithTheNoOwnershipAlert()
        {
            // Opened again, as the engine opens a scene, with what earlier tests started stopped.
            Client().Reset();
            ClientStart.Program.Open();
            StepUntil(() => Object.FindObjectOfType<NoOwnership>() != null, 120);

            // The Steam stand-in answers not owned: the alert shows and the intro is never loaded.
            Assert.NotNull(Object.FindObjectOfType<NoOwnership>());
            Assert.IsType<SteamClient>(GameManager.GMInstance.platformClient);
            // A condition that is never true makes this a fixed wait of all 60 frames. The scene
            // is checked afterwards to show that the launch stays where it stopped.
            StepUntil(() => false, 60);
            Assert.Equal(GameManager.SceneNameLaunchLogic, SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ALocalMatchAgainstBotsTakesThePlayersKeysAndEndsInPostMatchWithAWinner()
        {
            GameManager gameManager = Client();
            gameManager.Reset();
            gameManager.StartLocalMatch();
            gameManager.SendLoadLevelCommand(Level.GetLevelById(2));
            Game sim = gameManager.localSim.game;
            // Input is only sent once gameplay runs, the scene is loaded, the game is unpaused and
            // the start countdown has ended. Sent earlier, the held key might not move the runner.
            StepUntil(() => gameManager.inGameplay && !gameManager.loadingScene && !sim.gameState.paused && sim.gameState.startGameCountdown <= 0, 60 * 30);

            // Held D runs the player's own runner to the right once it has spawned.
            Entity player = sim.gameState.GetEntityByActorNr(gameManager.currentClient.actorNr, 0);
            float x = player.pos.x;
            EngineLoop.SetKey(KeyCode.D, true);
            // The cap of 60 * 10 frames bounds the run if the runner never moves; the assertion
            // below then fails.
            StepUntil(() => player.pos.x > x + 1f, 60 * 10);
            EngineLoop.SetKey(KeyCode.D, false);
            Assert.True(player.pos.x > x + 1f);
            Assert.Equal(8, sim.gameState.NumberOfPlayers());
            Assert.IsType<MatchGameMode>(MatchManager.Instance.matchGameMode);

            MatchClient client = gameManager.currentClient;
            // This waits for both the post-match mode and the stats, so that the stats read below
            // are present. The cap is 60 * 60 * 15 = 54000 frames.
            StepUntil(() => MatchManager.Instance?.matchGameMode is PostMatchGameMode && client.clientState.postMatchStats != null, 60 * 60 * 15);

            Assert.Equal(GameManager.SceneNamePostMatch, SceneManager.GetActiveScene().name);
            Assert.Equal(GameState.GameMode.PostMatch, client.gameLogic.gameState.gameMode);
            var stats = client.clientState.postMatchStats;
            // A tied score counts as Blue. The winner must have won gamesInMatch of the recorded
            // games.
            Team.Color winner = stats.redTeamScore > stats.blueTeamScore ? Team.Red : Team.Blue;
            Assert.Equal(Game.gameConfiguration.gameParams.gamesInMatch, stats.gameWinners.Count(c => c == winner));
            gameManager.Reset();
        }

        [Fact]
        public void TheTutorialScreenStartsATutorialLevelWithItsObjectives()
        {
            GameManager gameManager = Client();
            gameManager.StartTutorialSelection();
            StepUntil(() => SceneManager.GetActiveScene().name == GameManager.SceneNameTutorial, 600);
            Assert.Equal(GameManager.SceneNameTutorial, SceneManager.GetActiveScene().name);

            // The first configured tutorial level is used, and its id is checked on the client's
            // shown state as well as on the local simulation.
            TutorialLevel tutorial = Game.gameConfiguration.tutorialLevels[0];
            gameManager.StartTutorial(tutorial.levelId);
            StepUntil(() => MatchManager.Instance?.matchGameMode != null, 600);

            GameState shown = gameManager.currentClient.gameLogic.gameState;
            GameState sim = gameManager.localSim.game.gameState;
            Assert.Equal(GameState.GameMode.Tutorial, shown.gameMode);
            Assert.Equal(tutorial.levelId, shown.levelId);
            Assert.IsType<MatchGameMode>(MatchManager.Instance.matchGameMode);
            Assert.Equal(new[] { GameState.WinCondition.Economy }, sim.tutorialLevel.winConditions);
            Assert.Equal(global::GameLogic.MatchType.Tutorial, sim.matchType);
            gameManager.Reset();
        }
    }
}
