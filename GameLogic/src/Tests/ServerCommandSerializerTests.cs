/*
 * Checks that the server command deserializer rejects a stream whose leading command-count byte is
 * 251, returning false rather than reading commands. A Context bundles a serializer, a bit reader
 * and writer, and two 1 MiB buffers wrapped in MemoryStreams. The test writes only the count byte
 * through the writer, flushes it into the send buffer, then points the reader at that same buffer
 * and deserializes.
 */
using System.Collections.Generic;
using System.IO;
using GameLogic.ServerCommands;
using GameLogic.Utility;

namespace GameLogic.Tests
{
    public static class ServerCommandSerializerTests
    {
        private class Context
        {
            public GameLogic.Utility.ServerCommandSerializer    serverCommandSerializer = new GameLogic.Utility.ServerCommandSerializer();
            public GameLogic.Utility.BitStreamReader            bitStreamReader         = new GameLogic.Utility.BitStreamReader();
            public GameLogic.Utility.BitStreamWriter            bitStreamWriter         = new GameLogic.Utility.BitStreamWriter();
            
            public MemoryStream                                 receiveMemoryStream;
            /// <summary>
            /// The MemoryStream wraps this array directly, so bytes written to the stream appear
            /// here without copying.
            /// </summary>
            public byte[]                                       receiveMemoryBuffer     = new byte[1024 * 1024];
            
            public MemoryStream                                 sendMemoryStream;
            public byte[]                                       sendMemoryBuffer        = new byte[1024 * 1024];
            
            public Context()
            {
                this.receiveMemoryStream = new MemoryStream( this.receiveMemoryBuffer );
                this.sendMemoryStream = new MemoryStream( this.sendMemoryBuffer );
            }
        }
        
        public static void Run(TestSuite testSuite)
        {
            Context context = new Context();
            TestDeserializeCommandLimit(testSuite, context);
        }

        static void TestDeserializeCommandLimit(TestSuite testSuite, Context context)
        {
            // Rewinding makes the count byte land at offset 0, where the reader starts, even if
            // the context was used before.
            context.sendMemoryStream.Seek( 0, SeekOrigin.Begin );
            
            context.bitStreamWriter.SetStream( context.sendMemoryStream );
            
            // No command bodies follow this count; the test expects rejection before any command
            // is read.
            byte commandCount = 251;
            context.bitStreamWriter.SerializeByte( ref commandCount, 8 );
            // Flush pushes any buffered bits into the stream; without it the buffer may still be
            // zero when the reader looks at it.
            context.bitStreamWriter.Flush();
            
            List<ServerCommand> commands = new List<ServerCommand>();
            // The reader reads the raw array backing sendMemoryStream from offset 0, not the
            // stream object itself.
            context.bitStreamReader.SetContent( context.sendMemoryBuffer, 0 );
            bool result = context.serverCommandSerializer.Deserialize( context.bitStreamReader, commands );
            
            testSuite.Check( result == false, "Expected Deserialize to return false when trying to serialize too many commands" );
        }
    }
}
