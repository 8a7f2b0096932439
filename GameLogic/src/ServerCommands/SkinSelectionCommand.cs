/*
 * Carries a player's skin-selection state: ready and cancel flags, a skin direction and an input
 * ID, packed as a SkinSelectionCommand ServerCommand.
 */
using GameLogic.Utility;

namespace GameLogic.ServerCommands
{

    public class SkinSelectionCommand
    {

        public bool ready;
        public bool cancel;
        public int entitySkinDirection;
        public int inputID;

        public ServerCommand Pack()
        {
            return new ServerCommand { type = ServerCommand.Type.SkinSelectionCommand, command = this };
        }

        /// <summary>
        /// The bools go first, then the ints; both ends of the stream must keep this exact order or
        /// the fields will be misread.
        /// </summary>
        public void Serialize<T>(T bs) where T : IBitStream
        {
            bs.SerializeBool(ref ready);
            bs.SerializeBool(ref cancel);
            bs.SerializeInt(ref entitySkinDirection);
            bs.SerializeInt(ref inputID);
        }

    }
}
