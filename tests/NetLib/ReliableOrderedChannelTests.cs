/*
 * Runs a reliable-ordered channel end to end without sockets. Each test queues messages on the
 * sender, serializes them into a packet with a chosen sequence number, copies those bytes into the
 * receiver and then acks sequences back to the sender. The helpers share two reusable streams, so
 * a packet must be copied out with Packet before the next Generate clears wire. The sender
 * factory's acquired-object count tracks ownership. Each queued message holds one object until a
 * packet carrying it is acked, and a block holds it until all of its fragment packets are.
 */
using System;
using NetLib;
using Xunit;

namespace Tests.NetLib
{
    // Two connections whose channel 1 is reliable-ordered, wired to each other in memory: packets
    // go through the channel's GetPacketData, the bit-stream serialize code and ProcessPacketData.
    public class ReliableOrderedChannelTests
    {
        const int Reliable = 1;
        /// <summary>
        /// Both connections and both streams are sized from maxPacketSize, so a packet generated on
        /// one side fits the other side's buffer.
        /// </summary>
        readonly ServerConfig config = new ServerConfig { numChannels = 2, maxPacketSize = 4096 };
        readonly MessageFactory senderFactory;
        readonly Connection sender, receiver;
        /// <summary>
        /// wire holds the sender's latest packet and received holds the copy fed to the receiver.
        /// Keeping them apart lets a saved packet be delivered later or twice.
        /// </summary>
        readonly DataStream wire, received;

        public ReliableOrderedChannelTests()
        {
            // Set before either Connection is given this config.
            config.channelConfigs[Reliable].channelType = ChannelType.ReliableOrdered;
            // Kept in a field so tests can count the objects the sender still holds.
            senderFactory = new MessageFactory(config.maxPacketSize);
            // Both clocks start at 0.0. Only the sender's clock is advanced, in the resend test.
            sender = new Connection(config, senderFactory, 0.0);
            receiver = new Connection(config, new MessageFactory(config.maxPacketSize), 0.0);
            wire = new DataStream(config.maxPacketSize);
            received = new DataStream(config.maxPacketSize);
        }

        bool Generate(ushort sequence)
        {
            wire.Clear();
            // The result is read by the block test as whether more remains to send. The bytes stay
            // in wire until the next call.
            return sender.GeneratePacket(wire, config.maxPacketSize, sequence);
        }

        void Deliver(byte[] packet)
        {
            received.Clear();
            // The bytes are copied rather than shared, so the receiver reads its own stream while
            // wire is reused.
            Buffer.BlockCopy(packet, 0, received.data, 0, packet.Length);
            received.numBytes = packet.Length;
            // Every delivered packet must be accepted, including a duplicate.
            Assert.True(receiver.ProcessPacket(received));
        }

        byte[] Packet(ushort sequence)
        {
            Generate(sequence);
            // Takes a snapshot of exactly numBytes, so the packet can be delivered after later
            // Generate calls overwrite wire.
            return wire.data.AsSpan(0, wire.numBytes).ToArray();
        }

        /// <summary>
        /// Passes the parameter's address as a one-element ack array.
        /// </summary>
        unsafe void Ack(ushort sequence) => sender.ProcessAcks(&sequence, 1);

        byte ReceiveByte()
        {
            var message = receiver.ReceiveMessage(Reliable);
            Assert.NotNull(message);
            // Every small message in these tests is one byte, or 8 bits.
            Assert.Equal(8, message.bitLength);
            return message.data[0];
        }

        [Fact]
        public void MessagesArriveInOrderAcrossReorderedPacketsAndAreReleasedOnlyWhenAcked()
        {
            sender.SendMessage(Reliable, new byte[] { 10 }, 8);
            sender.SendMessage(Reliable, new byte[] { 11 }, 8);
            var first = Packet(100);
            sender.SendMessage(Reliable, new byte[] { 12 }, 8);
            // The first two are not due for resending yet, so this packet carries only the third.
            var second = Packet(101);

            // Packet 101 arrives first. Its message 12 must wait because 10 and 11 have not
            // arrived.
            Deliver(second);
            Assert.Null(receiver.ReceiveMessage(Reliable));
            Deliver(first);
            Assert.Equal(new byte[] { 10, 11, 12 }, new[] { ReceiveByte(), ReceiveByte(), ReceiveByte() });
            Assert.Null(receiver.ReceiveMessage(Reliable));

            Assert.Equal(3, senderFactory.AcquiredObjectCount);
            Ack(100);
            // Packet 100 carried 10 and 11, so acking it frees two objects. Message 12 waits for
            // 101.
            Assert.Equal(1, senderFactory.AcquiredObjectCount);
            Ack(101);
            Assert.Equal(0, senderFactory.AcquiredObjectCount);
        }

        [Fact]
        public void UnackedMessageIsResentAfterResendTimeAndDeliveredOnce()
        {
            sender.SendMessage(Reliable, new byte[] { 7 }, 8);
            Packet(1); // lost
            Generate(2);
            // Nothing is due before the resend time, so the generated packet is empty.
            Assert.Equal(0, wire.numBytes);

            sender.AdvanceTime(0.3);
            var resent = Packet(3);
            Deliver(resent);
            // The same packet arrives twice, and the second copy must not yield a second message.
            Deliver(resent);
            Assert.Equal(7, ReceiveByte());
            Assert.Null(receiver.ReceiveMessage(Reliable));
            // Acking only the resent packet frees the message. Packet 1 is never acked.
            Ack(3);
            Assert.Equal(0, senderFactory.AcquiredObjectCount);
        }

        [Fact]
        public void MessageLargerThanAFragmentGoesAsABlockOneFragmentPerPacket()
        {
            var block = new byte[2000];
            new Random(5).NextBytes(block);
            sender.SendMessage(Reliable, block, block.Length * 8);

            // 2000 bytes in 768-byte fragments: three packets, the last one reporting nothing more.
            Assert.True(Generate(0));
            Deliver(wire.data.AsSpan(0, wire.numBytes).ToArray());
            // One fragment of three is not yet a message.
            Assert.Null(receiver.ReceiveMessage(Reliable));
            Assert.True(Generate(1));
            Deliver(wire.data.AsSpan(0, wire.numBytes).ToArray());
            Assert.False(Generate(2));
            Deliver(wire.data.AsSpan(0, wire.numBytes).ToArray());

            var message = receiver.ReceiveMessage(Reliable);
            Assert.Equal(block.Length * 8, message.bitLength);
            // message.data may be longer than the block, so only the first 2000 bytes are
            // compared.
            Assert.Equal(block, message.data.AsSpan(0, block.Length).ToArray());

            Ack(0);
            Ack(1);
            // Two of the three fragments are acked, so the block is still held.
            Assert.Equal(1, senderFactory.AcquiredObjectCount);
            Ack(2);
            Assert.Equal(0, senderFactory.AcquiredObjectCount);
        }
    }
}
