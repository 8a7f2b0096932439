/*
 * Supplies per-environment connection settings for the team voice service and queues a client
 * command telling each eligible actor to join its team's voice channel. The Env switches return
 * null for any value other than Dev or Prod. The channel payload joins the player's team color and
 * the game id, so players on the same team in the same game receive the same value.
 */
using System.Text;
using GameLogic.ClientCommands;

namespace GameLogic
{
    public static class VoiceUtility
    {
        public enum Env
        {
            Dev,
            Prod
        }

        /// <summary>
        /// Base API address for the chosen environment.
        /// </summary>
        public static System.Uri ServerUri( Env env )
        {
            System.Uri result = null;
            switch ( env )
            {
                case Env.Dev:
                    {
                        result = new System.Uri( "https://vdx5.www.vivox.com/api2" );
                        break;
                    }
                case Env.Prod:
                    {
                        result = new System.Uri( "https://mt1p.www.vivox.com/api2" );
                        break;
                    }
            }
            return result;
        }

        public static string Domain( Env env )
        {
            string result = null;
            switch ( env )
            {
                case Env.Dev:
                    {
                        result = "vdx5.vivox.com";
                        break;
                    }
                case Env.Prod:
                    {
                        result = "mt1p.vivox.com";
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Issuer name sent with voice requests for each environment.
        /// </summary>
        public static string Issuer( Env env )
        {
            string result = null;
            switch ( env )
            {
                case Env.Dev:
                    {
                        result = "VIVOX_ISSUER_DEV";
                        break;
                    }
                case Env.Prod:
                    {
                        result = "VIVOX_ISSUER_PROD";
                        break;
                    }
            }
            return result;
        }

        internal static void SendAllActorsTeamVoiceConnect(Game game)
        {
            for (int i = 0; i < game.gameState.actorCount; i++)
            {
                Actor actor = game.gameState.actors[i];
                VoiceUtility.SendActorTeamVoiceConnect(game, actor);
            }
        }

        internal static void SendActorTeamVoiceConnect(Game game, Actor actor)
        {
            // No voice channel is set up for the server actor, lobby matches, tutorials, or while
            // a spectator recording plays back.
            if (actor.actorNr != Game.ServerActorNr && !game.IsLobbyMatch() &&
                game.gameState.matchType != MatchType.Tutorial && !game.spectateRecorder.isPlaying)
            {
                // Stays Team.None when the actor has no player; otherwise the first player found
                // for the actor decides the team.
                Team.Color color = Team.None;

                for (int i = 0; i < game.gameState.playerCount; i++)
                {
                    Player player = game.gameState.players[i];
                    if (player.actorNr == actor.actorNr)
                    {
                        color = player.team;
                        break;
                    }
                }

                // The payload is the color's enum name directly followed by the game id, encoded
                // as UTF-8.
                ClientCommand clientCommand = new ClientCommand(actor.actorNr, ClientCommand.Type.TeamChatConnect,
                    Encoding.UTF8.GetBytes(color.ToString() + game.gameState.id));
                // Queued on the game state rather than sent directly.
                game.gameState.AddClientCommand(clientCommand);
            }
        }
    }
}
