/*
 * Connects the client to a game server through NetLib, sharing one bit-stream reader, one writer
 * and two 1 MiB buffers for all traffic. Update services the NetLib client and drains its events.
 * A connect event moves the state to AwaitingHandshake; the first packet in that state is the
 * server handshake carrying the actor number, and after the reply handshake is sent the state
 * becomes Connected. While connected, a received snapshot waits until ReceiveGameState decodes it,
 * and client commands collect alongside it. An error message records its code and disconnects.
 * Outgoing server commands are serialized into the send buffer and sent reliably or unreliably.
 */
using System;
using GameLogic;
using GameLogic.ClientCommands;
using GameLogic.ServerCommands;
using GameLogic.Utility;
using System.Collections.Generic;
using System.IO;
using GameLogic.WebService.Model;
using BradeVik.KillerQueenX.Utility;
using Logger = BradeVik.KillerQueenX.Utility.Logger;
using NetCode.IO;
using NetLib;
using UnityEngine;
using Client = NetLib.Client;
using Connection = GameLogic.WebService.Model.Connection;
using Player = GameLogic.WebService.Model.Player;
using Version = GameLogic.Utility.Version;

namespace BradeVik.KillerQueenX
{
    public class RemoteNetworkManager : INetworkManager
    {
        public Game game;

        private NetworkContext networkContext;
        private List<ClientCommand> clientCommands;
        private ServerCommandSerializer serverCommandSerializer;
        private GameStateSerializer gameStateSerializer;
        private ClientCommandSerializer clientCommandSerializer;
        private GameHistory receivedHistory;
        private BitStreamReader bitStreamReader;
        private BitStreamWriter bitStreamWriter;
        private MemoryStream receiveMemoryStream;
        private byte[] receiveMemoryBuffer;
        private MemoryStream sendMemoryStream;
        private byte[] sendMemoryBuffer;
        /// <summary>
        /// Is non-null while a received snapshot waits to be decoded; it points at
        /// receiveMemoryBuffer, so a newer snapshot overwrites an older one that was never decoded.
        /// </summary>
        private byte[] currentSerializedGameState;
        private int lastSnapshotSize;
        /// <summary>
        /// Survives Initialize, so an error recorded before a disconnect can still be read through
        /// PeekLastError or GetLastError afterwards.
        /// </summary>
        private NetChannelError lastError;

        public bool connected { get { return IsConnected(); } }
        /// <summary>
        /// Comes from the server's handshake and is -1 before that; the setter only logs a warning
        /// and changes nothing.
        /// </summary>
        public int actorNr { get { return networkContext.actor.actorNr; } set { Debug.LogWarning("Remote network manager actorNr cannot be set"); } }

        public delegate void ConnectedToServerEvent();
        public event ConnectedToServerEvent OnConnectedToServer;

        public RemoteNetworkManager() {
            // A failed library init is only logged; construction continues, and Startup still
            // creates the client.
            if (!Library.Init(Game.staticLogger, Constants.NextCustomerPublicKey, "")) {
                Debug.Log("Could not initialize NetLib");
            }
            
            networkContext = new NetworkContext();
            Startup();
        }

        public void SendCommand(ServerCommand command, SendCommandFlags flags)
        {
            SendCommands(new List<ServerCommand>{command}, flags);
        }
        
        public void SendCommands(List<ServerCommand> commands, SendCommandFlags flags)
        {
            // Commands are dropped silently until the handshake has completed, because IsConnected
            // needs the Connected or ServerDisconnecting state.
            if (!IsConnected()) return;

            // populate memory stream
            sendMemoryStream.Seek(0, SeekOrigin.Begin);
            bitStreamWriter.SetStream(sendMemoryStream);
            // Every call writes from the start of the same send buffer, and the byte count sent
            // comes from the writer rather than from the stream.
            serverCommandSerializer.Serialize(bitStreamWriter, commands);
            bitStreamWriter.Flush();

            // send
            SendDataToServer(sendMemoryBuffer, bitStreamWriter.GetBytesProcessed(), flags);
        }

        public void Startup()
        {
            Logger.Log.Debug("Starting remote network manager...");
            // Initialize resets the buffers and the context before the client exists.
            Initialize();

            ServerConfig config = Constants.GetServerConfig();
            networkContext.client = new Client(config, "0.0.0.0", 1234605616436508552, networkContext.time);
        }

        public void Shutdown()
        {
            if (networkContext.client != null)
            {
                Logger.Log.Debug("Shutting down remote network manager...");
                networkContext.client.Destroy();
                // With the client nulled, Update returns at once from then on.
                networkContext.client = null;
            }
        }

