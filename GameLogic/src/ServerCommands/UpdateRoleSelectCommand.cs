/*
 * Packs a player's role-selection update, with its input ID, ready flag and preferred role, as an
 * UpdateRoleSelect ServerCommand.
 */
using GameLogic.Utility;
using GameLogic.WebService.Model;

namespace GameLogic.ServerCommands
{

    public class UpdateRoleSelectCommand
    {

        public int inputID;
        public PreferredRole preferredRole;
        public bool ready;

        public ServerCommand Pack()
        {
            return new ServerCommand { type = ServerCommand.Type.UpdateRoleSelect, command = this };
        }

        /// <summary>
        /// The order is inputID, ready, then role, which differs from the declaration order; any
        /// reader must follow this order.
        /// </summary>
        public void Serialize<T>(T bs) where T : IBitStream
        {
            bs.SerializeInt(ref inputID);
            bs.SerializeBool(ref ready);
            // SerializeInt needs a ref int, so the enum is copied into a local int and cast back
            // afterwards; any value the stream writes into role then lands in preferredRole.
            int role = (int)preferredRole;
            bs.SerializeInt(ref role);
            preferredRole = (PreferredRole)role;
        }

    }

}
