/*
 * Runs skin selection. Start builds the map pool outside lobby matches, unreadies everyone,
 * registers ranked players with the stat tracker and schedules a countdown. Server-side commands
 * cycle a non-queen's skin, cancel a ready, or confirm a skin, which moves unready teammates
 * holding the same skin onward. Tick starts the match once all players are ready with both teams
 * populated and a queen each, or when the countdown ends; lobby matches skip the team checks.
 * Unready players then get free skins.
 */
using System;
using GameLogic.ServerCommands;


namespace GameLogic
{
    static class SkinSelectionGameMode
    {
        public static void Start(Game game)
        {
            if (!game.IsLobbyMatch())
            {
                game.GenerateMapPool();
            }

            PlayerReadyUtility.UnreadyAllPlayers(game);

            if (game.IsRankedMatch())
            {
                for (int p = 0; p < game.gameState.playerCount; ++p)
                {
                    var player = game.gameState.players[p];
                    game.statTracker.AddPlayer(game, player.actorNr, player.inputID, player.team);
                }
            }

            StartCountdown(game, Game.gameConfiguration.gameParams.skinSelectScreenTime);
        }

        public static void ProcessServerCommand(Game game, ServerCommand command, Actor actor)
        {
            // Commands are applied only on the server and only for skin selection.
            if (game.isClient || command.type != ServerCommand.Type.SkinSelectionCommand)
            {
                return;
            }

            var skinSelectCommand = (SkinSelectionCommand)command.command;
            var player = game.gameState.GetPlayer(actor.actorNr, skinSelectCommand.inputID);

            if (player.isSpectator)
            {
                return;
            }

            // For an unready non-queen, a nonzero direction takes priority over a ready flag in
            // the same command. Queens never cycle skins.
            if (!player.IsQueen && !player.ready && skinSelectCommand.entitySkinDirection != 0)
            {
                HandleSkinChange(game, player, skinSelectCommand.entitySkinDirection);
            }
            else if (player.ready && skinSelectCommand.cancel)
            {
                player.ready = false;
            }
            else if (skinSelectCommand.ready && !player.ready)
            {
                ConfirmSelection(game, player);
            }
        }

        static void ConfirmSelection(Game game, Player player)
        {
            // If the skin is not available to this player, confirming does nothing. Otherwise,
            // unready teammates on that skin are pushed to the next available one.
            if (game.gameState.SkinAvailableForPlayer(player, player.entitySkin))
            {
                player.ready = true;

                // Leapfrog any players that selected the same option as the confirmed player
                for (int j = 0; j < game.gameState.playerCount; ++j)
                {
                    Player otherPlayer = game.gameState.players[j];
                    if (otherPlayer.playerId != player.playerId && otherPlayer.team == player.team && otherPlayer.entitySkin == player.entitySkin
                        && !otherPlayer.ready)
                    {
                        HandleSkinChange(game, otherPlayer, 1);
                    }
                }
            }
        }

        static void HandleSkinChange(Game game, Player player, int direction)
        {
            // Skins are handled as values 1 to 4 with wraparound: from 4 going +1 the first try is
            // 1, and from 1 going -1 the first try is 4.
            var numMaps = 4;

            int current = (int)player.entitySkin;

            int next = current + direction;
            // At most four tries. For a direction of ±1 the fourth try is the starting skin,
            // because no step follows the last try. So with nothing available the player ends
            // where they began.
            for (var i = 0; i < numMaps; i++)
            {
                if (next <= 0)
                {
                    next = numMaps;
                }
                else if (next > numMaps)
                {
                    next = 1;
                }

                if (game.gameState.SkinAvailableForPlayer(player, (Entity.EntitySkin)next))
                {
                    break;
                }

                if (i < numMaps - 1)
                {
                    next += direction;
                }
            }

            player.entitySkin = (Entity.EntitySkin)next;
        }

        public static void Tick(Game game, float dT)
        {
            CheckReady(game);
        }

        static void CheckReady(Game game)
        {
            var teamPlayerCounts = game.GetTeamPlayerCounts();
            bool allReady = true;
            if (!game.IsLobbyMatch())
            {
                // Outside lobby matches, both teams need a player and EachTeamHasOneQueen must
                // hold before all-ready counts.
                if (teamPlayerCounts[Team.Red.Index()] == 0 || teamPlayerCounts[Team.Blue.Index()] == 0)
                {
                    allReady = false;
                }
                allReady = allReady && game.gameState.EachTeamHasOneQueen();
            }

            allReady = allReady && PlayerReadyUtility.AllPlayersReady(game);

            // UpdateCountdown runs only when not all players are ready, so it refreshes
            // startGameCountdown only then.
            if (allReady || UpdateCountdown(game))
            {
                // Unready players are settled before the match loads, so teammates avoid sharing a
                // skin wherever a free one exists.
                AssignSkinsToUnreadyPlayers(game);
                //load level
                game.StartMatch(false, false, true);
            }
        }

        public static void ResetCountdown(Game game)
        {
            game.gameState.serverTimeToStartGame = 0f;
            game.gameState.startGameCountdown = 0;
        }

        public static bool CountdownInProgress(Game game)
        {
            return game.gameState.serverTimeToStartGame != 0f;
        }

        public static void StartCountdown(Game game, float time)
        {
            game.gameState.serverTimeToStartGame = game.gameState.serverTime + time;
        }

        public static bool UpdateCountdown(Game game)
        {
            bool startGame = false;
            game.gameState.startGameCountdown = (int)System.Math.Ceiling(game.gameState.serverTimeToStartGame - game.gameState.serverTime);
            if (game.gameState.serverTimeToStartGame <= game.gameState.serverTime)
            {
                startGame = true;
            }
            return startGame;
        }

        public static void AssignSkinsToUnreadyPlayers(Game game)
        {
            for (int i = 0; i < game.gameState.playerCount; i++)
            {
                var player = game.gameState.players[i];
                var originalStartingSkin = player.entitySkin;

                // Queens are marked ready at once and keep their skin.
                if (player.type == Entity.EntityType.Queen)
                {
                    player.ready = true;
                }

                var tryNextStartingSkin = true;
                // Ends with the player ready in every case. Either no ready teammate shares the
                // skin, or cycling returned to the starting skin and the search stops.
                while (!player.ready && tryNextStartingSkin)
                {
                    var originalSkinTaken = false;
                    for (int j = 0; j < game.gameState.playerCount; j ++)
                    {
                        var otherPlayer = game.gameState.players[j];
                        if (otherPlayer == player ||
                            otherPlayer.team != player.team ||
                            otherPlayer.entitySkin != player.entitySkin ||
                            !otherPlayer.ready)
                        {
                            continue;
                        }

                        // player has an entitySkin that's the same as another player
                        originalSkinTaken = true;
                        // Each clash moves the player to the next available skin and rechecks it
                        // against all ready teammates. Example: an unready player on skin 2 with a
                        // ready teammate on 2 moves to 3, and if no ready teammate has 3 they are
                        // readied there.
                        HandleSkinChange(game, player, 1);
                        if (player.entitySkin != originalStartingSkin)
                        {
                            // continue looking for available skins
                        }
                        else
                        {
                            // we went through all of the available skins, so reset back to starting skin and stop trying for new skin
                            tryNextStartingSkin = false;
                            originalSkinTaken = false;
                        }
                        break;
                    }

                    if (!originalSkinTaken)
                    {
                        // no need to re-select this players skin, so mark them as ready.
                        player.ready = true;
                    }
                }
            }
        }
    }
}
