/*
 * Hands out pooled Message objects with reference counting. New takes a message from the pool,
 * initialises it and counts the caller's reference, Acquire adds a holder, and Release returns the
 * message to the pool once the last holder lets go.
 */
using GameLogic.Utility;

namespace NetLib
{
    public class MessageFactory
    {
        private ObjectPool<Message> objectPool;

        public int AcquiredObjectCount { get { return this.objectPool.Count; } }

        public MessageFactory(int maxMessageSize)
        {
            // Each message made by the pool gets a data buffer of maxMessageSize bytes, which is
            // the largest payload a channel can copy into it.
            this.objectPool = new ObjectPool<Message>(() =>
            {
                Message message = new Message();
                message.data = new byte[maxMessageSize];
                return message;
            });
        }

        public Message New()
        {
            Message message = this.objectPool.New();
            message.Initialize();
            Acquire(message);

            return message;
        }

        public void Acquire(Message message)
        {
            message.refCount++;
        }

        public void Release(Message message)
        {
            message.refCount--;
            // The message goes back to the pool only when the count reaches exactly zero.
            if (message.refCount == 0)
            {
                this.objectPool.Free(message);
            }
        }
    }
}
