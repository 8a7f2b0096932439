using System;
using System.Collections;
using System.Collections.Generic;
using GameLogic.Utility;
using GameSparks.Api.Requests;
using Steamworks;
using UnityEngine;

namespace BradeVik.KillerQueenX
{
    /// <summary>
    /// GameSparks device authentication with the Steam id as the device id and "steam" as the OS,
    /// so each Steam account maps to one backend player.
    /// </summary>
    public class SteamAuthentication : DeviceAuthenticationRequest
    {
        public SteamAuthentication SetId(string steamId)
        {
            var jsonData = (Dictionary<string, object>)JSONData;
            jsonData["deviceId"] = steamId;
            jsonData["deviceOS"] = "steam";
            return this;
        }
    }

    /// <summary>
    /// The platform client on Steam: the game is owned when Steam runs and the account has it, and
    /// signing in uses the Steam account's id as the GameSparks device. steamManagerPrefab is the
    /// object that keeps Steam serviced across scene loads.
    /// </summary>
    public class SteamClient : GameSparksBasePlatformClient
    {
        private readonly GameObject steamManagerPrefab;
        private bool steamInitialized;

        public SteamClient(GameObject steamManagerPrefab)
        {
            this.steamManagerPrefab = steamManagerPrefab;
        }

        public override void Init()
        {
            if (steamManagerPrefab != null)
            {
                UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(steamManagerPrefab));
            }

            steamInitialized = SteamAPI.Init();
            if (!steamInitialized)
            {
                Debug.Log("Steam is not running");
            }
        }

        public override IEnumerator ValidateOwnership(Action valid, Action invalid)
        {
            if (steamInitialized && SteamApps.BIsSubscribed())
            {
                valid();
            }
            else
            {
                invalid();
            }
            yield break;
        }

        /// <summary>
        /// Without Steam there is no account to sign in with, and the game goes on with the
        /// placeholder account.
        /// </summary>
        public override IEnumerator DoLoginFlow(bool isStartup, Action onSuccess, Action onFailure, bool onlineServicePrompt)
        {
            bool? loginSuccess = false;
            if (steamInitialized)
            {
                UpdateAuthStatus(AuthStatus.WaitingForAuth);
                loginSuccess = null;

                new SteamAuthentication().SetId(SteamUser.GetSteamID().ToString()).Send(success =>
                {
                    SuccessfulLogin(success.AuthToken, CreateProfileFromGSData(success.ScriptData));
                    loginSuccess = true;
                }, error =>
                {
                    loginSuccess = false;
                });
            }

            while (loginSuccess == null)
            {
                yield return null;
            }

            if (loginSuccess.Value)
            {
                onSuccess();
            }
            else
            {
                UpdateAuthStatus(AuthStatus.NotAuthed);
                onFailure();
            }
        }

        public override void RefreshFriendsList(Action successCallback, Action errorCallback)
        {
            // Gather the ids of the Steam friends; without Steam there are none.
            List<string> ids = new List<string>();
            for (int i = 0; steamInitialized && i < SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate); i++)
            {
                ids.Add(SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate).ToString());
            }

            FetchProfiles(GameSparksConstants.GET_PROFILES_STEAM_IDS_KEY, ids, true, true, UpdateFriendFromProfile, (profiles) =>
            {
                friends = profiles;
                successCallback?.Invoke();
            }, errorCallback);
        }

        public override void Update()
        {
            if (steamInitialized)
            {
                SteamAPI.RunCallbacks();
            }
        }

        public override void Dispose()
        {
            if (steamInitialized)
            {
                SteamAPI.Shutdown();
            }
        }
    }
}
