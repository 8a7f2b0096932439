/*
 * A Connection that rejects every packet, because ProcessPacket always returns false, with its
 * time starting at zero.
 */
namespace NetLib
{
    public class TestConnection : Connection
    {
        public override bool ProcessPacket(DataStream stream)
        {
            return false;
        }

        public TestConnection(ServerConfig serverConfig, MessageFactory messageFactory): base(serverConfig, messageFactory, time: 0.0)
        {
        }
    }
}
