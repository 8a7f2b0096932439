using System;
using System.Collections;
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

		/// <summary>
		/// There is no console account service here, so the login fails at once.
		/// </summary>
		public override IEnumerator DoLoginFlow(bool isStartup, Action onSuccess, Action onFailure, bool onlineServicePrompt)
		{
			UpdateAuthStatus(AuthStatus.NotAuthed);
			onFailure?.Invoke();
			yield break;
		}
	}
}
