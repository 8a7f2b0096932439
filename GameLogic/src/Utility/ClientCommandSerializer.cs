/*
 * Converts client commands to and from bit-packed bytes, using a writer, a reader and a memory
 * stream that each instance keeps and reuses across calls. SerializeToBytes writes an 8-bit
 * leading value of 1 and then one command. DeserializeFromBytes reads that leading value as a
 * count of one. The static Serialize handles a whole list with a 32-bit count through any
 * IBitStream, taking the write or read path according to IsWriting.
 */
using System.Collections.Generic;
using System.IO;
using GameLogic.Interfaces;
using GameLogic.ClientCommands;
using GameLogic.Utility.Extensions;

namespace GameLogic.Utility
{
    public class ClientCommandSerializer
    {
        public byte[] SerializeToBytes( ClientCommand command )
        {
            // Truncating the shared stream drops the bytes left by the previous call, so each
            // result holds only this command.
            memoryStream.SetLength(0);
            bitStreamWriter.SetStream(memoryStream);

            byte commandType = 1;
            bitStreamWriter.SerializeByte(ref commandType, 8);
            command.Serialize(bitStreamWriter);

            return bitStreamWriter.GetFullStream();
        }

        /// <summary>
        /// Decoded commands are appended to the caller's list, which is not cleared first.
        /// </summary>
        public void DeserializeFromBytes( List<ClientCommand> commands, byte[] content )
        {
            bitStreamReader.SetContent(content, 0);

            int numCommands = 0;
            bitStreamReader.SerializeInt(ref numCommands, 8);
            for (int i = 0; i < numCommands; ++i)
            {
                var command = new ClientCommand();
                command.Serialize(bitStreamReader);
                commands.Add(command);
            };
        }

        /// <summary>
        /// The same method both writes and reads, so the 32-bit count and the per-command layout
        /// match on both sides by construction.
        /// </summary>
        public static void Serialize<T>( T bs, List<ClientCommand> commands ) where T : IBitStream
        {
            if (bs.IsWriting())
            {
                int numCommands = commands.Count;
                bs.SerializeInt(ref numCommands, 32);
                for (int i = 0; i < commands.Count; i++)
                {
                    var command = commands[i];
                    command.Serialize(bs);
                }
            }
            else
            {
                int numCommands = 0;
                bs.SerializeInt(ref numCommands, 32);
                for (int i = 0; i < numCommands; ++i)
                {
                    var command = new ClientCommand();
                    command.Serialize(bs);
                    commands.Add(command);
                }
            }
        }

        private BitStreamWriter bitStreamWriter = new BitStreamWriter();
        private BitStreamReader bitStreamReader = new BitStreamReader();
        private MemoryStream memoryStream = new MemoryStream();
    }
}
