/*
 * Fixed-size ring of preallocated objects that are reused instead of reallocated. Add hands back
 * the next slot for the caller to fill in, overwriting the oldest once the ring is full. GetItems
 * copies the live entries, oldest first, into a cached array that is rebuilt only after a change.
 */
namespace GameLogic.Utility
{
    public class CircularBuffer<T> where T : class, new()
    {
        public int maxLength { get; private set; }
        /// <summary>
        /// Number of live entries, capped at maxLength.
        /// </summary>
        public int count { get; protected set; }

        protected T[] circularBuffer;
        protected T[] items;
        /// <summary>
        /// Slot the next Add returns; once the buffer is full, this is also the oldest entry.
        /// </summary>
        protected int startIndex;
        protected bool dirty;

        // add an entry
        // return it to fill in
        // wrap around buffer

        public T latestEntry
        {
            get 
            { 
                T entry = null; 
                if (count > 0)
                {
                    // The newest entry sits just before startIndex. startIndex is 0 with count
                    // above 0 only after wrapping, when the buffer is full, so the newest entry is
                    // then in the last slot.
                    int latestIndex = startIndex - 1;
                    if (latestIndex < 0)
                    {
                        latestIndex = count - 1;
                    }
                    entry = circularBuffer[latestIndex];
                }
                return entry;
            }
        }

        public CircularBuffer(int maxlength)
        {
            maxLength = maxlength;
            circularBuffer = new T[maxlength];

            for(int i = 0; i < maxlength; i++)
            {
                // Every slot is filled up front so Add never allocates.
                circularBuffer[i] = new T(); 
            }

            items = new T[maxlength];
        }

        public T Add()
        {
            T entry = circularBuffer[startIndex];

            startIndex += 1;
            if(count < maxLength) count += 1;
            if(startIndex >= maxLength) startIndex = 0;

            dirty = true;

            // The returned object may still hold an older entry's data; callers must overwrite it.
            return entry;
        }

        public T[] GetItems()
        {
            if(dirty)
            {
                int dataIndex;
                // Until the buffer is full, entries run from slot 0; once full, the oldest is at
                // startIndex. With maxLength 4 after 6 adds, startIndex is 2 and items come from
                // slots 2, 3, 0, 1.
                if (count < maxLength)
                {
                    dataIndex = 0;
                }
                else
                {
                    dataIndex = startIndex;
                }

                for (int i = 0; i < count; i++)
                {
                    items[i] = circularBuffer[dataIndex++];
                    if (dataIndex >= maxLength) dataIndex = 0;
                }
                dirty = false;
            }

            // The array always has maxLength slots; only the first count are current.
            return items;
        }

        public void Clear()
        {
            // Resets only the indices; the slot objects are kept for reuse.
            startIndex = 0;
            count = 0;
            dirty = true;
        }
    }
}
