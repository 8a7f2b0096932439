/*
 * Holds string keys and event names used when building backend requests and reading their
 * responses. They cover profile lookup in two versions, adding friends by liquid id, pending
 * invitations, player search and a friend-invitation short code.
 */
using GameLogic.Interfaces;
using Newtonsoft.Json;
using GameLogic.WebService.Model;

namespace GameLogic.Utility
{
    /// <summary>
    /// Every member is const, so each string is copied into the calling code at compile time.
    /// Changing a value therefore requires rebuilding callers in other assemblies.
    /// </summary>
    public static class GameSparksConstants {
        //CRS requests
        public const string EVENT_KEY                        = "eventKey";
        public const string PLAYER_ID_KEY                    = "playerId";
        public const string INCLUDE_RANK_KEY                 = "includeRank";
        public const string AVATAR_URL_KEY                   = "avatarUrl";
        public const string GET_PROFILES_LOG_EVENT           = "getProfiles";
        /// <summary>
        /// The V1 and V2 profile events are separate names, and each needs its own parsing keys.
        /// </summary>
        public const string GET_PROFILES_V2_LOG_EVENT        = "getProfilesV2";
        public const string ADD_LIQUID_FRIEND_LOG_EVENT      = "addLiquidFriend";
        public const string ADD_LIQUID_FRIEND_LIQUID_ID_KEY  = "liquidId";
        public const string PLAYER_ID_TO_ADD_KEY             = "playerToAdd";

        //Parsing
        public const string GET_PROFILES_DISCORD_IDS_KEY     = "discordIds";
        public const string GET_PROFILES_STEAM_IDS_KEY       = "steamIds";
        public const string GET_PROFILES_PLAYER_IDS_KEY      = "playerIds";
        public const string GET_PROFILES_NINTENDO_IDS_KEY    = "nintendoIds";
        public const string GET_PROFILES_PROFILES_KEY        = "profiles";
        public const string GET_PROFILES_V2_DATA_KEY         = "data";
        public const string GET_PROFILES_V2_FRIENDS_LIST_KEY = "friendsList";

        //Profile Parsing
        public const string GET_PROFILES_V2_PROFILES_PLATFORM_KEY = "platform";
        public const string GET_PROFILES_V2_PROFILES_LIQUID_KEY   = "liquid";

        //Invitation Parsing
        public const string GET_PROFILES_V2_INVITATIONS_KEY         = "pendingInvitations";
        public const string GET_PROFILES_V2_INVITATIONS_PROFILE_KEY = "pendingInvitationProfiles";

        //Searching
        public const string SEARCH_LIQUID_ID_LOG_EVENT      = "searchByLiquidId";
        public const string SEARCH_LIQUID_ID_QUERY_KEY      = "query";

        //Liquid friendInvitation
        public const string LIQUID_FRIEND_INVITATION_SHORT_CODE = "inviteLBFriend";
    }
}
