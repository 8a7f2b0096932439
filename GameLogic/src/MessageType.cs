using GameLogic.Utility;

namespace GameLogic
{
    /// <summary>
    /// What a game message carries, told by the channel it comes on: the server sends snapshots
    /// on the unreliable channel, client commands on the reliable one and error codes on the
    /// error channel.
    /// </summary>
    public enum MessageType : byte
    {
        GameState = NetLib.NetChannel.Unreliable,
        ClientCommands = NetLib.NetChannel.Reliable,
        Error = NetLib.NetChannel.Error
    }

    /// <summary>
    /// The client's notice that it leaves the server; it carries no fields.
    /// </summary>
    public class Disconnect
    {
        public bool Serialize(IBitStream bitStream)
        {
            return true;
        }
    }
}
