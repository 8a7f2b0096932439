/*
 * Holds a single pause flag; Pack tags it as a PauseGame ServerCommand, and Serialize hands the
 * field to a bit stream by ref.
 */
using GameLogic.Utility;

namespace GameLogic.ServerCommands
{

    public class PauseGameCommand
    {
        public bool pauseGame = false;

        public ServerCommand Pack()
        {
            return new ServerCommand { type = ServerCommand.Type.PauseGame, command = this };
        }

        public void Serialize<T>(T bs) where T : IBitStream
        {
            bs.SerializeBool(ref pauseGame);
        }

    }
}
