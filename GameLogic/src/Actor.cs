
/*
 * Holds an actor's indices and simulation tick counters for game-state serialization. CopyTo
 * overwrites all six fields of another Actor with this one's values.
 */
namespace GameLogic
{
	using Utility;
	using GameLogic.Interfaces;

	[GameStateSerializerObject]
	public class Actor : Interfaces.ICopyable<Actor>
	{
		[GameStateSerializerField]
		public int actorIndex;
		
		[GameStateSerializerField]
		public int actorNr;
		[GameStateSerializerField]
		public uint simTick;
		[GameStateSerializerField]
		public uint serverSimTick;
		[GameStateSerializerField]
		public uint ping;

		/// <summary>
		/// Marked networkField false, so it stays out of state sync packets but is still copied by
		/// CopyTo.
		/// </summary>
		[GameStateSerializerField(networkField: false)]
		public uint processingSimTick;

		public void CopyTo(Actor actor)
		{
			actor.actorIndex = this.actorIndex;
			actor.actorNr = this.actorNr;
			actor.simTick = this.simTick;
			actor.serverSimTick = this.serverSimTick;
			actor.ping = this.ping;
			actor.processingSimTick = this.processingSimTick;
		}
	}
}
