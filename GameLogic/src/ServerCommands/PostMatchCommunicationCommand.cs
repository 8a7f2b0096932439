/*
 * Wraps one input ID as a PostMatchCommunication ServerCommand and moves that integer through any
 * IBitStream.
 */
using GameLogic.Utility;

namespace GameLogic.ServerCommands
{

    public class PostMatchCommunicationCommand
    {
        public int inputID;

        public ServerCommand Pack()
        {
            return new ServerCommand { type = ServerCommand.Type.PostMatchCommunication, command = this };
        }

        public void Serialize<T>(T bs) where T : IBitStream
        {
            bs.SerializeInt(ref inputID);
        }

    }
}
