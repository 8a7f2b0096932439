/*
 * Picks stored values at random in proportion to their weights. Add appends a value and its weight
 * and keeps a running total. Random turns the weights into cumulative fractions of that total and
 * returns the first value whose fraction exceeds a uniform draw in [0, 1).
 */
using System.Collections.Generic;

namespace GameLogic.Utility
{
	public class WeightedRandom<T>
	{
		private List<T> values;
		private List<float> weights;
		private float totalWeight;

		private System.Random random;

		public WeightedRandom()
			: this(new System.Random())
		{
		}

		public WeightedRandom(System.Random random)
		{
			values = new List<T>();
			weights = new List<float>();
			totalWeight = 0;

			this.random = random;
		}

		public void Add(T value, float weight)
		{
			// Each value may be added only once, which is checked through the platform assertion.
			Game.staticPlatform.Assert(!values.Contains(value));
			values.Add(value);
			weights.Add(weight);
			totalWeight += weight;
		}

		public T Random()
		{
			var cumWeights = new float[weights.Count];
			float lastWeight = 0;

			for (var i = 0; i < weights.Count; ++i)
			{
				cumWeights[i] = lastWeight + (weights[i] / totalWeight);
				lastWeight = cumWeights[i];
			}

			// Example: weights 1 and 3 give cumulative fractions 0.25 and 1.0, so a draw of 0.3
			// selects the second value.
			var result = random.NextDouble();

			var selectedIdx = 0;

			for (var i = 0; i < cumWeights.Length; ++i)
			{
				if (result < cumWeights[i])
				{
					selectedIdx = i;
					break;
				}
			}
			// With no values this indexes an empty list and throws, so check HasValues first. If
			// rounding leaves the last fraction below the draw, index 0 is returned.
			return values[selectedIdx];
		}

		public bool HasValues() { return values.Count > 0; }
	}
}
