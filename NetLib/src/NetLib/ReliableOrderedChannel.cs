/*
 * Gives reliable, ordered delivery on one channel. Each outgoing message stays in
 * messageSendBuffer under its id until an ack covers it. GetPacketData fills a packet with either
 * one fragment of a large block message or a batch of small messages due for sending, and records
 * what went into it under the packet sequence so that ProcessAck can release it. On the receiving
 * side, messages inside the window wait in messageReceiveBuffer and fragments are reassembled in
 * receiveBlock, while ReceiveMessage returns them strictly in id order. The time set by
 * AdvanceTime drives all resend intervals, and MessageFactory reference counts track who holds
 * each message.
 */
using System;

namespace NetLib
{
    public class ReliableOrderedChannel : IChannel
    {
        /// <summary>
        /// A timeLastSent of -1 marks a message that has never been sent. blockMessage mirrors the
        /// message's own flag so GetMessagesToSend can test it without touching the message.
        /// </summary>
        internal class MessageSendBufferEntry
        {
            public Message message;
            public double timeLastSent;
            public bool blockMessage;
        }

        class MessageReceiveBufferEntry
        {
            public Message message;
        }

        /// <summary>
        /// One per outgoing packet sequence. For a batch of messages it points at numMessageIds ids
        /// in sentPacketMessageIds; for a block it names a single fragment.
        /// </summary>
        class SentPacketEntry
        {
            public bool acked;
            public bool block;
            public ushort blockMessageId;
            public ushort blockFragmentId;
            public double timeSent;
            public int sentMessageIdsStartIndex;
            public int numMessageIds;
        }

        /// <summary>
        /// Send progress of the one block message in flight. ackedFragment and fragmentSendTime are
        /// indexed by fragment id and sized to the maximum fragments per block.
        /// </summary>
        public class SendBlockData
        {
            public bool active;
            public int blockSize;
            public ushort numFragments;
            public int numAckedFragments;
            public ushort blockMessageId;
            public BitArray ackedFragment;
            public double[] fragmentSendTime;

            public SendBlockData(int maxFragmentsPerBlock)
            {
                ackedFragment = new BitArray(maxFragmentsPerBlock);
                fragmentSendTime = new double[maxFragmentsPerBlock];
                Reset();
            }

            /// <summary>
            /// The bit array and send times are left untouched here; GetFragmentToSend clears them
            /// when the next block starts.
            /// </summary>
            public void Reset()
            {
                active = false;
                blockSize = 0;
                numFragments = 0;
                numAckedFragments = 0;
                blockMessageId = 0;
            }
        }

        /// <summary>
        /// Reassembly state for the one incoming block. Fragments are copied into blockData, which
        /// holds maxBlockSize bytes, at their final offsets.
        /// </summary>
        public class ReceiveBlockData
        {
            public bool active;
            public int numFragments;
            public int numReceivedFragments;
            public ushort messageId;
            public uint blockSize;
            public BitArray receivedFragment;
            public byte[] blockData;
            public Message blockMessage;

            public ReceiveBlockData(int maxBlockSize, int maxFragmentsPerBlock)
            {
                receivedFragment = new BitArray(maxFragmentsPerBlock);
                blockData = new byte[maxBlockSize];
            }

            /// <summary>
            /// Does not release blockMessage; the channel's Reset does that separately.
            /// </summary>
            public void Reset()
            {
                active = false;
                numFragments = 0;
                numReceivedFragments = 0;
                messageId = 0;
                blockSize = 0;
            }
        }

