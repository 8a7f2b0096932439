/*
 * Caches player profiles by player id and fetches missing ones through the platform client.
 * GetProfiles returns cached hits directly and hands misses to a coroutine on the game manager.
 * That coroutine either issues one fetch, or waits for fetches already in flight and then reads
 * the cache. The inProgressRequests set is the state that links these concurrent requests. Stored
 * profiles are sanitized on insert, and UpdateFromPostMatch refreshes entries and then prunes
 * anyone outside the active party and friends list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLogic;
using UnityEngine;

namespace BradeVik.KillerQueenX.Utility
{
    using Profile = GameLogic.Profile;
    public class ProfileCache
    {
        public delegate void ProfileCacheUpdated();
        /// <summary>
        /// Raised after every cache insert and after each successful fetch; it starts with an empty
        /// handler so it has an invocation list even with no subscribers.
        /// </summary>
        public event ProfileCacheUpdated OnProfileCacheUpdated = delegate { };

        /// <summary>
        /// Keyed by playerId; a later insert for the same id replaces the earlier profile.
        /// </summary>
        private Dictionary<string, Profile> cache;
        private IPlatformClient platformClient;
        /// <summary>
        /// Ids with a fetch in flight. An id leaves this set when its profile arrives or when the
        /// fetch that requested it completes or fails.
        /// </summary>
        private HashSet<string> inProgressRequests;

        public ProfileCache(IPlatformClient platformClient)
        {
            this.platformClient = platformClient;
            this.cache = new Dictionary<string, Profile>();
            this.inProgressRequests = new HashSet<string>();
        }

        /// <summary>
        /// Collects the distinct non-null externalPlayerIds of the first playerCount players and
        /// requests them with no callbacks, so results reach listeners only through the cache and
        /// OnProfileCacheUpdated.
        /// </summary>
        public void GetProfilesFromGameState(GameState gameState)
        {
            HashSet<string> externalPlayerIds = new HashSet<string>();
            for(int i = 0; i < gameState.playerCount; ++i)
            {
                Player currentPlayer = gameState.players[i];
                if (currentPlayer.externalPlayerId != null)
                {
                    externalPlayerIds.Add(currentPlayer.externalPlayerId);
                }
            }

            GetProfiles(externalPlayerIds, null, null);
        }

        /// <summary>
        /// Example: ids {a, b} with only a cached gives returnedProfiles [a] and idsToFetch [b]; b
        /// is appended to that same list later, in arrival order.
        /// </summary>
        public void GetProfiles(ICollection<string> ids, Action<List<Profile>> successCallback = null, Action errorCallback = null)
        {
            List<Profile> returnedProfiles = new List<Profile>();
            List<string> idsToFetch = new List<string>();
            for (int i = 0; i < ids.Count; ++i)
            {
                string id = ids.ElementAt(i);
                if(cache.ContainsKey(id)) {
                    returnedProfiles.Add(cache[id]);
                } else
                {
                    idsToFetch.Add(id);
                }
            }

            // When every id is cached, or ids is empty, the callback runs synchronously and no
            // coroutine is started.
            if (idsToFetch.Count == 0)
            {
                successCallback?.Invoke(returnedProfiles);
            } else
            {
                GameManager.GMInstance.StartCoroutine(FetchOrWaitForProfiles(idsToFetch, returnedProfiles, successCallback, errorCallback));
            }
        }

        /// <summary>
        /// A fetch starts if at least one missing id has no fetch in flight, and it then requests
        /// the whole list. Only when all missing ids are already in flight does it wait. If there
        /// is no success callback in that case, it does nothing.
        /// </summary>
        private System.Collections.IEnumerator FetchOrWaitForProfiles(List<string> idsToFetch, List<Profile> profiles, Action<List<Profile>> successCallback, Action errorCallback)
        {
            bool anyNotInProgress = false;
            foreach(string pid in idsToFetch)
            {
                if(!inProgressRequests.Contains(pid))
                {
                    anyNotInProgress = true;
                    break;
                }
            }

            // Example: idsToFetch [b, c] with b already in flight from another call; c is not, so
            // both b and c are requested again.
            if (anyNotInProgress)
            {
                // add these ids to the in progress requests list
                foreach (string pid in idsToFetch)
                {
                    inProgressRequests.Add(pid);
                }

                // The per-profile callback fills the cache and the shared list as each profile
                // arrives. The final callback gets that shared list, which also holds the cached
                // profiles.
                platformClient.FetchProfiles("playerIds", idsToFetch, false, false,
                    (Profile newProfile) =>
                    {
                        AddProfileToCache(newProfile);
                        profiles.Add(newProfile);
                        // Removing per arrival lets a waiting coroutine resume as soon as its ids
                        // are in, without waiting for the whole batch.
                        inProgressRequests.Remove(newProfile.playerId);
                    },
                    (List<Profile> successResult) =>
                    {
                        // Every requested id is cleared, including ones the platform never
                        // returned, so waiting coroutines can stop.
                        foreach (string pid in idsToFetch) inProgressRequests.Remove(pid);
                        successCallback?.Invoke(profiles);
                        OnProfileCacheUpdated?.Invoke();
                    }, () =>
                    {
                        // Failure also clears the ids so waiters finish; they then report only
                        // what the cache holds.
                        foreach (string pid in idsToFetch) inProgressRequests.Remove(pid);
                        errorCallback?.Invoke();
                    });
            }
            else if (successCallback != null)
            {
                // don't do a duplicate fetch
                yield return new WaitWhile(() =>
                {
                    // WaitWhile re-checks this each frame and keeps the coroutine suspended while
                    // any of its ids is still in flight.
                    bool anyInProgress = false;
                    foreach (string pid in idsToFetch)
                    {
                        if (inProgressRequests.Contains(pid))
                        {
                            anyInProgress = true;
                            break;
                        }
                    }
                    return anyInProgress;
                });

                foreach (string pid in idsToFetch)
                {
                    // An id that was removed, or never returned, is left out of the result.
                    if (cache.TryGetValue(pid, out Profile cachedProfile)) profiles.Add(cachedProfile);
                }

                // Runs even if nothing was found; the list holds the earlier cached hits plus
                // whatever the cache now has for the missing ids.
                successCallback.Invoke(profiles);
            }
        }
        
        public void AddProfileToCache(Profile profile)
        {
            // Sanitize is called before storing, and each insert raises OnProfileCacheUpdated.
            profile.Sanitize(GameManager.GMInstance.stringSanitizer);
            cache[profile.playerId] = profile;
            OnProfileCacheUpdated?.Invoke();
        }

        /// <summary>
        /// Returns null for a null id, because Dictionary.TryGetValue throws on a null key, and
        /// also for an id that is not cached.
        /// </summary>
        public Profile GetProfileFromCache(string playerId)
        {
            Profile profileFromCache = null;
            if(playerId != null)
            {
                cache.TryGetValue(playerId, out profileFromCache);
            }
            return profileFromCache;
        }

        /// <summary>
        /// Each insert raises the update event; pruning then runs once after all inserts and raises
        /// none.
        /// </summary>
        public void UpdateFromPostMatch(List<Profile> profiles)
        {
            for(int i = 0; i < profiles.Count; ++i)
            {
                Profile profile = profiles[i];
                AddProfileToCache(profile);
            }
            
            ClearNonPartyMembers();
        }

        /// <summary>
        /// An entry is kept only if its key matches the playerId of an active party member or a
        /// platform friend. Keys are read by index through ElementAt, which finishes enumerating
        /// before each Remove, so the dictionary is never changed mid-enumeration.
        /// </summary>
        public void ClearNonPartyMembers()
        {
            Party activeParty = GameManager.GMInstance.partyManager.GetActiveParty();
            for(int i = cache.Keys.Count - 1; i >= 0; --i)
            {
                bool isPartyMember = false;
                string key = cache.Keys.ElementAt(i);
                foreach(var member in activeParty.partyMembers)
                {
                    if(member.playerId == key)
                    {
                        isPartyMember = true;
                        break;
                    }
                }
                if(!isPartyMember)
                {
                    foreach(var friend in platformClient.GetFriends())
                    {
                        if (friend.playerId == key)
                        {
                            isPartyMember = true;
                            break;
                        }
                    }
                }

                if (!isPartyMember)
                {
                    cache.Remove(key);
                }
            }
        }

        public int CacheCount()
        {
            return cache.Count;
        }
    }
}
