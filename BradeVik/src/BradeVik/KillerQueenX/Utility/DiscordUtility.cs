using System;
using Discord;
using GameLogic;
using UnityEngine;

namespace BradeVik.KillerQueenX.Utility
{
    /// <summary>
    /// The Discord game SDK for the Discord platform client: ownership, sign-in, friends, rich
    /// presence and ask-to-join requests. When Discord cannot be started discordInitialized stays
    /// false and the presence calls do nothing.
    /// </summary>
    public class DiscordUtility : IDisposable
    {
        /// <summary>
        /// A Discord user asking to join the player's party; the answer goes back to Discord.
        /// </summary>
        public class AskToJoinRequest
        {
            public long userId;
            public string username;

            private readonly ActivityManager activityManager;

            public AskToJoinRequest(ActivityManager activityManager, User user)
            {
                this.activityManager = activityManager;
                userId = user.Id;
                username = user.Username;
            }

            public void Accept()
            {
                activityManager.SendRequestReply(userId, ActivityJoinRequestReply.Yes, result => { });
            }

            public void Decline()
            {
                activityManager.SendRequestReply(userId, ActivityJoinRequestReply.No, result => { });
            }
        }

        /// <summary>
        /// The game's Discord application id is not part of this source.
        /// </summary>
        private const long ApplicationId = 0;

        public ApplicationManager applicationManager;
        public UserManager userManager;
        public RelationshipManager relationshipManager;
        public bool discordInitialized;
        public bool discordUserAvailable;

        private Discord.Discord discord;
        private ActivityManager activityManager;

        /// <summary>
        /// The --discord-instance option picks which running Discord client to use.
        /// </summary>
        public DiscordUtility(CreateFlags flags)
        {
            string instance = GameManager.GMInstance.cvars.discordInstance;
            if (instance != null)
            {
                Environment.SetEnvironmentVariable("DISCORD_INSTANCE_ID", instance);
            }

            try
            {
                discord = new Discord.Discord(ApplicationId, (ulong)flags);
                applicationManager = discord.GetApplicationManager();
                userManager = discord.GetUserManager();
                relationshipManager = discord.GetRelationshipManager();
                activityManager = discord.GetActivityManager();
                activityManager.OnActivityJoinRequest += JoinRequested;
                discordInitialized = true;
            }
            catch (ResultException e)
            {
                Debug.Log("Discord could not be started: " + e.Result);
            }
        }

        /// <summary>
        /// Runs Discord's callbacks; call it each frame. The current user is there once Discord
        /// has signed it in.
        /// </summary>
        public void Update()
        {
            if (!discordInitialized)
            {
                return;
            }

            discord.RunCallbacks();
            if (!discordUserAvailable)
            {
                try
                {
                    userManager.GetCurrentUser();
                    discordUserAvailable = true;
                }
                catch (ResultException)
                {
                }
            }
        }

        /// <summary>
        /// Shows the player's status and party in Discord; the party can be asked to join.
        /// </summary>
        public void UpdateActivity(GameLogic.Profile.Status status, IPlatformClient platformClient)
        {
            if (!discordInitialized)
            {
                return;
            }

            var party = GameManager.GMInstance.partyManager.GetActiveParty();
            var activity = new Activity();
            activity.State = status.ToString();
            activity.Party.Id = party.teamId;
            activity.Party.Size.CurrentSize = party.partyCount;
            activity.Party.Size.MaxSize = 8;
            activity.Secrets.Join = party.teamId;
            activityManager.UpdateActivity(activity, result => { });
        }

        public void UpdateInGamePresence(GameState gameState)
        {
            if (!discordInitialized)
            {
                return;
            }

            var activity = new Activity();
            activity.State = GameLogic.Profile.Status.InGame.ToString();
            activity.Details = gameState.level != null ? gameState.level.name : null;
            activityManager.UpdateActivity(activity, result => { });
        }

        public void Dispose()
        {
            if (discord != null)
            {
                discord.Dispose();
            }
        }

        private void JoinRequested(ref User user)
        {
            GameManager.GMInstance.partyManager.ReceivedAskToJoinRequest(new AskToJoinRequest(activityManager, user));
        }
    }
}
