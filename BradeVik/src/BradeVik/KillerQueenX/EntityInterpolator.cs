/*
 * Computes a per-entity render time that trails the simulation, then blends an entity's position
 * and size between the two recorded history snapshots around that time. Update is called with the
 * MatchClient: locally controlled entities follow the client clock minus a fixed lead. Other
 * entities track the actor's latest simTick with a render clock that advances by unscaled frame
 * time and is nudged or reset to stay within the lead. Interpolate turns a rendering time into a
 * tick, GetFrames finds the bracketing entries in the EntityHistory, and the result is written
 * into the supplied entity. Reset zeroes the render time so the next remote Update re-seeds it.
 */
using System;
using System.Collections.Generic;
using GameLogic;
using GameLogic.Utility;
using UnityEngine;

namespace BradeVik.KillerQueenX
{
    public class EntityInterpolator
    {
        private struct LerpFrames
        {
            public EntityHistory.Entry fromState;
            public EntityHistory.Entry toState;
        }

        public bool isLocalControlled = false;
        public bool isPlayerControlled = false;
        public int actorNr;

        public double clientTime;
        public double lastClientTime;
        public double currentRenderTime;
        public double lastRenderTime;
        public uint currentFrame;
        double leadTime;



        /// <summary>
        /// Twice the larger of the two lead frame counts; inputDelayFrames 3 and
        /// interpolationLeadFrames 5 give 10 entries.
        /// </summary>
        public static int EntityHistoryLengthRequired()
        {
            var snapInterpolationParams = Game.gameConfiguration.clientParams;
            int localControlledHistoryLengthRequired = snapInterpolationParams.inputDelayFrames;
            int remoteControlledHistoryLengthRequired = snapInterpolationParams.interpolationLeadFrames;
            return Math.Max(localControlledHistoryLengthRequired, remoteControlledHistoryLengthRequired) * 2;
        }

        /// <summary>
        /// Local entities lead by at least one update interval even when inputDelayFrames is 0,
        /// while remote ones use interpolationLeadFrames as is, so zero there gives no lead.
        /// </summary>
        public EntityInterpolator(bool isLocalControlled, bool isPlayerControlled, int actorNr)
        {
            var snapInterpolationParams = Game.gameConfiguration.clientParams; 
            int minLeadFrames = snapInterpolationParams.inputDelayFrames;
            int remoteControlledLeadFrames = snapInterpolationParams.interpolationLeadFrames;
            this.isLocalControlled = isLocalControlled;
            this.isPlayerControlled = isPlayerControlled;
            this.actorNr = actorNr;
            currentRenderTime = 0f;
            lastRenderTime = 0f;

            if (this.isLocalControlled)
            {
                leadTime = Math.Max(minLeadFrames, 1) * Game.UpdateInterval;
            }
            else
            {
                leadTime = remoteControlledLeadFrames * Game.UpdateInterval;
            }
        }

        public void Update(MatchClient matchClient)
        {
            Game gameLogic = matchClient.gameLogic;
            // Previous values are saved before recomputing; lastClientTime is what lets the remote
            // branch detect a newly arrived tick.
            lastClientTime = clientTime;
            lastRenderTime = currentRenderTime;

            if (isLocalControlled)
            {
                // we generate the snaps, so just interpolate between them
                clientTime = matchClient.clientTime;
                double additionalLag = 0f;
                currentRenderTime = clientTime - leadTime + additionalLag;
            }
            else
            {
                Actor actor = gameLogic.gameState.GetActor(actorNr);
                if (actor != null)
                {
                    // The actor's latest tick converted to seconds; when the actor is missing, all
                    // times keep their previous values.
                    clientTime = actor.simTick * Game.UpdateInterval;
                    // Zero means not yet seeded (by the constructor or Reset), so the render clock
                    // jumps straight to the lead behind the actor.
                    if (currentRenderTime == 0)
                    {
                        currentRenderTime = clientTime - leadTime;
                    }
                    else
                    {
                        currentRenderTime += Time.unscaledDeltaTime;

                        // A 1 ms step per frame pulls curTick toward clientTime; with lead 0.1,
                        // clientTime 2.0 and render 1.95 after the delta, curTick is 2.05, so
                        // render drops to 1.949.
                        double curTick = currentRenderTime + leadTime;
                        //If we're running ahead of the client logic, step back a little bit.
                        //Otherwise speed the timer back up to catch up.
                        if (curTick > clientTime)
                        {
                            currentRenderTime -= 0.001;
                        }
                        else if (curTick < clientTime)
                        {
                            currentRenderTime += 0.001;
                        }


                        // Hard resets happen only on frames where a new tick arrived; with lead
                        // 0.1, clientTime 3.0 and render 2.75 (below 2.8), render snaps to 2.9.
                        if (lastClientTime != clientTime)
                        {
                            //If our interpolation time is more than out of sync with the last received data, bring it back a little.
                            if (currentRenderTime > clientTime)
                            {
                                currentRenderTime = clientTime - leadTime;
                            }
                            else if (currentRenderTime < clientTime - leadTime * 2f)
                            {
                                currentRenderTime = clientTime - leadTime;
                            }
                        }
                   
                    }
                }
            }

            // Truncates to a whole tick: 2.5 intervals gives frame 2.
            currentFrame = (uint)(currentRenderTime / (double)Game.UpdateInterval);
        }

