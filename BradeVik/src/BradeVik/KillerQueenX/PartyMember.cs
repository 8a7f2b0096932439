/*
 * Holds one party member's identity, role choice, match state and per-region latency, with latency
 * entries looked up by region in a private list.
 */
using GameLogic.Utility;
using System.Collections.Generic;

namespace BradeVik.KillerQueenX
{
    public class PartyMember
    {
        public bool isPartyLeader;
        public State state;
        public enum State
        {
            Normal,
            Dropping
        }
        public string displayName;
        public string playerId;
        public int inputId;
        public GameLogic.WebService.Model.PreferredRole preferredRole;
        public bool preferredRoleSelected = false;
        public bool inMatch = false;
        public string clientInfo;

        /// <summary>
        /// Joins player and input id with a hyphen, e.g. playerId p1 and inputId 2 give p1-2.
        /// </summary>
        public string combinedId
        {
            get
            {
                return playerId + "-" + inputId;
            }
        }

        private List<GameLogic.WebService.Model.LatencyInfo> latencyInfo = new List<GameLogic.WebService.Model.LatencyInfo>();
        /// <summary>
        /// Copies the given entries into the member's own list; null leaves it empty.
        /// </summary>
        public void SetLatencyInfo(List<GameLogic.WebService.Model.LatencyInfo> latencyInfo)
        {
            this.latencyInfo.Clear();

            if (latencyInfo != null)
            {
                this.latencyInfo.AddRange(latencyInfo);
            }
        }

        /// <summary>
        /// Returns the live list, so a caller's changes affect this member.
        /// </summary>
        public List<GameLogic.WebService.Model.LatencyInfo> GetLatencyInfo()
        {
            return this.latencyInfo;
        }

        /// <summary>
        /// Returns the first entry whose region matches the endpoint's, or null.
        /// </summary>
        public GameLogic.WebService.Model.LatencyInfo GetLatencyInfoForRegion(RegionEndpoint endpoint)
        {
            foreach (GameLogic.WebService.Model.LatencyInfo l in this.latencyInfo)
            {
                if (l.region == endpoint.region)
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Updates the latency of the first entry for the endpoint's region, or appends a new entry
        /// when that region has none. Entries added only through this method therefore stay one per
        /// region.
        /// </summary>
        public void SetLatencyInfoForRegion(RegionEndpoint endpoint, int latencyInMS)
        {
            GameLogic.WebService.Model.LatencyInfo l = null;

            foreach (GameLogic.WebService.Model.LatencyInfo m in this.latencyInfo)
            {
                if (m.region == endpoint.region)
                {
                    l = m;
                    break;
                }
            }

            if (l == null)
            {
                l = new GameLogic.WebService.Model.LatencyInfo(endpoint.region, latencyInMS);
                this.latencyInfo.Add(l);
            }
            else
            {
                l.latencyInMS = latencyInMS;
            }
        }


    }
}