        public ChannelConfig channelConfig;
        public int channelIndex;
        double time;
        internal SequenceBuffer<MessageSendBufferEntry> messageSendBuffer;
        SequenceBuffer<MessageReceiveBufferEntry> messageReceiveBuffer;
        SequenceBuffer<SentPacketEntry> sentPacketBuffer;
        SendBlockData sendBlock;
        ReceiveBlockData receiveBlock;
        /// <summary>
        /// Flat array in which each sent-packet slot owns maxMessageQueue consecutive ids.
        /// </summary>
        ushort[] sentPacketMessageIds;
        /// <summary>
        /// Id given to the next sent message. It wraps at 65536, like all ids here.
        /// </summary>
        ushort messageSendId;
        /// <summary>
        /// Next id ReceiveMessage will hand out.
        /// </summary>
        ushort messageReceiveId;
        /// <summary>
        /// Lowest sent id not yet acked. When it equals messageSendId, nothing is waiting.
        /// </summary>
        ushort oldestUnackedMessageId;
        MessageFactory messageFactory;


        public ReliableOrderedChannel(MessageFactory messageFactory, ChannelConfig channelConfig, int channelIndex, double time)
        {
            this.channelConfig = channelConfig;

            messageSendBuffer = new SequenceBuffer<MessageSendBufferEntry>(channelConfig.maxMessageQueue);
            messageReceiveBuffer = new SequenceBuffer<MessageReceiveBufferEntry>(channelConfig.maxMessageQueue);
            sentPacketBuffer = new SequenceBuffer<SentPacketEntry>(channelConfig.sentPacketBufferSize);
            sentPacketMessageIds = new ushort[channelConfig.sentPacketBufferSize * channelConfig.maxMessageQueue];

            this.messageFactory = messageFactory;
            this.channelIndex = channelIndex;

            sendBlock = new SendBlockData(this.channelConfig.GetMaxFragmentsPerBlock());
            receiveBlock = new ReceiveBlockData(this.channelConfig.maxBlockSize, this.channelConfig.GetMaxFragmentsPerBlock());

            this.time = time;
        }

        public void SendMessage(byte[] data, int bitLength)
        {
            // Rounds bits up to whole bytes. For example, 17 bits gives 2 + 1 = 3 bytes.
            int byteLength = (bitLength / 8) + (bitLength % 8 > 0 ? 1 : 0);

            bool blockMessage = false;
            // Payloads larger than one fragment are sent as a block, one fragment per packet.
            if (byteLength > channelConfig.blockFragmentSize)
            {
                blockMessage = true;
            }

            // The send slot for messageSendId is still taken by an unacked message, so this
            // message is dropped without notice.
            if (!CanSendMessage())
            {
                return;
            }

            Message message = messageFactory.New();
            if (message == null)
            {
                return;
            }

            // The payload does not fit the pooled buffer, so the reference taken by New is handed
            // back.
            if (byteLength > message.data.Length)
            {
                messageFactory.Release(message);
                return;
            }

            Buffer.BlockCopy(data, 0, message.data, 0, byteLength);

            MessageSendBufferEntry msg = messageSendBuffer.Insert(messageSendId);
            message.blockMessage = blockMessage;
            message.bitLength = bitLength;
            message.channel = this.channelIndex;
            message.messageId = messageSendId;

            msg.message = message;
            // -1 marks "never sent". GetMessagesToSend sends the message once timeLastSent plus
            // messageResendTime is no longer above the current time.
            msg.timeLastSent = - 1.0f;
            msg.blockMessage = blockMessage;

            messageSendId++;
        }

        public Message ReceiveMessage()
        {
            // Delivery is strict: this returns null while the next id is missing, even if later
            // ids are already buffered.
            MessageReceiveBufferEntry messageReceiveEntry = messageReceiveBuffer.Find(messageReceiveId);
            if (messageReceiveEntry == null)
            {
                return null;
            }

            // The reference acquired when the message arrived passes to the caller along with the
            // message.
            messageReceiveBuffer.Remove(messageReceiveId);

            messageReceiveId++;
            return messageReceiveEntry.message;
        }

