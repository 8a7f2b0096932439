/*
 * Checks that Connection carries data end to end without a socket. The sender's packets are copied
 * byte for byte into the receiver's stream until the sender reports nothing left, and every
 * message and the block must then come out intact. Message bytes follow a pattern from
 * FillTestMessage, so each one can be rebuilt for comparison.
 */
using System;

namespace NetLib
{
    public partial class TestSuite
    {
        /// <summary>
        /// Two Connections with no transport between them: messages sent on every channel, and a
        /// block bigger than one fragment, go through GeneratePacket and ProcessPacket and must
        /// come out on the same channels with the same bytes, in order.
        /// </summary>
        public void TestConnectionSendAndReceive()
        {
            ServerConfig serverConfig = Constants.GetServerConfig();
            // Channel 0 is unreliable but loses nothing here, since every generated packet reaches
            // the receiver.
            serverConfig.numChannels = 3;
            serverConfig.channelConfigs[0].channelType = ChannelType.UnreliableUnordered;
            serverConfig.channelConfigs[1].channelType = ChannelType.ReliableOrdered;
            serverConfig.channelConfigs[2].channelType = ChannelType.ReliableOrdered;
            Connection sender = new Connection(serverConfig, new MessageFactory(serverConfig.maxPacketSize), 0.0);
            Connection receiver = new Connection(serverConfig, new MessageFactory(serverConfig.maxPacketSize), 0.0);
            DataStream sendStream = new DataStream(serverConfig.maxPacketSize);
            DataStream receiveStream = new DataStream(serverConfig.maxPacketSize);

            int numMessages = 10;
            byte[] testMessage = new byte[100];
            for (int channelIndex = 0; channelIndex < 2; channelIndex++)
            {
                SendConnectionMessages(sender, channelIndex, numMessages, testMessage);
            }
            // Channel 2 carries one block, sent a fragment per packet.
            byte[] testBlock = new byte[serverConfig.channelConfigs[2].blockFragmentSize * 3 + 10];
            // With a fragment size of 1024, the block is 3082 bytes: three full fragments and 10
            // bytes in a fourth. Byte i holds i * 7 modulo 256.
            for (int i = 0; i < testBlock.Length; i++)
            {
                testBlock[i] = (byte)(i * 7);
            }
            // Lengths are given in bits, so 3082 bytes is 24656 bits.
            sender.SendMessage(2, testBlock, testBlock.Length * 8);

            ushort packetSequence = 0;
            bool hasMore = true;
            while (hasMore)
            {
                sendStream.Clear();
                // GeneratePacket returns whether more remains to send, so the loop stops after the
                // packet that empties the queues; each packet gets the next sequence number.
                hasMore = sender.GeneratePacket(sendStream, serverConfig.maxPacketSize, packetSequence++);
                Check(sendStream.numBytes > 0, "Connection generated a packet");
                receiveStream.Clear();
                // The receiver reads from its own stream, so the bytes and their count are copied
                // across.
                Buffer.BlockCopy(sendStream.data, 0, receiveStream.data, 0, sendStream.numBytes);
                receiveStream.numBytes = sendStream.numBytes;
                Check(receiver.ProcessPacket(receiveStream), "Connection processed the packet");
            }

            for (int channelIndex = 0; channelIndex < 2; channelIndex++)
            {
                for (int i = 0; i < numMessages; i++)
                {
                    Message message = receiver.ReceiveMessage(channelIndex);
                    Check(message != null, "Message received on channel " + channelIndex);
                    // The same buffer was refilled for each send, so the expected bytes are
                    // rebuilt here; the check passes only if SendMessage kept its own copy.
                    FillTestMessage(testMessage, channelIndex, i);
                    Check(message.bitLength == testMessage.Length * 8, "Message has the length sent");
                    Check(CompareBytes(message.data, testMessage, testMessage.Length), "Message data is valid");
                    receiver.FreeMessage(message);
                }
                Check(receiver.ReceiveMessage(channelIndex) == null, "No more messages than were sent");
            }

            Message block = receiver.ReceiveMessage(2);
            Check(block != null && block.blockMessage, "Block received");
            Check(block.bitLength == testBlock.Length * 8, "Block has the length sent");
            Check(CompareBytes(block.data, testBlock, testBlock.Length), "Block data is valid");
            receiver.FreeMessage(block);
        }

        private void SendConnectionMessages(Connection connection, int channelIndex, int numMessages, byte[] testMessage)
        {
            for (int i = 0; i < numMessages; i++)
            {
                FillTestMessage(testMessage, channelIndex, i);
                connection.SendMessage(channelIndex, testMessage, testMessage.Length * 8);
            }
        }

        private static void FillTestMessage(byte[] testMessage, int channelIndex, int messageIndex)
        {
            for (int j = 0; j < testMessage.Length; j++)
            {
                // Byte j of message i on channel c is i + 3c + j, cut to a byte: channel 1,
                // message 2, byte 5 gives 10.
                testMessage[j] = (byte)(messageIndex + (channelIndex * 3) + j);
            }
        }
    }
}
