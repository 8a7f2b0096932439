/*
 * Carries alerts and emotes as a bit-serializable struct and fans valid requests out to human
 * players. ProcessNonVerbalCommunication resolves the sender's entity and player and applies a
 * cooldown, per team for alerts and per player for emotes. It then queues one ClientCommand per
 * recipient actor: teammates and spectators for alerts, every human player for emotes.
 */
using System;
using System.Linq;

using GameLogic.ClientCommands;
using GameLogic.ServerCommands;
using GameLogic.Utility;
using GameLogic.Utility.Extensions;
using GameLogic.Math;

using System.Collections.Generic;

namespace GameLogic
{
    public struct NonVerbalCommunication
    {
        public enum Type
        {
            Alert,
            Emote,
        }

        public enum Alert
        {
            GoldBase,
            BlueBase,
            Snail,
            Gate
        }

        public enum Emote
        {
            Love,
            Anger,
            Confused,
            Taunt
        }

        public int inputID;
        public int actorNr;
        public int type;
        public int value;
        public Vector2 pos;

        /// <summary>
        /// A struct constructor has to assign every field, so all fields besides type are set to
        /// zero values here.
        /// </summary>
        public NonVerbalCommunication(Type type)
        {
            inputID = 0;
            actorNr = 0;
            this.type = (int)type;
            value = 0;
            pos = Vector2.zero;
        }

        /// <summary>
        /// The call order here is the wire layout: type, value, inputID, actorNr, then pos. Each
        /// int uses the full 32 bits.
        /// </summary>
        public void Serialize<T>(T bs) where T : IBitStream
        {
            bs.SerializeInt(ref type, 32);
            bs.SerializeInt(ref this.value, 32);
            bs.SerializeInt(ref this.inputID, 32);
            bs.SerializeInt(ref this.actorNr, 32);
            bs.SerializeVector2(ref this.pos);
        }

        internal static void ProcessNonVerbalCommunication(Game game, NonVerbalCommunicationCommand command, Actor actor)
        {
            NonVerbalCommunication nonVerbalCommunication = command.command;
            // Both lookups use the sender's actor number plus the command's inputID; if either
            // fails, the command is dropped with no reply.
            Entity entity = game.gameState.GetEntityByActorNr(actor.actorNr, nonVerbalCommunication.inputID);
            Player player = game.gameState.GetPlayer(actor.actorNr, nonVerbalCommunication.inputID);
            NonVerbalCommunication.Type type = (NonVerbalCommunication.Type)nonVerbalCommunication.type;

            if (entity != null && player != null)
            {
                Team.Color playerTeam = player.team;
                Team team = game.gameState.teams[playerTeam.Index()];

                bool addAlertOrEmote = false;
                // Any type other than Alert takes the emote path. Alert cooldowns are shared by
                // the whole team, so a teammate's recent alert blocks yours. lastAlertTime 0 means
                // no alert yet. With duration 3 and a last alert at 10, a request at 12 is dropped
                // and one at 13 goes through.
                if (type == NonVerbalCommunication.Type.Alert)
                {
                    float alertDuration = Game.gameConfiguration.gameParams.alertDuration;
                    if (team.lastAlertTime == 0 || game.gameState.totalTime >= (team.lastAlertTime + alertDuration))
                    {
                        addAlertOrEmote = true;
                        team.lastAlertTime = game.gameState.totalTime;
                    }
                }
                else
                {
                    float emoteDuration = Game.gameConfiguration.gameParams.emoteDuration;
                    if (player.lastEmoteTime == 0 || game.gameState.totalTime >= (player.lastEmoteTime + emoteDuration))
                    {
                        addAlertOrEmote = true;
                        player.lastEmoteTime = game.gameState.totalTime;
                    }
                }

                if (addAlertOrEmote)
                {
                    // The outgoing copy takes only the sender identity, type and value from the
                    // incoming command.
                    NonVerbalCommunication command2 = new NonVerbalCommunication();
                    command2.actorNr = actor.actorNr;
                    command2.inputID = nonVerbalCommunication.inputID;
                    command2.type = (int)type;
                    command2.value = nonVerbalCommunication.value;

                    // A set collapses several players that share one actor number into a single
                    // recipient.
                    HashSet<int> playerActorNrs = new HashSet<int>();
                    for (int i = 0; i < game.gameState.playerCount; i++)
                    {
                        Player player2 = game.gameState.players[i];
                        // AI-controlled players never receive these commands.
                        if (!player2.aiControlled)
                        {
                            // Alerts clone for your team
                            if (type == NonVerbalCommunication.Type.Alert)
                            {
                                if (player2.team == playerTeam || player2.isSpectator)
                                {
                                    playerActorNrs.Add(player2.actorNr);
                                }
                            }
                            // Emotes clone for everyone
                            else
                            {
                                playerActorNrs.Add(player2.actorNr);
                            }
                        }
                    }

                    for (int i = 0; i < playerActorNrs.Count; i++)
                    {
                        // ElementAt enumerates the set, so recipients get their commands in no
                        // guaranteed order.
                        int actorNr = playerActorNrs.ElementAt(i);

                        var clientCommand = new ClientCommand(actorNr,
                            ClientCommand.Type.NonVerbalCommunication,
                            command2);
                        game.gameState.AddClientCommand(clientCommand);
                    }
                }
            }
        }
    }
}
