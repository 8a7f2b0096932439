/*
 * Maps player states to palette row indices. Default uses rows 0 to 14. BlackTeam moves the rows
 * from Cooldown to AttackTrail4 to 22 through 30 and adds a cycle band of rows 1 to 21. Normal and
 * the speed trails keep their default values, 1 and 11 to 14.
 */
using UnityEngine;

public class PlayerColors {
	public int Source = 0;
	public int Normal = 1;
	public int Cooldown = 2;
	public int Glance = 3;
	public int Invincible = 4;
	public int Attack1 = 5;
	public int Attack2 = 6;
	public int AttackTrail1 = 7;
	public int AttackTrail2 = 8;
	public int AttackTrail3 = 9;
	public int AttackTrail4 = 10;
	public int SpeedTrail1 = 11;
	public int SpeedTrail2 = 12;
	public int SpeedTrail3 = 13;
	public int SpeedTrail4 = 14;

	public static PlayerColors Default = new PlayerColors();

	public static BlackTeamColors BlackTeam = new BlackTeamColors() {
		Source = 0,
		Cooldown = 22,
		Glance = 23,
		Invincible = 24,
		Attack1 = 25,
		Attack2 = 26,
		AttackTrail1 = 27,
		AttackTrail2 = 28,
		AttackTrail3 = 29,
		AttackTrail4 = 30,
	};

	public class BlackTeamColors : PlayerColors {
		public int CycleStart = 1;
		public int CycleEnd = 21;
	}
}
