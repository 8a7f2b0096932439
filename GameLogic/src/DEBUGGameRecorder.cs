/*
 * Records a running game to two files and plays it back deterministically. A .dsr file holds the
 * random seed, then one record per Record call: a one-bit flag followed by either a full
 * game-state snapshot or the input commands queued since the previous call. A .dsm file holds a
 * RecordingHeader followed by the stream position of each snapshot, so playback can seek near a
 * requested tick instead of replaying from the start. A recording is made by StartRecording, then
 * RecordInput and Record calls, then StopRecording. For playback, LoadRecording must come before
 * StartPlayback, and each Play call then consumes one record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLogic.Utility;
using System.Runtime.InteropServices;
using GameLogic.ServerCommands;

namespace GameLogic
{
    /// <summary>
    /// Used for testing in debug mode
    /// </summary>
    public class DEBUGGameRecorder
    {
        /// <summary>
        /// Header stored at the start of the .dsm file; StartRecording reserves its space and
        /// WriteRecordingHeader fills it in last, once the counts are final.
        /// </summary>
        public struct RecordingHeader
        {
            public UInt32 startTick;
            public int framesRecorded;
            public int snapshotCount;
            public int duration;
            public int snapshotRecordInterval;

            /// <summary>
            /// The same method writes through a BitStreamWriter and reads through a
            /// BitStreamReader, so this field order is the file format; reordering it makes
            /// existing recordings unreadable.
            /// </summary>
            public void Serialize<T>(T bs) where T : IBitStream
            {
                bs.SerializeUInt32(ref startTick);
                bs.SerializeInt(ref framesRecorded);
                bs.SerializeInt(ref snapshotCount);
                bs.SerializeInt(ref duration);
                bs.SerializeInt(ref snapshotRecordInterval);
            }
        }

        /// <summary>
        /// One entry per snapshot, kept in the order the snapshots were written; dataOffset marks
        /// where that snapshot's isSnapshot flag bit starts in the .dsr stream.
        /// </summary>
        public struct SnapshotMetaData
        {
            public BitStreamPosition dataOffset;

            public void Serialize<T>(T bs) where T : IBitStream
            {
                bs.SerializeInt(ref dataOffset.position);
                bs.SerializeInt(ref dataOffset.bitOffset);
            }
        }

        public class LoadedRecording
        {
            public bool isLoaded = false;
            public RecordingHeader recordingHeader;
            public SnapshotMetaData[] snapshotMetadata;
            public string name;

            /// <summary>
            /// The header is read first because its snapshotCount sizes the offset array that
            /// follows; isLoaded and name are set by LoadRecording, not here.
            /// </summary>
            public void Deserialize(BitStreamReader bs)
            {
                recordingHeader = new RecordingHeader();
                recordingHeader.Serialize(bs);

                snapshotMetadata = new SnapshotMetaData[recordingHeader.snapshotCount];
                for(int i = 0; i < recordingHeader.snapshotCount; i++)
                {
                    snapshotMetadata[i].Serialize(bs);
                }
            }
        }

        /// <summary>
        /// Commands from one actor for the current frame, held until the next Record call writes or
        /// drops them.
        /// </summary>
        public struct InputFrame
        {
            public List<ServerCommand> commands;
            public int actorNr;
        }

        /// <summary>
        /// Ticks between snapshots; 0 means only the forced first snapshot is written.
        /// StartRecording sets it, and LoadRecording copies it from the file.
        /// </summary>
        private int snapshotRecordInterval;

        public bool isRecording = false;
        /// <summary>
        /// Sim tick of the last snapshot written, which Record uses to measure the interval.
        /// </summary>
        public UInt32 lastSimTickRecorded;
        public List<InputFrame> inputFrames;

        public RecordingHeader recordingHeader;

        public bool isPlaying = false;
        public UInt32 lastSimTickPlayed;
        /// <summary>
        /// Playback range; a toTick of 0 means play to the end of the stream, and Play restarts at
        /// fromTick whenever either end is reached.
        /// </summary>
        public UInt32 fromTick;
        public UInt32 toTick;

        public LoadedRecording loadedRecording;

        GameStateSerializer gameStateSerializer = new GameStateSerializer();

        public BitStreamReader stateBitStreamReader;
        public BitStreamWriter stateBitStreamWriter;

        public BitStreamReader metaDataBitStreamReader;
        public BitStreamWriter metaDataBitStreamWriter;

        private ServerCommandSerializer serverCommandSerializer = new ServerCommandSerializer();
        /// <summary>
        /// Reused buffer that each replayed input frame is deserialized into before it is handed to
        /// the game.
        /// </summary>
        private List<ServerCommand> serverCommands;

        public DEBUGGameRecorder()
        {
            inputFrames = new List<InputFrame>();
            serverCommands = new List<ServerCommand>();
        }

        /// <summary>
        /// Maps a tick to a snapshot index two intervals behind it, clamped at 0. With startTick
        /// 1000 and interval 300, tick 1950 gives 950 / 300 = 3, so index 1; tick 1100 gives 0,
        /// which Max raises to 2, so index 0. It fails for ticks before startTick and for indices
        /// past the stored snapshots; with interval 0 it succeeds with index 0, the forced first
        /// snapshot.
        /// </summary>
        private UInt32 SnapshotIndexFromTick(UInt32 tick, out bool success)
        {
            UInt32 snapshotIndex = 0;
            success = false;

            if(loadedRecording.recordingHeader.snapshotRecordInterval > 0)
            {
                if(tick >= loadedRecording.recordingHeader.startTick)
                {
                    UInt32 index = System.Math.Max((uint)(tick - loadedRecording.recordingHeader.startTick) / (uint)loadedRecording.recordingHeader.snapshotRecordInterval, 2) - 2;
                    if(index < loadedRecording.snapshotMetadata.Length)
                    {
                        snapshotIndex = index;
                        success = true;
                    }
                }
            }
            else
            {
                success = true;
            }

            return snapshotIndex;
        }

        /// <summary>
        /// An input record is written even when no frames are queued (count 0), so every
        /// non-snapshot Record call leaves exactly one record for Play. The flag bit comes before
        /// the count, and ReadInputFrames relies on Play having already read that bit.
        /// </summary>
        private void SaveInputFrames(Game game)
        {
            int isSnapshot = 1;
            stateBitStreamWriter.SerializeInt(ref isSnapshot, 1);
            int numInputFrames = inputFrames.Count;
            stateBitStreamWriter.SerializeInt(ref numInputFrames);

            foreach(InputFrame inputFrame in inputFrames)
            {
                int actorNr = inputFrame.actorNr;
                stateBitStreamWriter.SerializeInt(ref actorNr);
                serverCommandSerializer.Serialize(stateBitStreamWriter, inputFrame.commands);
            }

            // Cleared once written, so the next record holds only the following frame's input.
            inputFrames.Clear();
        }

        private void ReadInputFrames(Game game)
        {
            int numInputFrames = 0;
            stateBitStreamReader.SerializeInt(ref numInputFrames);

            for (int i = 0; i < numInputFrames; i++)
            {
                int actorNr = 0;
                stateBitStreamReader.SerializeInt(ref actorNr);

                // Each frame's commands are decoded into the shared buffer and applied for that
                // frame's actor before the next frame is read, keeping the recorded order.
                serverCommandSerializer.Deserialize(stateBitStreamReader, serverCommands);

                game.ProcessCommands(serverCommands, actorNr);
            }
        }

        /// <summary>
        /// Writes flag 0 and then the game state through GameStateSerializer; ReadSnapshot mirrors
        /// the same call with the reader.
        /// </summary>
        private void WriteSnapshot(Game game)
        {
            // isSnapshot = 0, this is a snapshot record
            int isSnapshot = 0;
            stateBitStreamWriter.SerializeInt(ref isSnapshot, 1);

            gameStateSerializer.DeltaCompressGameState(stateBitStreamWriter, Game.ServerActorNr, game, null, game.gameState, true);
        }

        private void ReadSnapshot(Game game)
        {
            gameStateSerializer.DeltaUncompressGameState(stateBitStreamReader, Game.ServerActorNr, game, null, game.gameState, true);

            // A game reset for playback has loaded no level, so its world has no warps yet: the
            // snapshot's warp entities (each referencing its partner) take their place.
            if (game.world.warps.Count == 0)
                foreach (Entity warp in game.gameState.entities)
                    if (warp.inUse && warp.isWarp)
                    {
                        game.world.warps.Add(warp);
                        game.world.warpTraversals.Add(new Simulation.WarpTraversal(warp, game.GetRelatedWarp(warp)));
                    }

            // Runs last, after any warps have been taken from the snapshot.
            game.world.BuildWorld(game);
        }

        private void WriteRecordingHeader()
        {
            // Pending metadata bits are flushed before seeking back to the start, where
            // StartRecording reserved room for the header.
            metaDataBitStreamWriter.Flush();
            metaDataBitStreamWriter.Seek(0, 0);

            float frameinterval = Game.UpdateInterval;
            // Duration is the frame count times the update interval, truncated to int; for
            // example, 600 frames at an interval of 0.02 give 12.
            recordingHeader.duration = (int)(recordingHeader.framesRecorded * frameinterval);
            recordingHeader.snapshotRecordInterval = snapshotRecordInterval;
            recordingHeader.Serialize(metaDataBitStreamWriter);
        }

        /// <summary>
        /// The .dsm file holds the header and snapshot offsets; the .dsr file from
        /// StateDataFilename holds the seed and the records.
        /// </summary>
        private string MetaDetaFilename(string name)
        {
            return name + ".dsm";
        }

        private string StateDataFilename(string name)
        {
            return name + ".dsr";
        }

        /// <summary>
        /// Called just before WriteSnapshot with the writer's current position, so the stored
        /// offset points at the snapshot's flag bit; StartPlayback seeks there and Play reads that
        /// bit first.
        /// </summary>
        private void WriteFrameMetaData(Game game, BitStreamPosition snapshotDataOffset)
        {
            recordingHeader.snapshotCount += 1;

            SnapshotMetaData frameMetaData = new SnapshotMetaData();
            frameMetaData.dataOffset = snapshotDataOffset;
            frameMetaData.Serialize(metaDataBitStreamWriter);
        }

        public void StartRecording(Game game, string name, bool recordIntervals)
        {
            game.platform.Assert(!isPlaying);
            game.platform.Assert(!isRecording);

            // Snapshots every 5 * 60 ticks when intervals are requested; 0 leaves only the first,
            // forced snapshot.
            snapshotRecordInterval = recordIntervals ? (5 * 60) : 0;

            FileStream file = new FileStream(StateDataFilename(name), FileMode.Create);
            stateBitStreamWriter = new BitStreamWriter(file);

            FileStream metaFile = new FileStream(MetaDetaFilename(name), FileMode.Create);
            metaDataBitStreamWriter = new BitStreamWriter(metaFile);

            recordingHeader = new RecordingHeader();

            recordingHeader.startTick = game.GetServerActor().simTick;

            // Skips past room for the header, which is one UInt32 and four ints, so Marshal.SizeOf
            // gives 20 bytes; the header is written over this space when recording stops.
            int headerSize = Marshal.SizeOf(recordingHeader);
            metaDataBitStreamWriter.Seek(headerSize, 0);

            lastSimTickRecorded = 0;

            isRecording = true;

            // A seed taken from the clock and masked to its low 16 bits is written first to the
            // .dsr file, so playback can rebuild the same random sequence.
            game.randomSeed = (int)DateTime.Now.Ticks & 0xFFFF;
            game.random = new Random(game.randomSeed);

            stateBitStreamWriter.SerializeInt(ref game.randomSeed);

            // Forcing a snapshot here means every recording starts with a full state at startTick.
            Record(game, true);
        }

        public void StopRecording()
        {
            // Uses the static platform because no game is passed in.
            Game.staticPlatform.Assert(isRecording);

            isRecording = false;

            // save out last input frame
            stateBitStreamWriter.Flush();
            stateBitStreamWriter.stream.Dispose();

            // The header is written after the state file is closed; it needs only framesRecorded
            // and snapshotCount, which are final by then.
            WriteRecordingHeader();
            metaDataBitStreamWriter.Close();
            metaDataBitStreamWriter.stream.Dispose();
        }

        public LoadedRecording LoadRecording(string name)
        {
            // Only the .dsm file is read here; StartPlayback opens the .dsr file later, using the
            // stored name.
            using (Stream decompressedSteam = Game.streamFactory.CreateMemoryStreamFromFile(MetaDetaFilename(name)))
            {
                metaDataBitStreamReader = new BitStreamReader(decompressedSteam);

                loadedRecording = new LoadedRecording();
                loadedRecording.Deserialize(metaDataBitStreamReader);
                loadedRecording.isLoaded = true;
                loadedRecording.name = name;
                snapshotRecordInterval = loadedRecording.recordingHeader.snapshotRecordInterval;
            }

            return loadedRecording;
        }

        public void StartPlayback(Game game, UInt32 fromTick = 0, UInt32 toTick = 0)
        {
            game.platform.Assert(!isPlaying);
            game.platform.Assert(!isRecording);

            isPlaying = true;
            this.fromTick = fromTick;
            this.toTick = toTick;

            game.platform.Assert(loadedRecording.isLoaded);
            game.platform.Assert(toTick == 0 || (toTick >= fromTick));

            Stream decompressedSteam = Game.streamFactory.CreateMemoryStreamFromFile(StateDataFilename(loadedRecording.name));

            stateBitStreamReader = new BitStreamReader(decompressedSteam);

            lastSimTickPlayed = 0;

            // Read first, in the same order StartRecording wrote it, so the replayed game draws
            // the same random numbers.
            stateBitStreamReader.SerializeInt(ref game.randomSeed);
            game.random = new Random(game.randomSeed);

            game.ResetForRecording();

            bool validIndex = false;
            UInt32 snapshotIndex = SnapshotIndexFromTick(fromTick, out validIndex);

            // With a valid index the reader jumps to that snapshot's flag bit, skipping the seed
            // and all earlier records; the ticks that follow replay forward until the server actor
            // reaches fromTick.
            if (validIndex)
            {
                SnapshotMetaData snapshot = loadedRecording.snapshotMetadata[snapshotIndex];
                stateBitStreamReader.Seek(snapshot.dataOffset);

                // need to tick once to build world and stuff
                game.Tick(Game.UpdateInterval);

                // fromTick now specifies the point we want to start replaying at in the middle of a file
                while (game.GetServerActor().simTick < fromTick)
                {
                    game.Tick(Game.UpdateInterval);
                }
            }
            else
            {
                // For an unusable start tick, playback falls back to the whole recording, and Play
                // at once reads the next record, the forced first snapshot.
                this.fromTick = 0;
                this.toTick = 0;

                Play(game);
            }
        }

        public void StopPlayback(Game game)
        {
            game.platform.Assert(isPlaying);

            isPlaying = false;
            // Disposes the .dsr stream that StartPlayback opened; each StartPlayback opens a new
            // one.
            stateBitStreamReader.stream.Dispose();
        }

        public void RecordInput(Game game, List<ServerCommand> commands, int actorNr)
        {
            game.platform.Assert(isRecording);

            InputFrame inputFrame;

            // The caller's list is stored by reference and only serialized at the next Record, so
            // its contents at that moment are what gets recorded.
            inputFrame.commands = commands;
            inputFrame.actorNr = actorNr;

            inputFrames.Add(inputFrame);
        }

        /// <summary>
        /// Called once per frame. A snapshot is written when forced, or once at least
        /// snapshotRecordInterval ticks have passed since the last one: with the first snapshot at
        /// tick 1000 and interval 300, the next comes at the first call with simTick 1300 or later.
        /// Otherwise the queued inputs are written.
        /// </summary>
        public void Record(Game game, bool forceState = false)
        {
            game.platform.Assert(isRecording);

            UInt32 simTick = game.GetServerActor().simTick;

            UInt32 tickDelta = simTick - lastSimTickRecorded;

            // Counts every call, snapshot or not, for the header's duration.
            recordingHeader.framesRecorded += 1;

            if((snapshotRecordInterval > 0 && tickDelta >= snapshotRecordInterval) || forceState)
            {
                WriteFrameMetaData(game, stateBitStreamWriter.Position);
                WriteSnapshot(game);
                // Inputs queued for a snapshot frame are dropped unwritten; the snapshot record
                // replaces them.
                inputFrames.Clear();
                lastSimTickRecorded = simTick;
            }
            else
            {
                SaveInputFrames(game);
            }
        }

        /// <summary>
        /// Consumes one record per call and returns true when the game state was replaced, either
        /// by a snapshot or by a restart of playback.
        /// </summary>
        public bool Play(Game game)
        {
            bool reinit = false;

            game.platform.Assert(isPlaying);

            bool playback = true;

            // end of stream reached
            if (stateBitStreamReader.stream.Position >= stateBitStreamReader.stream.Length)
            {
                playback = false;
            }

            // A toTick of 0 disables the end tick.
            if (toTick > 0)
            {
                if (game.GetServerActor().simTick >= toTick)
                {
                    playback = false;
                }
            }

            if (playback)
            {
                int isSnapshot = 0;
                
                // One-bit flag written by WriteSnapshot (0) or SaveInputFrames (1).
                stateBitStreamReader.SerializeInt(ref isSnapshot, 1);

                switch(isSnapshot)
                {
                    case 0:
                    {
                        ReadSnapshot(game);
                        reinit = true;
                        break;
                    }
                    case 1:
                    {
                        ReadInputFrames(game);
                        break;
                    }
                }
            }
            else
            {
                // was using playback loop
                StopPlayback(game);
                // Restarts with the same range, so playback repeats that range.
                StartPlayback(game, fromTick, toTick);
                reinit = true;
            }

            return reinit;
        }


        /// <summary>
        /// Finalizer that completes a recording still open when the recorder is collected, so its
        /// header gets written.
        /// </summary>
        ~DEBUGGameRecorder()
        {
            if (isRecording)
                StopRecording();
        }
    }
}
