/*
 * Implements the client end of a message protocol over three stacked transports: a NetworkNext
 * session carries raw bytes, a NetCode.IO client sits above it, and a Reliable.IO endpoint above
 * that assigns sequences and reports acks. Client is the listener for all three and routes packets
 * between them. Service drives each tick. Outbound messages queue on per-channel objects, are
 * packed by Connection.GeneratePacket into one bit-serialized packet, and then pass down the
 * stack. Inbound packets rise back up to Connection.ProcessPacket, which fills per-channel receive
 * queues that GetEvent drains. Messages come from a MessageFactory pool and are reference counted,
 * so every New or Acquire is balanced by a Release.
 */
using System;
using GameLogic.Utility;
using NetworkNext;
using NetLib;

namespace NetLib {

// -------------------------------------------------------------------

public class ChannelConfig
{
    /// <summary>
    /// Picks which channel class Connection builds for this slot and which per-message layout
    /// SerializeConnectionPacket uses for it.
    /// </summary>
    public ChannelType channelType = ChannelType.UnreliableUnordered;
    /// <summary>
    /// Integer division of block size by fragment size; with the defaults, 46080 / 768 gives 60.
    /// When the result is 1 or less, SerializeBlockFragment omits the fragment count from the wire.
    /// </summary>
    public int GetMaxFragmentsPerBlock()
    {
        return maxBlockSize / blockFragmentSize;
    }

