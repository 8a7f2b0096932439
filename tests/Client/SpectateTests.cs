using System.IO;
using BradeVik.KillerQueenX.Utility;
using GameLogic;
using GameLogic.Utility;
using UnityEngine;
using Xunit;
using Logger = BradeVik.KillerQueenX.Utility.Logger;

namespace Tests.Client
{
    /// <summary>
    /// Spectating, from the main menu's Spectate item on (GameManager.SpectateRandom): a match
    /// recorded as the game server records it plays back through the client's local simulation.
    /// </summary>
    [Collection("Working directory")]
    public class SpectateTests
    {
        [Fact]
        public void ARecordedMatchPlaysBackThroughTheLocalSimulationAndItsEndAsksForTheNext()
        {
            GameManager gameManager = ClientRun.Started();

            // Recorded as GameServer does each tick: simulate, keep the history, record.
            var server = new Game(new Logger("Recorder"), GamePlatform.Instance, new PassthroughStringSanitizer());
            server.AddAIPlayers();
            server.LoadLevel(Level.GetLevelByShortHand("pod"));
            server.StartMatchGameMode();
            var history = new GameHistory(300);
            string path = Path.Combine(Path.GetTempPath(), "kq-spectate-test");
            server.spectateRecorder.StartRecording(server, path);
            for (int i = 0; i < 120; i++)
            {
                server.Tick(ClientRun.FrameTime);
                history.AddHistory(server.gameState);
                server.spectateRecorder.Record(server, history);
            }
            server.spectateRecorder.StopRecording();

            // The Spectate screen plays the recording it fetched once its countdown is over.
            gameManager.SpectateRandom();
            ClientRun.Steps(900);
            SpectateManager.recordingData = new SpectateManager.RecordingData { stream = File.OpenRead(SpectateRecorder.PathWithExtension(path)) };
            SpectateManager.StartPlayback(SpectateManager.recordingData.stream);
            GameState shown = new GameState();
            for (int frame = 0; frame < 900 && gameManager.isPlayingSpectateRecording; frame++)
            {
                EngineLoop.Step(ClientRun.FrameTime);
                gameManager.currentClient?.gameLogic.gameState.CopyTo(shown);
            }

            Assert.Equal(server.GetServerActor().simTick, shown.GetActor(Game.ServerActorNr).simTick);
            Assert.Equal(server.gameState.serverTime, shown.serverTime);
            Assert.Equal(8, shown.NumberOfPlayers());
            Assert.False(gameManager.isPlayingSpectateRecording);
            Assert.Null(SpectateManager.recordingData);
        }
    }
}