        /// <summary>
        /// Fills packetData with the next block fragment due, or else with the small messages due,
        /// and records them under packetSequence so its ack can release them. Returns the bits used.
        /// </summary>
        public unsafe int GetPacketData(ChannelPacketData packetData, int availableBits, ushort packetSequence)
        {
            // Nothing is pending when every sent id has been acked.
            if (!HasMessageToSend())
                return 0;

            // While the oldest unacked message is a block, only its fragments are sent. Small
            // messages queued after it wait until the block is fully acked.
            if (SendingBlockMessage())
            {
                // Requires room for a full fragment, even when the fragment due is a shorter last
                // one.
                if (channelConfig.blockFragmentSize * 8 > availableBits)
                    return 0;

                Fragment fragment = GetFragmentToSend(out ushort messageId, out ushort fragmentId, out ushort fragmentBytes, out ushort numFragments, out bool moreFragmentsToSend);
                if (!fragment.IsValid)
                    return 0;

                int fragmentBits = GetFragmentPacketData(packetData, messageId, fragmentId, fragment, fragmentBytes, numFragments);
                packetData.block.hasMoreFragmentsToSend = moreFragmentsToSend;
                AddFragmentPacketEntry(messageId, fragmentId, packetSequence);
                return fragmentBits;
            }

            int numMessageIds = 0;
            // Sized to maxMessageQueue because GetMessagesToSend never picks more ids than that.
            ushort* messageIds = stackalloc ushort[channelConfig.maxMessageQueue];
            int messageBits = GetMessagesToSend(messageIds, ref numMessageIds, availableBits);
            // The returned bit count includes the starting reserve even when no message is picked,
            // so the count of ids decides whether anything was written.
            if (numMessageIds == 0)
                return 0;

            GetMessagePacketData(packetData, messageIds, numMessageIds);
            AddMessagesToSendQueue(messageIds, numMessageIds, packetSequence);
            return messageBits;
        }

        public void ProcessPacketData(ChannelPacketData packetData)
        {
            if (packetData.blockMessage)
            {
                ProcessPacketFragment(
                    packetData.block.messageId, 
                    packetData.block.numFragments, 
                    packetData.block.fragmentId, 
                    packetData.block.fragmentData, 
                    packetData.block.fragmentSize,
                    packetData.block.message);
            }
            else
            {
                ProcessPacketMessages(packetData.numMessages, packetData.messages);
            }
        }

        public void ProcessAck(ushort ack)
        {
            // Find returns null once the sequence's slot has been reused by a later packet, and
            // the ack is then ignored.
            SentPacketEntry entry = sentPacketBuffer.Find(ack);
            if (entry != null)
            {
                for (int i = 0; i < entry.numMessageIds; i++)
                {
                    ushort id = sentPacketMessageIds[entry.sentMessageIdsStartIndex + i];
                    MessageSendBufferEntry sendEntry = messageSendBuffer.Find(id);
                    if (sendEntry != null)
                    {
                        messageFactory.Release(sendEntry.message);
                        messageSendBuffer.Remove(id);
                        UpdateOldestUnackedMessageId();
                    }
                }

                // A fragment ack counts only while the same block is still in flight.
                if (entry.block && sendBlock.active && sendBlock.blockMessageId == entry.blockMessageId)
                {                    
                    int messageId = entry.blockMessageId;
                    int fragmentId = entry.blockFragmentId;

                    // A repeated ack of the same fragment is ignored, so the acked count cannot go
                    // past numFragments.
                    if (!sendBlock.ackedFragment.GetBit(fragmentId))
                    {
                        sendBlock.ackedFragment.SetBit(fragmentId);
                        sendBlock.numAckedFragments++;

                        // Only when every fragment is acked is the block message released and
                        // removed, which lets the small messages behind it go out.
                        if (sendBlock.numAckedFragments == sendBlock.numFragments)
                        {
                            sendBlock.active = false;
                            MessageSendBufferEntry e = messageSendBuffer.Find((ushort)messageId);
                            messageFactory.Release(e.message);
                            messageSendBuffer.Remove((ushort)messageId);
                            UpdateOldestUnackedMessageId();
                        }
                    }
                }
            }

        }

