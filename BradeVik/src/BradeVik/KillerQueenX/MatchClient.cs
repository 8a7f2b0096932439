/*
 * Runs one player's side of a match. MatchClient stamps each frame's local inputs with a client
 * tick and the server tick, keeps the last 60 frames of them, and resends every frame not yet
 * acknowledged. It then takes in received game state and client commands and routes those commands
 * to gameplay, post-match UI, audio and voice chat. Between ticks it replays unacknowledged inputs
 * on the newest authoritative state for prediction, records entity history, and drives each entity
 * through a local, server or per-remote-actor interpolator. PredictInput can only replay ticks
 * that ProcessInput has stored, so it depends on Tick being given input queues.
 * LocalNetworkManager stands in for the network in local matches: it delays commands and snapshots
 * by half the simulated latency each way, feeds commands to a LocalSimulation through the real bit
 * serializer, and builds per-actor delta snapshots under simulated packet loss.
 */
using GameLogic;
using GameLogic.ClientCommands;
using GameLogic.Interfaces;
using GameLogic.ServerCommands;
using GameLogic.Stats;
using GameLogic.Utility;
using BradeVik.KillerQueenX.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BradeVik.KillerQueenX
{
    using Profile = GameLogic.Profile;
    /// <summary>
    /// Per-client values that Tick fills from incoming commands. The post-match counts stay -1
    /// until a RematchCount command arrives.
    /// </summary>
    public class ClientState
    {
       public bool paused;
       public Options.PlayerNameStates nameTagsPreference;
    
       /// <summary>
       /// Starts at -1 rather than 0 because 0 is a real input ID: the first local input is ID 0
       /// elsewhere in this code.
       /// </summary>
       public int inputIDofPlayerThatPaused = -1;
       /// <summary>
       /// Replaced whole on each PostMatchStats command by deserializing that command's bytes; null
       /// until the first one arrives.
       /// </summary>
       public Tracker postMatchStats;

        /// <summary>
        /// All three counts are written together from a single RematchCount command, so they are
        /// either all -1 or all set.
        /// </summary>
        public int rematchCount = -1;
        public int shuffleCount = -1;
        public int playersAtPostMatchStart = -1;
    
       public ClientState()
       {
           // The saved int is cast straight to the enum, with 0 when nothing was saved. The
           // MatchClient constructor overrides this for spectators.
           nameTagsPreference = (Options.PlayerNameStates) PlatformPlayerPrefs.GetInt("PlayerNamesPreference", 0);
       }
    }
    
    public class MatchClient
    {
        public delegate void RecievePostMatchCommunication(int inputID, int actorNr);
        /// <summary>
        /// Starts with an empty handler, so raising it works with no subscribers. Tick raises it
        /// once per PostMatchCommunicationCommand, passing the sender's input ID and actor number.
        /// </summary>
        public event RecievePostMatchCommunication OnPostMatchCommmunicationRecieved = (inputID, actorNr) => { };
    
        public Game gameLogic = null;
        public ClientState clientState = null;
        /// <summary>
        /// Forwards to the network manager, so it is valid only after networkManager is assigned;
        /// the constructor relies on that order.
        /// </summary>
        public int actorNr => networkManager.actorNr;
        /// <summary>
        /// Client-side tick counter. Each ProcessInput call increments it, stamps it on outgoing
        /// inputs as clientSimTick and uses it as the key in the past-input history.
        /// </summary>
        public uint simTick;
        /// <summary>
        /// Tick of this client's own actor in the newest state. Stored input frames with a higher
        /// tick count as unacknowledged and are resent. Tick leaves it unchanged while a debug
        /// recording plays.
        /// </summary>
        public uint lastAckdSimTick;
        public bool sentDebugMapCommand = false;
        public bool isMasterClient = false;
        public bool visualizeInterpolants = false;
    
        public double clientTime = 0;
    
        public INetworkManager networkManager;
        /// <summary>
        /// Reused every Tick. It is cleared first because ReceiveGameState appends to it rather
        /// than replacing it.
        /// </summary>
        List<ClientCommand> clientCommands = new List<ClientCommand>();
        /// <summary>
        /// Server actor's tick from the most recently received state.
        /// </summary>
        public uint currSimTick;
        public uint simTickForVisuals => serverInterpolator.currentFrame;
        /// <summary>
        /// localInterpolator is bound to this client's actor number and serverInterpolator to actor
        /// 0. Remote actors get their own, kept in remotePlayerInterpolators.
        /// </summary>
        EntityInterpolator localInterpolator;
        EntityInterpolator serverInterpolator;
        GameManager gameManager;
    
        public bool isLocalMatch
        {
            get
            {
                return gameManager.isLocalMatch;
            }
        }
        /// <summary>
        /// At most 60 frames of stamped inputs, oldest first. Once full, the oldest frame's list is
        /// recycled for each new frame.
        /// </summary>
        List<PastInputCommand> pastInputCommands = null;
    
        public struct RecordState
        {
            public IBitStream recordedInputs;
            public Stream recordedInputsStream;
    
            public bool isRecording;
            public bool isPlaying;
    
            public int inputsRecorded;
            public int playbackPosition;
        }
    
        public RecordState recordState;
        ServerCommandSerializer serverCommandSerializer = new ServerCommandSerializer();
        List<ServerCommand> recordedCommands = new List<ServerCommand>();
        List<InputCommand> debugInputCommands = new List<InputCommand>();
        /// <summary>
        /// Side output of PackInputCommands in ProcessInput; it is cleared before each use so
        /// commands are not sent twice.
        /// </summary>
        List<ServerCommand> serverCommandsForServer = new List<ServerCommand>();
    
        /// <summary>
        /// Appends one packed record per call, holding only the inputs from input ID 0, and counts
        /// records in inputsRecorded. DEBUGStartRecording must have succeeded, because
        /// recordedInputs is cast to a writer.
        /// </summary>
        void DEBUGInputRecording(IEnumerable<InputCommand> commands)
        {
            List<InputCommand> filteredCommands = commands.Where(x => x.inputID == 0).ToList();
            serverCommandSerializer.Serialize((BitStreamWriter)recordState.recordedInputs, ServerCommandSerializer.PackInputCommands(filteredCommands, null));
            recordState.inputsRecorded++;
        }
    
        /// <summary>
        /// Reads one record per call. At end of file it closes and reopens the same file, so
        /// playback loops from the start. Entries with a null command are skipped. The returned
        /// list is shared and refilled on the next call.
        /// </summary>
        private List<InputCommand> DEBUGInputPlayback()
        {
            if (recordState.recordedInputsStream.Position == recordState.recordedInputsStream.Length)
            {
                DEBUGEStopPlayback();
                DEBUGStartPlayback();
            }
    
            serverCommandSerializer.Deserialize((BitStreamReader)recordState.recordedInputs, recordedCommands);
            debugInputCommands.Clear();
    
            foreach (ServerCommand serverCommand in recordedCommands)
            {
                if (serverCommand.command != null)
                {
                    debugInputCommands.Add((InputCommand)serverCommand.command);
                }
            }
    
            return debugInputCommands;
        }
    
        public void DEBUGStartRecording()
        {
            // Recording and playback build the same name from the actor number, so each actor has
            // its own file in the working directory.
            string path = "record-" + actorNr + ".ri";
            try
            {
                // FileMode.Create truncates an earlier recording. If opening fails, only a log
                // line is written and isRecording keeps its previous value.
                recordState.recordedInputsStream = new FileStream(path, FileMode.Create);
                recordState.recordedInputs = new BitStreamWriter(recordState.recordedInputsStream);
                recordState.isRecording = true;
                recordState.inputsRecorded = 0;
            }
            catch
            {
                Debug.Log("Could not open input recording file: " + path);
            }
        }
    
        public void DEBUGStopRecording()
        {
            recordState.isRecording = false;
            ((BitStreamWriter)recordState.recordedInputs).Close();
            recordState.recordedInputsStream.Dispose();
        }
    
        public void DEBUGStartPlayback()
        {
            string path = "record-" + actorNr + ".ri";
            try
            {
                // FileMode.Open throws when no recording exists; that is caught and logged, and
                // isPlaying keeps its previous value.
                recordState.recordedInputsStream = new FileStream(path, FileMode.Open);
                recordState.recordedInputs = new BitStreamReader(recordState.recordedInputsStream);
                recordState.isPlaying = true;
                recordState.playbackPosition = 0;
            }
            catch
            {
                Debug.Log("Could not open input recording file: " + path);
            }
        }
    
        public void DEBUGEStopPlayback()
        {
            recordState.isPlaying = false;
            ((BitStreamReader)recordState.recordedInputs).Close();
            recordState.recordedInputsStream.Dispose();
        }
    
        /// <summary>
        /// Assigns the network manager first because actorNr reads through it. It then builds the
        /// logic Game, loads the level and only then creates the interpolators.
        /// </summary>
        public MatchClient(INetworkManager networkManager, GameManager gameManager, int levelId)
        {
            this.networkManager = networkManager;
            this.gameManager = gameManager;
    
            pastInputCommands = new List<PastInputCommand>();
            gameLogic = new Game(new Utility.Logger("Client " + networkManager.actorNr), GamePlatform.Instance, gameManager.stringSanitizer, true);
            clientState = new ClientState();
            
            // Spectators get all name tags regardless of the saved preference.
            if (GameManager.GMInstance.isSpectator)
                clientState.nameTagsPreference = Options.PlayerNameStates.ShowAll;
            
            gameLogic.LoadLevel(levelId);
    
            localInterpolator = new EntityInterpolator(true, false, actorNr);
            serverInterpolator = new EntityInterpolator(false, false, 0);
        }
    
        public bool predictedInputEnabled = true;
    
        public void SendCommand(ServerCommand command, SendCommandFlags flags = SendCommandFlags.Reliable)
        {
            networkManager.SendCommand(command, flags);
        }
    
        /// <summary>
        /// Clears the local, server and every remote-actor interpolator. Tick calls this after the
        /// master client reloads a level.
        /// </summary>
        public void ResetInterpolation()
        {
            localInterpolator.Reset();
            serverInterpolator.Reset();
    
            foreach (var i in remotePlayerInterpolators)
            {
                i.Value.Reset();
            }
        }
    
        public void AdvanceTime(double dT)
        {
            clientTime += dT;
        }
    
        /// <summary>
        /// Per-frame step, in this order: send local input, flush outgoing commands, step the local
        /// sim if this is the master, receive state and commands, reload the level if needed, then
        /// handle commands when active.
        /// </summary>
        public void Tick(List<InputCommand> inputQueue, bool active)
        {
            clientCommands.Clear();
            if (inputQueue != null)
            {
                // A null queue skips input entirely, so simTick does not advance and nothing is
                // sent this Tick.
                ProcessInput(inputQueue, active);
            }
    
            // Delivers queued outgoing commands whose time has come; with LocalNetworkManager this
            // is when they reach the local sim.
            networkManager.DispatchServerCommands();
            // Only the master client of a local match steps the shared local simulation, by one
            // fixed UpdateInterval per Tick. Because of that, extra clients do not step it more
            // often.
            if (isMasterClient && gameManager.isLocalMatch)
            {
                gameManager.localSim.Tick(Game.UpdateInterval);
            }
    
            // Taken before receiving, so a level break that arrives in the new state can be
            // detected by comparing.
            int prevBreak = gameLogic.gameState.levelBreak;
    
            // Drain the global networking queue into the local queue which is updated once per render frame.
            if (networkManager.ReceiveGameState(gameLogic, clientCommands))
            {
                // If this client's actor is not in the new state, lastAckdSimTick keeps its old
                // value.
                Actor actor = gameLogic.gameState.GetActor(actorNr);
                if (actor != null)
                    if (!gameManager.isPlayingDebugRecording)
                            lastAckdSimTick = actor.simTick;
    
                currSimTick = gameLogic.GetServerActor().simTick;
    
                bool newLevelBreak = gameLogic.gameState.levelBreak != prevBreak;
                bool levelChanged = gameLogic.gameState.levelId != gameManager.levelId;
                
                // Reloads when the level-break counter changed or the state names a level other
                // than the one GameManager has. Intro mode never triggers it. Every client reloads
                // the logic level, but only the master client reloads the scene and resets
                // interpolation.
                if ((newLevelBreak || levelChanged) && gameLogic.gameState.gameMode != GameState.GameMode.Intro)
                {
                    gameLogic.LoadLevel(gameLogic.gameState.levelId);
                    if (isMasterClient)
                    {
                        gameManager.LoadLevel(gameLogic.gameState.levelId);
                        ResetInterpolation();
                    }
                }
    
                // When inactive, received commands are not handled at all, and the next Tick
                // clears them.
                if (active)
                {
                    foreach (var command in clientCommands)
                    {
                        switch (command.type)
                        {
                            case ClientCommand.Type.NonVerbalCommunication:
                                DispatchMatchManagerCommand(command);
                                break;
                                
                            case ClientCommand.Type.PostMatchStats:
                                clientState.postMatchStats = Tracker.Deserialize((byte[])command.command);
                                break;
                            case ClientCommand.Type.PostMatchCommunicationCommand:
                                GameLogic.ClientCommands.PostMatchCommunicationCommand postMatchCommunicationCommand = (GameLogic.ClientCommands.PostMatchCommunicationCommand) command.command;
                                OnPostMatchCommmunicationRecieved?.Invoke(postMatchCommunicationCommand.inputID, postMatchCommunicationCommand.actorNr);
                                break;
    
                            case ClientCommand.Type.RematchCount:
                                RematchCountCommand postMatchRematch = (RematchCountCommand) command.command;
                                clientState.rematchCount = postMatchRematch.rematchCount;
                                clientState.shuffleCount = postMatchRematch.shuffleCount;
                                clientState.playersAtPostMatchStart = postMatchRematch.playerCountAtStart;
                                break;
                                
                            // The payload is a UTF-8 channel name. It is ignored during
                            // spectate-recording playback and in tutorials.
                            case ClientCommand.Type.TeamChatConnect:
                                Utility.Logger.Log.Debug("----- RECEIVED TEAM CHAT COMMAND");
                                if (!gameManager.isPlayingSpectateRecording && !gameLogic.gameState.inTutorial)
                                {
                                    byte[] command_bytes = (byte[]) command.command;
                                    gameManager.voiceChatManager.ConnectToTeamVoiceChannel(Encoding.UTF8.GetString(command_bytes, 0, command_bytes.Length));
                                }
                                break;
                                
                            case ClientCommand.Type.NearWinCondition:
                                Debug.Log(" --- NEAR WIN CONDITION --- ");
                                SoundManager.PlayWarDrums();
                                break;
                            case ClientCommand.Type.TutorialLevelComplete:
                                TutorialSelection.FinishTutorialLevel(
                                    (TutorialLevelCompleteCommand) command.command);
                                break;
                                
                            // Command types not handled here go to the game logic.
                            default:
                                gameLogic.ProcessClientCommand(command);
                                break;
                        }
                    }
    
                }
            }
        }
    
        /// <summary>
        /// Stamps, stores, applies and sends this frame's inputs. The caller's queue is modified in
        /// place.
        /// </summary>
        public void ProcessInput(List<InputCommand> inputQueue, bool active)
        {
            // Increments even when this client has no actor yet, so the counter keeps pace with
            // calls.
            simTick++; // increment through the historical inputs from the server
    
            Actor serverActor = gameLogic.gameState.GetActor(Game.ServerActorNr);
    
            Actor actor = gameLogic.gameState.GetActor(actorNr);
            if (actor != null)
            {
                // Prep inputs for sending to server
                for (int i = 0; i < inputQueue.Count;i++)
                {
                    // Each entry is read out, stamped and written back by index, so the list
                    // itself ends up holding the stamped values.
                    InputCommand input = inputQueue[i];
                    input.clientSimTick = simTick;
                    // Records the last server tick this client has seen alongside each input.
                    input.serverSimTick = serverActor.simTick;
                    inputQueue[i] = input;
                }
    
                // Stored before sending, so this frame is included in the unacknowledged set built
                // below.
                StorePastInputCommands(inputQueue, simTick);
                actor = gameLogic.gameState.GetActor(actorNr);
                if (actor != null)
                {
                    // Taken again right before building the resend set, so frames the newest state
                    // already covers are not resent.
                    lastAckdSimTick = actor.simTick;
                    foreach (InputCommand command in inputQueue)
                    {
                        gameLogic.SaveInputCommand(command, actor, null);
                    }
                }
                
                serverCommandsForServer.Clear();
                // confusingly .. the method below was created to send inputs to the server.
                // it also collects commands that need to be pushed to the server onto this list
                networkManager.SendCommands(ServerCommandSerializer.PackInputCommands(GetUnacknowledgeInputCommands(), serverCommandsForServer), SendCommandFlags.Unreliable);
            }
        }
    
        /// <summary>
        /// True if any player slot below playerCount is a party leader owned by this actor. With
        /// several local inputs on one actor, any one of them is enough.
        /// </summary>
        public bool IsPartyLeader()
        {
            bool isPartyLeader = false;
            for (int i = 0; i < gameLogic.gameState.playerCount; ++i)
            {
                Player player = gameLogic.gameState.players[i];
                if (player != null && player.partyLeader && player.actorNr == actorNr)
                {
                    isPartyLeader = true;
                    break;
                }
            }
            return isPartyLeader;
        }
    
        /// <summary>
        /// Commands that arrive while a scene is loading are dropped, not deferred.
        /// </summary>
        void DispatchMatchManagerCommand(ClientCommand command)
        {
            if (!gameManager.loadingScene)
            {
                switch (command.type)
                {
                    case ClientCommand.Type.NonVerbalCommunication:
                        ProcessNonVerbalCommunicationCommand(command);
                        break;
                }
            }
        }
    
        void ProcessNonVerbalCommunicationCommand(ClientCommand command)
        {
            NonVerbalCommunication communication = (NonVerbalCommunication) command.command;
            MatchManager.Instance.ShowNonVerbalCommunication(gameLogic, communication);
        }
        
        /// <summary>
        /// The constructor copies the caller's list, so later changes to the input queue do not
        /// alter stored history.
        /// </summary>
        struct PastInputCommand
        {
            public uint simTick;
            public List<InputCommand> inputCommands;
    
            public PastInputCommand(uint simTick, List<InputCommand> inputCommands)
            {
                this.simTick = simTick;
                this.inputCommands = new List<InputCommand>();
                this.inputCommands.AddRange(inputCommands);
            }
        }
    
        /// <summary>
        /// Example: with ticks 101–160 stored, storing 161 removes 101, reuses its list for 161 and
        /// appends it, leaving 102–161.
        /// </summary>
        void StorePastInputCommands(List<InputCommand> inputCommands, uint simTick)
        {
            int maxPastInputCommands = 60;
    
            PastInputCommand frame;
            if (pastInputCommands.Count >= maxPastInputCommands)
            {
                // The struct copy still refers to the same list object, so clearing and refilling
                // it recycles the list instead of allocating a new one.
                frame = pastInputCommands[0];
                pastInputCommands.RemoveAt(0);
    
                frame.inputCommands.Clear();
                frame.inputCommands.AddRange(inputCommands);
                frame.simTick = simTick;
            }
            else
            {
                frame = new PastInputCommand(simTick, inputCommands);
            }
    
            pastInputCommands.Add(frame);
        }
    
        List<InputCommand> unacknowledgedInputCommands = new List<InputCommand>();
        /// <summary>
        /// Gathers the inputs of every stored frame newer than lastAckdSimTick, oldest first. The
        /// returned list is a shared field that the next call refills.
        /// </summary>
        List<InputCommand> GetUnacknowledgeInputCommands()
        {
            unacknowledgedInputCommands.Clear();
            foreach (PastInputCommand command in pastInputCommands)
            {
                if (command.simTick > lastAckdSimTick)
                {
                    unacknowledgedInputCommands.AddRange(command.inputCommands);
                }
            }
            return unacknowledgedInputCommands;
        }
    
        List<InputCommand> getPastInputCommandList = new List<InputCommand>();
        /// <summary>
        /// Returns the inputs stored for exactly that tick, or null when the tick is no longer in
        /// the 60-frame history.
        /// </summary>
        List<InputCommand> GetPastInputCommand(uint simTick, Entity serverControlledEntity)
        {
            List<InputCommand> inputCommand = null;
            getPastInputCommandList.Clear();
            foreach (PastInputCommand command in pastInputCommands)
            {
                if (command.simTick == simTick)
                {
                    // When the given entity belongs to this actor, its own input ID is filtered
                    // out into a shared scratch list. That list is overwritten by the next call.
                    if (serverControlledEntity != null && serverControlledEntity.actorNr == actorNr)
                    {
                        // this is a hack, but we want to filter out the input command associated with the server controlled entity
                        inputCommand = getPastInputCommandList;
    
                        foreach (InputCommand ic in command.inputCommands)
                        {
                            if (ic.inputID != serverControlledEntity.inputID)
                            {
                                inputCommand.Add(ic);
                            }
                        }
                    }
                    else
                    {
                        // Without filtering, the stored list itself is returned, so callers must
                        // not modify it.
                        inputCommand = command.inputCommands;
                    }
                }
            }
            return inputCommand;
        }
    
        public Entity GetEntityByEntityID(uint entityID) 
        {
            return gameLogic.gameState.GetEntityByEntityID(entityID);
        }
    
        /// <summary>
        /// Records each tracked entity at its owning actor's tick. An entity with no owning actor
        /// found gets no entry.
        /// </summary>
        public void SaveEntityHistory(MatchManager matchManager)
        {
            foreach (var gameObjectEntry in matchManager.gameObjects.Values)
            {
                EntityState state = gameObjectEntry.entityState;    
                if (state != null && state.entityHistory != null)
                {
                    Entity entity = state.GetCurrentEntity();
                    if (entity != null)
                    {
                        Actor actor = gameLogic.GetEntityActor(entity);   
                        if (actor != null)
                        {
                            state.entityHistory.AddHistory(entity, actor.simTick);
                        }
                    }
                    else if (state.entityHistory.latestEntry != null && state.entityHistory.latestEntry.entity.inUse)
                    {
                        // the entity was destroyed
                        state.entityHistory.AddHistory(null, state.entityHistory.latestEntry.simTick+1);
                    }
                }
            }
        }
    
        /// <summary>
        /// Advances every interpolator once, then applies to each entity state the interpolator
        /// chosen by who owns and controls that entity.
        /// </summary>
        public void UpdateEntities(MatchManager matchManager)
        {
            localInterpolator.Update(this);
            serverInterpolator.Update(this);
    
            // Starts at index 1, so the actor in slot 0 never gets a remote interpolator. This
            // client's own actor is skipped too.
            for (int i = 1; i < gameLogic.gameState.actorCount; ++i)
            {
                Actor actor = gameLogic.gameState.actors[i];
                if (actor.actorNr != actorNr)
                {
                    EntityInterpolator interpolator;
                    if (!remotePlayerInterpolators.TryGetValue(actor.actorNr, out interpolator))
                    {
                        // Created the first time an actor is seen and kept across frames;
                        // ResetInterpolation resets them.
                        remotePlayerInterpolators[actor.actorNr] = interpolator = new EntityInterpolator(false, true, actor.actorNr);
                    }
                    interpolator.Update(this);
                }
            }
            foreach (KeyValuePair<uint, MatchManager.GameObjectEntry> pair in matchManager.gameObjects)
            {
                EntityState state = pair.Value.entityState;
                if (state != null)
                {
                    EntityInterpolator interpolator;
                    Entity entity = state.GetCurrentEntity();
                    // Entities owned by another player use that player's interpolator. Locally
                    // controlled ones use the local interpolator unless a debug recording plays.
                    // All others use the server interpolator.
                    if (entity != null && entity.actorNr != Game.ServerActorNr && entity.actorNr != actorNr)
                    {
                        if(state.entityInterpolator == null)
                            remotePlayerInterpolators.TryGetValue(entity.actorNr, out state.entityInterpolator);
                        
                        interpolator = state.entityInterpolator;
                    }
                    else if(state.isLocalControlled && !GameManager.GMInstance.isPlayingDebugRecording)
                    {
                        interpolator = localInterpolator;
                    }
                    else {
                        interpolator = serverInterpolator;
                    }
    
                    // An interpolator whose actorNr is -1 leaves the entity state untouched this
                    // frame.
                    if (interpolator.actorNr != -1)
                    {
                        state.UpdateState(interpolator, visualizeInterpolants);
                    }
                }
            }
        }
    
        Dictionary<int, EntityInterpolator> remotePlayerInterpolators = new Dictionary<int, EntityInterpolator>();
    
        /// <summary>
        /// Replays stored inputs for every tick after the local actor's acknowledged tick up to
        /// simTick on top of the received state, and records locally controlled entities at each
        /// replayed tick.
        /// </summary>
        public void PredictInput(MatchManager matchManager)
        {
            uint inputDelayFrames = (uint)Game.gameConfiguration.clientParams.inputDelayFrames;
            Actor localActor = gameLogic.gameState.GetActor(actorNr);
            if (localActor != null)
            {
                // If the received state is already at or past simTick, there is nothing to replay.
                uint simTickStart = localActor.simTick+1;
                if (simTickStart <= simTick)
                {
                    uint delayedSimTick = 0;
                    if (inputDelayFrames > 0)
                    {
                        // Example: inputDelayFrames 4 and a frame lasting 2.5 update intervals
                        // gives frameTicks 3, so delayedSimTick is 1. A frame of 4 or more
                        // intervals leaves it at 4. With no input delay it is 0.
                        uint frameTicks = (uint)Math.Ceiling(Time.unscaledDeltaTime / Game.UpdateInterval);
                        delayedSimTick = inputDelayFrames;
                        if (frameTicks < delayedSimTick)
                        {
                            delayedSimTick -= frameTicks;
                        }
                    }
    
                    if (simTick >= delayedSimTick)
                    {
                        uint simTickEnd = simTick;
                        ClientInputFrame clientInputFrame = new ClientInputFrame();
                        for (uint i = simTickStart; i <= simTickEnd; ++i)
                        {
                            int resimAmount = 3;
                            // Only the last four replayed ticks simulate children. Example:
                            // simTickEnd 20 gives true for ticks 17 to 20.
                            clientInputFrame.simulateChildren = i >= simTickEnd - resimAmount;
                            List<InputCommand> inputCommands = GetPastInputCommand(i, null);
                            // A tick missing from the 60-frame history stops the whole replay for
                            // this frame, including later ticks.
                            if (inputCommands == null)
                                return;
    
                            foreach (InputCommand inputCommand in inputCommands)
                            {
                                clientInputFrame.currentInputCommand = inputCommand;
                                gameLogic.ProcessInputCommand(clientInputFrame, localActor);
                            }
                            //--- For updating any entities generated from applying past inputs, we need to add the result in the History as well
                            foreach (MatchManager.GameObjectEntry gameObjectEntry in matchManager.gameObjects.Values)
                            {
                                EntityState state = gameObjectEntry.entityState;    
                                if (state != null && state.entityHistory != null)
                                {
                                    if (state.isLocalControlled)
                                    {
                                        state.entityHistory.AddHistory(state.GetCurrentEntity(), i);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Network manager for local matches. It never reports errors, always reports connected, and
    /// uses its own clock that only AdvanceTime moves.
    /// </summary>
    public class LocalNetworkManager : INetworkManager
    {
        public int actorNr { get; set; }
    
        ServerCommandSerializer serverCommandSerializer = new ServerCommandSerializer();
        GameStateSerializer gameStateSerializer = new GameStateSerializer();
    
        public LocalSimulation localSim;

        public float simulatedLatency => Game.gameConfiguration.debugParams.simulatedLatency;
        /// <summary>
        /// Each direction is delayed by half the simulated round trip.
        /// </summary>
        public float halfTripLatency => simulatedLatency * 0.5f;
        public float simulatedPacketLoss => Game.gameConfiguration.debugParams.simulatedPacketLoss;
        /// <summary>
        /// Example: simulatedPacketLoss 0.3 gives threshold 3. Rolls of 1–9 above 3 pass, so 6 of 9
        /// snapshots are delivered. Loss 0 gives threshold 0, and every snapshot passes.
        /// </summary>
        int packetLossRandomThreshold => (int) (simulatedPacketLoss * 10.0f);
        
        GameHistory gameHistory;
        GameHistory receivedHistory;
        /// <summary>
        /// Server tick at which a snapshot was last queued. Reset sets it to 0 so the next call
        /// queues one.
        /// </summary>
        uint lastSimTick = 0;
    
        ObjectPool<DelayedServerCommand> delayedServerCommandsPool;
        List<DelayedServerCommand> delayedServerCommands;
        ObjectPool<DelayedGameState> delayedGameStatesPool;
        List<DelayedGameState> delayedGameStates;
    
        class DelayedServerCommand
        {
            public float time;
            public List<ServerCommand> serverComands = new List<ServerCommand>();
        }
        class DelayedGameState
        {
            public float time;
            public GameState gameState;
            public List<ClientCommand> clientCommands = new List<ClientCommand>();
        }
    
        float time;
        public bool connected => true;
        /// <summary>
        /// Lets items due within a millisecond of the current time be delivered, despite float
        /// rounding.
        /// </summary>
        const float timeEpsilon = 0.001f;
    
        public LocalNetworkManager(LocalSimulation localSim, int actorNr)
        {
            // Both histories keep 60 server states: gameHistory for building snapshots and
            // receivedHistory for decoding them.
            gameHistory = new GameHistory(60); // 1s
            receivedHistory = new GameHistory(60);
            this.localSim = localSim;
            this.actorNr = actorNr;
            delayedServerCommandsPool = ObjectPoolFactory.Create<DelayedServerCommand>();
            delayedServerCommands = new List<DelayedServerCommand>();
            delayedGameStatesPool = ObjectPoolFactory.Create<DelayedGameState>();
            delayedGameStates = new List<DelayedGameState>();
            // One buffer shared by command delivery and snapshot building; each use rewinds it to
            // the start and finishes before the next.
            memoryBuffer = new byte[1024*1024]; // 1mb
            memoryStream = new MemoryStream(memoryBuffer);
    
            Profile localAccount = GameManager.GMInstance.platformClient.GetAccount();
            
            string playerName = localAccount != null ? localAccount.displayName : "P1";
            
            GameManager gM = GameManager.GMInstance;
            List<ReservedPlayer> reservedPlayers = new List<ReservedPlayer>();
            // One reserved player per active local input, all on this actor; input 0 is made party
            // leader. The name falls back to "P1" without an account.
            foreach (int inputId in gM.inputManager.ActiveInputIds())
            {
                ReservedPlayer reservedPlayer = new ReservedPlayer();
                reservedPlayer.SetActorNrInputId(actorNr, inputId);
                reservedPlayer.partyLeader = inputId == 0;
                reservedPlayers.Add(reservedPlayer);
            }
            localSim.game.AssignReservedPlayers(actorNr, reservedPlayers, playerName);
        }
    
        public List<MemoryStream> statesReceived => _statesReceived;
        private List<MemoryStream> _statesReceived = new List<MemoryStream>();
    
        /// <summary>
        /// The send flags are ignored: every command is delivered, after half the simulated
        /// latency.
        /// </summary>
        public void SendCommand(ServerCommand command, SendCommandFlags flags)
        {
            DelayedServerCommand delayedCommand = CreateDelayedServerCommand();
            delayedCommand.time = time + halfTripLatency;
            delayedCommand.serverComands.Clear();
            delayedCommand.serverComands.Add(command);
        }
    
        public void SendCommands(List<ServerCommand> commands, SendCommandFlags flags)
        {
            DelayedServerCommand delayedCommand = CreateDelayedServerCommand();
            delayedCommand.time = time + halfTripLatency;
            delayedCommand.serverComands.Clear();
            delayedCommand.serverComands.AddRange(commands);
        }
    
        public NetLib.NetChannelError PeekLastError()
        {
            return NetLib.NetChannelError.None;
        }
    
        public NetLib.NetChannelError GetLastError()
        {
            return PeekLastError();
        }
    
        /// <summary>
        /// Items come from a pool and are kept in the order they were queued. Dispatch reads from
        /// the head, so delivery is first in, first out.
        /// </summary>
        DelayedServerCommand CreateDelayedServerCommand()
        {
            var command = delayedServerCommandsPool.New();
            delayedServerCommands.Add(command);
            return command;
        }
    
        void FreeDelayedServerCommand(DelayedServerCommand command)
        {
            delayedServerCommandsPool.Free(command);
            delayedServerCommands.Remove(command);
        }
    
        DelayedGameState CreateDelayedGameState()
        {
            var gameState = delayedGameStatesPool.New();
            delayedGameStates.Add(gameState);
            return gameState;
        }
    
        void FreeDelayedGameState(DelayedGameState gameState)
        {
            delayedGameStatesPool.Free(gameState);
            delayedGameStates.Remove(gameState);
        }
    
        byte[] memoryBuffer;
        MemoryStream memoryStream;
    
        /// <summary>
        /// Round-trips the commands through the real serializer into the shared buffer, so the
        /// local sim reads the same bit format a remote server would.
        /// </summary>
        void SendCommandsToSim(List<ServerCommand> commands)
        {
            memoryStream.Seek(0, SeekOrigin.Begin);
            bitStreamWriter.SetStream(memoryStream);
            serverCommandSerializer.Serialize(bitStreamWriter, commands);
            bitStreamWriter.Flush();
    
            memoryStream.Seek(0, SeekOrigin.Begin);
            bitStreamReader.SetStream(memoryStream, 0);
            localSim.ReceiveCommands(bitStreamReader, actorNr);
        }
    
        BitStreamWriter bitStreamWriter = new BitStreamWriter();
        BitStreamReader bitStreamReader = new BitStreamReader();
    
        public void AdvanceTime(float dT)
        {
            time += dT;
        }
    
        /// <summary>
        /// Delivers queued commands from the head until the first one not yet due. Later items wait
        /// behind it even if already due.
        /// </summary>
        public void DispatchServerCommands()
        {
            // Go through pending commands and send over commands ready to be consumed
            DelayedServerCommand command = delayedServerCommands.Count > 0 ? delayedServerCommands[0] : null;
            while (command != null && (Mathf.Abs(time-command.time)< timeEpsilon || time >= command.time))
            {
                FreeDelayedServerCommand(command);
                var commands = command.serverComands;
                SendCommandsToSim(commands);
                command = (delayedServerCommands.Count > 0 ? delayedServerCommands[0] : null);
            }
        }
    
        public void Reset()
        {
            lastSimTick = 0;
        }
    
        public bool ReceiveGameState(Game game, List<ClientCommand> clientCommands)
        {
            bool received = false;
    
            uint simTick = localSim.game.GetServerActor().simTick;
            if (simTick != lastSimTick)
            {
                // A snapshot is queued only when the server tick has moved since the last call
                // (a recording played back starts it again lower). Calling this several times
                // within one sim tick queues nothing new.
                GameState state = gameHistory.AddHistory(localSim.game.gameState);
                var command = CreateDelayedGameState();
                command.time = time+halfTripLatency;
                command.gameState = state;
                // Client commands the sim produced this tick travel with the snapshot and arrive
                // at the same time.
                localSim.game.GetClientCommands(command.clientCommands);
                lastSimTick = simTick;
            }
    
            DelayedGameState gameState = delayedGameStates.Count > 0 ? delayedGameStates[0] : null;
            while (gameState != null && (Mathf.Abs(time - gameState.time)< timeEpsilon
                                         || time >= gameState.time))
            {
                if (localSim.game.spectateRecorder.isPlaying)
                {
                    // During spectate playback, the recorder supplies snapshots; when it has none
                    // left, the next spectated match is loaded.
                    received = localSim.game.spectateRecorder.ReceiveSnapshot(game, clientCommands);
                    if (!received)
                        SpectateManager.LoadNextMatch();
                }
                else if (localSim.game.debugGameRecorder.isPlaying)
                {
                    // During debug playback, the whole state is copied with no serialization and
                    // no simulated loss.
                    gameState.gameState.CopyTo(game.gameState);
                    received = true;
                }
                else
                {
                    Actor actor = gameState.gameState.GetActor(actorNr);
                    int writtenBytes = 0;
                    if (actor != null)
                    {
                        // The sim's state is swapped for the delayed one while the snapshot is
                        // built, then restored, so the snapshot reflects what the server had when
                        // it was queued.
                        GameState savedState = localSim.game.gameState;
                        localSim.game.gameState = gameState.gameState;
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        bitStreamWriter.SetStream(memoryStream);
                        // The delta is built from gameHistory against the actor's serverSimTick.
                        // No bytes are written when this actor is missing from the delayed state.
                        gameStateSerializer.GenerateSnapshotForActor(bitStreamWriter, localSim.game, gameHistory, actor.actorNr, actor.serverSimTick, false, out writtenBytes);
                        bitStreamWriter.Flush();
                        localSim.game.gameState = savedState;
                    }
                    
                    if (UnityEngine.Random.Range(1, 10) > packetLossRandomThreshold)
                    {
                        received = true;
                        if (writtenBytes > 0)
                        {
                            memoryStream.Seek(0, SeekOrigin.Begin);
                            bitStreamReader.SetStream(memoryStream, 0);
                            gameStateSerializer.ReceiveSnapshot(bitStreamReader, game, receivedHistory, actorNr, game.gameState, writtenBytes, false);
                        }
                    }
                }
    
                // Client commands are delivered even when the snapshot itself is dropped.
                clientCommands.AddRange(gameState.clientCommands);
                FreeDelayedGameState(gameState);
                gameState = (delayedGameStates.Count > 0 ? delayedGameStates[0] : null);
            }
            
            return received;
        }
    
        public void SetNickname(string nickname)
        {
        }
    
        public void Disconnect()
        {
            // Removes this actor from the local simulation.
            localSim.RemoveActor(actorNr);
        }
    
        public void OnDestroy()
        {
            if (localSim != null)
            {
                // Shuts down the local simulation's game.
                localSim.game.Shutdown();
            }
        }
    }
}
