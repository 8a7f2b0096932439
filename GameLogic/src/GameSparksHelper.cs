/*
 * Talks to the GameSparks REST API. Per-environment API keys, stages and credentials come from a
 * bundled JSON resource, requests are posted to a URI built from them, and profile and friends
 * data are read from the replies. LoadConfig picks one environment. The player and server wrappers
 * choose which credential signs a call and both go through GetGameSparksAPIResponse, which stamps
 * the request class and playerId into the body. A failed HTTP status gives null instead of an
 * exception, and GetProfiles and UpdatePlayerStats pass that null on.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.IO;
using System.Text;

namespace GameLogic
{
    public static class GameSparksHelper
    {
        /// <summary>
        /// Deserialised friends response. GetConsolidatedFriendsList links each pending invitation
        /// to its profile.
        /// </summary>
        public class GSProfileV2Profiles
        {
            // Platform friends
            public List<Profile> platform;

            public List<Profile> liquid;

            public List<PendingInvitation> pendingInvitations;
            public List<Profile> pendingInvitationProfiles;
        }

        public const String ProductionEnvString = "prod";


        /// <summary>
        /// Filled by JSON deserialisation, so the field names must match the keys in the resource
        /// file. Each field holds one named environment.
        /// </summary>
        public class GameSparksConfig
        {
            public class Credential
            {
                public string credential;
                public string secret;
                public string playerId;
            }

            public class Environment
            {
                public string apiKey;
                public string stage;

                public Credential server;
                public Credential player;

                /// <summary>
                /// Returns the shared stored instance, not a copy, so callers see the same object.
                /// </summary>
                public Credential GetServerCredential()
                {
                    return this.server;
                }

                /// <summary>
                /// Builds a new Credential that copies the shared player credential and secret and
                /// adds the given playerId. The stored template is never changed, so each call has
                /// its own playerId.
                /// </summary>
                public Credential GetPlayerCredential(string playerId)
                {
                    var credential = this.player;
                    return new Credential
                    {
                        credential = credential.credential,
                        secret = credential.secret,
                        playerId = playerId,
                    };
                }
            }

            public Environment dev;
            public Environment prod;
            public Environment beta;
            public Environment lotcheck1;
            public Environment lotcheck2;
        }

        /// <summary>
        /// Rewinds the resource stream to position 0 before reading it and trims whitespace before
        /// deserialising. A null or unknown env throws ArgumentException. A known name whose
        /// section is missing from the file returns null.
        /// </summary>
        public static GameSparksConfig.Environment LoadConfig(GameLogic.Interfaces.IPlatform platform, string env, GameLogic.Interfaces.ILogger logger)
        {
            Stream fileStream = platform.LoadResource("GameSparksEnvironments.json", "");
            fileStream.Position = 0;
            String contents = null;
            using (StreamReader sr = new StreamReader(fileStream, Encoding.UTF8))
            {
                contents = sr.ReadToEnd().TrimEnd().Trim();
            }

            GameSparksConfig root = JsonConvert.DeserializeObject<GameSparksConfig>(contents);
            if (env != null)
            {
                switch (env)
                {
                    case "dev":
                        return root.dev;
                    case GameSparksHelper.ProductionEnvString:
                        return root.prod;
                    case "beta":
                        return root.beta;
                    case "lotcheck1":
                        return root.lotcheck1;
                    case "lotcheck2":
                        return root.lotcheck2;
                }
            }

            throw new ArgumentException(env + " is not a valid GameSparks environment");
        }

        public static string GetGameSparksAPIResponse(GameSparksConfig.Environment environment, GameSparksConfig.Credential credential, string requestClass, Dictionary<string, Object> body, GameLogic.Interfaces.ILogger logger)
        {
            string json = null;

            string apiKey = environment.apiKey;
            string stage = environment.stage;

            // The secret is part of the request path. The logged copy replaces it with asterisks
            // so logs do not carry it.
            var uri = "https://" + apiKey + "." + stage + ".gamesparks.net/rs/" + credential.credential + "/" + credential.secret + "/" + requestClass;
            var loggedUri = "https://" + apiKey + "." + stage + ".gamesparks.net/rs/" + credential.credential + "/***/" + requestClass;
            // Writes into the caller's dictionary and overwrites any existing @class or playerId
            // key. The class name gets a leading dot.
            body["@class"] = "." + requestClass;

            // Automatically add the playerId
            body["playerId"] = credential.playerId;

            // Serialize the body so we can log it
            string jsonBody = JsonConvert.SerializeObject(body);

            logger.Debug("---- REQUEST URI: " + loggedUri);
            logger.Debug("---- REQUEST BODY: " + jsonBody);

            //////////////////////
            // Make the request //
            //////////////////////
            using (var httpClient = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                request.Headers.Add("Accept", "application/json");
                // Blocks on the asynchronous send and read. A 2xx status returns the body text;
                // any other status logs and leaves json null.
                var response = httpClient.SendAsync(request).Result;

                if (response.IsSuccessStatusCode)
                {
                    json = response.Content.ReadAsStringAsync().Result;
                }
                else
                {
                    logger.Debug("---- GS ERROR: " + response.Content?.ToString());
                }
            }

            return json;
        }

        public class PendingInvitationChallenger
        {
            public string id;
            public string name;
        }

        public class PendingInvitation
        {
            public string challengeId;
            public PendingInvitationChallenger challenger;
            public Profile profile;
        }

        /// <summary>
        /// For each pending invitation, the first profile whose playerId equals the challenger ID
        /// is attached. Invitations with no match keep whatever profile was deserialised.
        /// </summary>
        public static GSProfileV2Profiles GetConsolidatedFriendsList(string json)
        {
            var response = JsonConvert.DeserializeObject<GSProfileV2Profiles>(json);
            foreach (var pendingInvite in response.pendingInvitations)
            {
                foreach (var profile in response.pendingInvitationProfiles)
                {
                    if (pendingInvite.challenger.id == profile.playerId)
                    {
                        pendingInvite.profile = profile;
                        break;
                    }
                }
            }

            return response;
        }

        public static string GetGameSparksPlayerAPIResponse(GameSparksConfig.Environment env, string playerId, string requestClass, Dictionary<string, Object> body, GameLogic.Interfaces.ILogger logger)
        {
            return GetGameSparksAPIResponse(env, env.GetPlayerCredential(playerId), requestClass, body, logger);
        }
        public static string GetGameSparksServerAPIResponse(GameSparksConfig.Environment env, string requestClass, Dictionary<string, Object> body, GameLogic.Interfaces.ILogger logger)
        {
            return GetGameSparksAPIResponse(env, env.GetServerCredential(), requestClass, body, logger);
        }

        /// <summary>
        /// Returns null when the request fails, otherwise the profiles from scriptData.
        /// </summary>
        public static List<Profile> GetProfiles(GameSparksConfig.Environment env, List<string> playerIds, GameLogic.Interfaces.ILogger logger)
        {
            string response = GetProfilesResponseJSON(env, playerIds, logger);
            if (response == null)
            {
                return null;
            }
            return DeserializeProfilesFromResponse(response);
        }

        public static List<Profile> DeserializeProfilesFromResponse(string response)
        {
            var gsPlayerStatsResponse = JsonConvert.DeserializeObject<GSPlayerStatsResponse>(response);
            return gsPlayerStatsResponse.scriptData.profiles;
        }

        /// <summary>
        /// Asks for profiles through a server-signed LogEventRequest with the getProfiles event
        /// key.
        /// </summary>
        public static string GetProfilesResponseJSON(GameSparksConfig.Environment env, List<string> playerIds, GameLogic.Interfaces.ILogger logger)
        {
            var body = new Dictionary<string, Object>();
            body["playerIds"] = playerIds;
            body["eventKey"] = "getProfiles";

            return GameSparksHelper.GetGameSparksServerAPIResponse(env, "LogEventRequest", body, logger);
        }

        /// <summary>
        /// Sends the profiles as stats and the match type as its integer value. Returns the
        /// profiles from the reply, or null if the request failed.
        /// </summary>
        public static List<Profile> UpdatePlayerStats(GameSparksConfig.Environment env, List<Profile> profiles, MatchType matchType, GameLogic.Interfaces.ILogger logger)
        {
            List<Profile> retProfiles = null;

            var body = new Dictionary<string, Object>();
            body["eventKey"] = "updatePlayerStats";
            body["stats"] = profiles;
            body["matchType"] = (int)matchType;

            string json = GetGameSparksServerAPIResponse(env, "LogEventRequest", body, logger);
            if (json != null)
            {
                var gsPlayerStatsResponse = JsonConvert.DeserializeObject<GSPlayerStatsResponse>(json);
                retProfiles = gsPlayerStatsResponse.scriptData.profiles;
            }
            return retProfiles;
        }

        /// <summary>
        /// Private shapes that mirror the scriptData.profiles nesting in event replies.
        /// </summary>
        class GSPlayerStatsResponse
        {
            public GSPlayerStatsScriptData scriptData;
        }

        class GSPlayerStatsScriptData
        {
            public List<GameLogic.Profile> profiles;
        }
    }
}