    /// <summary>
    /// Capacity of each channel's send and receive queues, and the length of the messages array in
    /// ChannelPacketData; it caps how many messages one packet can carry for this channel.
    /// </summary>
    public int maxMessageQueue = 100;
    public float messageResendTime = 0.25f;
    /// <summary>
    /// 45 * 1024 is 46080, which still fits in the UInt16.
    /// </summary>
    public int sentPacketBufferSize = 2048;
    public UInt16 maxBlockSize = 45 * 1024;
    /// <summary>
    /// Sizes each ChannelPacketData fragment buffer. On reading, a fragmentSize larger than this
    /// buffer is rejected.
    /// </summary>
    public UInt16 blockFragmentSize = 0x300;
    public double blockFragmentResendTime = 0.25;
}

// -------------------------------------------------------------------

/// <summary>
///     Client side implementation of a game network protocol. Clients connect to game servers.
/// </summary>
public class Client
        : NetworkNext.Client.Listener,
          NetCode.IO.Client.Listener,
          Reliable.IO.Endpoint.Listener
{
    /// <summary>
    /// Moves from NotConnected to Connecting in Connect or ConnectLoopback, then to Connected or
    /// back to NotConnected only inside GetEvent or CloseSession.
    /// </summary>
    public enum State
    {
        NotConnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// Byte counters that the transport callbacks add to. CloseSession resets them to zero.
    /// </summary>
    private struct Stats
    {
        public double lastStatsTime;
        public int bpsUp;
        public int bpsDown;
    }

    internal ServerConfig serverConfig;
    public ulong protocolId;
    public string clientAddress;
    /// <summary>
    /// The setter is private so that only the connect methods, GetEvent and CloseSession can change
    /// the state the caller observes.
    /// </summary>
    public State state { get; private set; }
    public double time;

    internal NetworkNext.Client nextClient;
    internal NetCode.IO.Client netcodeClient;
    internal Reliable.IO.Endpoint endpoint;
    internal Connection connection;
    internal DataStream sendDataStream;
    internal DataStream receiveDataStream;
    internal MessageFactory messageFactory;
    Stats stats;
    /// <summary>
    /// Selects whether Disconnect uses the loopback teardown and whether ProcessLoopbackPacket
    /// forwards anything. It is read and written under lock(this).
    /// </summary>
    bool loopback;

    /// <summary>
    /// Signature matches NetCodeSendLoopbackPacket, which forwards each outgoing loopback packet to
    /// the delegate stored by ConnectLoopback.
    /// </summary>
    public unsafe delegate void SendLoopbackPacketDelegate(
        IntPtr context,
        int client_index,
        byte* packet_data,
        int packet_bytes,
        UInt64 packet_sequence);

    SendLoopbackPacketDelegate sendLoopbackPacketDelegate;

    public bool isConnected
    {
        get { return state == State.Connected; }
    }

    /// <summary>
    /// Creates only the NetworkNext client. The endpoint, connection, streams and netcode client do
    /// not exist until Connect or ConnectLoopback, so Service does nothing before then except
    /// update nextClient.
    /// </summary>
    public Client(ServerConfig serverConfig, string clientAddress, UInt64 protocolId, double time)
    {
        this.serverConfig = serverConfig;
        this.protocolId = protocolId;
        this.clientAddress = clientAddress;
        this.time = time;

        nextClient = new NetworkNext.Client(serverConfig, this);
    }

    /// <summary>
    /// Builds a fresh endpoint, message pool, connection and stream pair for each attempt, so state
    /// from a previous session is not reused. The endpoint starts at time 0.0, while the connection
    /// starts at the current time.
    /// </summary>
    public void Connect(string serverAddress, NetCode.IO.Token token)
    {
        loopback = false;
        state = State.Connecting;

        endpoint = new Reliable.IO.Endpoint(
            index: 0,
            maxPacketSize: serverConfig.maxPacketSize,
            sentPacketBufferSize: 1000,
            time: 0.0,
            listener: this
        );

        messageFactory = new MessageFactory(serverConfig.maxPacketSize);
        connection = new Connection(serverConfig, messageFactory, time);

        sendDataStream = new DataStream(serverConfig.maxPacketSize);
        receiveDataStream = new DataStream(serverConfig.maxPacketSize);

        // The NetworkNext session must be open before netcode connects, because NetCodeSendPacket
        // writes handshake packets straight into nextClient.
        nextClient.OpenSession(serverAddress);

        netcodeClient = new NetCode.IO.Client(
            protocolId,
            clientAddress, time,
            serverConfig,
            this
        );

        // Connection completes asynchronously. GetEvent later reports Connect or Disconnect,
        // depending on what netcodeClient reports.
        netcodeClient.Connect(token);
    }

    /// <summary>
    /// Same setup as Connect, but no NetworkNext session is opened. Outgoing netcode packets reach
    /// sendLoopbackPacketDelegate, and incoming ones must be pushed in through
    /// ProcessLoopbackPacket.
    /// </summary>
    public void ConnectLoopback(SendLoopbackPacketDelegate sendLoopbackPacketDelegate)
    {
        loopback = true;
        this.sendLoopbackPacketDelegate = sendLoopbackPacketDelegate;
        state = State.Connecting;

        endpoint = new Reliable.IO.Endpoint(
            index: 0,
            maxPacketSize: serverConfig.maxPacketSize,
            sentPacketBufferSize: 1000,
            time: 0.0,
            listener: this
        );

        messageFactory = new MessageFactory(serverConfig.maxPacketSize);
        connection = new Connection(serverConfig, messageFactory, time);

        sendDataStream = new DataStream(serverConfig.maxPacketSize);
        receiveDataStream = new DataStream(serverConfig.maxPacketSize);

        netcodeClient = new NetCode.IO.Client(
            protocolId,
            clientAddress,
            time,
            serverConfig,
            this
        );

        // The delegate is stored before this call, so loopback packets sent during connect already
        // have somewhere to go.
        netcodeClient.ConnectLoopback();
    }

    /// <summary>
    /// The loopback flag is checked under the same lock that CloseSession holds when it destroys
    /// netcodeClient, so a packet is passed on only while a loopback session is active.
    /// </summary>
    public unsafe void ProcessLoopbackPacket(byte* packetData, int packetBytes, UInt64 packetSequence)
    {
        lock(this)
        {
            if (loopback)
            {
                netcodeClient.ProcessLoopbackPacket(packetData, packetBytes, packetSequence);
            }
        }
    }

    /// <summary>
    /// Only asks netcode to disconnect; session objects are kept. The resulting Disconnect event
    /// and the teardown happen later, when GetEvent sees that netcodeClient is no longer connected.
    /// </summary>
    public void Disconnect()
    {
        lock(this)
        {
            if (netcodeClient != null)
            {
                if (!loopback)
                {
                    netcodeClient.Disconnect();
                }
                else
                {
                    netcodeClient.DisconnectLoopback();
                }
            }
            loopback = false;
        }
    }

    /// <summary>
    /// One tick, in order: transport update, flush outgoing messages, drain incoming packets,
    /// advance channel timers, update the endpoint, then hand its acks to the channels. Sending and
    /// receiving are skipped until a connect call has created netcodeClient.
    /// </summary>
    public void Service(double time)
    {
        this.time = time;

        nextClient.Update();

        if (netcodeClient != null)
        {
            netcodeClient.Update(time);

            // Packets are built only while Connected, because SendPackets returns early otherwise.
            SendPackets();

            ReceivePackets();

            // Channels see the new time after this tick's packets have been processed.
            connection.AdvanceTime(time);

            endpoint.Update(time);

            int numAcks = 0;
            unsafe
            {
                // The ack array comes from the endpoint, and each entry is offered to every
                // channel by Connection.ProcessAcks.
                UInt16* acks = endpoint.GetAcks(ref numAcks);
                connection.ProcessAcks(acks, numAcks);
            }
            // Clears the acks once the channels have seen them, before the next Service call.
            endpoint.ClearAcks();
        }
    }

    /// <summary>
    /// Messages sent while not Connected are silently discarded. channel must be a valid index, or
    /// Connection.SendMessage throws.
    /// </summary>
    public void SendMessage(int channel, byte[] data, int bitLength)
    {
        if (isConnected)
        {
            connection.SendMessage(channel, data, bitLength);
        }
    }

    /// <summary>
    /// Returns at most one event per call, so callers loop until it returns false. While Connected,
    /// channels are polled from lowest index up, so channel 0 drains before channel 1 is read.
    /// Receive events hold a pooled message that must be returned through FreeEvent.
    /// </summary>
    public bool GetEvent(out NetworkEvent networkEvent)
    {
        networkEvent = new NetworkEvent();

        if (netcodeClient != null)
        {
            switch (state)
            {
                // The Connect event is reported once, on the first call after netcode reports the
                // connection.
                case State.Connecting:
                    if (netcodeClient.isConnected)
                    {
                        state = State.Connected;
                        networkEvent.type = NetworkEvent.Type.Connect;
                        return true;
                    }
                    else if (netcodeClient.state <= 0)
                    {
                        // A connect that fails is handed on as a disconnect.
                        state = State.NotConnected;
                        networkEvent.type = NetworkEvent.Type.Disconnect;
                        CloseSession();
                        return true;
                    }
                    break;

                case State.Connected:
                    if (netcodeClient.isConnected)
                    {
                        // Only the first message found is returned. The rest wait in their queues
                        // for later calls.
                        for(int i = 0; i < serverConfig.numChannels; i++)
                        {
                            Message message = connection.ReceiveMessage(i);
                            if (message != null)
                            {
                                networkEvent.type = NetworkEvent.Type.Receive;
                                networkEvent.clientIndex = 0;
                                networkEvent.message = message;
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // CloseSession sets netcodeClient to null, so later GetEvent calls return
                        // false until a new connect.
                        state = State.NotConnected;
                        networkEvent.type = NetworkEvent.Type.Disconnect;
                        CloseSession();
                        return true;
                    }
                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// Only Receive events own a pooled message. Connect and Disconnect events need no release.
    /// </summary>
    public void FreeEvent(NetworkEvent networkEvent)
    {
        switch(networkEvent.type)
        {
            case NetworkEvent.Type.Receive:
                connection.FreeMessage(networkEvent.message);
                break;
        }
    }

    /// <summary>
    /// CloseSession already destroys netcodeClient and sets it to null. Only the NetworkNext client
    /// needs a separate teardown here.
    /// </summary>
    public void Destroy()
    {
        CloseSession();

        if (nextClient != null)
        {
            nextClient.Destroy();
            nextClient = null;
        }

        if (netcodeClient != null)
        {
            netcodeClient.Destroy();
            netcodeClient = null;
        }
    }

    /// <summary>
    /// Tears down per-session objects in order: NetworkNext session, then netcode (under the lock
    /// shared with ProcessLoopbackPacket and ReceivePackets), then the endpoint, then the message
    /// stores. It finally forces NotConnected, which Connect or ConnectLoopback can then leave
    /// again.
    /// </summary>
    private void CloseSession()
    {
        if (nextClient != null)
        {
            nextClient.CloseSession();
        }

        lock(this)
        {
            if (netcodeClient != null)
            {
                netcodeClient.Disconnect();
                netcodeClient.Destroy();
                netcodeClient = null;
            }
            loopback = false;
        }

        if (endpoint != null)
        {
            endpoint.Destroy();
            endpoint = null;
        }

        // Clears the byte counters so a new session starts counting from zero.
        stats = new Stats();

        connection = null;
        sendDataStream = null;
        receiveDataStream = null;

        state = State.NotConnected;
    }

    /// <summary>
    /// Keeps generating packets, each with a new endpoint sequence, while GeneratePacket reports
    /// that block fragments remain. A packet with zero serialized bytes is not sent, but its
    /// sequence number was still taken.
    /// </summary>
    private void SendPackets()
    {
        if (!isConnected)
        {
            return;
        }

        sendDataStream.Clear();
        UInt16 sequenceNum = endpoint.NextPacketSequence();
        bool hasMoreToSend = connection.GeneratePacket(sendDataStream, serverConfig.maxPacketSize, sequenceNum);
        if (sendDataStream.numBytes > 0)
        {
            endpoint.SendPacket(sendDataStream.data, sendDataStream.numBytes);
        }

        // The first packet is built unconditionally; extra packets are built only while the
        // previous GeneratePacket returned true.
        while (hasMoreToSend)
        {
            sendDataStream.Clear();
            sequenceNum = endpoint.NextPacketSequence();
            hasMoreToSend = connection.GeneratePacket(sendDataStream, serverConfig.maxPacketSize, sequenceNum);
            if (sendDataStream.numBytes > 0)
            {
                endpoint.SendPacket(sendDataStream.data, sendDataStream.numBytes);
            }
        }
    }

    /// <summary>
    /// Drains every packet netcode has queued. Each one goes through endpoint.ReceivePacket, which
    /// leads to ReliableProcessPacket, and is then freed back to netcode. The loop runs under
    /// lock(this), so CloseSession cannot destroy netcodeClient mid-drain.
    /// </summary>
    private void ReceivePackets()
    {
        lock(this)
        {
            while (true)
            {
                var packet = netcodeClient.ReceivePacket();
                if (!packet.isValid)
                {
                    break;
                }

                endpoint.ReceivePacket(packet.packet, packet.packetBytes);
                netcodeClient.FreePacket(packet);
            }
        }
    }

    #region NextClient.Listener

    /// <summary>
    /// Raw bytes from the NetworkNext session go to netcode. They are counted in bpsDown only once
    /// a netcode client exists.
    /// </summary>
    public unsafe void NextPacketReceived(NetworkNext.Native.next_client* client, IntPtr context, byte* packet_data, int packet_bytes)
    {
        if (netcodeClient != null)
        {
            stats.bpsDown += packet_bytes;
            netcodeClient.ProcessPacket(packet_data, packet_bytes);
        }
    }

#endregion

#region NetCode.IO.Client.Listener

    /// <summary>
    /// Netcode's outgoing packets go through the NetworkNext session, and their size is added to
    /// bpsUp.
    /// </summary>
    public unsafe void NetCodeSendPacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes)
    {
        stats.bpsUp += packet_bytes;
        nextClient.SendPacket(packet_data, packet_bytes);
    }

    /// <summary>
    /// Always returns 0; incoming bytes reach netcode through ProcessPacket in NextPacketReceived
    /// instead.
    /// </summary>
    public unsafe int NetCodeReceivePacket(IntPtr context, IntPtr address, byte* packet_data, int packet_bytes)
    {
        return 0;
    }

    /// <summary>
    /// Does nothing when no delegate was given, for example after a non-loopback Connect.
    /// </summary>
    public unsafe void NetCodeSendLoopbackPacket(
        IntPtr context,
        int client_index,
        byte* packet_data,
        int packet_bytes,
        UInt64 packet_sequence)
    {
        if (sendLoopbackPacketDelegate != null)
        {
            sendLoopbackPacketDelegate(
                context,
                client_index,
                packet_data,
                packet_bytes,
                packet_sequence
            );
        }
    }

#endregion

#region Reliable.IO.Endpoint.Listener

    /// <summary>
    /// Endpoint output goes through netcode, which in turn calls NetCodeSendPacket to reach the
    /// wire.
    /// </summary>
    public unsafe void ReliableTransmitPacket(IntPtr _context, int index, UInt16 sequence, byte* packet_data, int packet_bytes)
    {
        netcodeClient.SendPacket(packet_data, packet_bytes);
    }

    /// <summary>
    /// Copies the payload into the reusable receive stream and parses it with the connection.
    /// Returning 1 marks the packet as processed, and 0 rejects it.
    /// </summary>
    public unsafe int ReliableProcessPacket(IntPtr context, int index, UInt64 sequence, byte* packet_data, int packet_bytes)
    {
        // A size outside 0 to the buffer length is rejected before the copy, so Marshal.Copy never
        // writes past receiveDataStream.data.
        if (packet_bytes < 0 || packet_bytes > receiveDataStream.data.Length)
        {
            return 0;
        }

        receiveDataStream.Clear();
        System.Runtime.InteropServices.Marshal.Copy((IntPtr)packet_data, receiveDataStream.data, 0, packet_bytes);
        receiveDataStream.numBytes = packet_bytes;

        connection.ProcessPacket(receiveDataStream);

        return 1;
    }
    #endregion
}

/// <summary>
/// Pairs a managed byte buffer and its used length with the netcode packet it came from.
/// </summary>
public struct Packet
{
    public byte[] data;
    public int dataLength;
    public NetCode.IO.Packet nativePacket_;

    public Packet(byte[] data, int dataLength, NetCode.IO.Packet packet)
    {
        this.data = data;
        this.dataLength = dataLength;
        this.nativePacket_ = packet;
    }
}

/// <summary>
/// Pooled payload holder. data is a fixed buffer owned by the pool, and bitLength says how many of
/// its bits are used.
/// </summary>
public class Message
{
    public byte[] data;
    public int bitLength;
    public int channel;
    public UInt16 messageId;
    /// <summary>
    /// Pool reference count, moved by MessageFactory Acquire and Release.
    /// </summary>
    public int refCount;
    public bool blockMessage;

    /// <summary>
    /// Resets the metadata for reuse but keeps the contents of data. Readers go by bitLength, not
    /// by the buffer contents.
    /// </summary>
    public void Initialize()
    {
        blockMessage = false;
        bitLength = 0;
        channel = 0;
        messageId = 0;
        refCount = 0;
    }
}


/// <summary>
/// Scratch layout for one packet, reused for both writing and reading. channelPacketData has one
/// entry per channel index, and channelPacketDataToSerialize lists the entries actually written or
/// read, with numChannelsWithData giving its used length.
/// </summary>
public class ConnectionPacket
{
    public int numChannelsWithData;
    public ChannelPacketData[] channelPacketData;
    public ChannelPacketData[] channelPacketDataToSerialize;
    public MessageFactory messageFactory;

    /// <summary>
    /// Each channel's messages array is sized by its own maxMessageQueue.
    /// channelPacketDataToSerialize stays empty until Initialize fills it, so Initialize must run
    /// before any serialization.
    /// </summary>
    public ConnectionPacket(MessageFactory messageFactory, ServerConfig serverConfig)
    {
        this.numChannelsWithData = 0;
        this.channelPacketData = new ChannelPacketData[serverConfig.numChannels];
        this.channelPacketDataToSerialize = new ChannelPacketData[serverConfig.numChannels];
        this.messageFactory = messageFactory;

        for (int i = 0; i < serverConfig.numChannels; i++)
        {
            var channelConfig = serverConfig.channelConfigs[i];
            var packetData = new ChannelPacketData(channelConfig);
            packetData.messages = new Message[channelConfig.maxMessageQueue];
            packetData.channelIndex = i;
            this.channelPacketData[i] = packetData;
        }
    }

    /// <summary>
    /// Must run before each GeneratePacket or ReadPacket. Resetting numMessages and blockMessage
    /// here means Free releases nothing for entries that a failed read never reached.
    /// </summary>
    public void Initialize()
    {
        numChannelsWithData = 0;
        for (int i = 0; i < channelPacketData.Length; i++)
        {
            channelPacketData[i].Initialize();
            channelPacketData[i].channelIndex = i;

			//channelPacketDataToSerialize is a shallow copy of channelPacketData
			//used to filter out channels without any data to send
			//(ie. channelPacketData is represents the full size array,
			//while channelPacketDataToSerialize the filtered one)
            channelPacketDataToSerialize[i] = channelPacketData[i];
        }
    }

    /// <summary>
    /// Releases pooled messages only for the first numChannelsWithData serialized entries. Sent
    /// messages are dropped after writing, and received ones survive only if a channel Acquired
    /// them.
    /// </summary>
    public void Free()
    {
        for (int i = 0; i < numChannelsWithData; i++)
        {
            channelPacketDataToSerialize[i].Free(messageFactory);
        }
    }
}

/// <summary>
/// Per-channel slice of one packet: either up to numMessages whole messages or, when blockMessage
/// is set, one block fragment.
/// </summary>
public class ChannelPacketData
{
    /// <summary>
    /// Fragment header and payload for one block slice. On reading, message is non-null only for
    /// fragment 0.
    /// </summary>
    public class BlockData
    {
        // This message is set during processing to account for dropped packets.
		// Prior to processing the receive message is set to null
		// because it may still have a value set from a previous receive
        public Message message;
        public Fragment fragmentData;
        public UInt16 messageId;
        public UInt16 fragmentId;
        public UInt16 fragmentSize;
        public UInt16 numFragments;
        public bool hasMoreFragmentsToSend;

        /// <summary>
        /// Replaces fragmentData with an empty Fragment, which is why ChannelPacketData.Initialize
        /// reattaches the buffer afterward.
        /// </summary>
        public void Initialize()
        {
            message = null;
            fragmentData = new Fragment();
            messageId = 0;
            fragmentId = 0;
            fragmentSize = 0;
            numFragments = 0;
            hasMoreFragmentsToSend = false;
        }
    }

    /// <summary>
    /// On reading, this is overwritten with the index taken from the packet, so entry i may
    /// describe a different channel than i.
    /// </summary>
    public int channelIndex;
    //array of messages. number of messages defined by numMessages
    public int numMessages;
    // max messages determined by sendMessageQueue capacity.
    public Message[] messages;

    //block message
    public bool blockMessage;
    /// <summary>
    /// Allocated once in the constructor and reused across packets.
    /// </summary>
    public BlockData block;

    //Fragment memory for block.
    //This is the internal buffer that fragmentData.bytes/fragmentData.offset data point to.
    //(fragmentData.offset is 0)
    private byte[] fragmentDataBuffer;

    /// <summary>
    /// The fragment buffer is exactly blockFragmentSize bytes. SerializeBlockFragment relies on
    /// this length to bound fragmentSize.
    /// </summary>
    public ChannelPacketData(ChannelConfig channelConfig)
    {
        fragmentDataBuffer = new byte[channelConfig.blockFragmentSize];
        block = new BlockData();
    }

    /// <summary>
    /// Resets the counts and reattaches the fixed fragment buffer, with offset 0 from the fresh
    /// Fragment.
    /// </summary>
    public void Initialize()
    {
        numMessages = 0;

        blockMessage = false;
        block.Initialize();

        block.fragmentData.bytes = fragmentDataBuffer;
    }

    /// <summary>
    /// Releases whichever form this slice held: the block message, or the first numMessages entries
    /// of messages.
    /// </summary>
    public void Free(MessageFactory messageFactory)
    {
        if (blockMessage)
        {
            if (block.message != null)
            {
                messageFactory.Release(block.message);
                block.message = null;
            }
        }
        else
        {
            for (int i = 0; i < numMessages; i++)
            {
                Message message = messages[i];
                messageFactory.Release(message);
            }
        }
    }
}


/// <summary>
/// Multiplexes the configured channels into single packets and back. GeneratePacket and
/// ProcessPacket share one ConnectionPacket and one bit writer and reader, so calls must not
/// overlap.
/// </summary>
public class Connection
{
    private ServerConfig serverConfig;
    private MessageFactory messageFactory;

    internal IChannel[] channels;
    private ConnectionPacket connectionPacket;
    private GameLogic.Utility.BitStreamWriter bitStreamWriter;
    private GameLogic.Utility.BitStreamReader bitStreamReader;

    /// <summary>
    /// Upper bound for numChannels, checked in the constructor.
    /// </summary>
    private const int kMaxChannels = Constants.MAX_CHANNELS;

    public Connection(ServerConfig serverConfig, MessageFactory messageFactory, double time)
    {
        // Rejects a channel count above the constant, so channels and the packet arrays stay
        // within it.
        if (serverConfig.numChannels < 0 || serverConfig.numChannels > kMaxChannels)
        {
            throw new ArgumentOutOfRangeException("Configuration error. channelIndex must be >= 0 and < numChannels");
        }

        this.serverConfig = serverConfig;
        this.connectionPacket = new ConnectionPacket(messageFactory, serverConfig);
        this.channels = new IChannel[serverConfig.numChannels];
        this.bitStreamReader = new GameLogic.Utility.BitStreamReader();
        this.bitStreamWriter = new GameLogic.Utility.BitStreamWriter();
        this.messageFactory = messageFactory;

        for (int i = 0; i < serverConfig.numChannels; i++)
        {
            var channelConfig = serverConfig.channelConfigs[i];
            var channelType = channelConfig.channelType;

            // Builds one channel object per config entry, matching the channel type.
            switch (channelType)
            {
                case ChannelType.UnreliableUnordered:
                    {
                        var channel = new UnreliableUnorderedChannel(messageFactory, channelConfig, i, time);
                        channels[i] = channel;
                    }
                    break;
                case ChannelType.ReliableOrdered:
                    {
                        var channel = new ReliableOrderedChannel(messageFactory, channelConfig, i, time);
                        channels[i] = channel;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Throws on an out-of-range index, then lets the channel queue a copy of the data.
    /// </summary>
    public void SendMessage(int channelIndex, byte[] data, int bitLength)
    {
        if (channelIndex < 0 || channelIndex >= channels.Length)
        {
            throw new ArgumentOutOfRangeException("channelIndex must be >= 0 and < numChannels");
        }

		channels[channelIndex].SendMessage(data, bitLength);
    }

    /// <summary>
    /// Returns the next queued message for that channel, or null when none is waiting.
    /// </summary>
    public Message ReceiveMessage(int channelIndex)
    {
        if (channelIndex < 0 || channelIndex >= channels.Length)
        {
            throw new ArgumentOutOfRangeException("channelIndex must be >= 0 and < numChannels");
        }

        return channels[channelIndex].ReceiveMessage();
    }

    /// <summary>
    /// Hands a received message back to the pool. Client.FreeEvent calls this.
    /// </summary>
    public void FreeMessage(Message message)
    {
        messageFactory.Release(message);
    }

	/*
	 * Generate packet writes all the outbound channel data (messages) that are in the send queue into packetData for all channels.
	 * If all channel data can fit inside the packet data we return false and the calling code will
	 * make another call once the packet is sent to send more data.
	 * If all channel data doesn't fit the packet we return true and the calling code can immediately send another packet
	 * until everything is sent.
	 */
	public bool GeneratePacket(DataStream stream, int maxPacketSize, UInt16 packetSequence)
    {
        // Only a pending block fragment makes this true. Whole messages either fit or are dropped
        // by the channel.
        bool sendMore = false;
        // Clears the previous packet's slices. Each channel appends from numMessages 0.
        connectionPacket.Initialize();

		//account for crc ie. 4 bytes. bits written per message is already accounted for in each channel.
		//available bits represents remaining bits we have to write into the packet data without writing crc.
		//not taking into account header bits as we write the header after calculating the data size.
		//IE. header depends on data size.
		int availableBits = maxPacketSize * 8 - 32;
		
		//Iterate over every channel loading data into the channelPacketData. This represents the data/payload
        for (int i = 0; i < channels.Length; i++)
        {
            var channel = channels[i];
            ChannelPacketData packetData = connectionPacket.channelPacketData[i];
            // Each channel is offered only the bits left after earlier channels. With
            // maxPacketSize 1200, channel 0 sees 9568 bits; if it uses 1000, channel 1 sees 9568 -
            // 64 - 1000 = 8504.
            int bitsWritten = channel.GetPacketData(packetData, availableBits, packetSequence);

            if (bitsWritten > 0)
            {
				//in the worse case scenario each channel takes up 64 bits for its header. To be safe account for that...
                availableBits -= 64;
                // This counter is written by SerializeConnectionPacket and bounds the filter
                // loop's output.
                availableBits -= bitsWritten;
                connectionPacket.numChannelsWithData++;
            }
        }

        // write packets
        if (connectionPacket.numChannelsWithData > 0)
        {
            //Filter out channels that don't have any data.
            int idx = 0;
            for (int i = 0; i < serverConfig.numChannels; i++)
            {
                ChannelPacketData packetData = connectionPacket.channelPacketData[i];
                // Packs the slices that have content to the front of channelPacketDataToSerialize,
                // in channel-index order, so the serializer walks only those.
                if (packetData.numMessages > 0 || packetData.blockMessage)
                {
                    connectionPacket.channelPacketDataToSerialize[idx++] = packetData;
                    sendMore |= packetData.block.hasMoreFragmentsToSend; //block fragments are sent over multiple packets
                }
            }

            //Serialize all the channel data (messages or block)
            WritePacket(stream);
        }

        // Runs whether or not anything was written, returning the messages taken from the send
        // queues to the pool.
        connectionPacket.Free();
        return sendMore;
    }

    /// <summary>
    /// Parses the packet into the shared ConnectionPacket and passes each parsed slice to the
    /// channel named by its channelIndex. A failed parse delivers nothing, but the partly read
    /// messages are still released by Free.
    /// </summary>
    public virtual bool ProcessPacket(DataStream stream)
    {
        bool result = false;
        bool readPacket = ReadPacket(stream);
        if (readPacket)
        {
            // After Initialize, channelPacketDataToSerialize[i] and channelPacketData[i] are the
            // same object, so this reads the slices that were just parsed.
            for (int i = 0; i < connectionPacket.numChannelsWithData; i++)
            {
                ChannelPacketData packetData = connectionPacket.channelPacketData[i];
                channels[packetData.channelIndex].ProcessPacketData(packetData);
            }

            result = true;
        }

        // Releases the parse's own reference. Messages a channel kept have an extra Acquire and
        // remain alive.
        connectionPacket.Free();
        return result;
    }

    /// <summary>
    /// Each ack is offered to every channel. Channels that don't track acks ignore it.
    /// </summary>
    unsafe public void ProcessAcks(UInt16* acks, int numAcks)
    {
        for (int i = 0; i < numAcks; i++)
        {
            for (int j = 0; j < serverConfig.numChannels; j++)
            {
                channels[j].ProcessAck(acks[i]);
            }
        }
    }

    /// <summary>
    /// Serializes into the stream's memory. numBytes stays 0 when serialization fails, so
    /// SendPackets skips that packet.
    /// </summary>
    private void WritePacket(DataStream stream)
    {
        bitStreamWriter.SetStream(stream.memoryStream);

        bool result = SerializeConnectionPacket(bitStreamWriter, messageFactory);
        bitStreamWriter.Flush();

        stream.numBytes = 0;

        if (result)
        {
            stream.numBytes = bitStreamWriter.GetBytesProcessed();
        }
    }

    /// <summary>
    /// Resets the packet scratch data before reading, so counts from an earlier packet cannot leak
    /// into this one, and limits the reader to numBytes * 8 bits.
    /// </summary>
    private bool ReadPacket(DataStream stream)
    {
        connectionPacket.Initialize();

        bitStreamReader.SetStream(stream.memoryStream, stream.numBytes * 8);

        return SerializeConnectionPacket(bitStreamReader, messageFactory);
    }

    /// <summary>
    /// Forwards the time to every channel.
    /// </summary>
    public void AdvanceTime(double time)
    {
        for (int i = 0; i < serverConfig.numChannels; i++)
        {
            channels[i].AdvanceTime(time);
        }
    }

    /// <summary>
    /// Lets each channel empty its queues back to the pool.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < channels.Length; i++)
        {
            channels[i].Reset();
        }
    }

    #region private methods
    /// <summary>
    /// One routine serves both directions through IBitStream. When writing, the fields are read
    /// from connectionPacket; when reading, they are filled in. The range checks that run only when
    /// IsReading keep wire values from indexing past the arrays. Layout: channel count, then for
    /// each channel its index, a block flag and either messages or one fragment.
    /// </summary>
    private bool SerializeConnectionPacket<T>(T stream, MessageFactory messageFactory) where T : IBitStream
    {
        if (!stream.SerializeInt(ref connectionPacket.numChannelsWithData)) 
            return false;

        // On a bad count the value is reset to 0, so Free walks no entries.
        if (stream.IsReading() &&
            (connectionPacket.numChannelsWithData < 0 ||
             connectionPacket.numChannelsWithData > connectionPacket.channelPacketDataToSerialize.Length))
        {
            connectionPacket.numChannelsWithData = 0;
            return false;
        }

        // Each slice is read into the next free entry, in wire order.
        for (int i = 0; i < connectionPacket.numChannelsWithData; i++)
        {
            ChannelPacketData packetData = connectionPacket.channelPacketDataToSerialize[i];
            if (!stream.SerializeInt(ref packetData.channelIndex))
                return false;

            if (stream.IsReading() &&
                (packetData.channelIndex < 0 ||
                 packetData.channelIndex >= serverConfig.numChannels ||
                 packetData.channelIndex >= channels.Length))
            {
                return false;
            }

            // The block flag chooses between the message layout and the fragment layout for this
            // slice.
            if (!stream.SerializeBool(ref packetData.blockMessage))
                return false;

            var channelConfig = serverConfig.channelConfigs[packetData.channelIndex];
            if (!packetData.blockMessage)
            {
                switch (channelConfig.channelType)
                {
                    case ChannelType.UnreliableUnordered:
                        if (!SerializeUnreliableUnorderedConnectionPacket(stream, messageFactory, packetData))
                            return false;
                        break;
                    case ChannelType.ReliableOrdered:
                        if (!SerializeReliableOrderedConnectionPacket(stream, messageFactory, packetData))
                            return false;
                        break;
                }
            }
            else
            {
                if (!SerializeBlockFragment(stream, messageFactory, packetData.channelIndex, packetData.block, channelConfig))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Wire layout is a count, then for each message its bit length followed by that many payload
    /// bits. When reading, each message is taken from the pool before its fields are read.
    /// </summary>
    private bool SerializeUnreliableUnorderedConnectionPacket<T>(T stream, MessageFactory messageFactory, ChannelPacketData packetData) where T : IBitStream
    {

        if (!stream.SerializeInt(ref packetData.numMessages))
            return false;

        if (stream.IsReading() && !IsMessageCountInRange(packetData))
            return false;

        // When reading, a failure at message i sets numMessages to i + 1, so Free also releases
        // the message just allocated.
        for (int i = 0; i < packetData.numMessages; ++i)
        {
            if (stream.IsReading())
            {
                Message message = messageFactory.New();
                message.channel = packetData.channelIndex;
                packetData.messages[i] = message;
            }

            Message messageSer = packetData.messages[i];
            if (!stream.SerializeInt(ref messageSer.bitLength))
            {
                if (stream.IsReading())
                    packetData.numMessages = i + 1;
                return false;
            }

            if (stream.IsReading() && !IsBitLengthInRange(messageSer))
            {
                packetData.numMessages = i + 1;
                return false;
            }


            if (!stream.SerializeByteArray(messageSer.data, messageSer.bitLength))
            {
                if (stream.IsReading())
                    packetData.numMessages = i + 1;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same as the unreliable layout, with a 16-bit messageId before each message's bit length.
    /// </summary>
    private bool SerializeReliableOrderedConnectionPacket<T>(T stream, MessageFactory messageFactory, ChannelPacketData packetData) where T : IBitStream
    {
        if (!stream.SerializeInt(ref packetData.numMessages))
            return false;

        if (stream.IsReading() && !IsMessageCountInRange(packetData))
            return false;

        for (int i = 0; i < packetData.numMessages; ++i)
        {
            if (stream.IsReading())
            {
                Message message = messageFactory.New();
                message.channel = packetData.channelIndex;
                packetData.messages[i] = message;
            }

            Message messageSer = packetData.messages[i];
            // The id is read or written first, before the length and payload.
            if (!stream.SerializeUInt16(ref messageSer.messageId))
            {
                if (stream.IsReading())
                    packetData.numMessages = i + 1;
                return false;
            }

            if (!stream.SerializeInt(ref messageSer.bitLength))
            {
                if (stream.IsReading())
                    packetData.numMessages = i + 1;
                return false;
            }

            if (stream.IsReading() && !IsBitLengthInRange(messageSer))
            {
                packetData.numMessages = i + 1;
                return false;
            }


            if (!stream.SerializeByteArray(messageSer.data, messageSer.bitLength))
            {
                if (stream.IsReading())
                    packetData.numMessages = i + 1;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Fragment layout: message id, a fragment count only when the channel allows more than one
    /// fragment, a fragment id only when the count exceeds 1, the size in bytes, then the payload.
    /// Omitted fields default to 1 fragment and id 0 when reading.
    /// </summary>
    private bool SerializeBlockFragment<T>(T stream, MessageFactory factory, int channelIndex, ChannelPacketData.BlockData block, ChannelConfig channelConfig) where T : IBitStream
    {
        if (!stream.SerializeUInt16(ref block.messageId))
            return false;

        // With the default config this is 60, so the fragment count is always written.
        int maxFragmentsPerBlock = channelConfig.GetMaxFragmentsPerBlock();

        if (maxFragmentsPerBlock > 1)
        {
            if (!stream.SerializeUInt16(ref block.numFragments))
                return false;
        }
        else if (stream.IsReading())
        {
            block.numFragments = 1;
        }

        // For a single-fragment block the id is implicitly 0, which leads to message creation
        // below.
        if (block.numFragments > 1)
        {
            if (!stream.SerializeUInt16(ref block.fragmentId))
                return false;
        }
        else if (stream.IsReading())
        {
            block.fragmentId = 0;
        }

        // Size in bytes. The payload below is that many bytes times 8 bits.
        if (!stream.SerializeUInt16(ref block.fragmentSize))
            return false;

        if (stream.IsReading())
        {
            // Rejects a size that would run past the fixed fragment buffer. For example, with a
            // 768-byte buffer a fragmentSize of 769 fails here, before any bytes are read.
            if (block.fragmentData.offset < 0 ||
                block.fragmentSize > block.fragmentData.bytes.Length - block.fragmentData.offset)
            {
                return false;
            }

			//clean up any bytes read from previous serializations.
            Array.Clear(block.fragmentData.bytes, 0, block.fragmentData.bytes.Length);
        }

        // Reads or writes fragmentSize bytes starting at the fragment offset.
        if (!stream.SerializeByteArray(block.fragmentData.bytes, block.fragmentData.offset, block.fragmentSize * 8))
            return false;

        // A pooled message marks the block only for fragment 0. Later fragments leave
        // block.message null, so Free releases nothing for them.
        if (block.fragmentId == 0)
        {
            if (stream.IsReading())
            {
                var message = messageFactory.New();
                message.blockMessage = true;
                message.channel = channelIndex;
                block.message = message;
            }
        }
        else
        {
            if (stream.IsReading())
            {
                block.message = null;
            }
        }

        return true;
    }

    /// <summary>
    /// Resets numMessages to 0 when out of range, so Free does not release entries that were never
    /// filled.
    /// </summary>
    private static bool IsMessageCountInRange(ChannelPacketData packetData)
    {
        if (packetData.numMessages < 0 || packetData.messages == null || packetData.numMessages > packetData.messages.Length)
        {
            packetData.numMessages = 0;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Caps the declared length at the message's buffer. For a 256-byte buffer, up to 2048 bits
    /// pass and 2049 fails.
    /// </summary>
    private static bool IsBitLengthInRange(Message message)
    {
        return message.bitLength >= 0 &&
               message.data != null &&
               message.bitLength <= message.data.Length * 8;
    }

    #endregion
}

/// <summary>
/// Channel type with no acks and no resends. Messages queue on send, are packed into the next
/// packet if they fit, and go to a receive queue on arrival. Nothing is retried.
/// </summary>
public class UnreliableUnorderedChannel :  IChannel
{
    public ChannelConfig channelConfig;
    public int channelIndex;
    /// <summary>
    /// Insert, Pop, IsEmpty and IsFull come from this Queue type. Both queues hold at most
    /// maxMessageQueue messages.
    /// </summary>
    private Queue<Message> messageSendQueue;
    private Queue<Message> messageReceiveQueue;

    private MessageFactory messageFactory;

    public UnreliableUnorderedChannel(MessageFactory messageFactory, ChannelConfig channelConfig, int channelIndex, double time)
    {
        this.channelConfig = channelConfig;
        this.messageSendQueue = new Queue<Message>(channelConfig.maxMessageQueue);
        this.messageReceiveQueue = new Queue<Message>(channelConfig.maxMessageQueue);
        this.messageFactory = messageFactory;
        this.channelIndex = channelIndex;
    }

    /// <summary>
    /// Copies the caller's bits into a pooled message and queues it. When the queue is full, the
    /// pool is empty or the data exceeds the message buffer, the message is not sent and an error
    /// is logged.
    /// </summary>
    public void SendMessage(byte[] data, int bitLength)
    {
        // Rounds the bit count up to whole bytes. For example, 13 bits gives 1 + 1 = 2 bytes, and
        // 16 bits gives exactly 2.
        int byteLength = bitLength / 8 + (bitLength % 8 > 0 ? 1 : 0);

        // The queue check runs before allocation, so a full queue takes nothing from the pool.
        if (!CanSendMessage())
        {
            Logger.Error("Can't send unreliable message! Increase send message queue size");
            return;
        }

        Message message = messageFactory.New();

        if (message == null)
        {
            Logger.Error("Cannot allocate message");
            return;
        }

        //if statement is for validation of max packet size
        if (byteLength <= message.data.Length)
        {
            // The message is queued before its fields are filled. Both happen in the same call,
            // before GetPacketData can pop it.
            messageSendQueue.Insert(message);
            Buffer.BlockCopy(data, 0, message.data, 0, byteLength);
            message.bitLength = bitLength;
            message.channel = channelIndex;
        }
        else
        {
            Logger.Error("Message too large to send");
            messageFactory.Release(message);
        }
    }

    /// <summary>
    /// Pops the oldest message, or returns null when the queue is empty. The caller then owns one
    /// reference.
    /// </summary>
    public Message ReceiveMessage()
    {
        Message message = null;

        if (!messageReceiveQueue.IsEmpty())
        {
            message = messageReceiveQueue.Pop();
        }

        return message;
    }

    /// <summary>
    /// Pops messages into packetData until the queue empties or the next one does not fit. It
    /// returns the bits used, including a 32-bit allowance per message on top of its payload.
    /// </summary>
    public int GetPacketData(ChannelPacketData packetData, int availableBits, UInt16 packetSequence)
    {
        if (messageSendQueue.IsEmpty())
        {
            return 0;
        }

        int bitsWritten = 0;

        while (true)
        {
            if (messageSendQueue.IsEmpty())
            {
                break;
            }

            Message message = messageSendQueue.Pop();

            // For example, a 100-bit message costs 132 bits. With 200 bits available, a second
            // 100-bit message would need 264 and is dropped.
            int messageBits = message.bitLength + 32;
            if (bitsWritten + messageBits > availableBits)
            {
                //this will drop a message, but we can't fit everything into the packet.
                messageFactory.Release(message);
                Logger.Error("Not enough space in packet. Dropping data " + (message.bitLength / 8 + bitsWritten / 8));
                break;
            }

            // Appends after any messages already in the slice. GetPacketData stops before
            // exceeding the array only if the queue capacity matches messages.Length, and both
            // come from maxMessageQueue.
            packetData.messages[packetData.numMessages++] = message;
            bitsWritten += messageBits;
        }

        return bitsWritten;
    }

    /// <summary>
    /// Moves every parsed message into the receive queue in packet order.
    /// </summary>
    public void ProcessPacketData(ChannelPacketData packetData)
    {
        for (int i = 0; i < packetData.numMessages; i++)
        {
            Message message = packetData.messages[i];
            messageReceiveQueue.Insert(message);
            
            // Since we have our own message pool and a preallocated queue of messages we need to inrease the
			// ref count here to keep it around for the consumer to free.
            messageFactory.Acquire(message);
        }
    }

    /// <summary>
    /// Unreliable messages are never resent, so acks need no handling.
    /// </summary>
    public void ProcessAck(UInt16 ack)
    {

    }

	/*
	 * Since channels have access to the messageFactory we take the opportunity during
	 * the reset to release messages in the queue back to the pool
	 */
    public void Reset()
    {
        while (!messageSendQueue.IsEmpty())
        {
            Message message = messageSendQueue.Pop();
            messageFactory.Release(message);
        }

        while (!messageReceiveQueue.IsEmpty())
        {
            Message message = messageReceiveQueue.Pop();
            messageFactory.Release(message);
        }
    }

    /// <summary>
    /// Full means the queue already holds maxMessageQueue messages.
    /// </summary>
    public bool CanSendMessage()
    {
        return !messageSendQueue.IsFull();
    }

	//Nothing to do in the unreliable implementation on time change.
    public void AdvanceTime(double time)
    {

    }
}

/// <summary>
/// View into a byte buffer starting at offset. The default value has no buffer and reports invalid.
/// </summary>
public struct Fragment
{
    public byte[] bytes;
    public int offset;

    public static Fragment Invalid = new Fragment();
    public bool IsValid {
        get
        {
            return bytes != null;
        }
    }
}

/// <summary>
/// Fixed-size bit set packed into 64-bit words. Indexes are not range-checked beyond the array
/// bounds.
/// </summary>
public class BitArray
{
    private int size;
    private int bytes;
    private UInt64[] data;

    public BitArray(int size)
    {
        this.size = size;
        // Word count rounded up, then multiplied by 8. For size 100 that gives 2 words, so bytes
        // is 16.
        this.bytes = sizeof(UInt64) * (size / 64 + (size % 64 > 0 ? 1 : 0));
        this.data = new UInt64[bytes];
        Clear();
    }

    /// <summary>
    /// Reports whether the bit at index is 1.
    /// </summary>
    public bool GetBit(int index)
    {
        // Shifting right by 6 divides by 64 to pick the word, and the mask keeps the low 6 bits as
        // the position. For example, index 70 gives word 1, bit 6.
        int arrayIndex = index >> 6;
        int bitIndex = index & (sizeof(UInt64) * 8 - 1);

        return ((data[arrayIndex] >> bitIndex) & (UInt64)(0x1)) == (UInt64)(0x1);
    }

    /// <summary>
    /// Sets the bit with an OR and leaves the other bits unchanged.
    /// </summary>
    public void SetBit(int index)
    {
        int arrayIndex = index >> 6;
        int bitIndex = index & (sizeof(UInt64) * 8 - 1);

        var current = this.data[arrayIndex];
        this.data[arrayIndex] = current | (UInt64)0x1 << bitIndex;
    }

    private void ClearBit(int index)
    {
        int arrayIndex = index >> 6;
        int bitIndex = index & (sizeof(UInt64) * 8 - 1);

        var current = this.data[arrayIndex];
        this.data[arrayIndex] = current & ~((UInt64)0x1 << bitIndex);
    }

    /// <summary>
    /// Zeroes the first bytes entries of data, which is the array's full length.
    /// </summary>
    public void Clear()
    {
        Array.Clear(this.data, 0, bytes);
    }
}
}
