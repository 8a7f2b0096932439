/*
 * Moves one InputCommand through an IBitStream in a fixed field order that reading and writing
 * share, so both sides stay aligned. The stream's IsWriting decides whether the enum mask is
 * copied out to an int or cast back from one.
 */
using GameLogic.Math;
using GameLogic.Utility.Extensions;
using GameLogic.ServerCommands;

namespace GameLogic.Utility
{
	public class InputCommandSerializer
	{
        /// <summary>
        /// Bit width used for the mask, taken from the position FindMostSignificantBit reports for
        /// this constant.
        /// </summary>
        static int maxCommandBits = 4194304.FindMostSignificantBit().index;

		public static void Serialize<T>(T bs, ref InputCommand command) where T : IBitStream
		{
            bs.SerializeInt(ref command.inputID, 3);
            bs.SerializeInt(ref command.deltaTimeQuantized, 20);
            bs.SerializeInt(ref command.leftAnalogXQuantized, 8);
            bs.SerializeInt(ref command.leftAnalogYQuantized, 8);

            bs.SerializeUInt(ref command.clientSimTick);
			bs.SerializeUInt(ref command.serverSimTick);

			// A ref argument cannot bind the enum field as an int, so each branch goes through a
			// local int.
			if (bs.IsWriting())
			{
	            int mask = (int)command.mask;
                bs.SerializeInt(ref mask, maxCommandBits);
	            bs.SerializeFloat(ref command.throttle);
            } else
			{
				var maskInt = 0;
                bs.SerializeInt(ref maskInt, maxCommandBits);
				command.mask = (ServerCommandData.Mask) maskInt;
	            bs.SerializeFloat(ref command.throttle);
            }
        }
	}
}
