/*
 * Loads player avatar images over HTTP and keeps them as sprites in an in-memory dictionary keyed
 * by avatar URL. GetAvatar answers from the dictionary at once when it can. Otherwise it starts a
 * coroutine on the game manager that either downloads the image or, when a download for the same
 * player ID is already running, waits for that one and then reads the dictionary. A set of player
 * IDs marks the running downloads, so a second caller for the same player waits instead of sending
 * another request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BradeVik.KillerQueenX.Extensions;
using UnityEngine;
using UnityEngine.Networking;
using GameLogic;

namespace BradeVik.KillerQueenX
{
    using Profile = GameLogic.Profile;
    public class AvatarCache
    {
        IPlatformClient platformClient;
        /// <summary>
        /// Player IDs with a download running; an ID is added before the request starts and removed
        /// in both the success and the error callback.
        /// </summary>
        HashSet<string> inProgressRequests;
        Dictionary<string, Sprite> profileImageCache;

        public AvatarCache(IPlatformClient platformClient)
        {
            this.platformClient = platformClient;
            inProgressRequests = new HashSet<string>();
            profileImageCache = new Dictionary<string, Sprite>();
        }

        public bool FetchInProgress(Profile profile)
        {
            return inProgressRequests.Contains(profile.playerId);
        }

        IEnumerator GetAvatarRequest(string url, Action<Sprite> success, Action error)
        {
            UnityWebRequest request = new UnityWebRequest(url);

            request.method = UnityWebRequest.kHttpVerbGET;
            request.downloadHandler = new DownloadHandlerBuffer();
            // The timeout is six seconds; a request that times out ends in the error callback.
            request.timeout = 6;
            var requestOperation = request.SendWebRequest();

            yield return requestOperation;
            UnityWebRequest localRequest = requestOperation.webRequest;
            if (!localRequest.isHttpError && !localRequest.isNetworkError) {
                // The 2x2 size is only a starting size, because LoadImage resizes the texture to
                // fit the decoded image.
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(localRequest.downloadHandler.data);
                Sprite sprite = tex.ToSprite();
                success(sprite);
            } else {
                error();
            }
        }

        public void GetAvatar(Profile profile, Action<Sprite> success, Action error)
        {
            if (profile.avatarUrl == null) {
                error();
                return;
            }
            string filePath = CacheFilePath(profile.avatarUrl);
            Sprite sprite = GetCachedSprite(filePath);
            if(sprite == null) {
                GameManager.GMInstance.StartCoroutine(FetchOrWaitForAvatar(filePath, profile, success, error));
            } else {
                success(sprite);
            }
        }

        IEnumerator FetchOrWaitForAvatar(string path, Profile profile, Action<Sprite> success, Action error)
        {
            //We should only have one fetch at a time per user.
            if (FetchInProgress(profile)) {
                // Waiting is keyed on player ID but the result is read by URL. If the other
                // download failed, the cache is still empty and the error callback runs.
                yield return new WaitWhile(() => FetchInProgress(profile));
                Sprite sprite = GetCachedSprite(path);

                if (sprite == null) {
                    error();
                } else {
                    success(sprite);
                }
            } else {
                inProgressRequests.Add(profile.playerId);
                if (profile.avatarUrl != null) {
                    // Yielding the nested enumerator makes Unity run the whole request before this
                    // coroutine ends.
                    yield return GetAvatarRequest(profile.avatarUrl, (fetchedSprite) => 
                    {
                        SaveCachedSprite(path, fetchedSprite);
                        inProgressRequests.Remove(profile.playerId);
                        success(fetchedSprite);
                    }, () => 
                    {
                        inProgressRequests.Remove(profile.playerId);
                        error();
                    });
                }
            }
        }

        int Hash(string url)
        {
            int hash = 23;
            for (var i = 0; i < url.Length; i += 1)
            {
                char c = url[i];
                hash = hash * 31 + c;
            }
            return hash;
        }

        string CacheFilePath(string url)
        {
            // The URL itself is the cache key.
            return url;
        }

        Sprite GetCachedSprite(string path)
        {
            Sprite sprite = null;
            profileImageCache.TryGetValue(path, out sprite);
            return sprite;
        }
        void SaveCachedSprite(string path, Sprite sprite)
        {
            profileImageCache[path] = sprite;
        }
    }
}