        public void Reset()
        {
            // Messages are released before the buffers are reset, because GetAtIndex returns null
            // for every slot once they are emptied.
            for (int i = 0; i < messageSendBuffer.size; i++)
            {
                MessageSendBufferEntry entry = messageSendBuffer.GetAtIndex(i);
                if (entry != null && entry.message != null)
                {
                    messageFactory.Release(entry.message);
                }
            }

            for (int i = 0; i < messageReceiveBuffer.size; i++)
            {
                MessageReceiveBufferEntry entry = messageReceiveBuffer.GetAtIndex(i);
                if (entry != null && entry.message != null)
                {
                    messageFactory.Release(entry.message);
                }
            }

            messageSendBuffer.Reset();
            messageReceiveBuffer.Reset();
            sentPacketBuffer.Reset();
            sendBlock.Reset();
            receiveBlock.Reset();

            // receiveBlock.Reset leaves blockMessage in place, so a partly received block's
            // message is still found and released here.
            if (receiveBlock.blockMessage != null)
            {
                messageFactory.Release(receiveBlock.blockMessage);
                receiveBlock.blockMessage = null;
            }

            messageSendId = 0;
            messageReceiveId = 0;
            oldestUnackedMessageId = 0;
        }

        public bool CanSendMessage()
        {
            // The slot for the next id is free only if the message that used it maxMessageQueue
            // ids earlier has been acked and removed.
            return messageSendBuffer.Available(messageSendId);
        }

        public void AdvanceTime(double time)
        {
            this.time = time;
        }

        private void ProcessPacketMessages(int numMessages, Message[] messages)
        {
            ushort messageReceiveIndex = messageReceiveId;
            // Window of acceptable ids. For example, with messageReceiveId 100 and maxMessageQueue
            // 64, ids 100 to 163 are accepted, and anything outside is an old resend or too far
            // ahead.
            ushort messageMaxValidId = (ushort)(messageReceiveId + (channelConfig.maxMessageQueue - 1));

            for (int i = 0; i < numMessages; i++)
            {
                Message m = messages[i];

                // verify whether the id is valid.
                if (Sequence.LessThan(m.messageId, messageReceiveIndex) ||
                     Sequence.GreaterThan(m.messageId, messageMaxValidId))
                {
                    continue;
                }

                // A duplicate of a message already buffered is dropped without taking another
                // reference.
                if (messageReceiveBuffer.Find(m.messageId) != null)
                {
                    continue;
                }

                MessageReceiveBufferEntry entry = messageReceiveBuffer.Insert(m.messageId);
                if (entry != null)
                {
                    entry.message = m;
                    // The channel keeps its own reference, separate from the one held by the
                    // packet data.
                    messageFactory.Acquire(m);
                }
            }
        }

