/*
 * Handles the screen shown after a match ends. Start removes AI players, stores the player count
 * and the rematch majority in a PostMatchState, sends the stat tracker and rematch counts, then
 * starts a reset delay that serves as the screen's timer. Clients ready up with a rematch or
 * shuffle vote through ProcessServerCommand, and each vote resends the counts. Tick evens teams
 * and advances the timer. Once everyone is ready with enough players, or the timer runs out, it
 * picks the next step by match type: rematch, reshuffle into role select, shutdown or a plain
 * restart. PostMatchState must exist before counts are sent, because SendRematchCounts reads it.
 */
using System;
using GameLogic.ClientCommands;
using GameLogic.ServerCommands;


namespace GameLogic
{
    /// <summary>
    /// Built by Start from the player count at that moment. The rematch threshold comes from that
    /// stored count, not from the live one.
    /// </summary>
    public class PostMatchState
    {
        public int playersAtMatchStart;
        public int rematchVoteCountRequired;

        public PostMatchState(int playersAtMatchStart)
        {
            this.playersAtMatchStart = playersAtMatchStart;
            // Strict majority: 8 players need 5 votes, 7 need 4, and 0 players still need 1.
            rematchVoteCountRequired = playersAtMatchStart / 2 + 1;
        }
    }

    static class PostMatchGameMode
    {
        public static void Start(Game game)
        {
            game.RemoveAIPlayers();

            game.postMatchState = new PostMatchState(game.gameState.playerCount);

            // Send stat tracker
            PlayerReadyUtility.UnreadyAllPlayers(game);
            var statBytes = game.statTracker.Serialize();
            // Actor number -1 is used here, while ActorJoined puts the joining actor's number in
            // the same command to send the stats to just that actor.
            var statCommand = new ClientCommand(-1, ClientCommand.Type.PostMatchStats, statBytes);
            game.gameState.AddClientCommand(statCommand);

            // Re-ready because clients need to undo their readies after showing stats.
            PlayerReadyUtility.UnreadyAllPlayers(game);
            SendRematchCounts(game);

            // Demo builds use their own screen time. The value becomes the reset delay that
            // RunCountdownTimer tracks in Tick.
            float postMatchScreenTime = Game.gameConfiguration.gameParams.switchDemo ?
                Game.gameConfiguration.gameParams.postMatchScreenTimeDemo :
                Game.gameConfiguration.gameParams.postMatchScreenTime;
            game.StartResetDelay(postMatchScreenTime);
        }

        public static void ProcessServerCommand(Game game, ServerCommand command, Actor actor)
        {
            switch (command.type)
            {
                case ServerCommand.Type.PostMatchReady:
                {
                    var cmd = (PostMatchReadyCommand)command.command;

                    // Once accepted, every not-yet-ready player owned by the sending actor gets
                    // the same vote, not only the input-0 player.
                    if (AllowReady(game, cmd.inputID))
                    {
                        for (int i = 0; i < game.gameState.playerCount; i ++)
                        {
                            var player = game.gameState.players[i];
                            // Only change unready values, because otherwise the player might
                            // click on postmatch several times, and wantsRematch value flips.
                            if (!player.ready && player.actorNr == actor.actorNr)
                            {
                                ReadyPlayerUp(player, cmd.wantsRematch);
                            }
                        }
                        // Counts are resent even when no player changed, for example after a
                        // repeat click.
                        SendRematchCounts(game);
                    }

                    break;
                }
                case ServerCommand.Type.PostMatchCommunication:
                {
                    var cmd = (ServerCommands.PostMatchCommunicationCommand)command.command;

                    var player = game.gameState.GetPlayer(actor.actorNr, cmd.inputID);
                    if (player != null)
                    {
                        // Relayed only when the sender owns a player for that input id.
                        SendDanceCommand(game, cmd.inputID, actor.actorNr);
                    }

                    break;
                }
            }
        }

