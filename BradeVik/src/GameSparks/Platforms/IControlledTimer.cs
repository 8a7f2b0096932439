/*
 * Adds an Update taking a long tick count to the GameSparks timer interface.
 */
namespace GameSparks.Platforms {
	public interface IControlledTimer : IGameSparksTimer {

		void Update(long ticks);
	}
}