        private void ProcessPacketFragment(
            ushort messageId,
            ushort numFragments,
            ushort fragmentId,
            Fragment fragmentData,
            ushort fragmentSize,
            Message blockMessage)
        {
            // GetSequence is one past the highest id inserted into the receive buffer, so only the
            // block right after that id is assembled.
            ushort receiveMessageId = messageReceiveBuffer.GetSequence();
            if (messageId != receiveMessageId)
            {
                return;
            }

            // Rejects counts of zero and counts the reassembly arrays cannot hold.
            if (numFragments == 0 || numFragments > this.channelConfig.GetMaxFragmentsPerBlock())
            {
                return;
            }

            if (fragmentSize > this.channelConfig.blockFragmentSize)
            {
                return;
            }

            // The first fragment accepted for a block sets its fragment count, whichever fragment
            // id arrives first.
            if (!receiveBlock.active)
            {
                receiveBlock.active = true;
                receiveBlock.numFragments = numFragments;
                receiveBlock.numReceivedFragments = 0;
                receiveBlock.messageId = messageId;
                receiveBlock.blockSize = 0;
                receiveBlock.receivedFragment.Clear();
            }

            if (fragmentId >= receiveBlock.numFragments)
            {
                return;
            }

            // Keeps the copy inside blockData even when fragmentSize is smaller than the fragment
            // size.
            if (fragmentId * this.channelConfig.blockFragmentSize + fragmentSize > this.receiveBlock.blockData.Length)
            {
                return;
            }

            // A fragment that was already received is ignored, so a resend is not counted twice.
            if (!receiveBlock.receivedFragment.GetBit(fragmentId))
            {
                receiveBlock.receivedFragment.SetBit(fragmentId);
                Buffer.BlockCopy(
                    fragmentData.bytes, 
                    fragmentData.offset,
                    this.receiveBlock.blockData, 
                    fragmentId * this.channelConfig.blockFragmentSize, 
                    fragmentSize);

                if (fragmentId == receiveBlock.numFragments - 1)
                {
                    // Only the last fragment reveals the true size. For example, 3 fragments of
                    // 1024 bytes with a last one of 452 bytes gives 2 * 1024 + 452 = 2500 bytes.
                    receiveBlock.blockSize = (uint)((receiveBlock.numFragments - 1) * this.channelConfig.blockFragmentSize + fragmentSize);
                    if (receiveBlock.blockSize > this.channelConfig.maxBlockSize)
                    {
                        return;
                    }
                }

                receiveBlock.numReceivedFragments++;

                // The sender attaches the Message object only to fragment 0. It is held here until
                // the block completes and then receives the reassembled bytes.
                if (fragmentId == 0)
                {
                    receiveBlock.blockMessage = blockMessage;
                    messageFactory.Acquire(receiveBlock.blockMessage);
                }

                if (receiveBlock.numReceivedFragments == receiveBlock.numFragments)
                {
                    // A filled slot for this id means the receive buffer already holds a message
                    // there, so the block is not inserted.
                    MessageReceiveBufferEntry recvBlockEntry = messageReceiveBuffer.GetAtIndex(messageReceiveBuffer.GetIndex(messageId));
                    if (recvBlockEntry != null)
                    {
                        Logger.Error("Channel desync!");
                        return;
                    }

                    blockMessage = receiveBlock.blockMessage;

                    Buffer.BlockCopy(receiveBlock.blockData, 0, blockMessage.data, 0, (int)receiveBlock.blockSize);
                    blockMessage.messageId = messageId;
                    blockMessage.channel = this.channelIndex;
                    // bitLength is a whole number of bytes, so any padding bits from the sender's
                    // length are not restored.
                    blockMessage.bitLength = (int)receiveBlock.blockSize * 8;

                    MessageReceiveBufferEntry newEntry = messageReceiveBuffer.Insert(messageId);
                    newEntry.message = blockMessage;

                    // The reference taken at fragment 0 now belongs to the receive buffer entry.
                    receiveBlock.active = false;
                    receiveBlock.blockMessage = null;
                }
            }
        }

        private bool HasMessageToSend()
        {
            return oldestUnackedMessageId != messageSendId;
        }

        private unsafe int GetMessagesToSend(ushort* messageIds, ref int numMessageIds, int availableBits)
        {
            numMessageIds = 0;

            float messageResendTime = this.channelConfig.messageResendTime;

            int maxMessagesPerPacket = this.channelConfig.maxMessageQueue;

            // The scan starts with 48 bits already counted as used.
            int usedBits = 48;
            // Packing stops once 32 bits or fewer remain.
            int giveUpBits = 4 * 8;

            // Looks at up to maxMessageQueue ids starting at the oldest unacked one, skipping ids
            // that are already acked or not yet due.
            for (int i = 0; i < maxMessagesPerPacket; i++)
            {
                if (availableBits - usedBits <= giveUpBits)
                    break;

                ushort messageId = (ushort)(oldestUnackedMessageId + i);
                MessageSendBufferEntry entry = this.messageSendBuffer.Find(messageId);

                if (entry == null)
                    continue;

                // Stops at a pending block, so no small message queued after it is sent ahead of
                // it.
                if (entry.blockMessage)
                    break;

                Message message = entry.message;

                // Not yet time to resend this message since its last send.
                if (entry.timeLastSent + messageResendTime > time)
                    continue;

                if (availableBits < message.bitLength)
                    continue;

                // Each message is written with its 16-bit id and 32-bit length.
                int messageBits = message.bitLength + Constants.ConservativeMessageHeaderBits;

                // A message that does not fit is skipped, and smaller ones after it may still be
                // packed.
                if (usedBits + messageBits > availableBits)
                    continue;

                usedBits += messageBits;
                messageIds[numMessageIds++] = message.messageId;
                // Marking the message as sent now starts its resend interval.
                entry.timeLastSent = time;
            }

            return usedBits;
        }

