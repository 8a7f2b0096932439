/*
 * Records a bots-only match in the middle of its first game in two ways and checks that each
 * replays. The debug recorder saves whole states and inputs, and a fresh game plays them back to
 * the same per-tick entity states. The spectate recorder writes one snapshot per tick against a
 * running history; the file is zipped and unzipped byte-for-byte, and a client game reads every
 * snapshot to reach the final positions. State turns a game into a comparable list of (slot, type,
 * x, y) tuples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLogic;
using GameLogic.ClientCommands;
using GameLogic.Interfaces;
using GameLogic.Utility;
using Xunit;

namespace Tests.GameLogic
{
    /// <summary>
    /// Recordings of a bots-only match (see MatchTests) in the middle of its first game.
    /// </summary>
    [Collection("Working directory")]
    public class RecordingTests : IDisposable
    {
        /// <summary>
        /// Installed as Game.streamFactory so that recordings are read from disk into memory
        /// streams.
        /// </summary>
        class FileStreams : IStreamFactory
        {
            public Stream CreateMemoryStreamFromFile(string path) => new MemoryStream(File.ReadAllBytes(path));
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own temp folder,
        /// and Dispose deletes it recursively.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("kq-recording-").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        static Game GameInPlay()
        {
            Game game = MatchTests.NewServerGame();
            // Keeps ticking until the game is in Match and at least 10 s of server time have
            // passed.
            while (game.gameState.gameMode != GameState.GameMode.Match || game.gameState.serverTime < 10f)
                game.Tick(1f / 60f);
            return game;
        }

        // Where each slot's player, snail and berry is, and the teams' berries.
        static List<(uint, Entity.EntityType, float, float)> State(Game game)
        {
            return game.gameState.entities.Where(e => e.inUse && (e.isPlayerEntity || e.isSnail || e.isBerry))
                .Select(e => (e.entityIndex, e.entityType, e.pos.x, e.pos.y))
                .Append((uint.MaxValue, default, game.gameState.redTeam.berryCount, game.gameState.blueTeam.berryCount)).ToList();
        }

        [Fact]
        public void ADebugRecordingPlayedBackReproducesTheRecordedStates()
        {
            Game game = GameInPlay();
            string name = Path.Combine(dir, "match");
            game.debugGameRecorder.StartRecording(game, name, true);
            var recorded = new List<List<(uint, Entity.EntityType, float, float)>> { State(game) };
            // 60*20 = 1,200 ticks, which is 20 s, so recorded holds 1,201 states including the one
            // taken at the start.
            for (int i = 0; i < 60 * 20; i++)
            {
                game.Tick(1f / 60f);
                recorded.Add(State(game));
            }
            game.debugGameRecorder.StopRecording();
            // Stopping must leave both of the recorder's files on disk.
            Assert.True(File.Exists(name + ".dsm") && File.Exists(name + ".dsr"));

            // A fresh game plays it: the first snapshot, then each tick's input (with a snapshot
            // every 5 s), through to the same states.
            Game.streamFactory = new FileStreams();
            Game player = MatchTests.NewServerGame();
            player.debugGameRecorder.LoadRecording(name);
            player.debugGameRecorder.StartPlayback(player);
            // Positions are compared exactly, so playback must reproduce the recorded floats bit
            // for bit.
            Assert.Equal(recorded[0], State(player));
            for (int i = 1; i < recorded.Count; i++)
            {
                player.Tick(1f / 60f);
                Assert.Equal(recorded[i], State(player));
            }
        }

        [Fact]
        public void ASpectateRecordingZippedAndUnzippedComesBackWholeAndReplaysTheMatch()
        {
            // Recorded as GameServer records: a snapshot per tick against the history.
            Game game = GameInPlay();
            var history = new GameHistory(300);
            string name = Path.Combine(dir, "spectate");
            game.spectateRecorder.StartRecording(game, name);
            for (int i = 0; i < 60 * 5; i++)
            {
                game.Tick(1f / 60f);
                // History is added before Record on each tick, so each snapshot is written against
                // a history that already holds the current state.
                history.AddHistory(game.gameState);
                game.spectateRecorder.Record(game, history);
            }
            game.spectateRecorder.StopRecording();

            var recording = new FileInfo(SpectateRecorder.PathWithExtension(name));
            ZipUtility.CreateZip(name + ".zip", new[] { recording });
            // The zip must be smaller than the raw recording.
            Assert.True(new FileInfo(name + ".zip").Length < recording.Length);
            Stream unzipped = ZipUtility.UnzipRecording(File.ReadAllBytes(name + ".zip"));
            // The unzipped stream must hold exactly the recording's bytes.
            Assert.Equal(File.ReadAllBytes(recording.FullName), ((MemoryStream)unzipped).ToArray());

            // A client's game reads every snapshot back and ends where the match was (clients are
            // not sent the teams' berry counts).
            Game client = new Game(game.logger, game.platform, new PassthroughStringSanitizer(), true);
            client.LoadRecording(unzipped);
            int snapshots = 0;
            // ReceiveSnapshot is called until it returns false. 60*5 = 300 snapshots, one per
            // recorded tick, are expected.
            while (client.spectateRecorder.ReceiveSnapshot(client, new List<ClientCommand>()))
                snapshots++;
            Assert.Equal(60 * 5, snapshots);
            // SkipLast(1) drops the berry marker tuple from both lists before comparing.
            var expected = State(game).SkipLast(1).ToList();
            var replayed = State(client).SkipLast(1).ToList();
            Assert.Equal(expected.Select(s => (s.Item1, s.Item2)), replayed.Select(s => (s.Item1, s.Item2)));
            for (int i = 0; i < expected.Count; i++)
            {
                // Each coordinate may differ by up to 0.01 from the server's value.
                Assert.Equal(expected[i].Item3, replayed[i].Item3, 0.01f);
                Assert.Equal(expected[i].Item4, replayed[i].Item4, 0.01f);
            }
        }
    }
}
