/*
 * Records a match to a file and plays it back. Each Record call writes a delta snapshot for the
 * pseudo-actor RecordingActorNr followed by the client command list, and each ReceiveSnapshot
 * reads the same pair in the same order. Recording runs StartRecording, then Record once per tick,
 * then StopRecording; playback runs LoadRecording, then ReceiveSnapshot until it returns false,
 * then StopPlayback. lastSimTick carries the server tick of the last written snapshot, so the next
 * snapshot is encoded against it.
 */
using System.Collections.Generic;
using System.IO;
using GameLogic.ClientCommands;

namespace GameLogic.Utility
{
    public class SpectateRecorder
    {
        public const int RecordingActorNr = -1;

        bool _isRecording;
        public bool isRecording { get { return _isRecording; } }

        BitStreamWriter bitStreamWriter;
        BitStreamReader bitStreamReader;
        /// <summary>
        /// Used only for playback; Record takes the caller's history as a parameter, which hides
        /// this field.
        /// </summary>
        GameHistory gameHistory = new GameHistory(maxHistory: 1);
        GameStateSerializer gameStateSerializer = new GameStateSerializer();
        uint lastSimTick;

        bool _isPlaying;
        public bool isPlaying { get { return _isPlaying; } }

        public SpectateRecorder()
        {
            lastSimTick = 0;
        }

        public void LoadRecording(Game game, Stream stream)
        {
            // Playback and recording are exclusive, and this is checked through the platform's
            // assertions.
            game.platform.Assert(!isPlaying, "Can't start plabyack if already playing");
            game.platform.Assert(!isRecording, "Can't start plabyack when recording");

            _isPlaying = true;

            // Resets the serializer's last received tick before reading from a new stream.
            gameStateSerializer.ResetLastSimTickReceived();
            bitStreamReader = new BitStreamReader(stream);

            game.ResetForRecording();
        }

        public void StopPlayback()
        {
            _isPlaying = false;
        }

        public bool ReceiveSnapshot(Game game, List<ClientCommand> clientCommands)
        {
            bool success = true;

            // Returns false once the stream is fully read, leaving clientCommands untouched.
            if (bitStreamReader.stream.Position >= bitStreamReader.stream.Length)
            {
                success = false;
            } else
            {
                var playerActor = 0;
                gameStateSerializer.ReceiveSnapshot(
                    bitStreamReader,
                    game,
                    gameHistory,
                    RecordingActorNr,
                    game.gameState,
                    playerActor,
                    full: false);
                ClientCommandSerializer.Serialize(bitStreamReader, clientCommands);
                success = true;
            }

            return success;
        }

        public void StartRecording(Game game, string recordingPath)
        {
            // FileMode.Create replaces any existing file of that name.
            var fileStream = new FileStream(PathWithExtension(recordingPath), FileMode.Create);
            bitStreamWriter = new BitStreamWriter(fileStream);

            _isRecording = true;
            // The first snapshot after a start is encoded against tick 0.
            lastSimTick = 0;
        }

        public void StopRecording()
        {
            _isRecording = false;

            bitStreamWriter.Flush();
            bitStreamWriter.Close();
            // The order matters: buffered bits are flushed before the writer closes and its stream
            // is disposed.
            bitStreamWriter.stream.Dispose();
        }

        public void Record(Game game, GameHistory gameHistory)
        {
            int _;

            gameStateSerializer.GenerateSnapshotForActor(
                bitStreamWriter,
                game,
                gameHistory,
                RecordingActorNr,
                lastSimTick,
                full: false,
                out _);

            // Read after writing, so it becomes the reference tick for the next Record call.
            lastSimTick = game.GetServerActor().simTick;

            ClientCommandSerializer.Serialize(bitStreamWriter, game.gameState.clientCommands);
        }

        public static string PathWithExtension(string path)
        {
            // Example: "match" becomes "match.sr".
            return path + ".sr";
        }
    }
}
