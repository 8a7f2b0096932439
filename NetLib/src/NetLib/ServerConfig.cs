/*
 * Holds server settings with defaults: a connectionTimeout of 15 and ten channel configs created
 * up front, whatever numChannels is.
 */
namespace NetLib {
    public class ServerConfig
    {
        public int maxClientCount;
        public int maxPacketSize;
        public int numChannels;
        public int connectionTimeout;
        public byte[] netcodePrivateKey;
        public string awsRegion;
        public string availabilityZone;
        public ChannelConfig[] channelConfigs;

        public ServerConfig()
        {
            channelConfigs = new ChannelConfig[10];
            connectionTimeout = 15;
            for (int i = 0; i < 10; ++i)
                channelConfigs[i] = new ChannelConfig();
        }
    }
}
