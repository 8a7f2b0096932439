/*
 * Signs a player in to GameSparks with a Discord identity and backs a platform client with the
 * Discord SDK. DiscordAuthentication rewrites a device authentication request so the Discord user
 * id fills the device id slot and the OS is reported as discord. DiscordClient's coroutines wait
 * on Discord callbacks by polling a flag each frame. ValidateOwnership wraps the SDK's ownership
 * check. DoLoginFlow waits for a Discord user, reconnects GameSparks, trades the OAuth2 token for
 * a GameSparks session and hands the result to the base class. Init must run first, because the
 * other overrides use the discordUtility it creates.
 */
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using UnityEngine;
using System;
using GameLogic;
using static GameLogic.Utility.Logger;

namespace BradeVik.KillerQueenX
{
    using Profile = GameLogic.Profile;
    public class DiscordAuthentication : GameSparks.Api.Requests.DeviceAuthenticationRequest
    {
        /// <summary>
        /// Replaces the deviceId and deviceOS entries in the request's JSON so the backend keys the
        /// account by Discord user id. Remove comes before Add because Dictionary.Add throws on a
        /// key that already exists. Returns this so the call chains with the other setters.
        /// </summary>
        public DiscordAuthentication SetId(string discordUserId)
        {
            Dictionary<string, object> jsonData = (Dictionary<string, object>)JSONData;
            jsonData.Remove("deviceId");
            jsonData.Add("deviceId", discordUserId);
            jsonData.Remove("deviceOS");
            jsonData.Add("deviceOS", "discord");
            return this;
        }
    }

    public class DiscordClient : GameSparksBasePlatformClient
    {

        public override void Init()
        {
            // Must run before the other overrides here, since they call through this utility, and
            // Update and Dispose forward to it.
            discordUtility = new Utility.DiscordUtility(Discord.CreateFlags.Default);
            appId = "YOUR_DISCORD_APP_ID";
        }

        /// <summary>
        /// Reports invalid at once when the Discord SDK did not initialize; otherwise the SDK's
        /// check decides. Either way the coroutine ends only after one of the two actions has run,
        /// so callers can yield on it.
        /// </summary>
        public override IEnumerator ValidateOwnership(Action valid, Action invalid)
        {
            Debug.Log("----- DISCORD BEFORE VALID OR EXIT");

            bool finished = false;

            if(!discordUtility.discordInitialized)
            {
                invalid();
                finished = true;
            }
            else
            {
                discordUtility.applicationManager.ValidateOrExit((Discord.Result discordResult) =>
                {
                    if(discordResult == Discord.Result.Ok)
                    {
                        Debug.Log("----- VALIDATE OR EXIT SUCCESS");
                        valid();
                    }
                    else
                    {
                        Debug.Log("----- VALIDATE OR EXIT FAILURE");
                        invalid();
                    }

                    finished = true;
                });
            }


            // Polls each frame until a path has set finished; the Discord callback arrives later,
            // so without this wait the coroutine would end before valid or invalid fired.
            yield return new WaitUntil(() => { return finished; });

            Debug.Log("----- DISCORD AFTER VALID OR EXIT");
        }

