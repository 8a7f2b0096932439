/*
 * Holds the movement tuning values for a moving body and fills them from a game configuration
 * entry. UpdateFromGameConfiguration turns each scalar speed limit into a symmetric (negative,
 * positive) range. It also derives speed-boost ranges by scaling with the global
 * speedBoostMultiplier.
 */
using Newtonsoft.Json;
using GameLogic.Utility;

namespace GameLogic {
	/// <summary>
	/// OptIn serializes only JsonProperty fields, so the speed-boost ranges are left out of JSON
	/// and exist only once recomputed.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public struct MoveSpec {
		[JsonProperty]
		public Math.Vector2 gravity;
		[JsonProperty]
		public Math.Vector2 maxGroundedVelocityH;
		[JsonProperty]
		public Math.Vector2 maxGroundedVelocityV;
		public Math.Vector2 speedBoostMaxGroundedVelocityH;
		[JsonProperty]
		public Math.Vector2 maxAirVelocityH;
		public Math.Vector2 speedBoostMaxAirVelocityH;
		[JsonProperty]
		public Math.Vector2 maxAirVelocityV;
		public Math.Vector2 speedBoostMaxAirVelocityV;
		[JsonProperty]
		public float maxDiveVelocity;
		[JsonProperty]
		public Math.Vector2 groundDrag;
		[JsonProperty]
		public Math.Vector2 airDrag;
		[JsonProperty]
		public float maxCeilingBounce;
		
		/// <summary>
		/// Reads Game.gameConfiguration, so that must be set first; e.g. limit 5 with multiplier
		/// 1.5 gives (-5, 5) and boost (-7.5, 7.5).
		/// </summary>
		public void UpdateFromGameConfiguration(GameConfigurationSerializer.MoveSpec moveSpec) {
			gravity = moveSpec.gravity;
			maxGroundedVelocityH = new Math.Vector2(-moveSpec.maxGroundedVelocityH, moveSpec.maxGroundedVelocityH);
			maxGroundedVelocityV = new Math.Vector2(-moveSpec.maxGroundedVelocityV, moveSpec.maxGroundedVelocityV);
			speedBoostMaxGroundedVelocityH = new Math.Vector2(-moveSpec.maxGroundedVelocityH * Game.gameConfiguration.speedBoostMultiplier,
				moveSpec.maxGroundedVelocityH * Game.gameConfiguration.speedBoostMultiplier);
			maxAirVelocityH = new Math.Vector2(-moveSpec.maxAirVelocityH, moveSpec.maxAirVelocityH);

			// Copied as given, not mirrored into a range.
			maxAirVelocityV = moveSpec.maxAirVelocityV;
			speedBoostMaxAirVelocityH = new Math.Vector2(
				-moveSpec.maxAirVelocityH * Game.gameConfiguration.speedBoostMultiplier,
				moveSpec.maxAirVelocityH * Game.gameConfiguration.speedBoostMultiplier);
			maxDiveVelocity = moveSpec.maxDiveVelocity;
			groundDrag = moveSpec.groundDrag;
			airDrag = moveSpec.airDrag;
			maxCeilingBounce = moveSpec.maxCeilingBounce;
		}
	}
}
