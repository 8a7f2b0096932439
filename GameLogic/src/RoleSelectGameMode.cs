/*
 * Runs role selection. Start unreadies everyone, turns any non-spectator Queen back into a Runner
 * with the next free team skin, and schedules a countdown of roleSelectScreenTime. Clients send
 * role preferences and ready state. Tick proceeds once all players are ready or the countdown
 * expires, then assigns queens and starts the game.
 */
using System;
using GameLogic.ServerCommands;


namespace GameLogic
{
    static class RoleSelectGameMode
    {
        public static void Start(Game game)
        {
            PlayerReadyUtility.UnreadyAllPlayers(game);
            for (int i = 0; i < game.gameState.playerCount; i ++)
            {
                var player = game.gameState.players[i];
                // Clearing Queens here leaves queen choice to AssignQueens when selection ends.
                if (!player.isSpectator && player.type == Entity.EntityType.Queen)
                {
                    player.type = Entity.EntityType.Runner;
                    player.entitySkin = game.gameState.GetNextAvailableSkinForTeam(player.team);
                }
            }
            StartCountdown(game, Game.gameConfiguration.gameParams.roleSelectScreenTime);
        }

        public static void ProcessServerCommand(Game game, ServerCommand command, Actor actor)
        {
            switch (command.type)
            {
                case ServerCommand.Type.UpdateRoleSelect:
                {
                    var cmd = (UpdateRoleSelectCommand)command.command;

                    var player = game.gameState.GetPlayer(actor.actorNr, cmd.inputID);
                    if (player != null)
                    {
                        player.preferredRole = cmd.preferredRole;
                        // ready is copied from the command, so a client can also unready by
                        // sending false.
                        player.ready = cmd.ready;

                        // Persist the player's latest role preference beyond this match.
                        // It will be reloaded upon rematch.
                        var reservedPlayer = game.ReservedPlayerByPlayerID(player.playerId);
                        if (reservedPlayer != null)
                        {
                            reservedPlayer.preferredRole = player.preferredRole;
                        }
                    }

                    break;
                }
            }
        }

        public static void Tick(Game game, float dT)
        {
            CheckReady(game);
        }

        static void CheckReady(Game game)
        {
            // UpdateCountdown is evaluated only when not everyone is ready, so startGameCountdown
            // is refreshed only in that case.
            if (PlayerReadyUtility.AllPlayersReady(game) || UpdateCountdown(game))
            {
                game.AssignQueens();
                game.StartGameForMatchType();
            }
        }

        public static void ResetCountdown(Game game)
        {
            game.gameState.serverTimeToStartGame = 0f;
            game.gameState.startGameCountdown = 0;
        }

        public static bool CountdownInProgress(Game game)
        {
            // Zero means no countdown is running. StartCountdown stores an absolute server time,
            // for example serverTime 100 plus 20 gives 120.
            return game.gameState.serverTimeToStartGame != 0f;
        }

        public static void StartCountdown(Game game, float time)
        {
            game.gameState.serverTimeToStartGame = game.gameState.serverTime + time;
        }

        public static bool UpdateCountdown(Game game)
        {
            bool startGame = false;
            // Seconds left, rounded up: 120 minus 119.2 shows 1. The game starts once server time
            // reaches the target.
            game.gameState.startGameCountdown = (int)System.Math.Ceiling(game.gameState.serverTimeToStartGame - game.gameState.serverTime);
            if (game.gameState.serverTimeToStartGame <= game.gameState.serverTime)
            {
                startGame = true;
            }
            return startGame;
        }
    }
}
