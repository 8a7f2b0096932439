/*
 * Fixed ring of preallocated entries indexed by sequence modulo size. A parallel array records
 * which sequence owns each slot, so stale slots miss on lookup. lastSequence is one past the
 * newest sequence inserted, and it bounds which sequences Insert still accepts.
 */
namespace NetLib
{
    public class SequenceBuffer<T> where T: class, new()
    {
        /// <summary>
        /// No 16-bit sequence can equal this value, so Find never matches an empty slot.
        /// </summary>
        const uint EmptySequenceEntry = 0xFFFFFFFF;

        public int size { get; private set; }
        T[] entries;
        uint[] entrySequence;
        ushort lastSequence;

        public SequenceBuffer(int size)
        {
            this.size = size;
            this.entries = new T[size];
            this.entrySequence = new uint[size];

            for (int i = 0; i < size; i++)
            {
                // Entries are created once and reused. Callers of Insert must overwrite every
                // field.
                entries[i] = new T();
                entrySequence[i] = EmptySequenceEntry;
            }
        }

        public T Insert(ushort sequence)
        {
            // Example: with size 256 and lastSequence 10, oldestSequence is 65290, so sequence
            // 65000 is rejected and null is returned.
            ushort oldestSequence = (ushort)(this.lastSequence - (ushort)this.size);

            if (Sequence.LessThan(sequence, oldestSequence))
            {
                return default(T);
            }

            // A newer sequence empties the slots it skips over. Inserting 300 after lastSequence
            // 10 clears 290 slots, which is more than 256, so every slot is emptied and
            // lastSequence becomes 301.
            if (Sequence.GreaterThan((ushort)(sequence + 1), lastSequence))
            {
                RemoveEntries(lastSequence, (int)sequence);
                this.lastSequence = (ushort)(sequence + 1);
            }

            int index = sequence % this.size;
            entrySequence[index] = sequence;
            return entries[index];
        }

        public bool Available(ushort sequence)
        {
            return entrySequence[sequence % size] == EmptySequenceEntry;
        }

        public void Remove(ushort sequence)
        {
            entrySequence[sequence % size] = EmptySequenceEntry;
        }

        public void Advance(ushort sequence)
        {
            if (Sequence.GreaterThan((ushort)(sequence + 1), lastSequence))
            {
                RemoveEntries(lastSequence, (int)sequence);
                this.lastSequence = (ushort)(sequence + 1);
            }
        }

        public T Find(ushort sequence)
        {
            int index = sequence % size;
            // The slot must still belong to this exact sequence; a later sequence sharing the slot
            // gives null.
            if (entrySequence[index] == sequence)
            {
                return entries[index];
            }
            else
            {
                return default(T);
            }
        }

        public ushort GetSequence()
        {
            return lastSequence;
        }

        public int GetIndex(ushort sequence)
        {
            return sequence % size;
        }

        /// <summary>
        /// Returns null for empty slots, whatever object sits in the array.
        /// </summary>
        public T GetAtIndex(int index)
        {
            T entry = null;
            if (entrySequence[index] != EmptySequenceEntry)
            {
                entry = entries[index];
            }
            return entry;
        }

        public void Reset()
        {
            this.RemoveEntries(0, this.size);
            this.lastSequence = 0;
        }

        public void RemoveEntries(int startSequence, int endSequence)
        {
            if (endSequence < startSequence)
            {
                endSequence += 65535;
            }
            // When the span covers at least size sequences, the whole ring is emptied in one pass.
            if (endSequence - startSequence < size)
            {
                for (int sequence = startSequence; sequence <= endSequence; ++sequence)
                {
                    entrySequence[sequence % this.size] = EmptySequenceEntry;
                }
            }
            else
            {
                for (int i = 0; i < size; i++)
                {
                    entrySequence[i] = EmptySequenceEntry;
                }
            }
        }
    }
}
