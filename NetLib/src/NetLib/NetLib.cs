using GameLogic;
using NetCode.IO;
using NetworkNext;
using Reliable.IO;
using System;

namespace NetLib
{
    // An individual player connection.
    public struct ServerClient
    {
        // client->server state
        public enum State
        {
            /// <summary>
            /// Default value, so a zero-initialised ServerClient starts out disconnected.
            /// </summary>
            NotConnected,
            Connected
        };

        // 连接状态.
        public State state;

        /// <summary>
        /// Slot index on the server, matching the client_index used by the native server calls.
        /// </summary>
        public int clientIndex;

        // 是否使用networknext
        public bool useNetworkNext;

        // 客户端地址
        public IntPtr address;
    };

    /// <summary>
    /// The declared order gives the underlying values 0 and 1, matching the Unreliable and Reliable
    /// constants in NetChannel.
    /// </summary>
    public enum ChannelType
    {
        UnreliableUnordered,
        ReliableOrdered,
    }

    public interface IChannel
    {
        // 发送消息.
        void SendMessage(byte[] data, int bitLength);

        // 接收消息.
        Message ReceiveMessage();

        // 根据序列号获取数据.
        int GetPacketData(ChannelPacketData packetData, int availableBits, ushort packetSequence);

        // 处理接收数据.
        void ProcessPacketData(ChannelPacketData packetData);

        // 重置数据.
        void Reset();

        // Whether a message can be sent right now.
        bool CanSendMessage();

        // Advance the channel by the given time in seconds.
        void AdvanceTime(double time);

        // Process message delivery ack.
        void ProcessAck(ushort ack);
    }

    public static class NetChannel
    {
        public const byte Unreliable = 0;
        public const byte Reliable = 1;
        /// <summary>
        /// Error is 2, one past the last ChannelType value, so it cannot be mistaken for a real
        /// channel.
        /// </summary>
        public const byte Error = 2;
    }

    // 网络消息包装.
    public struct NetworkEvent
    {
        public enum Type
        {
            /// <summary>
            /// Default value, so a zero-initialised event means nothing happened.
            /// </summary>
            None,
            Connect,
            Receive,
            Disconnect,
        }

        public int clientIndex;
        public Type type;

        public Message message;
    }

    /// <summary>
    /// None is 0, so a default value means no error.
    /// </summary>
    public enum NetChannelError
    {
        None,            // no error
        ServerFull,      // server is full
        General,         // general error
        InvalidClientVersion,   // client version does not match
        Timeout,         // connection timeout
        Dropped,         // kicked
        LostConnection,  // lost connection
        StatsUpdate,     // stats update
        Cheating,        // cheating
    }
}
