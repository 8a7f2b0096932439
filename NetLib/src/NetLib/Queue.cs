/*
 * Fixed-capacity ring buffer of references. Insert writes at (startIndex + numEntries) modulo
 * maxSize and Pop takes from startIndex, so both wrap around the array.
 */
using System.Collections.Generic;

namespace NetLib
{
    public class Queue<T> where T: class
    {
        public int numEntries { get; private set; }
        public int maxSize { get; private set; }
        public T[] array { get; private set; }

        int startIndex;

        public Queue(int maxSize)
        {
            this.maxSize = maxSize;
            array = new T[maxSize];
        }

        public void Insert(T item)
        {
            // When the queue is full, the new item is dropped without notice.
            if (IsFull())
            {
                return;
            }

            // Example: with maxSize 4, startIndex 3 and 2 entries, the item goes to (3 + 2) % 4 =
            // 1.
            int nextFreeIndex = (startIndex + (this.numEntries)) % maxSize;
            array[nextFreeIndex] = item;
            this.numEntries++;
        }

        public T Pop()
        {
            int index = startIndex;
            startIndex = (startIndex + 1) % maxSize;
            numEntries -= 1;
            T item = this.array[index];
            // Clears the slot so the queue no longer holds a reference to the popped item.
            array[index] = null;
            return item;
        }

        /// <summary>
        /// Resets the counters but leaves old references in the array until they are overwritten.
        /// </summary>
        public void Clear()
        {
            startIndex = 0;
            this.numEntries = 0;
        }

        public bool IsFull()
        {
            return this.numEntries == maxSize;
        }

        public bool IsEmpty()
        {
            return this.numEntries == 0;
        }
    }
}