        MessageSendBufferEntry GetEntry(ushort messageId)
        {
            return messageSendBuffer.Find(messageId);
        }

        unsafe void GetMessagePacketData(ChannelPacketData packetData, ushort* messageIds, int numMessageIds)
        {
            for (int i = 0; i < numMessageIds; i++)
            {
                MessageSendBufferEntry entry = messageSendBuffer.Find(messageIds[i]);
                if (entry != null)
                {
                    // Each message placed in the packet gains a reference for the packet data to
                    // hold.
                    messageFactory.Acquire(entry.message);
                    packetData.messages[packetData.numMessages++] = entry.message;
                }
            }
        }

        unsafe void AddMessagesToSendQueue(ushort* messageIds, int numMessageIds, ushort packetSequence)
        {
            SentPacketEntry entry = sentPacketBuffer.Insert(packetSequence);
            if (entry != null)
            {
                entry.acked = false;
                entry.block = false;
                entry.timeSent = time;
                // Each packet slot owns a fixed range in sentPacketMessageIds. For example, with
                // 256 sent-packet entries and a queue of 64, sequence 300 uses (300 % 256) * 64 =
                // 2816 up to 2879.
                entry.sentMessageIdsStartIndex = (packetSequence % channelConfig.sentPacketBufferSize) * channelConfig.maxMessageQueue;
                entry.numMessageIds = numMessageIds;

                for (int i = 0; i < numMessageIds; i++)
                {
                    sentPacketMessageIds[entry.sentMessageIdsStartIndex + i] = messageIds[i];
                }
            }
        }

        private void UpdateOldestUnackedMessageId()
        {
            // GetSequence is one past the highest id ever inserted, which is the end of the scan.
            ushort stopId = messageSendBuffer.GetSequence();

            while (true)
            {
                // Moves past ids that have already been removed. For example, with oldest 5, ids 5
                // and 6 acked and 7 pending, it stops at 7.
                if (oldestUnackedMessageId == stopId || messageSendBuffer.Find(oldestUnackedMessageId) != null)
                    break;

                oldestUnackedMessageId++;
            }
        }

        bool SendingBlockMessage()
        {
            MessageSendBufferEntry sendMessageEntry = messageSendBuffer.Find(oldestUnackedMessageId);
            return sendMessageEntry.blockMessage;
        }

