/*
 * Builds and applies per-actor game state snapshots by delta-compressing a GameState against a
 * baseline that both ends already hold. GenerateSnapshotForActor picks the baseline from
 * GameHistory: the state at the actor's acknowledged server tick, or a shared empty state when
 * there is none. It writes the base and current ticks, then encodes the difference;
 * ReceiveSnapshot reads those ticks, finds the same baseline, decodes into a target state and
 * stores it in history. Encoding and decoding share one set of generic traversal methods that walk
 * game state, map pool, glances, 500 entity slots, actors, players, teams and gates in a fixed
 * order, handing each field group to an IDeltaCompressor that either writes (DeltaCompressor) or
 * reads (DeltaUncompressor). Each group and field is preceded by match flags, so the reader must
 * make exactly the same sequence of calls, with the same bit counts, as the writer.
 */
using GameLogic.Math;
using GameLogic.Animation;
using System.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GameLogic.Utility.Extensions;

namespace GameLogic.Utility
{
    public partial class GameStateSerializer
    {
        /// <summary>
        /// Highest server tick that ReceiveSnapshot has decoded and stored. A snapshot is decoded
        /// only when its tick is strictly greater, so late or duplicate packets cannot overwrite
        /// newer state. It starts at 0, which lets the first snapshot with any tick above zero
        /// through.
        /// </summary>
        private uint lastSimTickReceived;

        /// <summary>
        /// Sets the tick guard back to 0 so the next snapshot with a tick above zero is accepted
        /// again. Without this, a stream whose ticks begin below the stored value would be dropped
        /// until its ticks climb past it.
        /// </summary>
        public void ResetLastSimTickReceived()
        {
            lastSimTickReceived = 0;
        }
        
        /// <summary>
        /// Writes one snapshot for an actor: the base tick, the current server tick, then the
        /// delta-coded game state. actorServerSimTick is the server tick the actor last
        /// acknowledged, with 0 meaning none, and actorNr decides which entities get the
        /// high-precision tag 2 field group. snapshotSize returns the number of bytes this call
        /// added to the stream.
        /// </summary>
        public void GenerateSnapshotForActor(BitStreamWriter stream, Game game, GameHistory gameHistory, int actorNr, uint actorServerSimTick, bool full, out int snapshotSize)
        {
            // Records the stream position before anything is written, so snapshotSize covers only
            // this snapshot even if the stream already holds other data. For example, 40 bytes
            // before and 165 after gives a snapshot size of 125.
            int bytesBeforeSnapshotProcessed = stream.GetBytesProcessed();
            
            // Start from the empty game state as baseline.
            GameState baseline = emptyGameState;
            // A base tick of 0 on the wire tells the reader to use its own empty state as
            // baseline. The writer keeps it at 0 whenever it also falls back to emptyGameState, so
            // both ends decode against identical defaults.
            uint baseSimTick = 0;
            
            // If the actor has acknowledged a snapshot, use that game state as baseline.
            if (actorServerSimTick != 0)
            {
                // Looks the acknowledged tick up in history for the server actor. A null result
                // means that state is no longer held; the snapshot then falls back to the empty
                // baseline and baseSimTick stays 0, so the reader does the same.
                var hGameState = gameHistory.GameStateForActorSimTick(Game.ServerActorNr, actorServerSimTick);
                if (hGameState != null)
                {
                    // The baseline is the stored state the actor has confirmed, so only the
                    // changes since that state need to be sent.
                    baseline = hGameState;
                    // The base tick sent is read from the stored state's own server actor, and the
                    // reader uses this exact value to find its copy of the same state in its
                    // history.
                    baseSimTick = hGameState.GetActor(Game.ServerActorNr).simTick;
                }
            }

            // The tick of the state being encoded. The reader compares it against its
            // lastSimTickReceived to reject stale or repeated snapshots.
            uint simTick = game.GetServerActor().simTick;
            // Asserts the actor has not already acknowledged the very tick about to be sent.
            game.platform.Assert(actorServerSimTick != simTick);

            // Base tick first, then current tick; ReceiveSnapshot reads them back in this order
            // before any delta data.
            stream.SerializeUInt32(ref baseSimTick);
            // The current tick follows the base tick so the reader can apply its staleness check
            // before decoding.
            stream.SerializeUInt32(ref simTick);
            // Encodes the live game.gameState against the chosen baseline; full is passed through
            // unchanged, so the receiver must decode with the same flag.
            DeltaCompressGameState(stream, actorNr, game, baseline, game.gameState, full);

            int bytesAfterSnapshotProcessed = stream.GetBytesProcessed();
            // Difference of the byte counts from GetBytesProcessed before and after writing.
            snapshotSize = bytesAfterSnapshotProcessed - bytesBeforeSnapshotProcessed;
        }

        /// <summary>
        /// Reads one snapshot produced by GenerateSnapshotForActor into `to`. The snapshot is
        /// decoded and added to history only when its baseline is found and its tick is newer than
        /// any decoded before. When it is dropped, only the two tick values have been consumed and
        /// the remaining snapshot bits stay unread in the stream.
        /// </summary>
        public void ReceiveSnapshot(BitStreamReader stream, Game game, GameHistory gameHistory, int actorNr, GameState to, int size, bool full)
        {
            // Keep track of the packet size so we can draw some network stats
            game.gameState.lastPacketSize = size;
            
            // Both tick values are read in the order the writer emitted them, before any decision
            // about decoding.
            uint baseSimTick = 0;
            // A base tick of 0 selects the empty baseline, mirroring the writer's fallback.
            stream.SerializeUInt32(ref baseSimTick);
            uint simTick = 0;
            // The snapshot's own tick, checked against lastSimTickReceived below.
            stream.SerializeUInt32(ref simTick);

            // Use the early game state we can decompress from as base for the delta
            GameState from = emptyGameState;
            
            // If we cannot find that game state we cannot decompress the snapshot.
            if (baseSimTick != 0)
            {
                // Looks up the state the writer used as baseline; both ends must still hold the
                // state for that tick in history, otherwise the delta cannot be applied.
                from = gameHistory.GameStateForActorSimTick(Game.ServerActorNr, baseSimTick);
                // When the lookup fails, from stays null, which makes the check below skip
                // decoding entirely.
                if (from == null)
                {
                    // Only logged; the missing baseline is handled by the null check that follows.
                    game.logger.Debug("Cannot find base snapshot for delta compression");
                }
            }

            // Both conditions are required. For example, with lastSimTickReceived at 120, a
            // snapshot for tick 118 or 120 is skipped even when its baseline is present, while
            // tick 121 is decoded.
            if (from != null && simTick > lastSimTickReceived)
            {
                // Decodes the rest of the stream into `to`; groups and fields flagged as unchanged
                // are copied from `from`, and the rest are read from the stream.
                DeltaUncompressGameState(stream, actorNr, game, from, to, full);
                // Updated only after a successful decode, so a dropped snapshot does not advance
                // the guard.
                lastSimTickReceived = simTick;
                
                // Add to history
                gameHistory.AddHistory(to);
            }
            else
            {
                // Reached both when the baseline is missing and when the tick is not newer than
                // the last one decoded.
                Game.staticLogger.Debug("Cannot find game history!");
            }
        }

        /// <summary>
        /// Writer and reader compressors are created once and reused for every call; their only
        /// fields are the constant match and no-match bytes.
        /// </summary>
        private DeltaCompressor deltaCompressor = new DeltaCompressor();
        private DeltaUncompressor deltaUncompressor = new DeltaUncompressor();

        /// <summary>
        /// How a changed 32-bit field is put on the wire. Normal writes the value in the given
        /// number of bits, Delta writes the offset from the baseline with a full 32-bit escape when
        /// the offset does not fit, and QuantizedFloat writes a float as an 18-bit fixed-point
        /// number. An unchanged field costs only its 1-bit match flag whatever the type, and
        /// forcing switches every type to Normal.
        /// </summary>
        public enum DeltaEncodingType
        {
            /// <summary>
            /// Raw value in the requested bit width; all callers here request 32 bits.
            /// </summary>
            Normal,
            /// <summary>
            /// Offset from the baseline value, or an escaped 32-bit literal when the offset does
            /// not fit.
            /// </summary>
            Delta,
            /// <summary>
            /// Float scaled by 512 and biased into 18 bits; lossy, used for tag 3 entity motion and
            /// animation times.
            /// </summary>
            QuantizedFloat,
        };

        /// <summary>
        /// Writes the delta between `from` and `to` through the shared generic traversal using the
        /// writer compressor. A null `from` makes the traversal force every field.
        /// </summary>
        public void DeltaCompressGameState(
            BitStreamWriter stream,
            int actorNr,
            Game game,
            GameState from,
            GameState to,
            bool full)
        {
            // Forwards to the generic overload; the same traversal code runs for reading, so
            // encode and decode stay in step.
            DeltaCompressGameState(
                stream,
                deltaCompressor,
                actorNr,
                game,
                from,
                to,
                full);
        }

        /// <summary>
        /// Despite the different name, this runs the same generic DeltaCompressGameState as the
        /// writer, only with the reader compressor and a reading stream, so the traversal order is
        /// shared by construction.
        /// </summary>
        public void DeltaUncompressGameState(
            BitStreamReader stream,
            int actorNr,
            Game game,
            GameState from,
            GameState to,
            bool full)
        {
            // The generic method decides per step whether to write or read by asking the stream
            // and by which compressor it was given.
            DeltaCompressGameState(
                stream,
                deltaUncompressor,
                actorNr,
                game,
                from,
                to,
                full);
        }

        /// <summary>
        /// Per-slot command sent in 2 bits. Declaration order fixes the wire values 0 to 3, so
        /// reordering these members changes the protocol on both ends.
        /// </summary>
        private enum EntityCommand
        {
            /// <summary>
            /// Value 0: the slot held an entity in the baseline but not in the new state.
            /// </summary>
            EntityRemoved,
            /// <summary>
            /// Value 1: the slot is newly occupied and its payload is coded against the empty
            /// entity.
            /// </summary>
            EntityAdded,
            /// <summary>
            /// Value 2: the slot is occupied in both states and its payload is coded against the
            /// baseline entity.
            /// </summary>
            EntityUpdated,
            /// <summary>
            /// Value 3: the slot is empty in both states and carries no payload.
            /// </summary>
            EntityUnused,
        }

        /// <summary>
        /// Walks entity slots from startEntityIndex up to 499, emitting a 2-bit command per slot
        /// and, for added or updated slots, the entity payload. Slots are paired by index, not by
        /// entity id. A range of 400 slots that are empty in both states costs 800 bits.
        /// </summary>
        void WriteEntities<T, U>(T stream, U compressor, int startEntityIndex, int actorNr, GameState from, GameState to, bool force, bool full)
            where T : IBitStream
            where U : IDeltaCompressor<T>
        {
            // The fixed bound of 500 must match ReadEntities and the size of both states' entity
            // arrays.
            for (int i = startEntityIndex; i < 500; ++i)
            {
                // The baseline and new entity at the same slot index are compared; an entity
                // moving to another slot appears as a removal plus an addition.
                Entity fromEntity = from.entities[i];
                Entity toEntity = to.entities[i];
                
                // An entity flagged noSerialize counts as absent, so it is not sent and the reader
                // removes its local copy; a full snapshot (a recording's) keeps it, whole state.
                bool fromEntityExist = fromEntity.inUse && (full || !fromEntity.noSerialize);
                bool toEntityExist = toEntity.inUse && (full || !toEntity.noSerialize);

                // Starts at 0, but the four branches below cover every combination of the two
                // existence flags, so one of them always replaces it.
                byte serializeType = 0;
                // For a newly added entity the baseline is swapped for the empty entity, so fields
                // are coded against defaults rather than whatever stale data the slot held in the
                // baseline state.
                if (!fromEntityExist && toEntityExist)
                {
                    serializeType = (byte)EntityCommand.EntityAdded;
                    fromEntity = emptyEntity;
                }
                else if (fromEntityExist && !toEntityExist)
                {
                    // Removal carries no payload; the reader removes its local copy.
                    serializeType = (byte)EntityCommand.EntityRemoved;
                }
                else if (fromEntityExist && toEntityExist)
                {
                    // Both sides exist, so only the fields that differ from the baseline entity
                    // are sent.
                    serializeType = (byte)EntityCommand.EntityUpdated;
                }
                else if (!fromEntityExist && !toEntityExist)
                {
                    // Nothing exists on either side; the reader still removes any local copy it
                    // has, which resynchronises a slot the reader wrongly holds as live.
                    serializeType = (byte)EntityCommand.EntityUnused;
                }

                // Two bits are enough for the four command values 0 to 3.
                stream.SerializeByte(ref serializeType, 2);
                // Only added and updated slots carry an entity payload after the command.
                if (serializeType == (byte)EntityCommand.EntityAdded || serializeType == (byte)EntityCommand.EntityUpdated)
                {
                    // force is passed through, so a write with no baseline codes every field of
                    // every entity in full.
                    DeltaCompressEntity(stream, compressor, actorNr, fromEntity, toEntity, force, full);
                }
            }
        }

        /// <summary>
        /// Reads what WriteEntities wrote: the same start index, the same 500-slot bound and the
        /// same command values, then updates the world for added, removed and changed entities. Any
        /// difference in slot range between the two ends shifts every following bit.
        /// </summary>
        void ReadEntities<T, U>(T stream, U compressor, int startEntityIndex, int actorNr, Game game, GameState from, GameState to, bool full)
            where T : IBitStream
            where U : IDeltaCompressor<T>
        {
            // Must use the same bounds as WriteEntities or every later bit in the stream is
            // misread.
            for (int i = startEntityIndex; i < 500; ++i)
            {
                byte serializeType = 0;
                // Overwritten by the cast below before it is used.
                EntityCommand entityCommand = EntityCommand.EntityRemoved;
                // The history entity at this slot is the baseline for an update; toEntity is the
                // decode target and is modified in place.
                Entity fromEntity = from.entities[i];
                Entity toEntity = to.entities[i];

                // Reads the 2-bit command written by WriteEntities.
                stream.SerializeByte(ref serializeType, 2);
                // Two bits give 0 to 3, all of which are members of EntityCommand.
                entityCommand = (EntityCommand) serializeType;
                if (entityCommand == EntityCommand.EntityAdded)
                {
                    // Marked in use before decoding; in a full snapshot the full block decoded
                    // later writes inUse again from the stream.
                    toEntity.inUse = true;
                    // The same empty entity the writer used as baseline for additions, so delta
                    // decoding works from identical defaults.
                    fromEntity = emptyEntity;
                    // force is false here; the compressor reads the writer's force bit from the
                    // stream instead.
                    DeltaCompressEntity(stream, compressor, actorNr, fromEntity, toEntity, false, full);
                    // Added entities are marked dirty unconditionally so the world picks them up
                    // when dirty entities are partitioned.
                    game.world.MarkEntityDirty(toEntity);
                }
                else if (entityCommand == EntityCommand.EntityRemoved || entityCommand == EntityCommand.EntityUnused)
                {
                    // Removal happens only if the local copy is live, so repeated Removed or
                    // Unused commands for the same slot do nothing.
                    if (toEntity.inUse)
                    {
                        // The world removal uses the id still stored in the slot, so it must run
                        // before the slot is cleared.
                        game.world.RemoveEntity(toEntity.id);
                        toEntity.inUse = false;
                    }
                }
                else if (entityCommand == EntityCommand.EntityUpdated)
                {
                    // Marked in use before decoding, mirroring the added case.
                    toEntity.inUse = true;
                    // Unchanged fields come from the history baseline entity, not from the
                    // previous contents of toEntity.
                    DeltaCompressEntity(stream, compressor, actorNr, fromEntity, toEntity, false, full);
                    // Only entities that CompareEntityForDirtiness reports as changed against the
                    // baseline are handed to the world again.
                    if (fromEntity.CompareEntityForDirtiness(toEntity))
                    {
                        game.world.MarkEntityDirty(toEntity);
                    }
                }
            }
        }