        public void ConnectToServer(Connection connection, bool spectator)
        {
            // A connection can only start from NotConnected; in any other state the call is
            // ignored.
            if (networkContext.state != NetworkContext.State.NotConnected) return;
            
            Debug.Log("Connecting to " + connection.ipAddress);

            // The token arrives as base64 text and is decoded into the bytes the NetLib token is
            // built from.
            byte[] publicDataBuffer = Convert.FromBase64String(connection.token);
            Token connectToken = new Token(publicDataBuffer);

            networkContext.state = NetworkContext.State.Connecting;
            networkContext.actor.players = connection.players;
            networkContext.actor.isSpectator = spectator;
            
            // Clears any error left from an earlier session, so only this connection's errors are
            // reported.
            lastError = NetChannelError.None;

            
            networkContext.client.Connect(connection.ipAddress + ":" + connection.port, connectToken);
        }

        public unsafe void ConnectToLoopback(Connection connection)
        {
            if (networkContext.state != NetworkContext.State.NotConnected) return;

            networkContext.state = NetworkContext.State.Connecting;
            networkContext.actor.players = connection.players;
            networkContext.actor.isSpectator = false;
            
            lastError = NetChannelError.None;
            
            // Loopback packets from the client go to GameManager through SendClientLoopbackPacket;
            // the server's packets come back through ProcessServerLoopbackPacket.
            networkContext.client.ConnectLoopback(SendClientLoopbackPacket);
        }

        private unsafe void SendClientLoopbackPacket(IntPtr context, int clientIndex, byte* packetData, int packetBytes, ulong packetSequence)
        {
            GameManager.GMInstance.ProcessClientLoopbackPacket(context, clientIndex, packetData, packetBytes, packetSequence);
        }

        public unsafe void ProcessServerLoopbackPacket(byte* packetData, int packetBytes, ulong packetSequence)
        {
            networkContext.client.ProcessLoopbackPacket(packetData, packetBytes, packetSequence);
        }

        public void SetNickname(string nickname)
        {
            networkContext.actor.nickname = nickname;
        }
        
        public void Disconnect()
        {
            networkContext.state = NetworkContext.State.Disconnecting;
            networkContext.client.Disconnect();
            
            // Disconnecting is set first so that ClientDisconnected does not turn a requested
            // disconnect into LostConnection; the Initialize call inside it then returns the state
            // to NotConnected.
            ClientDisconnected();
        }

        public void AdvanceTime(float dT)
        {
            // Time accumulates here and is passed to client.Service on each Update.
            networkContext.time += dT;
            Update();
        }

        public void DispatchServerCommands()
        {
            Update();
        }

        public bool ReceiveGameState(Game game, List<ClientCommand> clientCommands)
        {
            // Update runs first so that a snapshot arriving during this call is decoded now rather
            // than on the next call.
            Update();
            if (currentSerializedGameState != null)
            {
                receiveMemoryStream.Seek(0, SeekOrigin.Begin);
                bitStreamReader.SetStream(receiveMemoryStream, 0);
                gameStateSerializer.ReceiveSnapshot(
                    bitStreamReader, game, receivedHistory, actorNr,
                    game.gameState, lastSnapshotSize, false);
                
                currentSerializedGameState = null;
                // Client commands are handed over only together with a snapshot; when there is no
                // snapshot they stay queued for a later call.
                clientCommands.AddRange(this.clientCommands);
                this.clientCommands.Clear();
                return true;
            }
            else
            {
                return false;
            }
        }

        public void ServerDisconnecting()
        {
            networkContext.state = NetworkContext.State.ServerDisconnecting;
        }

        public NetChannelError PeekLastError()
        {
            return lastError;
        }

        public NetChannelError GetLastError()
        {
            NetChannelError error = PeekLastError();
            // Reading through GetLastError clears the error, unlike PeekLastError.
            lastError = NetChannelError.None;
            return error;
        }
        
        private void Initialize()
        {
            serverCommandSerializer = new ServerCommandSerializer();
            gameStateSerializer = new GameStateSerializer();
            clientCommandSerializer = new ClientCommandSerializer();
            receivedHistory = new GameHistory(300);
            clientCommands = new List<ClientCommand>();
            bitStreamReader = new BitStreamReader();
            bitStreamWriter = new BitStreamWriter();
            // Each buffer is 1024 * 1024 = 1,048,576 bytes; a received snapshot longer than that
            // makes Buffer.BlockCopy throw.
            receiveMemoryBuffer = new byte[1024 * 1024 * 1];
            receiveMemoryStream = new MemoryStream(receiveMemoryBuffer);
            sendMemoryBuffer = new byte[1024 * 1024 * 1];
            sendMemoryStream = new MemoryStream(sendMemoryBuffer);
            currentSerializedGameState = null;
            // The context reset replaces the actor and sets NotConnected but keeps the client and
            // the accumulated time.
            networkContext.Reset();
        }