        Fragment GetFragmentToSend(out ushort messageId, out ushort fragmentId, out ushort fragmentBytes, out ushort numFragments, out bool moreFragmentsToSend)
        {
            // The oldest unacked message is the block being sent, since GetPacketData takes this
            // path only then.
            Message message = messageSendBuffer.Find(oldestUnackedMessageId).message;

            messageId = message.messageId;
            fragmentBytes = 0;
            moreFragmentsToSend = false;

            int blockSize = (message.bitLength / 8) + (message.bitLength % 8 > 0 ? 1 : 0);

            // The first call for a block sets up its state. -1 marks fragments that have never
            // been sent.
            if (!sendBlock.active)
            {
                sendBlock.active = true;
                sendBlock.blockSize = blockSize;
                sendBlock.blockMessageId = messageId;
                // Example: a 2500-byte block with 1024-byte fragments needs ceil(2.44) = 3
                // fragments.
                sendBlock.numFragments = (ushort)Math.Ceiling((float)blockSize / (float)channelConfig.blockFragmentSize);
                sendBlock.numAckedFragments = 0;
                int maxFragmentsPerBlock = channelConfig.GetMaxFragmentsPerBlock();

                sendBlock.ackedFragment.Clear();
                for (int i = 0; i < maxFragmentsPerBlock; i++)
                {
                    sendBlock.fragmentSendTime[i] = -1.0;
                }
            }

            numFragments = sendBlock.numFragments;

            fragmentId = ushort.MaxValue;
            // Picks the lowest fragment that is unacked and whose resend interval has passed.
            for (int i = 0; i < sendBlock.numFragments; i++)
            {
                if (sendBlock.ackedFragment.GetBit(i))
                    continue;

                if (sendBlock.fragmentSendTime[i] + channelConfig.blockFragmentResendTime >= time)
                    continue;

                fragmentId = (ushort)i;

                if (i + 1 < sendBlock.numFragments &&
                    !sendBlock.ackedFragment.GetBit(i) &&
                    sendBlock.fragmentSendTime[i] == -1.0)
                {
                    moreFragmentsToSend = true;
                }

                break;
            }

            // Every fragment is either acked or still inside its resend interval, so this packet
            // carries no fragment.
            if (fragmentId == ushort.MaxValue)
            {
                return Fragment.Invalid;
            }

            fragmentBytes = channelConfig.blockFragmentSize;
            // Only the last fragment can be short. In the 2500-byte example it carries 2500 % 1024
            // = 452 bytes and starts at 2048.
            ushort fragmentRemainder = (ushort)(blockSize % channelConfig.blockFragmentSize);
            if (fragmentRemainder > 0 && fragmentId == sendBlock.numFragments - 1)
            {
                fragmentBytes = fragmentRemainder;
            }

            Fragment fragment = new Fragment();
            // The fragment refers to the message's own buffer at its offset; no bytes are copied
            // here.
            fragment.bytes = message.data;
            fragment.offset = fragmentId * channelConfig.blockFragmentSize;
            // Recording the send time makes this fragment wait one resend interval before it is
            // picked again.
            sendBlock.fragmentSendTime[fragmentId] = time;

            return fragment;
        }

        private int GetFragmentPacketData(
            ChannelPacketData packetData, 
            ushort messageId,
            ushort fragmentId,
            Fragment fragmentData,
            ushort fragmentSize,
            ushort numFragments)
        {
            packetData.blockMessage = true;
            packetData.block.fragmentData = fragmentData;
            packetData.block.messageId = messageId;
            packetData.block.fragmentId = fragmentId;
            packetData.block.fragmentSize = fragmentSize;
            packetData.block.numFragments = numFragments;

            // For example, a 452-byte fragment costs 64 + 452 * 8 = 3680 bits.
            int usedBits = Constants.ConservativeFragmentHeaderBits + fragmentSize * 8;

            // Only fragment 0 carries the Message object to the receiver, with a reference taken
            // for the packet data.
            if (fragmentId == 0)
            {
                MessageSendBufferEntry entry = messageSendBuffer.Find(packetData.block.messageId);
                packetData.block.message = entry.message;
                messageFactory.Acquire(packetData.block.message);
                return usedBits;
            }

            packetData.block.message = null;
            return usedBits;
        }

        public void AddFragmentPacketEntry(ushort messageId, ushort fragmentId, ushort sequence)
        {
            {
                // Sets every field, because Insert returns a reused entry that still holds its
                // previous occupant's values.
                SentPacketEntry entry = sentPacketBuffer.Insert(sequence);
                if (entry != null)
                {
                    entry.numMessageIds = 0;
                    entry.sentMessageIdsStartIndex = 0;
                    entry.timeSent = time;
                    entry.acked = false;
                    entry.block = true;
                    entry.blockMessageId = messageId;
                    entry.blockFragmentId = fragmentId;
                }
            }
        }
    }
}
