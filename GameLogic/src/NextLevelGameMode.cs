/*
 * Runs the pause between levels. Start pauses play, unreadies all players with a timeout and may
 * begin a spectate recording on the first match. Tick unpauses once everyone is ready and switches
 * to the match mode when the scheduled start time arrives.
 */
namespace GameLogic
{
    static class NextLevelGameMode
    {
        public static float ClientLoadedTimeoutInterval = 30f;

        public static void Start(Game game)
        {
            game.gameState.paused = true;

            PlayerReadyUtility.UnreadyAllPlayersWithTimeout(game, ClientLoadedTimeoutInterval);

            // A recording starts only when a recording id is set, no recording is running and this
            // is the first match.
            if (game.spectateRecordingId != null && !game.spectateRecorder.isRecording && game.gameState.totalMatchCount == 1)
            {
                game.spectateRecorder.StartRecording(game, game.spectateRecordingFileName);
            }
        }

        public static void ProcessInputCommand(Game game, Actor actor, ServerCommands.InputCommand command)
        {
        }

        public static void Tick(Game game, float dT)
        {
            if (game.gameState.paused && PlayerReadyUtility.AllPlayersReady(game))
            {
                game.gameState.paused = false;
            }

            // A start time of zero means none is scheduled; otherwise the match starts once server
            // time reaches it.
            if (game.gameState.serverTimeToStartGame > 0f && game.gameState.serverTimeToStartGame <= game.gameState.serverTime)
            {
                game.StartMatchGameMode();
            }
        }
    }
}