        /// <summary>
        /// Returns null outside 0..count-1, so the search loop can probe neighbours at either end
        /// without throwing.
        /// </summary>
        EntityHistory.Entry GetEntityState(EntityHistory entityHistory, int index)
        {
            if (index >= 0 && index < entityHistory.count)
            {
                return entityHistory.GetItems()[index];
            }
            return null;
        }

        /// <summary>
        /// Guesses the index from the latest entry as if there were one entry per tick, then walks
        /// down or up until an entry at or before frameIndex is followed by one after it; with
        /// count 10, latest simTick 100 and frameIndex 97, the start index is 10 - 3 - 1 = 6.
        /// </summary>
        LerpFrames? GetFrames(EntityHistory entityHistory, int frameIndex)
        {
            EntityHistory.Entry latestState = entityHistory.latestEntry;

            if (latestState == null)
            {
                return null;
            }

            // For a frameIndex past the latest tick the uint difference wraps; cast back to int in
            // an unchecked context it is negative, the index lands at or past count, and no frames
            // are returned.
            int startingEntityStateIndex = entityHistory.count - (int)(latestState.simTick - (uint)frameIndex) - 1;

            if (startingEntityStateIndex < 0 || startingEntityStateIndex > entityHistory.count)
            {
                return null;
            }

            EntityHistory.Entry fromState = null;
            EntityHistory.Entry toState = null;

            bool found = false;
            // The loop needs a valid next index, so the last entry is never examined and a
            // frameIndex equal to the latest tick yields null.
            while (!found && (startingEntityStateIndex >= 0 && startingEntityStateIndex + 1 < entityHistory.count))
            {
                EntityHistory.Entry entityState = GetEntityState(entityHistory, startingEntityStateIndex);
                if (entityState == null)
                {
                    break;
                }
                else if (entityState.simTick == frameIndex)
                {
                    fromState = entityState;
                    EntityHistory.Entry nextState = GetEntityState(entityHistory, startingEntityStateIndex + 1);
                    if (nextState != null && nextState.simTick > frameIndex)
                    {
                        toState = nextState;
                    }
                    found = true;
                }
                else if (entityState.simTick > frameIndex)
                {
                    EntityHistory.Entry previousState = GetEntityState(entityHistory, startingEntityStateIndex - 1);
                    if (previousState != null && previousState.simTick <= frameIndex)
                    {
                        fromState = previousState;
                        toState = entityState;
                        found = true;
                    }
                    else
                    {
                        --startingEntityStateIndex;
                    }
                }
                else if (entityState.simTick < frameIndex)
                {
                    EntityHistory.Entry nextState = GetEntityState(entityHistory, startingEntityStateIndex + 1);
                    if(nextState != null && nextState.simTick > frameIndex)
                    {
                        fromState = entityState;
                        toState = nextState;
                        found = true;
                    }
                    else
                    {
                         startingEntityStateIndex++;
                    }
                }
            }

            if (fromState != null)
            {
                LerpFrames result = new LerpFrames();
                result.fromState = fromState;
                if (toState != null)
                {
                    result.toState = toState;
                }
                else
                {
                    // With no later entry, both ends are the same snapshot, so Interpolate copies
                    // it without blending.
                    result.toState = result.fromState;
                }
                return result;
            }
            else
            {
                return null;
            }
        }

        public bool Interpolate(EntityHistory entityHistory, Entity lerpedEntity, double renderingTime)
        {
            bool interpolationSuccess = false;

            int frameIndex = (int)(renderingTime / Game.UpdateInterval);
            LerpFrames? setOfFrames = GetFrames(entityHistory, frameIndex);

            if (setOfFrames != null)
            {
                // Where are we between the two frames?
                EntityHistory.Entry fromFrame = setOfFrames.Value.fromState;
                EntityHistory.Entry toFrame = setOfFrames.Value.toState;

                // With a from tick of 10, a to tick of 12, UpdateInterval 0.1 and renderingTime
                // 1.05, the time between is 0.05 and the blend factor is 0.05 / 0.2 = 0.25.
                int numFramesBetweenStates = (int)(toFrame.simTick - fromFrame.simTick);
                double fromFrameSimTime = fromFrame.simTick * Game.UpdateInterval;
                double renderingTimeBetween = renderingTime - fromFrameSimTime;

                // Copying toFrame first gives every field but pos and dim the newer snapshot's
                // value; only those two are blended.
                toFrame.entity.CopyTo(lerpedEntity);
                // Equal ticks would divide by zero, so such pairs keep the copied toFrame values,
                // and the method still reports success.
                if (numFramesBetweenStates != 0 && (fromFrame.entity.tweenBreak == toFrame.entity.tweenBreak)) //if tweenBreak then discard previous physics state as it's not important - we want to TP to next pos.
                {
                    float interpolateValue = (float)(renderingTimeBetween / (Game.UpdateInterval * numFramesBetweenStates));

                    lerpedEntity.pos = GameLogic.Math.Vector2.Lerp(fromFrame.entity.pos, toFrame.entity.pos, interpolateValue);
                    lerpedEntity.dim = GameLogic.Math.Vector2.Lerp(fromFrame.entity.dim, toFrame.entity.dim, interpolateValue);
                }

                interpolationSuccess = true;
            }

            return interpolationSuccess;
        }

        public void Reset()
        {
            currentRenderTime = 0f;
        }
    }

}