        private static bool AllowReady(Game game, int inputID)
        {
            // Rejects every post-match ready in ranked matches, which Tick shuts down instead.
            // Only input 0 of an actor may vote.
            return !game.IsRankedMatch() && inputID == 0;
        }

        private static void ReadyPlayerUp(Player player, bool wantsRematch)
        {
            player.wantsRematch = wantsRematch;
            player.ready = true;
        }

        public static void Tick(Game game, float dT)
        {
            int playerCount = game.gameState.NumberOfPlayers();
            bool allPlayersReady = PlayerReadyUtility.AllPlayersReady(game);
            bool minimum_players = false;
            if (Game.gameConfiguration.gameParams.switchDemo)
            {
                minimum_players = true;
            }
            else if (game.IsLobbyMatch())
            {
                minimum_players = true;
            }
            else // = non-demo, non-lobby match
            {
                // Outside demo and lobby matches, an early start needs exactly 8 players.
                // Otherwise only the timer can end the screen.
                minimum_players = playerCount == 8;
            }

            // Runs every tick, so teams are rebalanced before any start decision below.
            TryEveningTeams(game);
            // True when the post-match reset delay has elapsed, or when no delay is running at
            // all.
            bool countdownFinished = RunCountdownTimer(game, dT);

            if ((allPlayersReady && minimum_players) || countdownFinished)
            {
                if (Game.gameConfiguration.gameParams.switchDemo)
                {
                    // Start demo game
                    game.LoadLevel(9);
                    return;
                }

                // Matchmaker matches branch on type. A type not listed below hits default, and
                // nothing starts.
                if (game.IsMatchmakerMatch())
                {
                    switch (game.gameState.matchType)
                    {
                        default:
                            break;

                        case MatchType.Ranked:
                            game.Shutdown();
                            break;

                        case MatchType.Unranked:
                        {
                            // If the quickmatch cannot start yet, nothing happens this tick, and
                            // the same conditions are checked again next tick.
                            if (CanStartQuickmatch(game))
                            {
                                game.CancelBackfillPlayerConnections();

                                // Example: 8 players at start need 5 rematch votes. With 5 the
                                // game starts directly; with 4 the teams are shuffled and role
                                // select opens.
                                if (RematchCountSatisfied(game))
                                {
                                    game.StartGameForMatchType();
                                }
                                else
                                {
                                    game.ShuffleTeams();
                                    game.StartRoleSelect();
                                }
                            }

                            break;
                        }

                        case MatchType.Custom:
                            game.StartGameForMatchType();
                            break;
                    }
                }
                else
                {
                    game.StartGameForMatchType();
                }
            }
        }

        public static void ActorJoined(Game game, Actor actor)
        {
            // The server actor gets nothing. Any other joiner receives the stats and the current
            // counts addressed only to them.
            if (actor.actorNr != Game.ServerActorNr)
            {
                var statBytes = game.statTracker.Serialize();
                var statCommand = new ClientCommand(actor.actorNr, ClientCommand.Type.PostMatchStats, statBytes);
                game.gameState.AddClientCommand(statCommand);

                // Send readyup to joining player
                for (int i = 0; i < game.gameState.playerCount; i ++)
                {
                    var player = game.gameState.players[i];
                    if (player != null && player.actorNr == actor.actorNr)
                    {
                        // Readied with wantsRematch false, so a late joiner counts toward
                        // all-ready and toward the shuffle count but never toward the rematch
                        // majority.
                        ReadyPlayerUp(player, false);
                    }
                }

                SendRematchCounts(game, actor.actorNr);
            }
        }

        public static bool RematchCountSatisfied(Game game)
        {
            // Compares against the threshold stored when the screen opened.
            return RematchCount(game) >= game.postMatchState.rematchVoteCountRequired;
        }

