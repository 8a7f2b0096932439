/*
 * Runs the game server by stacking three layers for each client slot. A Connection turns messages
 * into packets, a reliable Endpoint sequences and acks them, and the netcode server carries the
 * datagrams, which travel through the NetworkNext server unless it runs in loopback mode. Service
 * drives one tick: incoming datagrams reach netcode, outgoing messages are packed and sent,
 * received packets are unpacked into connections, and acks flow back. GetEvent then reports
 * connects, messages and disconnects one at a time. The same index addresses a slot in every
 * array.
 */
using System;
using System.Runtime.InteropServices;
using NetCode.IO;
using NetworkNext;
using Reliable.IO;
using UnityEngine;

namespace NetLib {
    public class Server : NetCode.IO.Server.Listener, 
                          Reliable.IO.Endpoint.Listener, 
                          NetworkNext.Server.Listener {
        
        public ServerConfig serverConfig;
        public string serverAddress;
        public uint port;
        public string bindAddress;
        public ulong protocolId;
        /// <summary>
        /// Last time given to Service or the constructor; CreateInternal uses it as the start time
        /// for new connections and the netcode server.
        /// </summary>
        public double time;
        public byte[] privateKey;

        public unsafe delegate void SendLoopbackPacketDelegate(IntPtr context, int client_index, byte* packet_data, int packet_bytes, ulong packet_sequence);

        /// <summary>
        /// After Start each array holds maxClientCount entries, indexed by netcode client index.
        /// </summary>
        internal ServerClient[] clients;
        internal Connection[] connections;
        internal NetworkNext.Server nextServer;
        internal NetCode.IO.Server netcodeServer;
        internal Reliable.IO.Endpoint[] endpoints;
        internal DataStream sendDataStream;
        internal DataStream receiveDataStream;
        internal MessageFactory messageFactory;
        /// <summary>
        /// Set by Start; when true no nextServer exists, so every use of nextServer below checks
        /// this flag first.
        /// </summary>
        bool loopback = false;
        /// <summary>
        /// Set by ConnectLoopbackClient; NetCodeSendLoopbackPacket invokes it if present.
        /// </summary>
        SendLoopbackPacketDelegate sendLoopbackPacketDelegate;
        
        public Server( ServerConfig serverConfig,
                       string serverAddress,
                       uint port,
                       string bindAddress,
                       ulong protocolId,
                       byte[] privateKey,
                       double time)
        {
            this.serverConfig = serverConfig;
            this.serverAddress = serverAddress;
            this.port = port;
            this.bindAddress = bindAddress;
            this.protocolId = protocolId;
            this.privateKey = privateKey;
            this.time = time;
        }
        
        void CreateInternal (bool loopback) {
            this.loopback = loopback;
            clients = new ServerClient[serverConfig.maxClientCount];
            connections = new Connection[serverConfig.maxClientCount];
            endpoints = new Reliable.IO.Endpoint[serverConfig.maxClientCount];
            messageFactory = new MessageFactory(serverConfig.maxPacketSize);

            for (int i = 0; i < serverConfig.maxClientCount; ++i) {
                clients[i].clientIndex = i;
                // Each endpoint gets the slot index as its native index, 1000 as its sent-packet
                // buffer size and a start time of 0, and calls back into this Server as its
                // listener.
                endpoints[i] = new Reliable.IO.Endpoint(i, serverConfig.maxPacketSize, 
                                                        1000,
                                                        0, this);
                connections[i] = new Connection(serverConfig, messageFactory, time);
            }
                
            sendDataStream = new DataStream(serverConfig.maxPacketSize);
            receiveDataStream = new DataStream(serverConfig.maxPacketSize);
            
            // Only non-loopback servers create the datagram transport; address and port are joined
            // with a colon for both the public and bind address.
            if (!loopback) {
                var serverAddressStr = serverAddress + ":" + port;
                var bindAddressStr = bindAddress + ":" + port;
                nextServer = new NetworkNext.Server(serverAddressStr, bindAddressStr, serverConfig, this);
            }
            
            // The netcode server gets this fixed listen address, but its sends go out through
            // NetCodeSendPacket and its receive override returns nothing, so incoming traffic
            // reaches it only through ProcessPacket.
            var listenAddress = "127.0.0.1" + ":" + 40000;
            netcodeServer = new NetCode.IO.Server(protocolId, privateKey, listenAddress, time, this);
        }
        
        public void Start(bool loopback = false) {
            // Stop runs first so a restart releases the previous native objects before new ones
            // are created.
            Stop();
            CreateInternal(loopback);
            netcodeServer.Start(serverConfig.maxClientCount);
        }
        
        public void ConnectLoopbackClient(Server.SendLoopbackPacketDelegate sendLoopbackPacketDelegate) {
            // Ignored unless the server was started in loopback mode.
            if (loopback) {
                this.sendLoopbackPacketDelegate = sendLoopbackPacketDelegate;
                netcodeServer.ConnectLoopbackClient();
            }
        }

        public unsafe void ProcessLoopbackPacket(byte* packetData, int packetBytes, ulong packetSequence) {
            // Locks with Service's update, send and receive because loopback packets may be
            // injected from another thread.
            lock (this) {
                netcodeServer.ProcessLoopbackPacket(packetData, packetBytes, packetSequence);
            }
        }
        
        public unsafe void Service(double time) {
            this.time = time;
        
            // Runs first so datagrams from the network reach netcode, through NextPacketReceived,
            // before netcode updates.
            if (!loopback)
                nextServer.Update();

            // Under the same lock as ProcessLoopbackPacket, netcode updates and then this tick's
            // messages are packed and handed down.
            lock (this) {
                netcodeServer.Update(time);
                
                SendPackets();
            }
            ReceivePackets();
            
            // For each slot, the connection advances to the new time and the endpoint updates. The
            // endpoint's acks are then given to the connection and cleared, so each batch is
            // handed over once.
            for (int i = 0; i < serverConfig.maxClientCount; ++i)
            {
                var connection = connections[i];
                connection.AdvanceTime(time);
                
                var endpoint = endpoints[i];
                endpoint.Update(time);
                int numAcks = 0;
                ushort* acks = endpoint.GetAcks(ref numAcks);
                connection.ProcessAcks(acks, numAcks);
                endpoint.ClearAcks();
            }
        }
        
        /// <summary>
        /// Returns at most one event per call, scanning slots in index order, so callers loop until
        /// it returns false. A slot that netcode reports connected but that is still NotConnected
        /// here yields Connect first. Only on a later call are its channels checked for messages,
        /// lowest channel first. A slot that netcode dropped while still Connected here yields
        /// Disconnect and is reset. For example, if slot 2 has just connected and holds a message,
        /// the first call returns Connect for 2 and the second returns its Receive.
        /// </summary>
        public bool GetEvent(out NetworkEvent networkEvent)
        {
            networkEvent = new NetworkEvent();
                
            for (int i = 0; i < serverConfig.maxClientCount; ++i)
            {
                var client = clients[i];
                
                if (netcodeServer.ClientConnected(i)) {
                    if (client.state == ServerClient.State.NotConnected) {
                        ClientConnected(i);
                        networkEvent.type = NetworkEvent.Type.Connect;
                        networkEvent.clientIndex = i;
                        return true;
                    }

                    for (int j = 0; j < serverConfig.numChannels; ++j) {
                        var message = connections[i].ReceiveMessage(j);
                        if (message != null) {
                            networkEvent.type = NetworkEvent.Type.Receive;
                            networkEvent.clientIndex = i;
                            networkEvent.message = message;
                            return true;
                        }
                    }
                } else if (client.state == ServerClient.State.Connected) {
                    ClientDisconnected(i);
                    networkEvent.type = NetworkEvent.Type.Disconnect;
                    networkEvent.clientIndex = i;
                    return true;
                }
            }
                
            return false;
        }

        public void FreeMessage(int clientIndex, Message message) {
            connections[clientIndex].FreeMessage(message);
        }
        
        /// <summary>
        /// Only Receive events own a message that must go back to its connection; other event types
        /// hold nothing to free.
        /// </summary>
        public void FreeEvent(NetworkEvent networkEvent) {
            switch (networkEvent.type)
            {
                case NetworkEvent.Type.Receive:
                    FreeMessage(networkEvent.clientIndex, networkEvent.message);
                    break;
            }
        }

        /// <summary>
        /// Each step checks for null, so Stop can run before anything was created, as it does at
        /// the start of Start.
        /// </summary>
        public void Stop()
        {
            if (netcodeServer != null) {
                netcodeServer.Stop();
                netcodeServer.Destroy();
                netcodeServer = null;
            }
            
            if (nextServer != null) {
                nextServer.Destroy();
                nextServer = null;
            }

            clients = null;
            connections = null;

            if (endpoints != null)
            {
                foreach (var endpoint in endpoints)
                    endpoint.Destroy();
                endpoints = null;
            }

            sendDataStream = null;
            receiveDataStream = null;
        }

        public void SendMessage(int clientIndex, int channel, byte[] data, int bitLength) {
            if (clientIndex < 0 || clientIndex >= serverConfig.maxClientCount)
                throw new ArgumentOutOfRangeException("clientIndex must be >= 0 and < maxClientCount");

            // Messages for a slot that is not connected are dropped without error.
            if (IsClientConnected(clientIndex))
                connections[clientIndex].SendMessage(channel, data, bitLength);
        }
        
        public void DisconnectClient(int clientIndex) {
            if (clientIndex < 0 || clientIndex >= serverConfig.maxClientCount)
                throw new ArgumentOutOfRangeException("clientIndex must be >= 0 and < maxClientCount");

            // In loopback mode the loopback client is disconnected whatever the index.
            if (!loopback)
                netcodeServer.DisconnectClient(clientIndex);
            else
                netcodeServer.DisconnectLoopbackClient();
            
            // Local state is reset at once, so GetEvent will not report a Disconnect for this slot
            // afterwards.
            ClientDisconnected(clientIndex);
        }
        
        public bool IsClientConnected(int clientIndex) {
            if (clientIndex < 0 || clientIndex >= serverConfig.maxClientCount)
                throw new ArgumentOutOfRangeException("clientIndex must be >= 0 and < maxClientCount");

            // Both must agree. Right after netcode connects, the slot stays unconnected here until
            // GetEvent has reported its Connect, so sending and receiving skip it until then.
            return clients[clientIndex].state == ServerClient.State.Connected && netcodeServer.ClientConnected(clientIndex);
        }
        
        public float ClientRoundTripTime(int clientIndex) {
            if (clientIndex < 0 || clientIndex >= serverConfig.maxClientCount)
                throw new ArgumentOutOfRangeException("clientIndex must be >= 0 and < maxClientCount");

            // Stays 0 when the slot is not connected.
            float rtt = 0;
            if (IsClientConnected(clientIndex))
                rtt = endpoints[clientIndex].RoundTripTime();
            return rtt;
        }
        
        void SendPackets() {
            // GeneratePacket takes the packet size in bytes and works out the bits itself.
            var maxPacketBytes = serverConfig.maxPacketSize;
            // For each connected slot, packets are generated until the connection reports nothing
            // more, each with the endpoint's next sequence, and empty results are not sent. A sent
            // packet passes through the endpoint and comes back through ReliableTransmitPacket to
            // netcode.
            for (int clientIndex = 0; clientIndex < serverConfig.maxClientCount; ++clientIndex)
            {
                if (IsClientConnected(clientIndex))
                {
                    sendDataStream.Clear();
                    Reliable.IO.Endpoint endpoint = endpoints[clientIndex];
                    ushort packetSequence = endpoint.NextPacketSequence();
                    bool hasMore = connections[clientIndex].GeneratePacket(sendDataStream, maxPacketBytes, packetSequence);
                    if (sendDataStream.numBytes > 0)
                        endpoints[clientIndex].SendPacket(sendDataStream.data, sendDataStream.numBytes);

                    while (hasMore)
                    {
                        sendDataStream.Clear();
                        packetSequence = endpoint.NextPacketSequence();
                        hasMore = connections[clientIndex].GeneratePacket(sendDataStream, maxPacketBytes, packetSequence);
                        if (sendDataStream.numBytes > 0)
                            endpoints[clientIndex].SendPacket(sendDataStream.data, sendDataStream.numBytes);
                    }
                }
            }
        }

        void ReceivePackets()
        {
            lock (this)
            {
                for (int clientIndex = 0; clientIndex < serverConfig.maxClientCount; ++clientIndex)
                {
                    if (IsClientConnected(clientIndex))
                    {
                        // Drains every packet netcode holds for this slot; an invalid packet ends
                        // the loop.
                        while (true)
                        {
                            var packet = netcodeServer.ReceivePacket(clientIndex);
                            if (!packet.isValid)
                                break;
                            
                            // The managed copy is made before FreePacket, since the native buffer
                            // is released right after.
                            endpoints[clientIndex].ReceivePacket(packet.GetBytes(), packet.packetBytes);

                            netcodeServer.FreePacket(packet);

                            // For slots flagged to use NetworkNext that have a known address, each
                            // received packet checks whether the session is upgraded and requests
                            // the upgrade if not.
                            if (!loopback)
                            {
                                if (clients[clientIndex].useNetworkNext)
                                {
                                    var fromAddress = clients[clientIndex].address;
                                    if (fromAddress != IntPtr.Zero) {
                                        if (!nextServer.SessionUpgraded(fromAddress)) {
                                            nextServer.UpgradeSession(fromAddress);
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
        /// Caches the routing flag and native address for ReceivePackets to use.
        /// </summary>
        void ClientConnected(int clientIndex) {
            clients[clientIndex].state = ServerClient.State.Connected;
            clients[clientIndex].useNetworkNext = netcodeServer.ClientUseNetworkNext(clientIndex);
            clients[clientIndex].address = netcodeServer.ClientAddress(clientIndex);
        }

        /// <summary>
        /// Clears the cached address and resets the connection and endpoint, so the slot starts
        /// fresh for its next client.
        /// </summary>
        void ClientDisconnected(int clientIndex) {
            clients[clientIndex].state = ServerClient.State.NotConnected;
            clients[clientIndex].address = IntPtr.Zero;
            connections[clientIndex].Reset();
            endpoints[clientIndex].Reset();
        }
        
        /// <summary>
        /// Every datagram from the transport is passed straight to netcode along with its source
        /// address.
        /// </summary>
        public unsafe void NextPacketReceived(NetworkNext.Native.next_server* server, IntPtr context, IntPtr address, byte* packet_data, int packet_bytes) {
            netcodeServer.ProcessPacket(address, packet_data, packet_bytes);
        }
     
        public unsafe void NetCodeSendPacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes) {
            if (!loopback) {
                nextServer.SendPacketToAddress(address, packet_data, packet_bytes);
            }
        }
        
        public unsafe int NetCodeReceivePacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes)
        {
            // Returning 0 means netcode reads nothing by itself; packets arrive only through
            // ProcessPacket and ProcessLoopbackPacket.
            return 0;
        }
                
        public unsafe void NetCodeSendLoopbackPacket(IntPtr context, int client_index, byte* packet_data, int packet_bytes, ulong packet_sequence)
        {
            sendLoopbackPacketDelegate?.Invoke(context, client_index, packet_data, packet_bytes, packet_sequence);
        }

        /// <summary>
        /// The reliable sequence is not passed on; netcode sends the payload to the client at
        /// index.
        /// </summary>
        public unsafe void ReliableTransmitPacket(IntPtr _context, int index, ushort sequence, byte* packet_data, int packet_bytes) {
            netcodeServer.SendPacket(index, packet_data, packet_bytes);
        }
        
        /// <summary>
        /// The payload is copied into the shared receiveDataStream before the connection parses it.
        /// If the connection rejects it, the client is disconnected, and 1 is returned either way.
        /// </summary>
        public unsafe int ReliableProcessPacket(IntPtr context, int index, ulong sequence, byte* packet_data, int packet_bytes) {
            receiveDataStream.Clear();
            Marshal.Copy((IntPtr) packet_data, receiveDataStream.data, 0, packet_bytes);
            receiveDataStream.numBytes = packet_bytes;
            if (!connections[index].ProcessPacket(receiveDataStream))
                DisconnectClient(index);
            return 1;
        }
    }
}
