/*
 * Describes one player in matchmaking requests: ids, role preference, party leadership and
 * latencies.
 */
using System.Collections.Generic;

namespace GameLogic.WebService.Model
{
    public class Player
    {
        public string playerId;
        public string playerSessionId;
        public PreferredRole preferredRole;
        public bool partyLeader;
        public List<LatencyInfo> latencyInfo;

        /// <summary>
        /// Stores the given latencyInfo list itself, so later edits to that list show up here.
        /// </summary>
        public Player(string playerId, string playerSessionId, PreferredRole preferredRole, bool partyLeader, List<LatencyInfo> latencyInfo) {
            this.playerId = playerId;
            this.playerSessionId = playerSessionId;
            this.preferredRole = preferredRole;
            this.partyLeader = partyLeader;
            this.latencyInfo = latencyInfo;
        }

        /// <summary>
        /// The full GameLogic.Player name is needed because, inside this namespace, Player means
        /// this class.
        /// </summary>
        public int GetInputId() {
            return GameLogic.Player.GetInputId(this.playerId);
        }
    }
}
