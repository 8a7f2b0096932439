/*
 * Each tick, non-matchmaker matches start at once. Matchmaker matches wait until every player is
 * connected and, when ranked, the teams are full, then assign queens before starting.
 */
namespace GameLogic {
	internal static class WaitingForConnectionsGameMode {

		public static void Tick (Game game, float dT) {
			if (game.IsMatchmakerMatch()) {
				bool startGame = false;
				if (game.IsRankedMatch()) {
					if (game.TeamsAreFull()) {
						startGame = true;
					}
				} else {
					startGame = true;
				}

				if (
					game.AllPlayersConnected() &&
					startGame
				) {
					game.AssignQueens();
					game.StartGameForMatchType();
				}
			} else {
                game.StartGameForMatchType();
            }
		}
	}
}
