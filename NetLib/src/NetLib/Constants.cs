/*
 * Holds fixed protocol settings shared by the library and builds the default server configuration.
 * The Conservative header sizes are bit budgets that ReliableOrderedChannel adds to each payload
 * when it decides what fits in a packet.
 */
using NetLib;

namespace NetLib
{
    public static class Constants
    {
        public const int MAX_CHANNELS = 10;

        public const ulong PROTOCOL_ID = 0x1122334455667788;

        public const int FRAGMENT_ABOVE = 1000;

        // Times in seconds for connect token expiry and connect request timeout.
        public const int CONNECT_TOKEN_EXPIRY = 30;
        public const int CONNECT_TOKEN_TIMEOUT = 15;

        /// <summary>
        /// Added to each message's bit length in ReliableOrderedChannel.GetMessagesToSend.
        /// </summary>
        public const int ConservativeMessageHeaderBits = 48;
        /// <summary>
        /// Added to each fragment's payload bits in ReliableOrderedChannel.GetFragmentPacketData.
        /// </summary>
        public const int ConservativeFragmentHeaderBits = 64;
        public const int ConservativeChannelHeaderBits = 64;
        public const int ConservativePacketHeaderBits = 32;

        public static byte[] NetCodeInsecurePrivateKey = new byte[NetCode.IO.Native.NETCODE_KEY_BYTES];

        public static string NextCustomerPublicKey = "PUBLIC_KEY_PLACEHOLDER";

        /// <summary>
        /// Sets up 4 channels and up to 20 clients. Channel 0 is unreliable and unordered, and
        /// channels 1 and 2 are reliable and ordered. Channel 3 keeps whatever type the
        /// ServerConfig constructor gives it.
        /// </summary>
        public static ServerConfig GetServerConfig()
        {
            ServerConfig config = new ServerConfig();
            config.numChannels = 4;
            config.maxClientCount = 20;

            config.channelConfigs[0].channelType = ChannelType.UnreliableUnordered;
            config.channelConfigs[1].channelType = ChannelType.ReliableOrdered;
            config.channelConfigs[2].channelType = ChannelType.ReliableOrdered;

            config.maxPacketSize = 51200;

            return config;
        }
    }
}