        /// <summary>
        /// Shared traversal for encoding and decoding: top-level game state, end game state, map
        /// pool, glances and entities, actors, players, two teams, then gates, in that fixed order.
        /// The compressor and stream direction decide whether each step writes or reads. A null
        /// `from` turns on force, which codes every field literally.
        /// </summary>
        unsafe void DeltaCompressGameState<T, U>(T stream, U compressor, int actorNr, Game game, GameState from, GameState to, bool full)
            where T : IBitStream
            where U : IDeltaCompressor<T>
        {
            // force makes every field be sent in full with its no-match flag, independent of the
            // baseline.
            bool force = false;
            
            if (from == null)
            {
                // With no baseline the state is compared with itself; force ensures fields are
                // still sent even though they all compare equal.
                from = to;
                force = true;
            }

            // Top-level fields come first; on reading, this decodes staticEntityCount, which the
            // entity loop below relies on.
            compressor.DeltaCompressGameState(stream, from, ref to, force, full);
            // Match state contributes no bits in either compressor, so the call keeps the step
            // order but adds nothing to the stream.
            compressor.DeltaCompressMatchState(stream, from.matchState, ref to.matchState, force, full);
            // End game fields follow the top-level block and precede the map pool.
            compressor.DeltaCompressEndGameState(stream, from.matchState.endGameState, ref to.matchState.endGameState, force, full);

            // Five map pool entries, each a 32-bit Normal field with its own 1-bit flag; an
            // unchanged entry costs one bit.
            for (int i = 0; i < 5; ++i)
            {
                // Copied to stack locals because the compressor takes int pointers.
                int fromValue = from.mapPool[i];
                int toValue = to.mapPool[i];
                compressor.DeltaCompress32BitField(stream, DeltaEncodingType.Normal, 32, &fromValue, &toValue, force);
                // Writes the value back so the reader's decoded entry reaches the state; on the
                // writer the value is unchanged.
                to.mapPool[i] = toValue;
            }

            // Splits by direction because list lengths are known only to the writer; the reader
            // learns them from the stream.
            if (stream.IsWriting())
            {
                // Without full, slots below staticEntityCount are never walked; the reader starts
                // at the same decoded count.
                int startEntityIndex = to.staticEntityCount;
                if (full)
                {
                    // A full snapshot starts at slot 0 so static entities are included too.
                    startEntityIndex = 0;
                    // The glance count travels in 8 bits, so it ranges 0 to 255; the loop runs
                    // over that byte value, so writer and reader process the same number of
                    // entries.
                    byte glanceCount = (byte) to.matchState.glances.Count;
                    stream.SerializeByte(ref glanceCount, 8);
                    for (int i = 0; i < glanceCount; ++i)
                    {
                        GlanceInfo entry = to.matchState.glances[i];
                        // Enum sent as a 32-bit raw value; glances are never delta coded.
                        uint glanceType = (uint) entry.glanceType;
                        stream.SerializeUInt32(ref glanceType, 32);
                        // Each glance costs 96 bits: type, first entity id and second entity id at
                        // 32 bits each.
                        stream.SerializeUInt32(ref entry.entityAID, 32);
                        stream.SerializeUInt32(ref entry.entityBID, 32);
                    }
                }

                // Entities follow the glance list, which is present only in full snapshots.
                WriteEntities(stream, compressor, startEntityIndex, actorNr, from, to, force, full);
            }
            else
            {
                // Math.Max keeps a negative decoded count from producing a negative start index;
                // the value was decoded at the top of this method, so it equals the writer's.
                int startEntityIndex = System.Math.Max(0, to.staticEntityCount);
                if (full)
                {
                    startEntityIndex = 0;
                    byte glanceCount = 0;
                    stream.SerializeByte(ref glanceCount, 8);
                    // The list is rebuilt from the stream rather than merged with existing
                    // entries.
                    to.matchState.glances.Clear();
                    for (int i = 0; i < glanceCount; ++i)
                    {
                        // Each glance is read into a fresh entry before being appended.
                        GlanceInfo entry = new GlanceInfo();
                        uint glanceType = 0;
                        stream.SerializeUInt32(ref glanceType, 32);
                        // The 32-bit value is cast back to the glance enum.
                        entry.glanceType = (Entity.GlanceType) glanceType;
                        stream.SerializeUInt32(ref entry.entityAID, 32);
                        stream.SerializeUInt32(ref entry.entityBID, 32);
                        // Entries are appended in the order the writer listed them.
                        to.matchState.glances.Add(entry);
                    }
                }
                
                // Reads the same slot range the writer walked, marking changed entities dirty.
                ReadEntities(stream, compressor, startEntityIndex, actorNr, game, from, to, full);
                // Runs once after every slot has been read, so all dirty marks from this snapshot
                // are handled together.
                game.world.PartitionDirtyEntities(game);
            }

            // Iterates to.actors.Length; `from` must have at least as many actors, since it is
            // indexed the same way.
            for (int i = 0; i < to.actors.Length; ++i)
            {
                Actor fromActor = from.actors[i];
                Actor toActor = to.actors[i];
                // Each actor writes or reads its own match flags; one unchanged actor costs one
                // match bool, plus another in full snapshots.
                DeltaCompressActor(stream, compressor, fromActor, toActor, force, full);
            }

            // Players go after actors; `from` is indexed with the same bound as `to`.
            for (int i = 0; i < to.players.Length; ++i)
            {
                Player fromPlayer = from.players[i];
                Player toPlayer = to.players[i];
                DeltaCompressPlayer(stream, compressor, game, fromPlayer, toPlayer, force, full);
            }

            // Exactly two teams are coded regardless of how many the arrays hold.
            for (int i = 0; i < 2; ++i)
            {
                Team fromTeam = from.teams[i];
                Team toTeam = to.teams[i];
                DeltaCompressTeam(stream, compressor, fromTeam, toTeam, force, full);
            }

            // Gates are coded last, with their upgrades nested inside each gate.
            for (int i = 0; i < to.gates.Length; ++i)
            {
                TransformGate fromGate = from.gates[i];
                TransformGate toGate = to.gates[i];
                DeltaCompressTransformGate(stream, compressor, fromGate, toGate, force, full);
            }
        }

        /// <summary>
        /// Codes one entity in up to four compressor passes: tag 0 always, tag 1 for player
        /// entities, then one of tags 2, 3 or 4, followed by the entity references and the
        /// animation data. Each pass has its own match bool, so an entity whose only change is its
        /// position costs one bool for each unchanged pass plus the changed position fields.
        /// </summary>
        unsafe void DeltaCompressEntity<T, U>(T stream, U compressor, int actorNr, Entity from, Entity to, bool force, bool full)
            where T : IBitStream
            where U : IDeltaCompressor<T>
        {
            if (force)
            {
                // With force set, the entity is compared with itself, and force then sends every
                // field in full.
                from = to;
            }
            
            // Tag 0 codes identity, type, team, physical shape and similar fields; on reading it
            // also decodes actorNr and entityType, which the branches below test.
            compressor.DeltaCompressEntity(stream, from, ref to, force, full);

            if (to.isPlayerEntity)
            {
                // Tag 1 adds attack, timing and respawn fields for player entities only.
                compressor.DeltaCompressEntity(stream, from, ref to, force, full, 1);
            }

            // When full, or when the receiving actor owns the entity, tag 2 sends exact 32-bit
            // motion values and the movement state; every other entity gets a cheaper group.
            if (full || actorNr == to.actorNr)
            {
                compressor.DeltaCompressEntity(stream, from, ref to, force, full, 2);

                // Flaps are written raw on every pass with no match flag, so their cost does not
                // shrink when they are unchanged.
                for (int i = 0; i < to.flaps.Length; ++i)
                {
                    float value = to.flaps[i];
                    stream.SerializeFloat(ref value);
                    // Writes the read value back; on the writer it is unchanged.
                    to.flaps[i] = value;
                }
            }
            else if (to.entityType == Entity.EntityType.StartGate ||
                     to.entityType == Entity.EntityType.AttackVolume ||
                     to.entityType == Entity.EntityType.HitBox)
            {
                // Tag 4 sends pos, dP, ddP, rotation and localPos as 32-bit Normal fields.
                compressor.DeltaCompressEntity(stream, from, ref to, force, full, 4);
            }
            else
            {
                // Tag 3 sends pos, dP and rotation quantized to 18 bits each; for example pos.x =
                // 10.3 becomes (int)(5273.6 + 0.5) = 5274, plus 131072 gives 136346, which decodes
                // to 5274 / 512 = 10.30078125.
                compressor.DeltaCompressEntity(stream, from, ref to, force, full, 3);
            }

            // Limited to entityReferenceCount, which tag 0 has already coded; the reader clamps
            // that count to the array length first.
            for (int i = 0; i < to.entityReferenceCount; ++i)
            {
                // Ids are unsigned but go through the 32-bit int field coder with their bits
                // unchanged.
                uint fromValue = from.entityReferenceIds[i];
                uint toValue = to.entityReferenceIds[i];
                compressor.DeltaCompress32BitField(
                    stream,
                    DeltaEncodingType.Normal,
                    32,
                    (int*) &fromValue,
                    (int*) &toValue,
                    force);
                // Stores the decoded id on the reader; the writer stores back the same value.
                to.entityReferenceIds[i] = toValue;
            }

            // Runs on both writer and reader after the count-limited loop; entries past the count
            // are never sent.
            to.ClearUnusedEntityReferenceIds();
            
            // Animation data goes last, after all fields that decide entity type have been coded.
            DeltaCompressEntityAnimationData(stream, compressor, actorNr, from, to, force, full);
        }

        /// <summary> Animation data does not get serialized as part of the
        /// entity struct and as such has to be serialized separately here. 
        /// A parent can have one or more children mapping to entities.
        /// The children ids will get serialized as part of the entity struct.
        /// To keep it easy children data will be stored consequently in the 
        /// animation data array of the parent.
        /// We need to iterate over those values based of the attached 
        /// animator. </summary>
        void DeltaCompressEntityAnimationData<T, U>(T stream, U compressor, int actorNr, Entity from, Entity to, bool force, bool full)
            where T : IBitStream
            where U : IDeltaCompressor<T>
        {
            // Number of animation data slots sent for this entity type; types not listed stay at
            // 0, so none are sent and every slot is reset below. For example, a Warrior sends
            // three slots.
            int animatorParentCount = 0;
            // The switch reads to.entityType; on reading, tag 0 has already decoded it, so both
            // ends choose the same count.
            switch (to.entityType)
            {
                case Entity.EntityType.Snail:
                case Entity.EntityType.BerryStack:
                case Entity.EntityType.LaserShot:
                case Entity.EntityType.QueenSpawn:
                case Entity.EntityType.AttackVolume:
                case Entity.EntityType.Dust:
                case Entity.EntityType.LaserMuzzleFlash:
                    animatorParentCount = 1;
                    break;
                case Entity.EntityType.Runner:
                case Entity.EntityType.Queen:
                    animatorParentCount = 2;
                    break;
                case Entity.EntityType.Warrior:
                case Entity.EntityType.TransformGate:
                    animatorParentCount = 3;
                    break;
            }

            // Only the first animatorParentCount slots are coded, each as one compressor pass with
            // its own match bool.
            for (int i = 0; i < animatorParentCount; ++i)
            {
                Data fromData = from.animationData[i];
                Data toData = to.animationData[i];
                // Animation times inside each slot are quantized, so they come back in steps of
                // 1/512.
                compressor.DeltaCompressData(stream, fromData, ref toData, force, full);
            }

            // The remaining slots are reset on both writer and reader each call, so slots beyond
            // the type's count hold the same fixed values on both ends.
            for (int i = animatorParentCount; i < to.animationData.Length; ++i)
            {
                to.animationData[i].Initialize(AnimatorType.None, -1639184457, 0);
            }
        }

        /// <summary>
        /// Actors have a single field group, so this forwards straight to the compressor with the
        /// default tag.
        /// </summary>
        void DeltaCompressActor<T, U>(T stream, U compressor, Actor from, Actor to, bool force, bool full)
            where T : IBitStream
            where U : IDeltaCompressor<T>
        {
            compressor.DeltaCompressActor(stream, from, ref to, force, full);
        }

        /// <summary>
        /// Codes one player: the compressor's player fields, the two id parts, nickname and player
        /// id strings, and in full snapshots the whole input command buffer. On reading, a changed
        /// nickname is also passed through the sanitizer.
        /// </summary>
        unsafe void DeltaCompressPlayer<T, U>(T stream, U compressor, Game game, Player from, Player to, bool force, bool full)
            where T : IBitStream
            where U : IDeltaCompressor<T>
        {
            // Tag 0 player fields plus, in full snapshots, the server-side block.
            compressor.DeltaCompressPlayer(stream, from, ref to, force, full);

            int fromValue = from.id.actorNr;
            int toValue = to.id.actorNr;
            // Delta encoding at 32 bits; DeltaEncodeField describes how that width behaves.
            compressor.DeltaCompress32BitField(stream, DeltaEncodingType.Delta, 32, &fromValue, &toValue, force);
            // Written back so the reader keeps the decoded id; the writer's value is unchanged.
            to.id.actorNr = toValue;

            fromValue = from.id.inputID;
            toValue = to.id.inputID;
            compressor.DeltaCompress32BitField(stream, DeltaEncodingType.Delta, 32, &fromValue, &toValue, force);
            // inputID travels the same way as actorNr, as a 32-bit Delta field.
            to.id.inputID = toValue;

            // The compressor returns the string to keep: the writer returns to.nickname unchanged,
            // and the reader returns either the baseline string or the decoded one.
            to.nickname = compressor.DeltaCompressString(stream, from.nickname, to.nickname, force);
            // playerId uses the same match-flag-then-bytes string layout as nickname.
            to.playerId = compressor.DeltaCompressString(stream, from.playerId, to.playerId, force);

            // Only on reading, and only when the nickname differs from the baseline's; otherwise
            // displayNickname keeps its existing value.
            if (stream.IsReading() && to.nickname != from.nickname)
            {
                // The display form is derived on the receiving side and never sent.
                to.displayNickname = game.stringSanitizer.SanitizeString(to.nickname);
            }

            // The input command buffer is sent only in full snapshots, every entry raw with no
            // match flags.
            if (full)
            {
                for (int i = 0; i < to.inputCommandBuffer.Length; ++i)
                {
                    // Each entry is passed by ref, so on reading it is filled in place.
                    InputCommandSerializer.Serialize(stream, ref to.inputCommandBuffer[i]);
                }
            }
        }
        
        /// <summary>
        /// Codes a team's compressor fields and, in full snapshots, its spawn lists, berry deposit
        /// ids and base position.
        /// </summary>
        void DeltaCompressTeam<T, U>(T stream, U compressor, Team from, Team to, bool force, bool full)
            where T : IBitStream
            where U : IDeltaCompressor<T>
        {
            compressor.DeltaCompressTeam(stream, from, ref to, force, full);

            if (full)
            {
                // Spawn lists are sent only in full snapshots, runner list first and queen list
                // second, each with its own count.
                DeltaCompressSpanwLocations(stream, to.runnerSpawnLocations);
                DeltaCompressSpanwLocations(stream, to.queenSpawnLocations);

                if (stream.IsWriting())
                {
                    // The id count travels in 8 bits, so it covers 0 to 255 entries, and the loop
                    // uses that same byte value.
                    byte depositPositionCount = (byte) to.berryDepositIDs.Count;
                    stream.SerializeByte(ref depositPositionCount, 8);
                    for (int i = 0; i < depositPositionCount; ++i)
                    {
                        uint id = to.berryDepositIDs[i];
                        // Each deposit id is a raw 32-bit value with no delta.
                        stream.SerializeUInt32(ref id, 32);
                    }
                }
                else
                {
                    byte depositPositionCount = 0;
                    stream.SerializeByte(ref depositPositionCount, 8);
                    // The list is rebuilt from the stream on reading.
                    to.berryDepositIDs.Clear();
                    for (int i = 0; i < depositPositionCount; ++i)
                    {
                        uint id = 0;
                        stream.SerializeUInt32(ref id, 32);
                        to.berryDepositIDs.Add(id);
                    }
                }

                // The base position is written raw after the id list in full snapshots.
                stream.SerializeVector2(ref to.basePos);
            }
        }

        /// <summary>
        /// Serializes a spawn list raw: an 8-bit count, then for each entry pos, order, team color
        /// as an int, respawn time, entity id and the ai flag. The two branches must list these
        /// fields in the same order and widths.
        /// </summary>
        void DeltaCompressSpanwLocations<T>(T stream, List<SpawnLocation> spawnLocations) where T : IBitStream
        {
            if (stream.IsWriting())
            {
                // Limits the list to 0 to 255 entries on the wire.
                byte spawnProximityLocationsCount = (byte) spawnLocations.Count;
                stream.SerializeByte(ref spawnProximityLocationsCount, 8);
                for (int i = 0; i < spawnProximityLocationsCount; ++i)
                {
                    // Fields are written from this local copy; nothing is stored back on the
                    // writing side.
                    SpawnLocation spawnLocation = spawnLocations[i];
                    stream.SerializeVector2(ref spawnLocation.pos);

                    stream.SerializeInt(ref spawnLocation.order, 32);
                    // The enum goes through an int local because SerializeInt takes an int by ref.
                    int teamColor = (int) spawnLocation.teamColor;
                    stream.SerializeInt(ref teamColor, 32);
                    stream.SerializeFloat(ref spawnLocation.respawnTime, 32);
                    stream.SerializeUInt32(ref spawnLocation.entityId, 32);
                    stream.SerializeBool(ref spawnLocation.ai);
                }
            }
            else
            {
                byte spawnProximityLocationsCount = 0;
                stream.SerializeByte(ref spawnProximityLocationsCount, 8);
                // The destination list is cleared and refilled, so its previous entries are
                // discarded.
                spawnLocations.Clear();
                for (int i = 0; i < spawnProximityLocationsCount; ++i)
                {
                    // A fresh entry receives each decoded location.
                    SpawnLocation spawnLocation = new SpawnLocation();
                    stream.SerializeVector2(ref spawnLocation.pos);
                    
                    stream.SerializeInt(ref spawnLocation.order, 32);
                    // The starting value only seeds the ref argument; the read overwrites it.
                    int teamColor = (int) spawnLocation.teamColor;
                    stream.SerializeInt(ref teamColor, 32);
                    // The decoded int is cast back to the team color enum.
                    spawnLocation.teamColor = (Team.Color) teamColor;
                    stream.SerializeFloat(ref spawnLocation.respawnTime, 32);
                    stream.SerializeUInt32(ref spawnLocation.entityId, 32);
                    stream.SerializeBool(ref spawnLocation.ai);
                    // Entries are appended in the order the writer listed them.
                    spawnLocations.Add(spawnLocation);
                }
            }
        }