        public override IEnumerator DoLoginFlow(bool isStartup, Action onSuccess, Action onFailure, bool onlineServicePrompt)
        {
            // Holds the login until the Discord SDK reports a current user, since the OAuth2 step
            // below reads that user.
            yield return new WaitUntil(() =>
            {
                Debug.Log("---- WAIT FOR USER " + discordUtility.discordUserAvailable);
                return discordUtility.discordUserAvailable;
            });

            // We have user
            try
            {
                GS.Instance.Reconnect();
            }
            // Catch internal exception thrown by GS if its backend isn't initialized yet
            catch(NullReferenceException error)
            {
                Debug.LogWarning("Got NRE from GS.Instance.Reconnect: " + error.StackTrace);
                // Falls back to Reset so the flow continues instead of aborting on this exception.
                GS.Instance.Reset();
            }

            UpdateAuthStatus(AuthStatus.WaitingForAuth);

           // Exchange access token for device authentication with GS
            Debug.Log("---- DISCORD BEFORE GET CURRENT BRANCH");
            string branch = discordUtility.applicationManager.GetCurrentBranch();
            Debug.Log("---- DISCORD AFTER GET CURRENT BRANCH");
            Debug.Log("Current Branch: " + branch);

            // Three states: null while the OAuth2 and GameSparks callbacks are pending, then true
            // or false once one of them settles the outcome; the loop below polls for it.
            bool? loginSuccess = null;

            if (authStatus != AuthStatus.Authed)
            {
                Debug.Log("----- DISCORD BEFORE GET OAUTH");

                // Nested callbacks: with a good token, the current user's id, access token and
                // avatar URL go to the server as script data on a DiscordAuthentication request
                // keyed by that id. Its success path builds the Profile from the returned script
                // data and runs SuccessfulLogin before setting loginSuccess.
                this.discordUtility.applicationManager.GetOAuth2Token((Discord.Result oAuthResult, ref Discord.OAuth2Token oauth2Token) =>
                {
                    Debug.Log("----- DISCORD IN GET OAUTH");

                    if (oAuthResult == Discord.Result.Ok)
                    {
                        Discord.User user = discordUtility.userManager.GetCurrentUser();
                        Debug.Log("Discord Access Token received");
                        Debug.Log("Discord ID: " + user.Id);
                        Debug.Log("Discord AVATAR: " + user.Avatar);

                        GSRequestData scriptData = new GSRequestData();
                        scriptData.AddString("discordUserId", user.Id.ToString());
                        scriptData.AddString("discordToken", oauth2Token.AccessToken);
                        scriptData.AddString("avatarUrl", CreateAvatarUrl(user.Id.ToString(), user.Avatar));
                        (new DiscordAuthentication()).SetId(user.Id.ToString()).SetDisplayName(user.Username).SetScriptData(scriptData).Send((success) =>
                        {
                            Debug.Log("---- SUCESS DEVICE AUTH ----");
                            Debug.Log("---- USERID: " + success.UserId);
                            Debug.Log("---- DisplayName: " + success.DisplayName);
                            Debug.Log("---- New Player: " + success.NewPlayer);
                            Debug.Log("---- GS AUTH TOKEN received");
                            Profile profile = CreateProfileFromGSData(success.ScriptData);
                            SuccessfulLogin(success.AuthToken, profile);

                            loginSuccess = true;

                        }, (error) =>
                        {
                            Debug.Log("---- ERROR DEVICE AUTH ----");
                            loginSuccess = false;
                        });
                    }
                    else
                    {
                        loginSuccess = false;
                    }
                });

                Debug.Log("----- DISCORD AFTER GET OAUTH");
            }
            else
            {
                loginSuccess = true;
            }

            // Yields one frame at a time until a callback sets the result, so onSuccess or
            // onFailure run only after the whole chain has finished.
            while (loginSuccess == null)
            {
                yield return null;
            }

            if(loginSuccess.Value)
            {
                onSuccess();
            }
            else
            {
                // Setting NotAuthed also runs UnsuccessfulLogin, which creates a placeholder
                // account if none exists, before onFailure is called.
                UpdateAuthStatus(AuthStatus.NotAuthed);
                onFailure();
            }
        }

        /// <summary>
        /// Returns null when the user has no avatar hash; otherwise, e.g., id 123 and hash abc give
        /// a PNG address ending in avatars/123/abc.png.
        /// </summary>
        private string CreateAvatarUrl(string discordId, string avatar)
        {
            string url = null;

            if (!String.IsNullOrEmpty(avatar))
            {
                url = String.Format("https://cdn.discordapp.com/avatars/{0}/{1}.png", discordId, avatar);
            }

            return url;
        }

        public override void RefreshFriendsList(Action successCallback, Action errorCallback)
        {
            Debug.Log("----- DISCORD BEFORE FILTER");
            // Filter narrows the relationship manager's view to Friend entries, and Count and
            // GetAt below index into that filtered view, so this call must come first.
            discordUtility.relationshipManager.Filter((ref Discord.Relationship relationship) => 
            {
                return relationship.Type == Discord.RelationshipType.Friend;
            });
            Debug.Log("----- DISCORD AFTER FILTER");

            // Gather all ids of discord friends
            List<string> ids = new List<string>();
            for (int i = 0; i < discordUtility.relationshipManager.Count(); i++)
            {
                Discord.Relationship relationship = discordUtility.relationshipManager.GetAt((System.UInt32)i);
                ids.Add(relationship.User.Id.ToString());
            }

            // Each returned profile is merged into friends by UpdateFriendFromProfile; the final
            // callback then replaces the list with the full result before signalling success.
            FetchProfiles("discordIds", ids, true, true, (profile) =>
            {
                UpdateFriendFromProfile(profile);
            }, (profiles) =>
            {
                friends = profiles;

                if (successCallback != null)
                {
                    successCallback();
                }
            }, errorCallback);
        }

        public override void Update()
        {
            discordUtility.Update();
        }

        public override void Dispose()
        {
            discordUtility.Dispose();
        }

    }
}
