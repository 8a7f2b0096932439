using GameLogic;

namespace BradeVik.KillerQueenX
{
	public class SwitchClient : GameSparksBasePlatformClient
	{
		/// <summary>
		/// Empty override: nothing runs here at init.
		/// </summary>
		public override void Init()
		{
		}
	}
}