        private bool IsConnected()
        {
            // Requires both that the NetLib client reports a connection and that the handshake is
            // done; ServerDisconnecting still counts, so sends continue while the server winds
            // down.
            return networkContext.client.isConnected && (networkContext.state == NetworkContext.State.Connected ||
                networkContext.state == NetworkContext.State.ServerDisconnecting);
        }

        private void ClientConnected()
        {
            Debug.Log("Connected to server");
            networkContext.state = NetworkContext.State.AwaitingHandshake;
        }

        private void ClientDisconnected()
        {   
            Debug.Log($"Disconnected from server - lastError: {lastError} state: {networkContext.state}");
            // Only an unrequested drop is reported: if no error code was set, it becomes
            // LostConnection, while the Disconnecting and ServerDisconnecting states leave
            // lastError as it was.
            if (networkContext.state != NetworkContext.State.Disconnecting &&
                networkContext.state != NetworkContext.State.ServerDisconnecting)
            {
                if (lastError == NetChannelError.None)
                    lastError = NetChannelError.LostConnection;
            }
            
            // Initialize discards the actor, any pending snapshot and the queued client commands,
            // and allocates fresh buffers for the next connection.
            Initialize();
        }

        void ReceiveHandshake(byte[] data, int length)
        {
            Debug.Log("Received handshake");
            int actorNr = -1;
            bitStreamReader.SetContent(data, 0);
            // The handshake payload begins with the actor number as a 32-bit integer.
            bitStreamReader.SerializeInt(ref actorNr, 32);
            networkContext.actor.actorNr = actorNr;
            
            SendHandshake();
        }

        void ReceiveGameMessage(byte type, byte[] data, int length)
        {
            switch ((MessageType)type)
            {
                case MessageType.GameState:
                    // The snapshot is copied into the receive buffer and its length is kept, for
                    // ReceiveGameState to decode later.
                    Buffer.BlockCopy(data, 0, receiveMemoryBuffer, 0, length);
                    lastSnapshotSize = length;
                    currentSerializedGameState = receiveMemoryBuffer;
                    break;
                case MessageType.ClientCommands:
                    // Client commands accumulate in the list until ReceiveGameState moves them
                    // out.
                    clientCommandSerializer.DeserializeFromBytes(clientCommands, data);
                    break;
                case MessageType.Error:
                    // The first payload byte is taken as the NetChannelError code, and
                    // HandleErrorCode then disconnects.
                    byte errorCode = data[0];
                    HandleErrorCode(errorCode);
                    break;
            }
        }

        void HandleErrorCode(byte errorCode)
        {
            // The code is stored before Disconnect runs, and because Disconnect sets the
            // Disconnecting state, the code is not replaced by LostConnection.
            lastError = (NetChannelError) errorCode;
            Debug.Log("Received error: " + lastError);
            Disconnect();
        }

        private void ReceivedPacket(byte netChannel, byte[] data, int length)
        {
            // Packets arriving in any state other than AwaitingHandshake and Connected are
            // ignored, including ServerDisconnecting.
            switch (networkContext.state)
            {
                case NetworkContext.State.AwaitingHandshake:
                    ReceiveHandshake(data, length);
                    break;
                case NetworkContext.State.Connected:
                    ReceiveGameMessage(netChannel, data, length);
                    break;
            }
        }

        private void SendDataToServer(byte[] data, int length, SendCommandFlags flags)
        {
            // Reliable (zero) selects the reliable channel. Length is given in bits, e.g.
            // 10 bytes become 80 bits.
            byte channel = (flags == SendCommandFlags.Reliable) ? NetChannel.Reliable : NetChannel.Unreliable;
            networkContext.client.SendMessage(channel, data, length * 8);
        }

        private void SendBitStreamToServer(SendCommandFlags flags)
        {
            bitStreamWriter.Flush();
            SendDataToServer(sendMemoryBuffer, bitStreamWriter.GetBytesProcessed(), flags);
        }

