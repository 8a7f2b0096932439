/*
 * Recycles objects: pool holds those handed out by New, free holds released ones waiting for
 * reuse, and New prefers the free list over the factory. Free and Clear move objects back without
 * resetting them, so reused instances keep whatever state they had.
 */
using System;
using System.Collections.Generic;

namespace GameLogic.Utility
{
    public static class ObjectPoolFactory
    {
        /// <summary>
        /// Builds a pool whose factory calls T's parameterless constructor.
        /// </summary>
        public static ObjectPool<T> Create<T>() where T : class, new()
        {
            return new ObjectPool<T>(() =>
            {
                return new T();
            });
        }
    }

    public class ObjectPool<T> where T : class
    {
        private List<T> pool;
        private List<T> free;
        private Func<T> factory;

        public bool IsPoolEmpty()
        {
            return pool.Count == 0;
        }

        public ObjectPool(Func<T> factory)
        {
            pool = new List<T>();
            free = new List<T>();
            this.factory = factory;
        }

        public T New()
        {
            T o;

            if (free.Count > 0)
            {
                // Takes the most recently freed object first.
                o = free[free.Count - 1];
                // remove from free list
                free.RemoveAt(free.Count - 1);
                // add to pool list
                pool.Add(o);
            }
            else
            {
                o = factory();
                pool.Add(o);
            }

            return o;
        }

        public T this[int index]
        {
            get
            {
                return pool[index];
            }
        }

        public List<T> AsList()
        {
            return pool;
        }

        public List<T> FreeList()
        {

            return free;
        }

        public int Count
        {
            get
            {
                return pool.Count;
            }
        }

        public void Clear()
        {
            // Every handed-out object becomes free in one step, though callers' references still
            // point at them.
            foreach (T t in pool)
            {
                free.Add(t);
            }
            pool.Clear();
        }

        public void Free(T o)
        {
            // Searches by reference equality, then moves the last element into the found slot and
            // removes the end. Example: from pool [a, b, c], Free(a) leaves [c, b]. An object not
            // in the pool is ignored.
            for (int i = pool.Count - 1, c = 0; c <= i; c++)
            {
                if (pool[c] == o)
                {
                    if (c != i)
                    {
                        pool[c] = pool[i];
                    }
                    pool.RemoveAt(i);
                    free.Add(o);
                    return;
                }
            }
        }

        public void Sort()
        {
            // Uses the default comparer, so T must be comparable or List.Sort throws.
            this.pool.Sort();
        }
    }
}
