/*
 * Tracks whether every human player has readied up, with an optional deadline. Each player's ready
 * flag lives on the game state. The deadline and the actors present when it began live in
 * game.playerReadyState, which UnreadyAllPlayersWithTimeout creates and the other reset paths
 * clear. AllPlayersReady is the polling point: once the deadline passes, it disconnects actors
 * still unready and reports true.
 */
namespace GameLogic
{
    /// <summary>
    /// Deadline in gameState.totalTime units, plus the actor numbers seen when the deadline was
    /// set.
    /// </summary>
    public class PlayerReadyState
    {
        public int[] actorsPresentAtStart;
        public double timeout;
    }

    static class PlayerReadyUtility
    {
        internal static void UnreadyAllPlayers(Game game)
        {
            // Clearing this state also cancels any running deadline.
            game.playerReadyState = null;
            for (int i = 0; i < game.gameState.playerCount; i++)
            {
                Player player = game.gameState.players[i];
                player.ready = false;
                player.wantsRematch = false;
                player.superlativeVote = 0;
            }
        }

        internal static void UnreadyAllPlayersWithTimeout(Game game, float timeout)
        {
            // Order matters: UnreadyAllPlayers nulls playerReadyState, so the timeout must be
            // created afterwards.
            UnreadyAllPlayers(game);
            InitializeTimeout(game, timeout);
        }

        internal static void ReadyAllPlayers(Game game)
        {
            game.playerReadyState = null;
            for (int i = 0; i < game.gameState.playerCount; i++)
            {
                PlayerReadyUtility.PlayerReady(game.gameState.players[i], true);
            }
        }

        /// <summary>
        /// This check has side effects: after the deadline it disconnects unready actors and clears
        /// the state, so later calls go back to checking flags. AI players and spectators never
        /// block, and with no players it returns true.
        /// </summary>
        internal static bool AllPlayersReady(Game game)
        {
            if (game.playerReadyState != null && game.playerReadyState.timeout <= game.gameState.totalTime)
            {
                PlayerReadyUtility.DisconnectUnreadyActorsPresentAtStart(game);
                game.playerReadyState = null;
                return true;
            }

            for (int i = 0; i < game.gameState.playerCount; i++)
            {
                Player player = game.gameState.players[i];
                if (!player.aiControlled && !player.ready && (player.isSpectator == false))
                {
                    return false;
                }
            }
            return true;
        }

        internal static void PlayerReady(Game game, int actorNr, int inputID, bool ready)
        {
            PlayerReadyUtility.PlayerReady(game.gameState.GetPlayer(actorNr, inputID), ready);
        }

        /// <summary>
        /// A null player, such as an unknown actor and input pair, is ignored.
        /// </summary>
        internal static void PlayerReady(Player player, bool ready)
        {
            if (player != null)
                player.ready = ready;
        }

        /// <summary>
        /// Sets every player owned by the actor, since one actor can hold several players.
        /// </summary>
        internal static void ActorReady(Game game, int actorNr, bool ready)
        {
            for (int i = 0; i < game.gameState.playerCount; i++)
            {
                Player player = game.gameState.players[i];
                if (player.actorNr == actorNr)
                    player.ready = ready;
            }
        }

        /// <summary>
        /// True unless some player of the actor is unready; an actor with no players counts as
        /// ready.
        /// </summary>
        internal static bool IsActorReady(Game game, int actorNr)
        {
            bool ready = true;

            for (int i = 0; i < game.gameState.playerCount; i++)
            {
                Player player = game.gameState.players[i];
                if (player.actorNr == actorNr && !player.ready)
                {
                    ready = false;
                    break;
                }
            }

            return ready;
        }

        private static void InitializeTimeout(Game game, double timeout)
        {
            PlayerReadyState playerReadyState = new PlayerReadyState();
            game.playerReadyState = playerReadyState;
            // Absolute deadline: at totalTime 100 with timeout 30, it expires once totalTime
            // reaches 130.
            playerReadyState.timeout = game.gameState.totalTime + timeout;
            playerReadyState.actorsPresentAtStart = new int[game.gameState.actorCount];
            // Starts at 1, leaving slot 0 as 0; DisconnectUnreadyActorsPresentAtStart also skips
            // slot 0.
            for (int i = 1; i < game.gameState.actorCount; i++)
                playerReadyState.actorsPresentAtStart[i] = game.gameState.actors[i].actorNr;
        }

        private static void DisconnectUnreadyActorsPresentAtStart(Game game)
        {
            PlayerReadyState playerReadyState = game.playerReadyState;
            for (int i = 1; i < playerReadyState.actorsPresentAtStart.Length; i++)
            {
                int actorNr = playerReadyState.actorsPresentAtStart[i];
                // The null check skips actors that have already left.
                if (game.gameState.GetActor(actorNr) != null && !PlayerReadyUtility.IsActorReady(game, actorNr))
                {
                    game.logger.Debug("Disconnecting actor " + actorNr + " for not reading up within timeout period.");
                    game.platform.DisconnectActorWithError(actorNr, NetLib.NetChannelError.Timeout);
                }
            }
        }
    }
}