        /// <summary>
        /// Codes a gate's own fields and then each of its upgrades; force compares the gate with
        /// itself so every field is sent.
        /// </summary>
        void DeltaCompressTransformGate<T, U>(T stream, U compressor, TransformGate from, TransformGate to, bool force, bool full)
            where T : IBitStream
            where U : IDeltaCompressor<T>
        {
            if (force)
            {
                from = to;
            }

            // Gate fields: entity id and upgrade count, plus timers in full snapshots.
            compressor.DeltaCompressTransformGate(stream, from, ref to, force, full);

            // Iterates to.upgrades.Length, so `from` must hold at least as many upgrades.
            for (int i = 0; i < to.upgrades.Length; ++i)
            {
                Upgrade fromUpgrade = from.upgrades[i];
                Upgrade toUpgrade = to.upgrades[i];
                // Each upgrade is a separate compressor pass with its own match bool.
                compressor.DeltaCompressUpgrade(stream, fromUpgrade, ref toUpgrade, force, full);
            }
        }

        /// <summary>
        /// Shared, default-constructed baseline used when no acknowledged state exists; the writer
        /// and reader each construct their own copy, so deltas against it agree.
        /// </summary>
        private static GameState emptyGameState = new GameState();
        /// <summary>
        /// Default-constructed baseline for newly added entities on both ends.
        /// </summary>
        private static Entity emptyEntity = new Entity();

        /// <summary>
        /// One contract implemented twice: DeltaCompressor writes a BitStreamWriter and
        /// DeltaUncompressor reads a BitStreamReader. The `to` argument is passed by ref so the
        /// reader can fill it, and tag picks a field group, where entities use tags 0 to 4 and
        /// every other type uses only tag 0.
        /// </summary>
        private interface IDeltaCompressor<T> where T : IBitStream
        {
            /// <summary>
            /// Codes one 32-bit value through int pointers, so floats and unsigned values travel by
            /// their bit patterns; the writer returns true when the value was sent.
            /// </summary>
            unsafe bool DeltaCompress32BitField(
                T stream,
                DeltaEncodingType deltaEncodingType,
                int bits,
                int* fromValue,
                int* toValue,
                bool force);

            /// <summary>
            /// Returns the string the caller should store in its target field.
            /// </summary>
            string DeltaCompressString(
                T stream,
                string from,
                string to,
                bool force);

            /// <summary>
            /// Actor group; with full, a second block for server-only fields follows.
            /// </summary>
            void DeltaCompressActor(
                T stream,
                Actor from,
                ref Actor to,
                bool force,
                bool full,
                int tag = 0);

            /// <summary>
            /// Entity groups chosen by tag: 0 identity and shape, 1 player combat, 2 exact motion,
            /// 3 quantized motion, 4 exact motion for special types.
            /// </summary>
            void DeltaCompressEntity(
                T stream,
                Entity from,
                ref Entity to,
                bool force,
                bool full,
                int tag = 0);

            /// <summary>
            /// Top-level game state fields, plus timers and counters in full snapshots.
            /// </summary>
            void DeltaCompressGameState(
                T stream,
                GameState from,
                ref GameState to,
                bool force,
                bool full,
                int tag = 0);

            void DeltaCompressTeam(
                T stream,
                Team from,
                ref Team to,
                bool force,
                bool full,
                int tag = 0);

            void DeltaCompressPlayer(
                T stream,
                Player from,
                ref Player to,
                bool force,
                bool full,
                int tag = 0);

            void DeltaCompressTransformGate(
                T stream,
                TransformGate from,
                ref TransformGate to,
                bool force,
                bool full,
                int tag = 0);

            void DeltaCompressUpgrade(
                T stream,
                Upgrade from,
                ref Upgrade to,
                bool force,
                bool full,
                int tag = 0);

            void DeltaCompressData(
                T stream,
                Data from,
                ref Data to,
                bool force,
                bool full,
                int tag = 0);

            /// <summary>
            /// Match state group; neither compressor reads or writes any bits for it.
            /// </summary>
            void DeltaCompressMatchState(
                T stream,
                GameState.MatchState from,
                ref GameState.MatchState to,
                bool force,
                bool full,
                int tag = 0);

            void DeltaCompressEndGameState(
                T stream,
                GameState.EndGameState from,
                ref GameState.EndGameState to,
                bool force,
                bool full,
                int tag = 0);
        }

        /// <summary>
        /// Wire value meaning unchanged, written as a single bit.
        /// </summary>
        private static byte DeltaCompressorMatch = (byte) 1;
        /// <summary>
        /// Wire value meaning changed, followed by the field's encoded value.
        /// </summary>
        private static byte DeltaCompressorNoMatch = (byte)0;

        /// <summary>
        /// Writer side of the protocol. Each group method sets `from` to `to` when forcing,
        /// compares the group's fields, writes a match bool and, when the group changed, a force
        /// bool, then writes every field with its own 1-bit flag. With full, a second block follows
        /// with the same layout for server-only fields. Field order in every branch must mirror
        /// DeltaUncompressor.
        /// </summary>
        private class DeltaCompressor : IDeltaCompressor<BitStreamWriter>
        {
            /// <summary>
            /// Fixed point with steps of 1/512, biased by 131072 (2^17) so the result is
            /// non-negative within 18 bits, which covers roughly -256 to +256. For example, 1.25
            /// gives 640 plus 131072, so 131712. The cast truncates toward zero, so the +0.5 rounds
            /// positive values but moves negatives up: -1.0 gives -511.5, truncated to -511.
            /// </summary>
            int QuantizeFloat(float value)
            {
                return ((int)(value * 512 + 0.5f)) + 131072;
            }

            /// <summary>
            /// Writes a one-bit flag: 1 when the string equals the baseline and force is off,
            /// otherwise 0 followed by a 32-bit byte length and the UTF-8 bytes.
            /// </summary>
            public string DeltaCompressString(
                BitStreamWriter stream, 
                string fromStr, 
                string toStr, 
                bool force)
            {
                // string inequality is ordinal content comparison, so an equal string held in a
                // different object still matches.
                if (force || fromStr != toStr)
                {
                    byte noMatch = GameStateSerializer.DeltaCompressorNoMatch;
                    stream.SerializeByte(ref noMatch, 1);

                    // A null string is sent as length 0; an empty string also encodes as length 0,
                    // and the reader returns null for length 0, so both arrive as null.
                    if (toStr == null)
                    {
                        int length = 0;
                        stream.SerializeInt(ref length, 32); 
                    }
                    else
                    {
                        // The length counts UTF-8 bytes, not characters; a two-byte character such
                        // as é adds 16 bits of payload.
                        byte[] utf8Bytes = UTF8Encoding.UTF8.GetBytes(toStr);
                        int length = utf8Bytes.Length;
                        stream.SerializeInt(ref length, 32);
                        // The bit count is the byte length times eight.
                        stream.SerializeByteArray(utf8Bytes, length * 8);
                    }
                }
                else
                {
                    byte match = GameStateSerializer.DeltaCompressorMatch;
                    stream.SerializeByte(ref match, 1);
                }

                // The writer returns the new string unchanged so callers can assign the result on
                // either side.
                return toStr;
            }

            /// <summary>
            /// Writes a value as its offset from the baseline, shifted by half the range so that
            /// small negative offsets become small unsigned numbers. With bits = 8 the mask is 255
            /// and the shift 128: an offset of -3 is sent as a 1 flag plus 125 in 8 bits, while
            /// +200 gives 328, which does not fit and is sent as a 0 flag plus the full 32-bit
            /// value. With bits = 32, as the player id calls pass, C# masks the shift count so 1
            /// &lt;&lt; 32 is 1, the mask is 0 and the shift is 0, and the escape branch is taken.
            /// </summary>
            unsafe void DeltaEncodeField(BitStreamWriter stream, int bits, int toValue, int fromValue)
            {
                int mask = (1 << bits) - 1;
                int delta = toValue - fromValue;
                // Adds half the range so offsets from -(range/2) to range/2 - 1 land in 0 to mask.
                delta += (1 << bits) / 2;
                // Offsets outside the window fall through to the escape branch.
                if (delta >= 0 && delta <= mask)
                {
                    byte match = GameStateSerializer.DeltaCompressorMatch;
                    // For widths of 8 bits or fewer, any offset in 0 to mask fits the byte
                    // unchanged.
                    byte value = (byte) delta;
                    stream.SerializeByte(ref match, 1);
                    stream.SerializeByte(ref value, bits);
                }                
                else
                {
                    byte noMatch = GameStateSerializer.DeltaCompressorNoMatch;
                    stream.SerializeByte(ref noMatch, 1);
                    // The escape sends the new value itself at full width, so any change can be
                    // represented.
                    stream.SerializeInt(ref toValue, 32); 
                }
            }

            /// <summary>
            /// Writes a 1-bit flag, 1 when unchanged and not forced; otherwise 0 followed by the
            /// value in the chosen encoding. Here match and noMatch refer to the instance byte
            /// fields, since no local shadows them. Returns true when the value was written.
            /// </summary>
            public unsafe bool DeltaCompress32BitField(
                BitStreamWriter stream, 
                DeltaEncodingType deltaEncodingType, 
                int bits, 
                int* fromField, 
                int* toField, 
                bool force)
            {
                bool mismatch = false;

                // Values are read through the pointers, so callers can pass a float's address cast
                // to int* and its bits are used unchanged.
                int fromValue = *fromField;
                int toValue = *toField; 

                // The comparison is on the int bit patterns; for reinterpreted floats, 0.0 and
                // -0.0 differ while two NaNs with identical bits match.
                if (!force && fromValue == toValue)
                {
                    stream.SerializeByte(ref match, 1);
                } 
                else
                {
                    mismatch = true;
                    stream.SerializeByte(ref noMatch, 1);

                    // Forcing always uses Normal, so a forced field never depends on the baseline.
                    DeltaEncodingType currentEncodingType = force ? DeltaEncodingType.Normal : deltaEncodingType;
                    // A forced Delta field is written at 32 bits, so its literal carries the whole
                    // value.
                    if (force && deltaEncodingType == DeltaEncodingType.Delta)
                    {
                        bits = 32;
                    }

                    switch (currentEncodingType)
                    {
                        case DeltaEncodingType.Normal:
                            // Normal writes the low `bits` bits; every call in this file passes
                            // 32.
                            stream.SerializeInt(ref toValue, bits);
                            break;
                        case DeltaEncodingType.Delta:
                            DeltaEncodeField(stream, bits, toValue, fromValue);
                            break;
                        case DeltaEncodingType.QuantizedFloat:
                            // The float is read through the int pointer and scaled; the baseline
                            // value plays no part.
                            int signValue = QuantizeFloat(*((float*)toField));
                            // 18 bits hold the biased range 0 to 262143 produced by QuantizeFloat.
                            stream.SerializeInt(ref signValue, 18);
                            break;
                    }
                    
                }
                // Callers in this file ignore the result.
                return mismatch;
            }

            /// <summary>
            /// 64-bit counterpart for doubles passed as ulong pointers: a 1-bit flag, then on
            /// change the raw 64 bits. The encoding type argument does not change the output.
            /// </summary>
            public unsafe bool DeltaCompress64BitField(
                BitStreamWriter stream, 
                DeltaEncodingType deltaEncodingType, 
                int bits, 
                ulong* fromField, 
                ulong* toField, 
                bool force)
            {
                bool mismatch = false;

                ulong fromValue = *fromField;
                ulong toValue = *toField; 

                // Compares the 64-bit patterns, so doubles are compared bitwise.
                if (!force && fromValue == toValue)
                {
                    stream.SerializeByte(ref match, 1);
                } 
                else
                {
                    mismatch = true;
                    stream.SerializeByte(ref noMatch, 1);
                    // Writes the double's raw bits; the callers pass 64 for the width.
                    stream.SerializeUInt64(ref toValue, bits);
                }
                return mismatch;
            }

            /// <summary>
            /// Writes the actor group: match bool, force bool when changed, then actorIndex,
            /// actorNr, simTick, serverSimTick and ping, each as a 1-bit flag plus 32 bits when
            /// that field changed. If only simTick changed, that is two bools, four single flag
            /// bits and 33 bits. With full, processingSimTick follows in its own block.
            /// </summary>
            public unsafe void DeltaCompressActor(
                BitStreamWriter stream, 
                Actor from, 
                ref Actor to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                if (force)
                {
                    // When forcing, comparing the actor with itself makes every field equal, and
                    // force then still sends each of them.
                    from = to;
                }
            
                // Starts as changed, which is the result used when forcing.
                bool match = false;

                if (!force)
                {
                    // Assumed unchanged until a compared field differs.
                    match = true;
                    
                    // Actors have only tag 0; any other tag leaves match true.
                    if (tag == 0)
                    {
                        // The checks stop at the first differing field, since a single difference
                        // is enough to send the group.
                        if (match && from.actorIndex != to.actorIndex)
                        {
                            match = false;
                        }
                        else if (match && from.actorNr != to.actorNr)
                        {
                            match = false;
                        }
                        else if (match && from.simTick != to.simTick)
                        {
                            match = false;
                        }
                        else if (match && from.serverSimTick != to.serverSimTick)
                        {
                            match = false;
                        }
                        else if (match && from.ping != to.ping)
                        {
                            match = false;
                        }
                    }
                }
                else
                {
                    match = false;
                }

                // Locals because SerializeBool takes its argument by ref.
                bool m = true;
                bool nm = false;
                // The force bool is written only after a false match bool; the reader reads it
                // only in that case.
                if (match && !force)
                {
                    stream.SerializeBool(ref m);
                }
                else
                {
                    stream.SerializeBool(ref nm);
                    // The reader takes force from this bit rather than from its own argument.
                    stream.SerializeBool(ref force);
                }
            
                // When the group changed, each field still carries its own flag, so unchanged
                // fields inside a changed group cost one bit each.
                if (tag == 0 && !match)
                {
                    {
                        // Each field is copied to int locals so its address can be passed; the
                        // cast preserves the bit pattern of unsigned values.
                        int fromV = (int) from.actorIndex;
                        int toV = (int) to.actorIndex;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.actorNr;
                        int toV = (int) to.actorNr;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        // simTick is unsigned; its 32 bits travel unchanged through the int local.
                        int fromV = (int) from.simTick;
                        int toV = (int) to.simTick;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.serverSimTick;
                        int toV = (int) to.serverSimTick;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.ping;
                        int toV = (int) to.ping;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }
                }

                // Server-only block, present only in full snapshots, with its own match bool and
                // force bool.
                if (full)
                {
                    // Recomputed from scratch for the full-only fields.
                    match = false;

                    if (!force)
                    {
                        match = true;
                    
                        if (tag == 0)
                        {
                            if (match && from.processingSimTick != to.processingSimTick)
                            {
                                match = false;
                            }
                        }
                    }
                    else
                    {
                        match = false;
                    }

                    m = true;
                    nm = false;
                    if (match && !force)
                    {
                        stream.SerializeBool(ref m);
                        // Returning on a match is safe because nothing follows the full block.
                        return;
                    }

                    stream.SerializeBool(ref nm);
                    // As in the first block, force is written only after a false match bool.
                    stream.SerializeBool(ref force);

                    if (tag == 0)
                    {
                        int fromV = (int) from.processingSimTick;
                        int toV = (int) to.processingSimTick;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }
                }
            }

