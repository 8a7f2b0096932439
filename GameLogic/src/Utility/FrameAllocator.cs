/*
 * Recycles objects made by a factory: New pops the most recently freed object or builds a new one,
 * and Clear moves every object handed out since the last Clear back to the free list.
 */
using System;
using System.Collections.Generic;

namespace GameLogic.Utility
{
	// Basic frame allocator
	public class FrameAllocator<T> where T : class
	{
		/// <summary>
		/// Objects handed out since the last Clear; Clear empties it.
		/// </summary>
		private List<T> pool;
		private List<T> free;
		private Func<T> factory;

		public FrameAllocator(Func<T> factory)
		{
			pool = new List<T>();
			free = new List<T>();
			this.factory = factory;
		}

		public T New()
		{
			T elem;
            if (free.Count > 0)
			{
				var idx = free.Count - 1;
				elem = free[idx];
				free.RemoveAt(idx);
                pool.Add(elem);
			}

			else
			{
				elem = factory();
				pool.Add(elem);
			}

			return elem;
		}

		public void Clear()
		{
			foreach (var elem in pool)
				free.Add(elem);
			pool.Clear();
		}
	}
}