        private void SendHandshake()
        {
            ConnectionHandshake handshake = new ConnectionHandshake();
            handshake.isSpectator = networkContext.actor.isSpectator;
            handshake.nickname.stringValue = networkContext.actor.nickname;
            // Counts as being in a party when there are at least 2 active party members.
            handshake.inParty = GameManager.GMInstance.partyManager.activePartyMemberCount > 1;
            handshake.version.stringValue = Version.GetVersion(GamePlatform.Instance);
            // Adds one handshake entry per player in the connection, carrying its player id and
            // session id.
            for (int i = 0; i < networkContext.actor.players.Count; i++)
            {
                Player player = networkContext.actor.players[i];
                ConnectionHandshake.Player pb = new ConnectionHandshake.Player();
                pb.playerId.stringValue = player.playerId;
                pb.playerSessionId.stringValue = player.playerSessionId;
                handshake.players.Add(pb);
            }
            
            sendMemoryStream.Seek(0, SeekOrigin.Begin);
            bitStreamWriter.SetStream(sendMemoryStream);

            if (!handshake.Serialize(bitStreamWriter))
            {   // NOTE: This shouldn't happen...
                Disconnect();
                return;
            }
            
            bitStreamWriter.Flush();
            
            SendBitStreamToServer(SendCommandFlags.Reliable);

            Buffer.BlockCopy(sendMemoryBuffer, 0, receiveMemoryBuffer, 0, bitStreamWriter.GetBytesProcessed());
            receiveMemoryStream.Seek(0, SeekOrigin.Begin);
            bitStreamReader.SetStream(receiveMemoryStream, 0);
            ConnectionHandshake handshakeReceived = new ConnectionHandshake();
            handshakeReceived.Serialize(bitStreamReader);

            // Subscribers to OnConnectedToServer are notified only once the state is Connected, so
            // they can send commands right away.
            networkContext.state = NetworkContext.State.Connected;
            OnConnectedToServer();
            Debug.Log("Sent handshake");
        }

        private void SendDisconnectToServer()
        {
            sendMemoryStream.Seek(0, SeekOrigin.Begin);
            bitStreamWriter.SetStream(sendMemoryStream);
            Disconnect disconnect = new Disconnect();
            disconnect.Serialize(bitStreamWriter);
            bitStreamWriter.Flush();
            SendBitStreamToServer(SendCommandFlags.Reliable);
        }

        public void Update()
        {
            Client client = networkContext.client;

            if (client == null) return;

            client.Service(networkContext.time);
            NetworkEvent networkEvent;
            while (client.GetEvent(out networkEvent))
            {
                switch (networkEvent.type)
                {
                    case NetworkEvent.Type.Connect:
                        ClientConnected();
                        break;

                    case NetworkEvent.Type.Receive:
                        Message message = networkEvent.message;
                        byte[] dataCopy = message.data;
                        // bitLength is turned into whole bytes by integer division, so 83 bits
                        // give 10 bytes.
                        int byteLength = message.bitLength / 8;
                        ReceivedPacket((byte) message.channel, dataCopy, byteLength);
                        break;

                    case NetworkEvent.Type.Disconnect:
                        ClientDisconnected();
                        break;
                }

                // Once the client reports NotConnected, event draining stops for this call.
                if (client.state == Client.State.NotConnected)
                    break;

                client.FreeEvent(networkEvent);
            }
        }

        public void OnDestroy()
        {
            // Only a Connected session is disconnected explicitly; other states go straight to the
            // servicing loop.
            if (networkContext.state == NetworkContext.State.Connected)
            {
                Disconnect();
            }

            // The client might still be sending something, so we keep
            // processing for a while until we can shut down
            for (int i = 0; i < 1000000; i++)
            {
                // AdvanceTime already calls Update, so each of the 1,000,000 iterations services
                // the client twice and adds 0.1 to the time.
                AdvanceTime(.1f);
                Update();
            }
            Shutdown();
            
            // The library is shut down only after the client has been destroyed.
            Library.DeInit();
        }

        public void Reset()
        {
        }
        
        class NetworkContext
        {
            /// <summary>
            /// The state moves from NotConnected to Connecting on a connect call, to
            /// AwaitingHandshake on the NetLib connect event, to Connected after the handshake
            /// reply, and back to NotConnected through Initialize on disconnect.
            /// </summary>
            public enum State  
            {   
                NotConnected, Connecting, AwaitingHandshake, Connected, Disconnecting, ServerDisconnecting
            };
            
            public Actor     actor;
            public float     time;
            public State     state;

            public Client    client;

            public void Reset()
            {
                actor = new Actor();
                state = State.NotConnected;
            }
        }

        class Actor
        {
            public int actorNr = -1;
            public bool       isSpectator;
            public string     nickname = "";
            public List<Player> players;
        }
    }
}