            /// <summary>
            /// Writes one entity field group selected by tag, with the same layout as the actor
            /// group: match bool, force bool when changed, per-field flags, then a full-only block.
            /// A forced tag 0 pass costs 579 bits after its two bools: thirteen 32-bit fields at 33
            /// bits each and two 8-bit fields at 9 bits each.
            /// </summary>
            public unsafe void DeltaCompressEntity(
                BitStreamWriter stream, 
                Entity from, 
                ref Entity to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                if (force)
                {
                    // When forcing, the entity is compared with itself, and force then still sends
                    // every field.
                    from = to;
                }
            
                bool match = false;

                if (!force)
                {
                    match = true;
                    
                    // Tag 0 compares the identity and shape fields; this list must match the
                    // fields written in case 0 below, or a change could be missed.
                    if (tag == 0)
                    {
                        if (match && from.id != to.id)
                        {
                            match = false;
                        }
                        else if (match && from.actorNr != to.actorNr)
                        {
                            match = false;
                        }
                        else if (match && from.inputID != to.inputID)
                        {
                            match = false;
                        }
                        else if (match && from.tag != to.tag)
                        {
                            match = false;
                        }
                        else if (match && from.entityType != to.entityType)
                        {
                            match = false;
                        }
                        else if (match && from.interactionLayer != to.interactionLayer)
                        {
                            match = false;
                        }
                        else if (match && from.teamColor != to.teamColor)
                        {
                            match = false;
                        }
                        else if (match && from.entityFlag != to.entityFlag)
                        {
                            match = false;
                        }
                        else if (match && from.mass != to.mass)
                        {
                            match = false;
                        }
                        else if (match && from._colliderOffset != to._colliderOffset)
                        {
                            // _colliderOffset is compared as a whole and sent as separate x and y
                            // fields.
                            match = false;
                        }
                        else if (match && from.tweenBreak != to.tweenBreak)
                        {
                            match = false;
                        }
                        else if (match && from.entityReferenceCount != to.entityReferenceCount)
                        {
                            match = false;
                        }
                        else if (match && from.facingRight != to.facingRight)
                        {
                            match = false;
                        }
                        else if (match && from.glanceType != to.glanceType)
                        {
                            match = false;
                        }
                        else if (match && from.colliderVolumeType != to.colliderVolumeType)
                        {
                            match = false;
                        }
                        else if (match && from.dim != to.dim)
                        {
                            // dim is compared as a whole and sent as separate x and y fields.
                            match = false;
                        }
                        else if (match && from.radius != to.radius)
                        {
                            match = false;
                        }
                    }
                    else if (tag == 1)
                    {
                        if (match && from.didJump != to.didJump)
                        {
                            match = false;
                        }
                        else if (match && from.attackTime != to.attackTime)
                        {
                            match = false;
                        }
                        else if (match && from.timeOfAttackStart != to.timeOfAttackStart)
                        {
                            match = false;
                        }
                        else if (match && from.timeOfAttackEnd != to.timeOfAttackEnd)
                        {
                            match = false;
                        }
                        else if (match && from.timeOfAttackCooldownFinish != to.timeOfAttackCooldownFinish)
                        {
                            match = false;
                        }
                        else if (match && from.invincibilityTime != to.invincibilityTime)
                        {
                            match = false;
                        }
                        else if (match && from.respawnTime != to.respawnTime)
                        {
                            match = false;
                        }
                        else if (match && from.mainAttackType != to.mainAttackType)
                        {
                            match = false;
                        }
                        else if (match && from.attackType != to.attackType)
                        {
                            match = false;
                        }
                    }
                    else if (tag == 2)
                    {
                        if (match && from.pos != to.pos)
                        {
                            match = false;
                        }
                        else if (match && from.dP != to.dP)
                        {
                            match = false;
                        }
                        else if (match && from.ddP != to.ddP)
                        {
                            match = false;
                        }
                        else if (match && from.rotationInRadians != to.rotationInRadians)
                        {
                            match = false;
                        }
                        else if (match && from.localPos != to.localPos)
                        {
                            match = false;
                        }
                        else if (match && from.timeSinceLastFlap != to.timeSinceLastFlap)
                        {
                            match = false;
                        }
                        else if (match && from.flapFrames != to.flapFrames)
                        {
                            match = false;
                        }
                        else if (match && from.flapCount != to.flapCount)
                        {
                            match = false;
                        }
                        else if (match && from.dashTime != to.dashTime)
                        {
                            match = false;
                        }
                        else if (match && from.glanceTime != to.glanceTime)
                        {
                            match = false;
                        }
                        else if (match && from.jumpNormal != to.jumpNormal)
                        {
                            match = false;
                        }
                        else if (match && from.jumpSimTick != to.jumpSimTick)
                        {
                            match = false;
                        }
                        else if (match && from.lastGroundedSimTick != to.lastGroundedSimTick)
                        {
                            match = false;
                        }
                        else if (match && from.attackSimTick != to.attackSimTick)
                        {
                            match = false;
                        }
                        else if (match && from.jumpReleased != to.jumpReleased)
                        {
                            match = false;
                        }
                        else if (match && from.inJumpCutoff != to.inJumpCutoff)
                        {
                            match = false;
                        }
                        else if (match && from.simTickSpawned != to.simTickSpawned)
                        {
                            match = false;
                        }
                        else if (match && from.flapForce != to.flapForce)
                        {
                            match = false;
                        }
                        else if (match && from.attackStartedFacingRight != to.attackStartedFacingRight)
                        {
                            match = false;
                        }
                        else if (match && from.berryDepositInteractionType != to.berryDepositInteractionType)
                        {
                            match = false;
                        }
                    }
                    else if (tag == 3)
                    {
                        if (match && from.pos != to.pos)
                        {
                            match = false;
                        }
                        else if (match && from.dP != to.dP)
                        {
                            match = false;
                        }
                        else if (match && from.rotationInRadians != to.rotationInRadians)
                        {
                            match = false;
                        }
                    }
                    else if (tag == 4)
                    {
                        if (match && from.pos != to.pos)
                        {
                            match = false;
                        }
                        else if (match && from.dP != to.dP)
                        {
                            match = false;
                        }
                        else if (match && from.ddP != to.ddP)
                        {
                            match = false;
                        }
                        else if (match && from.rotationInRadians != to.rotationInRadians)
                        {
                            match = false;
                        }
                        else if (match && from.localPos != to.localPos)
                        {
                            match = false;
                        }
                    }
                }
                else
                {
                    match = false;
                }

                bool m = true;
                bool nm = false;
                // m and nm hold the two bool values written for matched and changed groups.
                if (match && !force)
                {
                    stream.SerializeBool(ref m);
                }
                else
                {
                    stream.SerializeBool(ref nm);
                    stream.SerializeBool(ref force);
                }

                // Fields are written only when the group changed; the reader likewise decodes
                // fields only after a false match bool.
                if (!match)
                switch (tag)
                {
                    // Case 0 fields in order: id, actorNr, inputID, tag, entityType,
                    // interactionLayer, teamColor, entityFlag, mass, collider offset x and y,
                    // tweenBreak, entityReferenceCount, facingRight, glanceType,
                    // colliderVolumeType, dim x and y, radius.
                    case 0:
                    {
                        // id is unsigned; the int cast keeps its bits.
                        int fromV = (int) from.id;
                        int toV = (int) to.id;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.actorNr;
                        int toV = (int) to.actorNr;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.inputID;
                        int toV = (int) to.inputID;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    // The tag field goes as a 1-bit flag plus 8 bits when changed; this.match
                    // names the byte field, because the local bool match shadows it.
                    if (!force && from.tag == to.tag)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        // Convert.ToByte throws OverflowException for values outside 0 to 255, so
                        // tag must stay in that range when sent.
                        byte t = System.Convert.ToByte(to.tag);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    {
                        int fromV = (int) from.entityType;
                        int toV = (int) to.entityType;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.interactionLayer;
                        int toV = (int) to.interactionLayer;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.teamColor;
                        int toV = (int) to.teamColor;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.entityFlag;
                        int toV = (int) to.entityFlag;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        float tmpFromField = from.mass;
                        float tmpField = to.mass;
                        // mass goes through the int pointer, so its float bits are sent exactly.
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from._colliderOffset.x;
                        float tmpField = to._colliderOffset.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from._colliderOffset.y;
                        float tmpField = to._colliderOffset.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        int fromV = (int) from.tweenBreak;
                        int toV = (int) to.tweenBreak;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.entityReferenceCount;
                        int toV = (int) to.entityReferenceCount;
                        // The reader clamps this count to the reference array length before the
                        // references are coded.
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    // Booleans go as a 1-bit flag plus 8 bits holding 0 or 1 when changed.
                    if (!force && from.facingRight == to.facingRight)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.facingRight);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    {
                        int fromV = (int) from.glanceType;
                        int toV = (int) to.glanceType;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.colliderVolumeType;
                        int toV = (int) to.colliderVolumeType;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        float tmpFromField = from.dim.x;
                        float tmpField = to.dim.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.dim.y;
                        float tmpField = to.dim.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.radius;
                        float tmpField = to.radius;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }
                    break;
                    // Case 1 fields: didJump, the attack timers, invincibility and respawn times,
                    // and the two attack types.
                    case 1:
                    if (!force && from.didJump == to.didJump)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.didJump);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    {
                        float tmpFromField = from.attackTime;
                        float tmpField = to.attackTime;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.timeOfAttackStart;
                        float tmpField = to.timeOfAttackStart;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.timeOfAttackEnd;
                        float tmpField = to.timeOfAttackEnd;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.timeOfAttackCooldownFinish;
                        float tmpField = to.timeOfAttackCooldownFinish;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.invincibilityTime;
                        float tmpField = to.invincibilityTime;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.respawnTime;
                        float tmpField = to.respawnTime;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        int fromV = (int) from.mainAttackType;
                        int toV = (int) to.mainAttackType;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.attackType;
                        int toV = (int) to.attackType;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }
                    break;
                    // Case 2 sends every motion and movement field at full 32-bit precision.
                    case 2:
                    {
                        float tmpFromField = from.pos.x;
                        float tmpField = to.pos.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.pos.y;
                        float tmpField = to.pos.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.dP.x;
                        float tmpField = to.dP.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.dP.y;
                        float tmpField = to.dP.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.ddP.x;
                        float tmpField = to.ddP.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.ddP.y;
                        float tmpField = to.ddP.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.rotationInRadians;
                        float tmpField = to.rotationInRadians;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.localPos.x;
                        float tmpField = to.localPos.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.localPos.y;
                        float tmpField = to.localPos.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.timeSinceLastFlap;
                        float tmpField = to.timeSinceLastFlap;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        // flapFrames and flapCount are ints, sent as raw 32-bit values.
                        int fromV = (int) from.flapFrames;
                        int toV = (int) to.flapFrames;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.flapCount;
                        int toV = (int) to.flapCount;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        float tmpFromField = from.dashTime;
                        float tmpField = to.dashTime;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.glanceTime;
                        float tmpField = to.glanceTime;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.jumpNormal.x;
                        float tmpField = to.jumpNormal.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.jumpNormal.y;
                        float tmpField = to.jumpNormal.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        // Tick fields are unsigned and keep their bits through the int cast.
                        int fromV = (int) from.jumpSimTick;
                        int toV = (int) to.jumpSimTick;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.lastGroundedSimTick;
                        int toV = (int) to.lastGroundedSimTick;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.attackSimTick;
                        int toV = (int) to.attackSimTick;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    if (!force && from.jumpReleased == to.jumpReleased)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.jumpReleased);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    if (!force && from.inJumpCutoff == to.inJumpCutoff)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.inJumpCutoff);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    {
                        int fromV = (int) from.simTickSpawned;
                        int toV = (int) to.simTickSpawned;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        float tmpFromField = from.flapForce;
                        float tmpField = to.flapForce;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    if (!force && from.attackStartedFacingRight == to.attackStartedFacingRight)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.attackStartedFacingRight);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    {
                        int fromV = (int) from.berryDepositInteractionType;
                        int toV = (int) to.berryDepositInteractionType;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }
                    break;
                    // Case 3 quantizes pos, dP and rotation to 18 bits each; a fully changed pass
                    // costs 5 × 19 = 95 bits instead of 165.
                    case 3:
                    {
                        // Quantized values must stay within roughly ±256 to fit the 18-bit range.
                        float tmpFromField = from.pos.x;
                        float tmpField = to.pos.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.QuantizedFloat, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.pos.y;
                        float tmpField = to.pos.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.QuantizedFloat, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.dP.x;
                        float tmpField = to.dP.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.QuantizedFloat, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.dP.y;
                        float tmpField = to.dP.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.QuantizedFloat, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.rotationInRadians;
                        float tmpField = to.rotationInRadians;
                        DeltaCompress32BitField(stream,DeltaEncodingType.QuantizedFloat, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }
                    break;
                    // Case 4 sends the same motion set as the first part of case 2, at full
                    // precision.
                    case 4:
                    {
                        float tmpFromField = from.pos.x;
                        float tmpField = to.pos.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.pos.y;
                        float tmpField = to.pos.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.dP.x;
                        float tmpField = to.dP.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.dP.y;
                        float tmpField = to.dP.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.ddP.x;
                        float tmpField = to.ddP.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.ddP.y;
                        float tmpField = to.ddP.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.rotationInRadians;
                        float tmpField = to.rotationInRadians;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.localPos.x;
                        float tmpField = to.localPos.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.localPos.y;
                        float tmpField = to.localPos.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }
                    break;
                }

                // The full-only block is coded for every tag, but only tag 0 has fields in it; for
                // tags 1 to 4 it costs a single true bool, or two bools when forced.
                if (full)
                {
                    match = false;

                    if (!force)
                    {
                        match = true;

                        // The full-only fields are compared only for tag 0; other tags leave match
                        // true.
                        if (tag == 0)
                        {
                            if (match && from.inUse != to.inUse)
                            {
                                match = false;
                            }
                            else if (match && from.gateEnteredId != to.gateEnteredId)
                            {
                                match = false;
                            }
                            else if (match && from.serverTimeCanRideSnail != to.serverTimeCanRideSnail)
                            {
                                match = false;
                            }
                            else if (match && from.serverTimeForSnailToFinishEating != to.serverTimeForSnailToFinishEating)
                            {
                                match = false;
                            }
                            else if (match && from.serverTimeToTransform != to.serverTimeToTransform)
                            {
                                match = false;
                            }
                            else if (match && from.serverTimeTillNextDust != to.serverTimeTillNextDust)
                            {
                                match = false;
                            }
                            else if (match && from.selectedUpgradeIndex != to.selectedUpgradeIndex)
                            {
                                match = false;
                            }
                            else if (match && from.interactingEntityId != to.interactingEntityId)
                            {
                                match = false;
                            }
                            else if (match && from.serverTimeToEndBerryDepositInteraction != to.serverTimeToEndBerryDepositInteraction)
                            {
                                match = false;
                            }
                            else if (match && from.warpDirection != to.warpDirection)
                            {
                                match = false;
                            }
                            else if (match && from.serverTimeToRemove != to.serverTimeToRemove)
                            {
                                match = false;
                            }
                            else if (match && from.deathPosition != to.deathPosition)
                            {
                                match = false;
                            }
                            else if (match && from.startSpawnTime != to.startSpawnTime)
                            {
                                match = false;
                            }
                            else if (match && from.triggeredNewAttack != to.triggeredNewAttack)
                            {
                                match = false;
                            }
                            else if (match && from._colliderDirty != to._colliderDirty)
                            {
                                match = false;
                            }
                            else if (match && from.berryCount != to.berryCount)
                            {
                                match = false;
                            }
                            else if (match && from.hitBoxType != to.hitBoxType)
                            {
                                match = false;
                            }
                        }
                    }
                    else
                    {
                        match = false;
                    }

                    m = true;
                    nm = false;
                    if (match && !force)
                    {
                        stream.SerializeBool(ref m);
                        // Nothing follows the full block, so returning here on a match is safe.
                        return;
                    }

                    stream.SerializeBool(ref nm);
                    stream.SerializeBool(ref force);

                    // Full-only fields in order: inUse, gateEnteredId, five server timers,
                    // selectedUpgradeIndex, interactingEntityId, warpDirection,
                    // serverTimeToRemove, deathPosition x and y, startSpawnTime,
                    // triggeredNewAttack, _colliderDirty, berryCount, hitBoxType.
                    if (tag == 0)
                    {
                        // inUse is sent here only in full snapshots; otherwise it comes from the
                        // slot command.
                        if (!force && from.inUse == to.inUse)
                        {
                            stream.SerializeByte(ref this.match, 1);
                        }
                        else
                        {
                            byte t = System.Convert.ToByte(to.inUse);
                            stream.SerializeByte(ref this.noMatch, 1);
                            stream.SerializeByte(ref t, 8);
                        }

                        {
                            int fromV = (int) from.gateEnteredId;
                            int toV = (int) to.gateEnteredId;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        {
                            float tmpFromField = from.serverTimeCanRideSnail;
                            float tmpField = to.serverTimeCanRideSnail;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.serverTimeForSnailToFinishEating;
                            float tmpField = to.serverTimeForSnailToFinishEating;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.serverTimeToTransform;
                            float tmpField = to.serverTimeToTransform;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.serverTimeTillNextDust;
                            float tmpField = to.serverTimeTillNextDust;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            int fromV = (int) from.selectedUpgradeIndex;
                            int toV = (int) to.selectedUpgradeIndex;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        {
                            int fromV = (int) from.interactingEntityId;
                            int toV = (int) to.interactingEntityId;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        {
                            float tmpFromField = from.serverTimeToEndBerryDepositInteraction;
                            float tmpField = to.serverTimeToEndBerryDepositInteraction;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            int fromV = (int) from.warpDirection;
                            int toV = (int) to.warpDirection;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        {
                            float tmpFromField = from.serverTimeToRemove;
                            float tmpField = to.serverTimeToRemove;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.deathPosition.x;
                            float tmpField = to.deathPosition.x;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.deathPosition.y;
                            float tmpField = to.deathPosition.y;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.startSpawnTime;
                            float tmpField = to.startSpawnTime;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        if (!force && from.triggeredNewAttack == to.triggeredNewAttack)
                        {
                            stream.SerializeByte(ref this.match, 1);
                        }
                        else
                        {
                            byte t = System.Convert.ToByte(to.triggeredNewAttack);
                            stream.SerializeByte(ref this.noMatch, 1);
                            stream.SerializeByte(ref t, 8);
                        }

                        if (!force && from._colliderDirty == to._colliderDirty)
                        {
                            stream.SerializeByte(ref this.match, 1);
                        }
                        else
                        {
                            byte t = System.Convert.ToByte(to._colliderDirty);
                            stream.SerializeByte(ref this.noMatch, 1);
                            stream.SerializeByte(ref t, 8);
                        }

                        {
                            int fromV = (int) from.berryCount;
                            int toV = (int) to.berryCount;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        {
                            int fromV = (int) from.hitBoxType;
                            int toV = (int) to.hitBoxType;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the top-level game state with the same layout. If only serverTime changed,
            /// the group costs two bools, sixteen single flag bits and 33 bits. In full snapshots,
            /// timers, the 64-bit totalTime, lastPacketSize and nearWinCondition follow in their
            /// own block.
            /// </summary>
            public unsafe void DeltaCompressGameState(
                BitStreamWriter stream, 
                GameState from, 
                ref GameState to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                if (force)
                {
                    // When forcing, the state is compared with itself, and force then sends every
                    // field.
                    from = to;
                }
            
                bool match = false;

                if (!force)
                {
                    match = true;
                    
                    // Compared fields must be the same set as the fields written below.
                    if (tag == 0)
                    {
                        if (match && from.levelId != to.levelId)
                        {
                            match = false;
                        }
                        else if (match && from.selectedLevelId != to.selectedLevelId)
                        {
                            match = false;
                        }
                        else if (match && from.matchType != to.matchType)
                        {
                            match = false;
                        }
                        else if (match && from.gameMode != to.gameMode)
                        {
                            match = false;
                        }
                        else if (match && from.staticEntityCount != to.staticEntityCount)
                        {
                            // staticEntityCount is coded here, before the entity loop that uses it
                            // as its start index.
                            match = false;
                        }
                        else if (match && from.dynamicEntityCount != to.dynamicEntityCount)
                        {
                            match = false;
                        }
                        else if (match && from.actorCount != to.actorCount)
                        {
                            match = false;
                        }
                        else if (match && from.playerCount != to.playerCount)
                        {
                            match = false;
                        }
                        else if (match && from.gateCount != to.gateCount)
                        {
                            match = false;
                        }
                        else if (match && from.serverTime != to.serverTime)
                        {
                            match = false;
                        }
                        else if (match && from.paused != to.paused)
                        {
                            match = false;
                        }
                        else if (match && from.startGameCountdown != to.startGameCountdown)
                        {
                            match = false;
                        }
                        else if (match && from.totalMatchCount != to.totalMatchCount)
                        {
                            match = false;
                        }
                        else if (match && from.levelBreak != to.levelBreak)
                        {
                            match = false;
                        }
                        else if (match && from.inMatch != to.inMatch)
                        {
                            match = false;
                        }
                        else if (match && from.audioEnabled != to.audioEnabled)
                        {
                            match = false;
                        }
                        else if (match && from.clientPaused != to.clientPaused)
                        {
                            match = false;
                        }
                    }
                }
                else
                {
                    match = false;
                }

                bool m = true;
                bool nm = false;
                if (match && !force)
                {
                    stream.SerializeBool(ref m);
                }
                else
                {
                    stream.SerializeBool(ref nm);
                    stream.SerializeBool(ref force);
                }
            
                // Fields in order: nine ints from levelId to gateCount, serverTime, paused, three
                // more ints, then inMatch, audioEnabled and clientPaused.
                if (tag == 0 && !match)
                {
                    {
                        int fromV = (int) from.levelId;
                        int toV = (int) to.levelId;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.selectedLevelId;
                        int toV = (int) to.selectedLevelId;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.matchType;
                        int toV = (int) to.matchType;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.gameMode;
                        int toV = (int) to.gameMode;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.staticEntityCount;
                        int toV = (int) to.staticEntityCount;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.dynamicEntityCount;
                        int toV = (int) to.dynamicEntityCount;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.actorCount;
                        int toV = (int) to.actorCount;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.playerCount;
                        int toV = (int) to.playerCount;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.gateCount;
                        int toV = (int) to.gateCount;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        float tmpFromField = from.serverTime;
                        float tmpField = to.serverTime;
                        // serverTime is a float sent by its bits through the int pointer.
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    // Bools use a 1-bit flag plus 8 bits; this.match is the byte field, since the
                    // local bool shadows it.
                    if (!force && from.paused == to.paused)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.paused);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    {
                        int fromV = (int) from.startGameCountdown;
                        int toV = (int) to.startGameCountdown;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.totalMatchCount;
                        int toV = (int) to.totalMatchCount;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.levelBreak;
                        int toV = (int) to.levelBreak;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    if (!force && from.inMatch == to.inMatch)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.inMatch);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    if (!force && from.audioEnabled == to.audioEnabled)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.audioEnabled);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    if (!force && from.clientPaused == to.clientPaused)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.clientPaused);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }
                }

                // Full-only block with its own match bool and force bool.
                if (full)
                {
                    match = false;

                    if (!force)
                    {
                        match = true;

                        if (tag == 0)
                        {
                            if (match && from.serverTimeToStartGame != to.serverTimeToStartGame)
                            {
                                match = false;
                            }
                            else if (match && from.serverTimeForSnailLook != to.serverTimeForSnailLook)
                            {
                                match = false;
                            }
                            else if (match && from.resetDelay != to.resetDelay)
                            {
                                match = false;
                            }
                            else if (match && from.resetDuration != to.resetDuration)
                            {
                                match = false;
                            }
                            else if (match && from.totalTime != to.totalTime)
                            {
                                match = false;
                            }
                            else if (match && from.lastPacketSize != to.lastPacketSize)
                            {
                                // lastPacketSize compares the value ReceiveSnapshot stores, so it
                                // travels only in full snapshots.
                                match = false;
                            }
                            else if (match && from.nearWinCondition != to.nearWinCondition)
                            {
                                match = false;
                            }
                        }
                    }
                    else
                    {
                        match = false;
                    }

                    m = true;
                    nm = false;
                    if (match && !force)
                    {
                        stream.SerializeBool(ref m);
                        // Returning on a match is safe because nothing follows.
                        return;
                    }

                    stream.SerializeBool(ref nm);
                    stream.SerializeBool(ref force);

                    if (tag == 0)
                    {
                        {
                            float tmpFromField = from.serverTimeToStartGame;
                            float tmpField = to.serverTimeToStartGame;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.serverTimeForSnailLook;
                            float tmpField = to.serverTimeForSnailLook;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.resetDelay;
                            float tmpField = to.resetDelay;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.resetDuration;
                            float tmpField = to.resetDuration;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            double tmpFromField = from.totalTime;
                            double tmpField = to.totalTime;
                            // totalTime is a double sent as 64 raw bits with a 1-bit flag.
                            DeltaCompress64BitField(stream,DeltaEncodingType.Normal, 64, (ulong*)&tmpFromField, (ulong*)&tmpField, force);
                        }

                        {
                            int fromV = (int) from.lastPacketSize;
                            int toV = (int) to.lastPacketSize;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        if (!force && from.nearWinCondition == to.nearWinCondition)
                        {
                            stream.SerializeByte(ref this.match, 1);
                        }
                        else
                        {
                            byte t = System.Convert.ToByte(to.nearWinCondition);
                            stream.SerializeByte(ref this.noMatch, 1);
                            stream.SerializeByte(ref t, 8);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the team group: color, blackTeam, matchPoints, lastBerryDepositEntityId, then
            /// in full snapshots berryCount, queenKills, snailWin, basePos and lastAlertTime.
            /// </summary>
            public unsafe void DeltaCompressTeam(
                BitStreamWriter stream, 
                Team from, 
                ref Team to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                if (force)
                {
                    // When forcing, the team is compared with itself, and force then sends every
                    // field.
                    from = to;
                }
            
                bool match = false;

                if (!force)
                {
                    match = true;
                    
                    if (tag == 0)
                    {
                        if (match && from.color != to.color)
                        {
                            match = false;
                        }
                        else if (match && from.blackTeam != to.blackTeam)
                        {
                            match = false;
                        }
                        else if (match && from.matchPoints != to.matchPoints)
                        {
                            match = false;
                        }
                        else if (match && from.lastBerryDepositEntityId != to.lastBerryDepositEntityId)
                        {
                            match = false;
                        }
                    }
                }
                else
                {
                    match = false;
                }

                bool m = true;
                bool nm = false;
                if (match && !force)
                {
                    stream.SerializeBool(ref m);
                }
                else
                {
                    stream.SerializeBool(ref nm);
                    stream.SerializeBool(ref force);
                }
            
                if (tag == 0 && !match)
                {
                    {
                        int fromV = (int) from.color;
                        int toV = (int) to.color;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    if (!force && from.blackTeam == to.blackTeam)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.blackTeam);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    // matchPoints goes as a 1-bit flag plus 8 bits.
                    if (!force && from.matchPoints == to.matchPoints)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        // Convert.ToByte throws OverflowException for values outside 0 to 255, so
                        // matchPoints must stay in that range when sent.
                        byte t = System.Convert.ToByte(to.matchPoints);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    {
                        int fromV = (int) from.lastBerryDepositEntityId;
                        int toV = (int) to.lastBerryDepositEntityId;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }
                }

                // Full-only block; basePos sent here is also written raw by the generic team
                // method afterwards.
                if (full)
                {
                    match = false;

                    if (!force)
                    {
                        match = true;

                        if (tag == 0)
                        {
                            if (match && from.berryCount != to.berryCount)
                            {
                                match = false;
                            }
                            else if (match && from.queenKills != to.queenKills)
                            {
                                match = false;
                            }
                            else if (match && from.snailWin != to.snailWin)
                            {
                                match = false;
                            }
                            else if (match && from.basePos != to.basePos)
                            {
                                match = false;
                            }
                            else if (match && from.lastAlertTime != to.lastAlertTime)
                            {
                                match = false;
                            }
                        }
                    }
                    else
                    {
                        match = false;
                    }

                    m = true;
                    nm = false;
                    if (match && !force)
                    {
                        stream.SerializeBool(ref m);
                        // Returning on a match is safe because nothing follows.
                        return;
                    }

                    stream.SerializeBool(ref nm);
                    stream.SerializeBool(ref force);

                    if (tag == 0)
                    {
                        {
                            int fromV = (int) from.berryCount;
                            int toV = (int) to.berryCount;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        {
                            int fromV = (int) from.queenKills;
                            int toV = (int) to.queenKills;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        if (!force && from.snailWin == to.snailWin)
                        {
                            stream.SerializeByte(ref this.match, 1);
                        }
                        else
                        {
                            byte t = System.Convert.ToByte(to.snailWin);
                            stream.SerializeByte(ref this.noMatch, 1);
                            stream.SerializeByte(ref t, 8);
                        }

                        {
                            float tmpFromField = from.basePos.x;
                            float tmpField = to.basePos.x;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.basePos.y;
                            float tmpField = to.basePos.y;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            double tmpFromField = from.lastAlertTime;
                            double tmpField = to.lastAlertTime;
                            // lastAlertTime is a double sent as 64 raw bits.
                            DeltaCompress64BitField(stream,DeltaEncodingType.Normal, 64, (ulong*)&tmpFromField, (ulong*)&tmpField, force);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the player group: ten lobby and role fields, then in full snapshots input
            /// timing, presence, buffer count, team comms, party and emote fields.
            /// </summary>
            public unsafe void DeltaCompressPlayer(
                BitStreamWriter stream, 
                Player from, 
                ref Player to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                if (force)
                {
                    // When forcing, the player is compared with itself, and force then sends every
                    // field.
                    from = to;
                }
            
                bool match = false;

                if (!force)
                {
                    match = true;
                    
                    if (tag == 0)
                    {
                        if (match && from.playerIndex != to.playerIndex)
                        {
                            match = false;
                        }
                        else if (match && from.ready != to.ready)
                        {
                            match = false;
                        }
                        else if (match && from.partyLeader != to.partyLeader)
                        {
                            match = false;
                        }
                        else if (match && from.type != to.type)
                        {
                            match = false;
                        }
                        else if (match && from.entitySkin != to.entitySkin)
                        {
                            match = false;
                        }
                        else if (match && from.team != to.team)
                        {
                            match = false;
                        }
                        else if (match && from.superlativeVote != to.superlativeVote)
                        {
                            match = false;
                        }
                        else if (match && from.preferredRole != to.preferredRole)
                        {
                            match = false;
                        }
                        else if (match && from.aiControlled != to.aiControlled)
                        {
                            match = false;
                        }
                        else if (match && from.wantsRematch != to.wantsRematch)
                        {
                            match = false;
                        }
                    }
                }
                else
                {
                    match = false;
                }

                bool m = true;
                bool nm = false;
                if (match && !force)
                {
                    stream.SerializeBool(ref m);
                }
                else
                {
                    stream.SerializeBool(ref nm);
                    stream.SerializeBool(ref force);
                }
            
                // Fields in order: playerIndex, ready, partyLeader, type, entitySkin, team,
                // superlativeVote, preferredRole, aiControlled, wantsRematch.
                if (tag == 0 && !match)
                {
                    {
                        int fromV = (int) from.playerIndex;
                        int toV = (int) to.playerIndex;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    if (!force && from.ready == to.ready)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.ready);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    if (!force && from.partyLeader == to.partyLeader)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.partyLeader);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    {
                        int fromV = (int) from.type;
                        int toV = (int) to.type;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.entitySkin;
                        int toV = (int) to.entitySkin;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.team;
                        int toV = (int) to.team;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.superlativeVote;
                        int toV = (int) to.superlativeVote;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.preferredRole;
                        int toV = (int) to.preferredRole;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    if (!force && from.aiControlled == to.aiControlled)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.aiControlled);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    if (!force && from.wantsRematch == to.wantsRematch)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.wantsRematch);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }
                }

                // Full-only block with its own match bool and force bool.
                if (full)
                {
                    match = false;

                    if (!force)
                    {
                        match = true;

                        if (tag == 0)
                        {
                            if (match && from.lastInputCommandBufferSimTick != to.lastInputCommandBufferSimTick)
                            {
                                match = false;
                            }
                            else if (match && from.lastInputCommandServerTime != to.lastInputCommandServerTime)
                            {
                                match = false;
                            }
                            else if (match && from.lastActiveInputCommandServerTime != to.lastActiveInputCommandServerTime)
                            {
                                match = false;
                            }
                            else if (match && from.activeInputCommandThisGame != to.activeInputCommandThisGame)
                            {
                                match = false;
                            }
                            else if (match && from.presentAtStartOfGame != to.presentAtStartOfGame)
                            {
                                match = false;
                            }
                            else if (match && from.inputCommandBufferCount != to.inputCommandBufferCount)
                            {
                                match = false;
                            }
                            else if (match && from.teamComms != to.teamComms)
                            {
                                match = false;
                            }
                            else if (match && from.inParty != to.inParty)
                            {
                                match = false;
                            }
                            else if (match && from.lastEmoteTime != to.lastEmoteTime)
                            {
                                match = false;
                            }
                        }
                    }
                    else
                    {
                        match = false;
                    }

                    m = true;
                    nm = false;
                    if (match && !force)
                    {
                        stream.SerializeBool(ref m);
                        // Returning on a match is safe because nothing follows.
                        return;
                    }

                    stream.SerializeBool(ref nm);
                    stream.SerializeBool(ref force);

                    if (tag == 0)
                    {
                        {
                            int fromV = (int) from.lastInputCommandBufferSimTick;
                            int toV = (int) to.lastInputCommandBufferSimTick;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        {
                            double tmpFromField = from.lastInputCommandServerTime;
                            double tmpField = to.lastInputCommandServerTime;
                            // Server times here are doubles sent as 64 raw bits.
                            DeltaCompress64BitField(stream,DeltaEncodingType.Normal, 64, (ulong*)&tmpFromField, (ulong*)&tmpField, force);
                        }

                        {
                            double tmpFromField = from.lastActiveInputCommandServerTime;
                            double tmpField = to.lastActiveInputCommandServerTime;
                            DeltaCompress64BitField(stream,DeltaEncodingType.Normal, 64, (ulong*)&tmpFromField, (ulong*)&tmpField, force);
                        }

                        if (!force && from.activeInputCommandThisGame == to.activeInputCommandThisGame)
                        {
                            stream.SerializeByte(ref this.match, 1);
                        }
                        else
                        {
                            byte t = System.Convert.ToByte(to.activeInputCommandThisGame);
                            stream.SerializeByte(ref this.noMatch, 1);
                            stream.SerializeByte(ref t, 8);
                        }

                        if (!force && from.presentAtStartOfGame == to.presentAtStartOfGame)
                        {
                            stream.SerializeByte(ref this.match, 1);
                        }
                        else
                        {
                            byte t = System.Convert.ToByte(to.presentAtStartOfGame);
                            stream.SerializeByte(ref this.noMatch, 1);
                            stream.SerializeByte(ref t, 8);
                        }

                        {
                            int fromV = (int) from.inputCommandBufferCount;
                            int toV = (int) to.inputCommandBufferCount;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        {
                            int fromV = (int) from.teamComms;
                            int toV = (int) to.teamComms;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                        }

                        if (!force && from.inParty == to.inParty)
                        {
                            stream.SerializeByte(ref this.match, 1);
                        }
                        else
                        {
                            byte t = System.Convert.ToByte(to.inParty);
                            stream.SerializeByte(ref this.noMatch, 1);
                            stream.SerializeByte(ref t, 8);
                        }

                        {
                            double tmpFromField = from.lastEmoteTime;
                            double tmpField = to.lastEmoteTime;
                            DeltaCompress64BitField(stream,DeltaEncodingType.Normal, 64, (ulong*)&tmpFromField, (ulong*)&tmpField, force);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the gate group: entityID and upgradeCount, then in full snapshots the two
            /// float timers.
            /// </summary>
            public unsafe void DeltaCompressTransformGate(
                BitStreamWriter stream, 
                TransformGate from, 
                ref TransformGate to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                if (force)
                {
                    // When forcing, the gate is compared with itself, and force then sends every
                    // field.
                    from = to;
                }
            
                bool match = false;

                if (!force)
                {
                    match = true;
                    
                    if (tag == 0)
                    {
                        if (match && from.entityID != to.entityID)
                        {
                            match = false;
                        }
                        else if (match && from.upgradeCount != to.upgradeCount)
                        {
                            match = false;
                        }
                    }
                }
                else
                {
                    match = false;
                }

                bool m = true;
                bool nm = false;
                if (match && !force)
                {
                    stream.SerializeBool(ref m);
                }
                else
                {
                    stream.SerializeBool(ref nm);
                    stream.SerializeBool(ref force);
                }
            
                if (tag == 0 && !match)
                {
                    {
                        int fromV = (int) from.entityID;
                        int toV = (int) to.entityID;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.upgradeCount;
                        int toV = (int) to.upgradeCount;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }
                }

                if (full)
                {
                    match = false;

                    if (!force)
                    {
                        match = true;

                        if (tag == 0)
                        {
                            if (match && from.timeBlessed != to.timeBlessed)
                            {
                                match = false;
                            }
                            else if (match && from.timeHeld != to.timeHeld)
                            {
                                match = false;
                            }
                        }
                    }
                    else
                    {
                        match = false;
                    }

                    m = true;
                    nm = false;
                    if (match && !force)
                    {
                        stream.SerializeBool(ref m);
                        // Returning on a match is safe because nothing follows.
                        return;
                    }

                    stream.SerializeBool(ref nm);
                    stream.SerializeBool(ref force);

                    if (tag == 0)
                    {
                        {
                            float tmpFromField = from.timeBlessed;
                            float tmpField = to.timeBlessed;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }

                        {
                            float tmpFromField = from.timeHeld;
                            float tmpField = to.timeHeld;
                            DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes one upgrade: a match bool, and when changed a force bool, available and type.
            /// There is no full block, so a match returns at once.
            /// </summary>
            public unsafe void DeltaCompressUpgrade(
                BitStreamWriter stream, 
                Upgrade from, 
                ref Upgrade to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                if (force)
                {
                    // When forcing, the upgrade is compared with itself, and force then sends
                    // every field.
                    from = to;
                }
            
                bool match = false;

                if (!force)
                {
                    match = true;
                    
                    if (tag == 0)
                    {
                        if (match && from.available != to.available)
                        {
                            match = false;
                        }
                        else if (match && from.type != to.type)
                        {
                            match = false;
                        }
                    }
                }
                else
                {
                    match = false;
                }

                bool m = true;
                bool nm = false;
                if (match && !force)
                {
                    stream.SerializeBool(ref m);
                    // Upgrades have no full-only fields, so nothing else is written on a match.
                    return;
                }

                stream.SerializeBool(ref nm);
                stream.SerializeBool(ref force);
            
                if (tag == 0)
                {
                    if (!force && from.available == to.available)
                    {
                        stream.SerializeByte(ref this.match, 1);
                    }
                    else
                    {
                        byte t = System.Convert.ToByte(to.available);
                        stream.SerializeByte(ref this.noMatch, 1);
                        stream.SerializeByte(ref t, 8);
                    }

                    {
                        int fromV = (int) from.type;
                        int toV = (int) to.type;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }
                }
            }

            /// <summary>
            /// Writes one animation data slot: animationState, animatorType and
            /// animationCurrentTime, with the time quantized.
            /// </summary>
            public unsafe void DeltaCompressData(
                BitStreamWriter stream, 
                Data from, 
                ref Data to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                if (force)
                {
                    // When forcing, the slot is compared with itself, and force then sends every
                    // field.
                    from = to;
                }
            
                bool match = false;

                if (!force)
                {
                    match = true;
                    
                    if (tag == 0)
                    {
                        if (match && from.animationState != to.animationState)
                        {
                            match = false;
                        }
                        else if (match && from.animatorType != to.animatorType)
                        {
                            match = false;
                        }
                        else if (match && from.animationCurrentTime != to.animationCurrentTime)
                        {
                            // The comparison is exact even though the time is sent quantized, so a
                            // sub-step change still sends the group.
                            match = false;
                        }
                    }
                }
                else
                {
                    match = false;
                }

                bool m = true;
                bool nm = false;
                if (match && !force)
                {
                    stream.SerializeBool(ref m);
                    // No full-only block follows, so a match ends the slot.
                    return;
                }

                stream.SerializeBool(ref nm);
                stream.SerializeBool(ref force);
            
                if (tag == 0)
                {
                    {
                        int fromV = (int) from.animationState;
                        int toV = (int) to.animationState;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.animatorType;
                        int toV = (int) to.animatorType;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        float tmpFromField = from.animationCurrentTime;
                        float tmpField = to.animationCurrentTime;
                        // Quantized to 1/512 steps; for example, a time of 0.3 is sent as
                        // (int)(153.6 + 0.5) = 154 and reads back as 154 / 512 = 0.30078125.
                        DeltaCompress32BitField(stream,DeltaEncodingType.QuantizedFloat, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }
                }
            }

            /// <summary>
            /// Emits no bits; the reader counterpart reads none, so the two stay aligned.
            /// </summary>
            public unsafe void DeltaCompressMatchState(
                BitStreamWriter stream, 
                GameState.MatchState from, 
                ref GameState.MatchState to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                if (force)
                {
                    from = to;
                }
            }

            /// <summary>
            /// Writes end-of-game fields: win condition, team, winning entity, hex center x and y,
            /// and the end snapshot enum. There is no full block.
            /// </summary>
            public unsafe void DeltaCompressEndGameState(
                BitStreamWriter stream, 
                GameState.EndGameState from, 
                ref GameState.EndGameState to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                if (force)
                {
                    // When forcing, the end game state is compared with itself, and force then
                    // sends every field.
                    from = to;
                }
            
                bool match = false;

                if (!force)
                {
                    match = true;
                    
                    if (tag == 0)
                    {
                        if (match && from.winCondition != to.winCondition)
                        {
                            match = false;
                        }
                        else if (match && from.team != to.team)
                        {
                            match = false;
                        }
                        else if (match && from.winningEntityId != to.winningEntityId)
                        {
                            match = false;
                        }
                        else if (match && from.hexCenter != to.hexCenter)
                        {
                            match = false;
                        }
                        else if (match && from.endGameSnapshot != to.endGameSnapshot)
                        {
                            match = false;
                        }
                    }
                }
                else
                {
                    match = false;
                }

                bool m = true;
                bool nm = false;
                if (match && !force)
                {
                    stream.SerializeBool(ref m);
                    // Nothing follows, so a match ends the group.
                    return;
                }

                stream.SerializeBool(ref nm);
                stream.SerializeBool(ref force);
            
                if (tag == 0)
                {
                    {
                        int fromV = (int) from.winCondition;
                        int toV = (int) to.winCondition;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.team;
                        int toV = (int) to.team;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        int fromV = (int) from.winningEntityId;
                        int toV = (int) to.winningEntityId;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }

                    {
                        float tmpFromField = from.hexCenter.x;
                        float tmpField = to.hexCenter.x;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        float tmpFromField = from.hexCenter.y;
                        float tmpField = to.hexCenter.y;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, (int*)&tmpFromField, (int*)&tmpField, force);
                    }

                    {
                        int fromV = (int) from.endGameSnapshot;
                        int toV = (int) to.endGameSnapshot;
                        DeltaCompress32BitField(stream,DeltaEncodingType.Normal, 32, &fromV, &toV, force);
                    }
                }
            }

            /// <summary>
            /// Instance copies of the static match values so they can be passed by ref to
            /// SerializeByte.
            /// </summary>
            private byte match = GameStateSerializer.DeltaCompressorMatch;
            /// <summary>
            /// Written as the 1-bit flag before a changed field's value.
            /// </summary>
            private byte noMatch = GameStateSerializer.DeltaCompressorNoMatch;
        }

        private partial class DeltaUncompressor : IDeltaCompressor<BitStreamReader>
        {
            /// <summary>
            /// Inverse of QuantizeFloat: removes the 131072 bias and divides by 512, so 131712
            /// becomes 640 and then 1.25.
            /// </summary>
            float UnQuantizeFloat(int value)
            {
                value -= 131072;
                return value / 512.0f;
            }

            /// <summary>
            /// Reads the string layout from the writer: a 1-bit flag, and when it is not a match, a
            /// 32-bit byte length and that many UTF-8 bytes. A flag of 1 with force off returns the
            /// baseline string.
            /// </summary>
            public string DeltaCompressString(
                BitStreamReader stream, 
                string fromString, 
                string toString, 
                bool force)
            {
                byte match = 0;
                stream.SerializeByte(ref match, 1);
                // Keeps the baseline only when the flag says unchanged and force is off; otherwise
                // a length is expected next.
                if (match == GameStateSerializer.DeltaCompressorMatch && !force)
                {
                    return fromString;
                }

                int length = 0;
                stream.SerializeInt(ref length, 32);

                // Length 0 or less gives null, which is how both null and empty strings arrive.
                // The upper bound keeps length * 8 from overflowing: int.MaxValue / 8 is
                // 268435455, and 268435456 * 8 would be 2^31.
                if (length <= 0 || length > int.MaxValue / 8)
                {
                    return null;
                }
                
                // Buffer sized to the byte length just read.
                byte[] utf8Bytes = new byte[length];
                // Bits requested are bytes times eight, matching the writer.
                stream.SerializeByteArray(utf8Bytes, length * 8);
                // Decodes the UTF-8 bytes written by the writer.
                return UTF8Encoding.UTF8.GetString(utf8Bytes);
            }

            /// <summary>
            /// Reads a field written by the writer's DeltaEncodeField: a flag, then either `bits`
            /// bits holding the shifted offset or a full 32-bit value, and stores the result
            /// through toField.
            /// </summary>
            private unsafe void DeltaEncodeField(BitStreamReader stream, int bits, int fromField, int* toField)
            {
                byte match = 0;
                stream.SerializeByte(ref match, 1);
                // A flag of 1 means the offset form follows.
                if (match == GameStateSerializer.DeltaCompressorMatch)
                {
                    byte value = 0;
                    stream.SerializeByte(ref value, bits);
                    // Undoes the half-range shift; with bits = 8, a stored 125 gives 125 - 128 =
                    // -3, added to the baseline value.
                    int delta = ((int)value) - ((1 << bits) / 2);
                    *toField = (fromField + delta);
                }
                else
                {
                    int tmpField = 0;
                    // The escape form holds the new value itself.
                    stream.SerializeInt(ref tmpField, 32);
                    *toField = (tmpField);
                }
            }

            /// <summary>
            /// Reads the actor group written by DeltaCompressor. The force argument is ignored and
            /// replaced by the bit in the stream. A true match bool copies all five fields from
            /// `from`; otherwise each field is decoded with its own flag.
            /// </summary>
            public unsafe void DeltaCompressActor(
                BitStreamReader stream, 
                Actor from, 
                ref Actor to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                bool match = false;
                // Cleared so force comes only from the stream; it stays false when the group
                // matched.
                force = false;
                
                // The match bool comes first, as the writer emits it.
                stream.SerializeBool(ref match);
                if (!match)
                {
                    // The writer writes force only after a false match bool, so it is read only in
                    // that case.
                    stream.SerializeBool(ref force);
                }
            
                // An unchanged group copies every tag 0 field from the baseline, covering the same
                // fields the writer compared.
                if (match)
                {
                    if (tag == 0)
                    {
                        to.actorIndex = from.actorIndex;
                        to.actorNr = from.actorNr;
                        to.simTick = from.simTick;
                        to.serverSimTick = from.serverSimTick;
                        to.ping = from.ping;
                    }
                }
                else
                {
                    if (tag == 0)
                    {
                        {
                            int tmpFromField = (int) from.actorIndex;
                            // The current value seeds the local, which the decode then replaces or
                            // leaves as the baseline's.
                            int tmpField = (int) to.actorIndex;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            // The decoded bits are stored back into the actor field.
                            to.actorIndex = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.actorNr;
                            int tmpField = (int) to.actorNr;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.actorNr = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.simTick;
                            int tmpField = (int) to.simTick;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            // The cast back to uint restores the unsigned tick from its 32 bits.
                            to.simTick = ((uint) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.serverSimTick;
                            int tmpField = (int) to.serverSimTick;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.serverSimTick = ((uint) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.ping;
                            int tmpField = (int) to.ping;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.ping = ((uint) tmpField);
                        }
                    }
                }

                // Mirrors the writer's full-only block: a match bool, a force bool when changed,
                // then processingSimTick.
                if (full)
                {
                    match = false;
                    // force is cleared again so the full block uses only its own bit from the
                    // stream.
                    force = false;

                    stream.SerializeBool(ref match);
                    if (!match)
                    {
                        stream.SerializeBool(ref force);
                    }

                    if (match)
                    {
                        if (tag == 0)
                        {
                            // On a match, processingSimTick is copied from the baseline.
                            to.processingSimTick = from.processingSimTick;
                        }
                    }
                    else if (tag == 0)
                    {
                        int tmpFromField = (int) from.processingSimTick;
                        int tmpField = (int) to.processingSimTick;			
                        
                        DeltaCompress32BitField(
                            stream, 
                            DeltaEncodingType.Normal, 
                            32, 
                            &tmpFromField, 
                            &tmpField, 
                            force);
                        // Stored back as unsigned.
                        to.processingSimTick = ((uint) tmpField);
                    }
                }
            }

            /// <summary>
            /// Reads an entity field group selected by tag, mirroring
            /// DeltaCompressor.DeltaCompressEntity. A true match bool copies the group's fields
            /// from `from`; otherwise fields are decoded in writer order, then the full-only block
            /// follows when full is set.
            /// </summary>
            public unsafe void DeltaCompressEntity(
                BitStreamReader stream, 
                Entity from, 
                ref Entity to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                bool match = false;
                // Cleared so force comes only from the stream.
                force = false;
                
                stream.SerializeBool(ref match);
                if (!match)
                {
                    // Read only after a false match bool, mirroring the writer.
                    stream.SerializeBool(ref force);
                }
            
                if (match)
                {
                    // Each case copies exactly the fields the writer compared for that tag, so
                    // unchanged groups are restored in full.
                    switch (tag)
                    {
                        case 0:
                            to.id = from.id;
                            to.actorNr = from.actorNr;
                            to.inputID = from.inputID;
                            to.tag = from.tag;
                            to.entityType = from.entityType;
                            to.interactionLayer = from.interactionLayer;
                            to.teamColor = from.teamColor;
                            to.entityFlag = from.entityFlag;
                            to.mass = from.mass;
                            to._colliderOffset = from._colliderOffset;
                            to.tweenBreak = from.tweenBreak;
                            to.entityReferenceCount = from.entityReferenceCount;
                            to.facingRight = from.facingRight;
                            to.glanceType = from.glanceType;
                            to.colliderVolumeType = from.colliderVolumeType;
                            // dim is copied as a whole, matching the writer's whole-vector
                            // comparison.
                            to.dim = from.dim;
                            to.radius = from.radius;
                            break;
                        case 1:
                            to.didJump = from.didJump;
                            to.attackTime = from.attackTime;
                            to.timeOfAttackStart = from.timeOfAttackStart;
                            to.timeOfAttackEnd = from.timeOfAttackEnd;
                            to.timeOfAttackCooldownFinish = from.timeOfAttackCooldownFinish;
                            to.invincibilityTime = from.invincibilityTime;
                            to.respawnTime = from.respawnTime;
                            to.mainAttackType = from.mainAttackType;
                            to.attackType = from.attackType;
                            break;
                        case 2:
                            to.pos = from.pos;
                            to.dP = from.dP;
                            to.ddP = from.ddP;
                            to.rotationInRadians = from.rotationInRadians;
                            to.localPos = from.localPos;
                            to.timeSinceLastFlap = from.timeSinceLastFlap;
                            to.flapFrames = from.flapFrames;
                            to.flapCount = from.flapCount;
                            to.dashTime = from.dashTime;
                            to.glanceTime = from.glanceTime;
                            to.jumpNormal = from.jumpNormal;
                            to.jumpSimTick = from.jumpSimTick;
                            to.lastGroundedSimTick = from.lastGroundedSimTick;
                            to.attackSimTick = from.attackSimTick;
                            to.jumpReleased = from.jumpReleased;
                            to.inJumpCutoff = from.inJumpCutoff;
                            to.simTickSpawned = from.simTickSpawned;
                            to.flapForce = from.flapForce;
                            to.attackStartedFacingRight = from.attackStartedFacingRight;
                            to.berryDepositInteractionType = from.berryDepositInteractionType;
                            break;
                        case 3:
                            to.pos = from.pos;
                            to.dP = from.dP;
                            to.rotationInRadians = from.rotationInRadians;
                            break;
                        case 4:
                            to.pos = from.pos;
                            to.dP = from.dP;
                            to.ddP = from.ddP;
                            to.rotationInRadians = from.rotationInRadians;
                            to.localPos = from.localPos;
                            break;
                    }
                }
                else
                {
                    // Fields are decoded in the same order and with the same encoding the writer
                    // used for that tag.
                    switch (tag)
                    {
                        case 0:
                        {
                            int tmpFromField = (int) from.id;
                            int tmpField = (int) to.id;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            // The decoded bits are stored back as an unsigned id.
                            to.id = ((uint) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.actorNr;
                            int tmpField = (int) to.actorNr;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.actorNr = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.inputID;
                            int tmpField = (int) to.inputID;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.inputID = ((int) tmpField);
                        }

                        {
                            // The tag field uses a 1-bit flag; this.match is the byte field,
                            // because the local bool shadows it.
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.tag = from.tag;
                            }
                            else
                            {
                                // Reset before reading so the 8-bit value is read into a cleared
                                // byte.
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                // The 8-bit value is stored directly into the tag field.
                                to.tag = t;
                            }
                        }

                        {
                            int tmpFromField = (int) from.entityType;
                            int tmpField = (int) to.entityType;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            // The decoded int is cast back to the entity type; later branches in
                            // DeltaCompressEntity and the animation count depend on this value.
                            to.entityType = ((Entity.EntityType) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.interactionLayer;
                            int tmpField = (int) to.interactionLayer;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.interactionLayer = ((Entity.InteractionLayer) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.teamColor;
                            int tmpField = (int) to.teamColor;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.teamColor = ((Team.Color) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.entityFlag;
                            int tmpField = (int) to.entityFlag;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.entityFlag = ((Entity.EntityFlag) tmpField);
                        }

                        {
                            float tmpFromField = from.mass;
                            float tmpField = to.mass;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            // tmpField is a float local filled by its bits, so the cast does not
                            // change the value.
                            to.mass = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from._colliderOffset.x;
                            float tmpField = to._colliderOffset.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to._colliderOffset.x = tmpField;
                        }

                        {
                            float tmpFromField = from._colliderOffset.y;
                            float tmpField = to._colliderOffset.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to._colliderOffset.y = tmpField;
                        }

                        {
                            int tmpFromField = (int) from.tweenBreak;
                            int tmpField = (int) to.tweenBreak;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.tweenBreak = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.entityReferenceCount;
                            int tmpField = (int) to.entityReferenceCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            // Clamped to the reference array's length before the reference loop
                            // uses it: with an array of 4, a decoded 7 becomes 4 and a decoded -2
                            // becomes 0.
                            to.entityReferenceCount = System.Math.Max(0, System.Math.Min((int) tmpField, to.entityReferenceIds.Length));
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.facingRight = from.facingRight;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                // Any nonzero byte becomes true.
                                to.facingRight = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            int tmpFromField = (int) from.glanceType;
                            int tmpField = (int) to.glanceType;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.glanceType = ((Entity.GlanceType) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.colliderVolumeType;
                            int tmpField = (int) to.colliderVolumeType;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.colliderVolumeType = ((Entity.ColliderVolumeType) tmpField);
                        }

                        {
                            float tmpFromField = from.dim.x;
                            float tmpField = to.dim.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.colliderVolume.dim.x = tmpField;
                        }

                        {
                            float tmpFromField = from.dim.y;
                            float tmpField = to.dim.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.colliderVolume.dim.y = tmpField;
                        }

                        {
                            float tmpFromField = from.radius;
                            float tmpField = to.radius;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.radius = ((float) tmpField);
                        }
                        break;
                        // Case 1 mirrors the writer's player combat fields in the same order.
                        case 1:
                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.didJump = from.didJump;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.didJump = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            float tmpFromField = from.attackTime;
                            float tmpField = to.attackTime;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.attackTime = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.timeOfAttackStart;
                            float tmpField = to.timeOfAttackStart;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.timeOfAttackStart = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.timeOfAttackEnd;
                            float tmpField = to.timeOfAttackEnd;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.timeOfAttackEnd = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.timeOfAttackCooldownFinish;
                            float tmpField = to.timeOfAttackCooldownFinish;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.timeOfAttackCooldownFinish = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.invincibilityTime;
                            float tmpField = to.invincibilityTime;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.invincibilityTime = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.respawnTime;
                            float tmpField = to.respawnTime;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.respawnTime = ((float) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.mainAttackType;
                            int tmpField = (int) to.mainAttackType;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            // The attack type enums are restored from their 32-bit values.
                            to.mainAttackType = ((Attack.Type) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.attackType;
                            int tmpField = (int) to.attackType;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.attackType = ((Attack.Type) tmpField);
                        }
                        break;
                        // Case 2 restores the full motion and movement state at 32-bit precision.
                        case 2:
                        {
                            float tmpFromField = from.pos.x;
                            float tmpField = to.pos.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.pos.x = tmpField;
                        }

                        {
                            float tmpFromField = from.pos.y;
                            float tmpField = to.pos.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.pos.y = tmpField;
                        }

                        {
                            float tmpFromField = from.dP.x;
                            float tmpField = to.dP.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.dP.x = tmpField;
                        }

                        {
                            float tmpFromField = from.dP.y;
                            float tmpField = to.dP.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.dP.y = tmpField;
                        }

                        {
                            float tmpFromField = from.ddP.x;
                            float tmpField = to.ddP.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.ddP.x = tmpField;
                        }

                        {
                            float tmpFromField = from.ddP.y;
                            float tmpField = to.ddP.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.ddP.y = tmpField;
                        }

                        {
                            float tmpFromField = from.rotationInRadians;
                            float tmpField = to.rotationInRadians;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.rotationInRadians = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.localPos.x;
                            float tmpField = to.localPos.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.localPos.x = tmpField;
                        }

                        {
                            float tmpFromField = from.localPos.y;
                            float tmpField = to.localPos.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.localPos.y = tmpField;
                        }

                        {
                            float tmpFromField = from.timeSinceLastFlap;
                            float tmpField = to.timeSinceLastFlap;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.timeSinceLastFlap = ((float) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.flapFrames;
                            int tmpField = (int) to.flapFrames;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.flapFrames = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.flapCount;
                            int tmpField = (int) to.flapCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.flapCount = ((int) tmpField);
                        }

                        {
                            float tmpFromField = from.dashTime;
                            float tmpField = to.dashTime;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.dashTime = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.glanceTime;
                            float tmpField = to.glanceTime;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.glanceTime = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.jumpNormal.x;
                            float tmpField = to.jumpNormal.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.jumpNormal.x = tmpField;
                        }

                        {
                            float tmpFromField = from.jumpNormal.y;
                            float tmpField = to.jumpNormal.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.jumpNormal.y = tmpField;
                        }

                        {
                            int tmpFromField = (int) from.jumpSimTick;
                            int tmpField = (int) to.jumpSimTick;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            // Tick fields go back to uint from their 32 bits.
                            to.jumpSimTick = ((uint) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.lastGroundedSimTick;
                            int tmpField = (int) to.lastGroundedSimTick;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.lastGroundedSimTick = ((uint) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.attackSimTick;
                            int tmpField = (int) to.attackSimTick;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.attackSimTick = ((uint) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.jumpReleased = from.jumpReleased;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.jumpReleased = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.inJumpCutoff = from.inJumpCutoff;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.inJumpCutoff = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            int tmpFromField = (int) from.simTickSpawned;
                            int tmpField = (int) to.simTickSpawned;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.simTickSpawned = ((uint) tmpField);
                        }

                        {
                            float tmpFromField = from.flapForce;
                            float tmpField = to.flapForce;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.flapForce = ((float) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.attackStartedFacingRight = from.attackStartedFacingRight;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.attackStartedFacingRight = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            int tmpFromField = (int) from.berryDepositInteractionType;
                            int tmpField = (int) to.berryDepositInteractionType;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.berryDepositInteractionType = ((Entity.BerryDepositInteractionType) tmpField);
                        }
                        break;
                        // Case 3 decodes the five quantized motion values; they come back in steps
                        // of 1/512.
                        case 3:
                        {
                            float tmpFromField = from.pos.x;
                            float tmpField = to.pos.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.QuantizedFloat, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.pos.x = tmpField;
                        }

                        {
                            float tmpFromField = from.pos.y;
                            float tmpField = to.pos.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.QuantizedFloat, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.pos.y = tmpField;
                        }

                        {
                            float tmpFromField = from.dP.x;
                            float tmpField = to.dP.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.QuantizedFloat, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.dP.x = tmpField;
                        }

                        {
                            float tmpFromField = from.dP.y;
                            float tmpField = to.dP.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.QuantizedFloat, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.dP.y = tmpField;
                        }

                        {
                            float tmpFromField = from.rotationInRadians;
                            float tmpField = to.rotationInRadians;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.QuantizedFloat, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.rotationInRadians = ((float) tmpField);
                        }
                        break;
                        // Case 4 decodes the same five motion values as the writer, at full
                        // precision.
                        case 4:
                        {
                            float tmpFromField = from.pos.x;
                            float tmpField = to.pos.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.pos.x = tmpField;
                        }

                        {
                            float tmpFromField = from.pos.y;
                            float tmpField = to.pos.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.pos.y = tmpField;
                        }

                        {
                            float tmpFromField = from.dP.x;
                            float tmpField = to.dP.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.dP.x = tmpField;
                        }

                        {
                            float tmpFromField = from.dP.y;
                            float tmpField = to.dP.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.dP.y = tmpField;
                        }

                        {
                            float tmpFromField = from.ddP.x;
                            float tmpField = to.ddP.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.ddP.x = tmpField;
                        }

                        {
                            float tmpFromField = from.ddP.y;
                            float tmpField = to.ddP.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.ddP.y = tmpField;
                        }

                        {
                            float tmpFromField = from.rotationInRadians;
                            float tmpField = to.rotationInRadians;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.rotationInRadians = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.localPos.x;
                            float tmpField = to.localPos.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.localPos.x = tmpField;
                        }

                        {
                            float tmpFromField = from.localPos.y;
                            float tmpField = to.localPos.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.localPos.y = tmpField;
                        }
                        break;
                    }
                }

                // Mirrors the writer's full-only block; for tags 1 to 4 only the bools are read,
                // since the writer sends no fields for them.
                if (full)
                {
                    match = false;
                    // force is cleared so the full block uses only its own bit from the stream.
                    force = false;

                    stream.SerializeBool(ref match);
                    if (!match)
                    {
                        stream.SerializeBool(ref force);
                    }

                    if (match)
                    {
                        // Only tag 0 carries full-only fields, matching the writer.
                        if (tag == 0)
                        {
                            // On a match, inUse is copied from the baseline along with the other
                            // full-only fields.
                            to.inUse = from.inUse;
                            to.gateEnteredId = from.gateEnteredId;
                            to.serverTimeCanRideSnail = from.serverTimeCanRideSnail;
                            to.serverTimeForSnailToFinishEating = from.serverTimeForSnailToFinishEating;
                            to.serverTimeToTransform = from.serverTimeToTransform;
                            to.serverTimeTillNextDust = from.serverTimeTillNextDust;
                            to.selectedUpgradeIndex = from.selectedUpgradeIndex;
                            to.interactingEntityId = from.interactingEntityId;
                            to.serverTimeToEndBerryDepositInteraction = from.serverTimeToEndBerryDepositInteraction;
                            to.warpDirection = from.warpDirection;
                            to.serverTimeToRemove = from.serverTimeToRemove;
                            to.deathPosition = from.deathPosition;
                            to.startSpawnTime = from.startSpawnTime;
                            to.triggeredNewAttack = from.triggeredNewAttack;
                            to._colliderDirty = from._colliderDirty;
                            to.berryCount = from.berryCount;
                            to.hitBoxType = from.hitBoxType;
                        }
                    }
                    else if (tag == 0)
                    {
                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.inUse = from.inUse;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                // inUse arrives here in full snapshots and overrides the value
                                // ReadEntities set before decoding.
                                to.inUse = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            int tmpFromField = (int) from.gateEnteredId;
                            int tmpField = (int) to.gateEnteredId;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.gateEnteredId = ((uint) tmpField);
                        }

                        {
                            float tmpFromField = from.serverTimeCanRideSnail;
                            float tmpField = to.serverTimeCanRideSnail;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.serverTimeCanRideSnail = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.serverTimeForSnailToFinishEating;
                            float tmpField = to.serverTimeForSnailToFinishEating;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.serverTimeForSnailToFinishEating = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.serverTimeToTransform;
                            float tmpField = to.serverTimeToTransform;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.serverTimeToTransform = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.serverTimeTillNextDust;
                            float tmpField = to.serverTimeTillNextDust;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.serverTimeTillNextDust = ((float) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.selectedUpgradeIndex;
                            int tmpField = (int) to.selectedUpgradeIndex;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.selectedUpgradeIndex = ((uint) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.interactingEntityId;
                            int tmpField = (int) to.interactingEntityId;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.interactingEntityId = ((uint) tmpField);
                        }

                        {
                            float tmpFromField = from.serverTimeToEndBerryDepositInteraction;
                            float tmpField = to.serverTimeToEndBerryDepositInteraction;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.serverTimeToEndBerryDepositInteraction = ((float) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.warpDirection;
                            int tmpField = (int) to.warpDirection;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.warpDirection = ((Entity.WarpDirection) tmpField);
                        }

                        {
                            float tmpFromField = from.serverTimeToRemove;
                            float tmpField = to.serverTimeToRemove;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.serverTimeToRemove = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.deathPosition.x;
                            float tmpField = to.deathPosition.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.deathPosition.x = tmpField;
                        }

                        {
                            float tmpFromField = from.deathPosition.y;
                            float tmpField = to.deathPosition.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.deathPosition.y = tmpField;
                        }

                        {
                            float tmpFromField = from.startSpawnTime;
                            float tmpField = to.startSpawnTime;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.startSpawnTime = ((float) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.triggeredNewAttack = from.triggeredNewAttack;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.triggeredNewAttack = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to._colliderDirty = from._colliderDirty;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to._colliderDirty = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            int tmpFromField = (int) from.berryCount;
                            int tmpField = (int) to.berryCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.berryCount = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.hitBoxType;
                            int tmpField = (int) to.hitBoxType;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            // The decoded int is cast back to the hit box enum.
                            to.hitBoxType = ((AttackSystem.HitBoxType) tmpField);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads the top-level game state written by DeltaCompressor.DeltaCompressGameState,
            /// including staticEntityCount, which the generic traversal then uses as the entity
            /// start index.
            /// </summary>
            public unsafe void DeltaCompressGameState(
                BitStreamReader stream, 
                GameState from, 
                ref GameState to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                bool match = false;
                // Cleared so force comes only from the stream.
                force = false;
                
                stream.SerializeBool(ref match);
                if (!match)
                {
                    stream.SerializeBool(ref force);
                }
            
                // An unchanged group copies all seventeen tag 0 fields from the baseline.
                if (match)
                {
                    if (tag == 0)
                    {
                        to.levelId = from.levelId;
                        to.selectedLevelId = from.selectedLevelId;
                        to.matchType = from.matchType;
                        to.gameMode = from.gameMode;
                        to.staticEntityCount = from.staticEntityCount;
                        to.dynamicEntityCount = from.dynamicEntityCount;
                        to.actorCount = from.actorCount;
                        to.playerCount = from.playerCount;
                        to.gateCount = from.gateCount;
                        to.serverTime = from.serverTime;
                        to.paused = from.paused;
                        to.startGameCountdown = from.startGameCountdown;
                        to.totalMatchCount = from.totalMatchCount;
                        to.levelBreak = from.levelBreak;
                        to.inMatch = from.inMatch;
                        to.audioEnabled = from.audioEnabled;
                        to.clientPaused = from.clientPaused;
                    }
                }
                else
                {
                    if (tag == 0)
                    {
                        {
                            int tmpFromField = (int) from.levelId;
                            int tmpField = (int) to.levelId;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.levelId = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.selectedLevelId;
                            int tmpField = (int) to.selectedLevelId;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.selectedLevelId = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.matchType;
                            int tmpField = (int) to.matchType;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.matchType = ((MatchType) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.gameMode;
                            int tmpField = (int) to.gameMode;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.gameMode = ((GameState.GameMode) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.staticEntityCount;
                            int tmpField = (int) to.staticEntityCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            // This count sets where the entity loop starts, so it must be decoded
                            // before ReadEntities runs, which the traversal order guarantees.
                            to.staticEntityCount = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.dynamicEntityCount;
                            int tmpField = (int) to.dynamicEntityCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.dynamicEntityCount = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.actorCount;
                            int tmpField = (int) to.actorCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.actorCount = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.playerCount;
                            int tmpField = (int) to.playerCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.playerCount = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.gateCount;
                            int tmpField = (int) to.gateCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.gateCount = ((int) tmpField);
                        }

                        {
                            float tmpFromField = from.serverTime;
                            float tmpField = to.serverTime;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.serverTime = ((float) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.paused = from.paused;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.paused = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            int tmpFromField = (int) from.startGameCountdown;
                            int tmpField = (int) to.startGameCountdown;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.startGameCountdown = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.totalMatchCount;
                            int tmpField = (int) to.totalMatchCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.totalMatchCount = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.levelBreak;
                            int tmpField = (int) to.levelBreak;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.levelBreak = ((int) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.inMatch = from.inMatch;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.inMatch = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.audioEnabled = from.audioEnabled;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.audioEnabled = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.clientPaused = from.clientPaused;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.clientPaused = System.Convert.ToBoolean(t);
                            }
                        }
                    }
                }

                // Full-only block mirroring the writer: timers, totalTime, lastPacketSize and
                // nearWinCondition.
                if (full)
                {
                    match = false;
                    // force is cleared so the full block uses only its own bit from the stream.
                    force = false;

                    stream.SerializeBool(ref match);
                    if (!match)
                    {
                        stream.SerializeBool(ref force);
                    }

                    if (match)
                    {
                        if (tag == 0)
                        {
                            to.serverTimeToStartGame = from.serverTimeToStartGame;
                            to.serverTimeForSnailLook = from.serverTimeForSnailLook;
                            to.resetDelay = from.resetDelay;
                            to.resetDuration = from.resetDuration;
                            to.totalTime = from.totalTime;
                            to.lastPacketSize = from.lastPacketSize;
                            to.nearWinCondition = from.nearWinCondition;
                        }
                    }
                    else if (tag == 0)
                    {
                        {
                            float tmpFromField = from.serverTimeToStartGame;
                            float tmpField = to.serverTimeToStartGame;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.serverTimeToStartGame = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.serverTimeForSnailLook;
                            float tmpField = to.serverTimeForSnailLook;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.serverTimeForSnailLook = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.resetDelay;
                            float tmpField = to.resetDelay;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.resetDelay = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.resetDuration;
                            float tmpField = to.resetDuration;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.resetDuration = ((float) tmpField);
                        }

                        {
                            double tmpFromField = from.totalTime;
                            double tmpField = to.totalTime;			
                            
                            DeltaCompress64BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                64, 
                                (ulong*)&tmpFromField, 
                                (ulong*)&tmpField, 
                                force);
                            // tmpField is a double filled by its 64 bits, so the cast does not
                            // change the value.
                            to.totalTime = ((double) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.lastPacketSize;
                            int tmpField = (int) to.lastPacketSize;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.lastPacketSize = ((int) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.nearWinCondition = from.nearWinCondition;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.nearWinCondition = System.Convert.ToBoolean(t);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Reads the team group, mirroring DeltaCompressor.DeltaCompressTeam, including its
            /// full-only block.
            /// </summary>
            public unsafe void DeltaCompressTeam(
                BitStreamReader stream, 
                Team from, 
                ref Team to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                bool match = false;
                // Cleared so force comes only from the stream.
                force = false;
                
                stream.SerializeBool(ref match);
                if (!match)
                {
                    stream.SerializeBool(ref force);
                }
            
                if (match)
                {
                    if (tag == 0)
                    {
                        to.color = from.color;
                        to.blackTeam = from.blackTeam;
                        to.matchPoints = from.matchPoints;
                        to.lastBerryDepositEntityId = from.lastBerryDepositEntityId;
                    }
                }
                else
                {
                    if (tag == 0)
                    {
                        {
                            int tmpFromField = (int) from.color;
                            int tmpField = (int) to.color;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.color = ((Team.Color) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.blackTeam = from.blackTeam;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.blackTeam = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.matchPoints = from.matchPoints;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                // matchPoints takes the 8-bit value directly.
                                to.matchPoints = t;
                            }
                        }

                        {
                            int tmpFromField = (int) from.lastBerryDepositEntityId;
                            int tmpField = (int) to.lastBerryDepositEntityId;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.lastBerryDepositEntityId = ((uint) tmpField);
                        }
                    }
                }

                // Full-only block with its own match bool and force bool.
                if (full)
                {
                    match = false;
                    // force is cleared so the full block uses only its own bit from the stream.
                    force = false;

                    stream.SerializeBool(ref match);
                    if (!match)
                    {
                        stream.SerializeBool(ref force);
                    }

                    if (match)
                    {
                        if (tag == 0)
                        {
                            to.berryCount = from.berryCount;
                            to.queenKills = from.queenKills;
                            to.snailWin = from.snailWin;
                            to.basePos = from.basePos;
                            to.lastAlertTime = from.lastAlertTime;
                        }
                    }
                    else if (tag == 0)
                    {
                        {
                            int tmpFromField = (int) from.berryCount;
                            int tmpField = (int) to.berryCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.berryCount = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.queenKills;
                            int tmpField = (int) to.queenKills;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.queenKills = ((int) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.snailWin = from.snailWin;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.snailWin = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            float tmpFromField = from.basePos.x;
                            float tmpField = to.basePos.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.basePos.x = tmpField;
                        }

                        {
                            float tmpFromField = from.basePos.y;
                            float tmpField = to.basePos.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.basePos.y = tmpField;
                        }

                        {
                            double tmpFromField = from.lastAlertTime;
                            double tmpField = to.lastAlertTime;			
                            
                            DeltaCompress64BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                64, 
                                (ulong*)&tmpFromField, 
                                (ulong*)&tmpField, 
                                force);
                            to.lastAlertTime = ((double) tmpField);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads the player group, mirroring DeltaCompressor.DeltaCompressPlayer, including its
            /// full-only block.
            /// </summary>
            public unsafe void DeltaCompressPlayer(
                BitStreamReader stream, 
                Player from, 
                ref Player to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                bool match = false;
                // Cleared so force comes only from the stream.
                force = false;
                
                stream.SerializeBool(ref match);
                if (!match)
                {
                    stream.SerializeBool(ref force);
                }
            
                if (match)
                {
                    if (tag == 0)
                    {
                        to.playerIndex = from.playerIndex;
                        to.ready = from.ready;
                        to.partyLeader = from.partyLeader;
                        to.type = from.type;
                        to.entitySkin = from.entitySkin;
                        to.team = from.team;
                        to.superlativeVote = from.superlativeVote;
                        to.preferredRole = from.preferredRole;
                        to.aiControlled = from.aiControlled;
                        to.wantsRematch = from.wantsRematch;
                    }
                }
                else
                {
                    if (tag == 0)
                    {
                        {
                            int tmpFromField = (int) from.playerIndex;
                            int tmpField = (int) to.playerIndex;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.playerIndex = ((int) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.ready = from.ready;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.ready = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.partyLeader = from.partyLeader;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.partyLeader = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            int tmpFromField = (int) from.type;
                            int tmpField = (int) to.type;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.type = ((Entity.EntityType) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.entitySkin;
                            int tmpField = (int) to.entitySkin;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.entitySkin = ((Entity.EntitySkin) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.team;
                            int tmpField = (int) to.team;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.team = ((Team.Color) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.superlativeVote;
                            int tmpField = (int) to.superlativeVote;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.superlativeVote = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.preferredRole;
                            int tmpField = (int) to.preferredRole;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            // The decoded int is cast back to the preferred role enum.
                            to.preferredRole = ((WebService.Model.PreferredRole) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.aiControlled = from.aiControlled;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.aiControlled = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.wantsRematch = from.wantsRematch;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.wantsRematch = System.Convert.ToBoolean(t);
                            }
                        }
                    }
                }

                // Full-only block mirroring the writer's input timing, presence and party fields.
                if (full)
                {
                    match = false;
                    // force is cleared so the full block uses only its own bit from the stream.
                    force = false;

                    stream.SerializeBool(ref match);
                    if (!match)
                    {
                        stream.SerializeBool(ref force);
                    }

                    if (match)
                    {
                        if (tag == 0)
                        {
                            to.lastInputCommandBufferSimTick = from.lastInputCommandBufferSimTick;
                            to.lastInputCommandServerTime = from.lastInputCommandServerTime;
                            to.lastActiveInputCommandServerTime = from.lastActiveInputCommandServerTime;
                            to.activeInputCommandThisGame = from.activeInputCommandThisGame;
                            to.presentAtStartOfGame = from.presentAtStartOfGame;
                            to.inputCommandBufferCount = from.inputCommandBufferCount;
                            to.teamComms = from.teamComms;
                            to.inParty = from.inParty;
                            to.lastEmoteTime = from.lastEmoteTime;
                        }
                    }
                    else if (tag == 0)
                    {
                        {
                            int tmpFromField = (int) from.lastInputCommandBufferSimTick;
                            int tmpField = (int) to.lastInputCommandBufferSimTick;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.lastInputCommandBufferSimTick = ((uint) tmpField);
                        }

                        {
                            double tmpFromField = from.lastInputCommandServerTime;
                            double tmpField = to.lastInputCommandServerTime;			
                            
                            DeltaCompress64BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                64, 
                                (ulong*)&tmpFromField, 
                                (ulong*)&tmpField, 
                                force);
                            to.lastInputCommandServerTime = ((double) tmpField);
                        }

                        {
                            double tmpFromField = from.lastActiveInputCommandServerTime;
                            double tmpField = to.lastActiveInputCommandServerTime;			
                            
                            DeltaCompress64BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                64, 
                                (ulong*)&tmpFromField, 
                                (ulong*)&tmpField, 
                                force);
                            to.lastActiveInputCommandServerTime = ((double) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.activeInputCommandThisGame = from.activeInputCommandThisGame;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.activeInputCommandThisGame = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.presentAtStartOfGame = from.presentAtStartOfGame;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.presentAtStartOfGame = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            int tmpFromField = (int) from.inputCommandBufferCount;
                            int tmpField = (int) to.inputCommandBufferCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.inputCommandBufferCount = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.teamComms;
                            int tmpField = (int) to.teamComms;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.teamComms = ((Team.Color) tmpField);
                        }

                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.inParty = from.inParty;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.inParty = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            double tmpFromField = from.lastEmoteTime;
                            double tmpField = to.lastEmoteTime;			
                            
                            DeltaCompress64BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                64, 
                                (ulong*)&tmpFromField, 
                                (ulong*)&tmpField, 
                                force);
                            to.lastEmoteTime = ((double) tmpField);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads the gate group, mirroring DeltaCompressor.DeltaCompressTransformGate,
            /// including its full-only timers.
            /// </summary>
            public unsafe void DeltaCompressTransformGate(
                BitStreamReader stream, 
                TransformGate from, 
                ref TransformGate to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                bool match = false;
                // Cleared so force comes only from the stream.
                force = false;
                
                stream.SerializeBool(ref match);
                if (!match)
                {
                    stream.SerializeBool(ref force);
                }
            
                if (match)
                {
                    if (tag == 0)
                    {
                        to.entityID = from.entityID;
                        to.upgradeCount = from.upgradeCount;
                    }
                }
                else
                {
                    if (tag == 0)
                    {
                        {
                            int tmpFromField = (int) from.entityID;
                            int tmpField = (int) to.entityID;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.entityID = ((uint) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.upgradeCount;
                            int tmpField = (int) to.upgradeCount;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.upgradeCount = ((int) tmpField);
                        }
                    }
                }

                if (full)
                {
                    match = false;
                    force = false;

                    stream.SerializeBool(ref match);
                    if (!match)
                    {
                        stream.SerializeBool(ref force);
                    }

                    if (match)
                    {
                        if (tag == 0)
                        {
                            to.timeBlessed = from.timeBlessed;
                            to.timeHeld = from.timeHeld;
                        }
                    }
                    else if (tag == 0)
                    {
                        {
                            float tmpFromField = from.timeBlessed;
                            float tmpField = to.timeBlessed;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.timeBlessed = ((float) tmpField);
                        }

                        {
                            float tmpFromField = from.timeHeld;
                            float tmpField = to.timeHeld;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.timeHeld = ((float) tmpField);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads one upgrade; there is no full-only block, matching the writer.
            /// </summary>
            public unsafe void DeltaCompressUpgrade(
                BitStreamReader stream, 
                Upgrade from, 
                ref Upgrade to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                bool match = false;
                // Cleared so force comes only from the stream.
                force = false;
                
                stream.SerializeBool(ref match);
                if (!match)
                {
                    stream.SerializeBool(ref force);
                }
            
                if (match)
                {
                    if (tag == 0)
                    {
                        to.available = from.available;
                        to.type = from.type;
                    }
                }
                else
                {
                    if (tag == 0)
                    {
                        {
                            byte t = 0;
                            stream.SerializeByte(ref t, 1);
                            if (this.match == t)
                            {
                                to.available = from.available;
                            }
                            else
                            {
                                t = 0;
                                stream.SerializeByte(ref t, 8);
                                to.available = System.Convert.ToBoolean(t);
                            }
                        }

                        {
                            int tmpFromField = (int) from.type;
                            int tmpField = (int) to.type;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.type = ((Upgrade.Type) tmpField);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads one animation data slot; the time comes back in quantized steps of 1/512.
            /// </summary>
            public unsafe void DeltaCompressData(
                BitStreamReader stream, 
                Data from, 
                ref Data to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                bool match = false;
                // Cleared so force comes only from the stream.
                force = false;
                
                stream.SerializeBool(ref match);
                if (!match)
                {
                    stream.SerializeBool(ref force);
                }
            
                if (match)
                {
                    if (tag == 0)
                    {
                        to.animationState = from.animationState;
                        to.animatorType = from.animatorType;
                        to.animationCurrentTime = from.animationCurrentTime;
                    }
                }
                else
                {
                    if (tag == 0)
                    {
                        {
                            int tmpFromField = (int) from.animationState;
                            int tmpField = (int) to.animationState;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.animationState = ((int) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.animatorType;
                            int tmpField = (int) to.animatorType;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.animatorType = ((AnimatorType) tmpField);
                        }

                        {
                            float tmpFromField = from.animationCurrentTime;
                            float tmpField = to.animationCurrentTime;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.QuantizedFloat, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                            to.animationCurrentTime = ((float) tmpField);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads nothing, matching the writer, which emits no bits for match state.
            /// </summary>
            public void DeltaCompressMatchState(
                BitStreamReader stream, 
                GameState.MatchState from, 
                ref GameState.MatchState to, 
                bool force, 
                bool full,
                int tag = 0)
            {
            }

            /// <summary>
            /// Reads end-of-game fields in writer order; there is no full-only block.
            /// </summary>
            public unsafe void DeltaCompressEndGameState(
                BitStreamReader stream, 
                GameState.EndGameState from, 
                ref GameState.EndGameState to, 
                bool force, 
                bool full,
                int tag = 0)
            {
                bool match = false;
                // Cleared so force comes only from the stream.
                force = false;
                
                stream.SerializeBool(ref match);
                if (!match)
                {
                    stream.SerializeBool(ref force);
                }
            
                if (match)
                {
                    if (tag == 0)
                    {
                        to.winCondition = from.winCondition;
                        to.team = from.team;
                        to.winningEntityId = from.winningEntityId;
                        to.hexCenter = from.hexCenter;
                        to.endGameSnapshot = from.endGameSnapshot;
                    }
                }
                else
                {
                    if (tag == 0)
                    {
                        {
                            int tmpFromField = (int) from.winCondition;
                            int tmpField = (int) to.winCondition;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.winCondition = ((GameState.WinCondition) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.team;
                            int tmpField = (int) to.team;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.team = ((Team.Color) tmpField);
                        }

                        {
                            int tmpFromField = (int) from.winningEntityId;
                            int tmpField = (int) to.winningEntityId;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.winningEntityId = ((uint) tmpField);
                        }

                        {
                            float tmpFromField = from.hexCenter.x;
                            float tmpField = to.hexCenter.x;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.hexCenter.x = tmpField;
                        }

                        {
                            float tmpFromField = from.hexCenter.y;
                            float tmpField = to.hexCenter.y;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                (int*)&tmpFromField, 
                                (int*)&tmpField, 
                                force);
                
                            to.hexCenter.y = tmpField;
                        }

                        {
                            int tmpFromField = (int) from.endGameSnapshot;
                            int tmpField = (int) to.endGameSnapshot;			
                            
                            DeltaCompress32BitField(
                                stream, 
                                DeltaEncodingType.Normal, 
                                32, 
                                &tmpFromField, 
                                &tmpField, 
                                force);
                            to.endGameSnapshot = ((GameState.EndGameSnapshot) tmpField);
                        }
                    }
                }
            }

            /// <summary>
            /// Byte value that the 1-bit flag of a single field is compared against.
            /// </summary>
            private byte match = GameStateSerializer.DeltaCompressorMatch;
            /// <summary>
            /// Kept next to the match value so that reader and writer use the same pair.
            /// </summary>
            private byte noMatch = GameStateSerializer.DeltaCompressorNoMatch;
        }
    }
}
