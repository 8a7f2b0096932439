/*
 * Holds the player's preferred region endpoints in one static list, loaded from platform prefs the
 * first time the class is used. Add and remove change only that in-memory list, matching endpoints
 * by their region key. StorePreferredRegions must be called to persist the list, as a comma-joined
 * string of keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLogic.Utility;
using UnityEngine;

namespace BradeVik.KillerQueenX.Utility
{
    public static class RegionManager
    {
        private const string PREF_PREFERRED_REGION = "regionSelect.preferredRegion";

        /// <summary>
        /// GetPreferredRegions hands out this same instance, so changes a caller makes to the
        /// returned list change the stored preferences too.
        /// </summary>
        private static List<RegionEndpoint> regions;

        static RegionManager()
        {
            regions = RetrievePreferredRegions();
        }

        public static List<RegionEndpoint> GetPreferredRegions()
        {
            return regions;
        }

        public static void AddPreferredRegion(RegionEndpoint region)
        {
            // Stops a second endpoint with an existing region key from being added.
            if(IsPreferredRegion(region))
            {
                return;
            }
            regions.Add(region);
        }

        /// <summary>
        /// Removes only the first endpoint with a matching key; AddPreferredRegion keeps keys
        /// unique, so there is at most one.
        /// </summary>
        public static void RemovePreferredRegion(RegionEndpoint region)
        {
            for(int i = 0; i < regions.Count; ++i)
            {
                if(regions[i].region == region.region)
                {
                    regions.RemoveAt(i);
                    return;
                }
            }
        }

        public static void RemoveAllPreferredRegions()
        {
            regions.Clear();
        }

        public static bool IsPreferredRegion(RegionEndpoint region)
        {
            foreach (RegionEndpoint r in regions)
            {
                if(r.region == region.region)
                {
                    return true;
                }
            }
            return false;
        }

        public static void StorePreferredRegions()
        {
            List<string> regionKeys = new List<string>(regions.Count);
            foreach(RegionEndpoint region in regions)
            {
                regionKeys.Add(region.region);
            }
            // Example: regions with keys x and y are saved as "x,y".
            PlatformPlayerPrefs.SetString(PREF_PREFERRED_REGION, String.Join(",", regionKeys));
            PlatformPlayerPrefs.Save();
        }

        /// <summary>
        /// The result follows the order of RegionEndpoints.GetEndpoints(), not the saved order, and
        /// saved keys that match no known endpoint are dropped.
        /// </summary>
        private static List<RegionEndpoint> RetrievePreferredRegions()
        {
            List<RegionEndpoint> preferredRegions = new List<RegionEndpoint>();
            string[] regionKeys = PlatformPlayerPrefs.GetString(PREF_PREFERRED_REGION, "").Split(',');
            foreach (RegionEndpoint endpoint in RegionEndpoints.GetEndpoints())
            {
                foreach (string regionKey in regionKeys)
                {
                    if (endpoint.region == regionKey)
                    {
                        preferredRegions.Add(endpoint);
                        break;
                    }
                }
            }
            return preferredRegions;
        }
    }
}