        public static int RematchCount(Game game)
        {
            int rematchCount = 0;
            for (int i = 0; i < game.gameState.playerCount; i ++)
            {
                // Counts every player slot with a rematch vote; ready state is not checked here.
                if (game.gameState.players[i].wantsRematch)
                {
                    rematchCount++;
                }
            }
            return rematchCount;
        }

        public static int ShuffleCount(Game game)
        {
            int shuffleCount = 0;
            for (int i = 0; i < game.gameState.playerCount; i ++)
            {
                var player = game.gameState.players[i];
                // Shuffle votes are players who readied without asking for a rematch, and unready
                // players count for neither. Example: 5 rematch, 2 shuffle and 1 unready out of 8
                // give counts 5 and 2.
                if (!player.wantsRematch && player.ready)
                {
                    shuffleCount++;
                }
            }
            return shuffleCount;
        }

        static bool CanStartQuickmatch(Game game)
        {
            // If all players are connected and ready (and fillSlots=true), we start immediately.
            bool canStart = false;
            bool all_connected = game.AllPlayersConnected();
            game.gameState.EachTeamHasPlayers();
            bool teams_even = game.TeamsAreEven();

            // Requires every player to be connected. With AI fill enabled that is enough;
            // otherwise the minimum number must be connected and the teams must be even.
            if (all_connected)
            {
                if (Game.gameConfiguration.ai.enabled && Game.gameConfiguration.ai.fillSlots)
                {
                    // Teams must be even if we're using fillSlots, so that AI
                    // align themselves correctly.
                    canStart = true;
                }
                else if (game.MinimumPlayersConnected() && teams_even)
                {
                    canStart = true;
                }
            }
            return canStart;
        }

        static bool RunCountdownTimer(Game game, float dT)
        {
            bool doCountdown = false;
            if (game.ResetDelayInProgress())
            {
                // ResetDelayFinished is passed dT and decides whether the timer has run out.
                if (game.ResetDelayFinished(dT))
                {
                    doCountdown = true;
                }
                // Shown countdown is the remaining time rounded up: resetDuration 15 and
                // resetDelay 12.4 show 3.
                game.gameState.startGameCountdown = (int)System.Math.Ceiling(game.gameState.resetDuration - game.gameState.resetDelay);
            }
            else
            {
                // With no delay in progress the timer counts as finished, so Tick may start at
                // once.
                doCountdown = true;
            }
            return doCountdown;
        }

        static void TryEveningTeams(Game game)
        {
            // Acts only when teams are uneven and the game reports that they can be evened.
            if (!game.TeamsAreEven() && game.CanEvenTeams())
            {
                game.logger.Debug("Teams uneven. Cancelling matchmaking ticket and evening out teams");
                game.MakeTeamsEven();
            }
        }

        static void SendRematchCounts(Game game, int actorNr = -1)
        {
            var rematchCountCommand = new ClientCommands.RematchCountCommand();
            // Both counts are recomputed from player flags on every send. playerCountAtStart comes
            // from PostMatchState.
            rematchCountCommand.rematchCount = RematchCount(game);
            rematchCountCommand.shuffleCount = ShuffleCount(game);
            rematchCountCommand.playerCountAtStart = game.postMatchState.playersAtMatchStart;
            // actorNr defaults to -1 for the general send; ActorJoined passes one actor's number.
            var clientCommand = new ClientCommand(actorNr, ClientCommand.Type.RematchCount, rematchCountCommand);
            game.gameState.AddClientCommand(clientCommand);
        }

        static void SendDanceCommand(Game game, int inputID, int actorNr)
        {
            var cmd = new ClientCommands.PostMatchCommunicationCommand();
            cmd.inputID = inputID;
            cmd.actorNr = actorNr;
            // Carries the sender's actor number and input id, with -1 as the addressee, as in the
            // stats send from Start.
            var clientCommand = new ClientCommand(-1, ClientCommand.Type.PostMatchCommunicationCommand, cmd);
            game.gameState.AddClientCommand(clientCommand);
        }
    }
}
