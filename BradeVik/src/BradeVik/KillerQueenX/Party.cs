/*
 * Holds a local or remote party as a flat list of members with one entry per input id a user plays
 * with, so one user can appear several times with the same player id and display name.
 * CreatePartyMembers builds the entries, sanitizing the display name once and copying it to each
 * of them. AddPartyLeader also sets the leader and the team id. Lookups and removals match either
 * by player id alone or by player id plus input id.
 */
using System.Collections.Generic;
using GameLogic.ClientCommands;
using GameLogic.ServerCommands;
using GameLogic.WebService.Model;

namespace BradeVik.KillerQueenX
{
    public class Party
    {
        public int partyCount => partyMembers.Count;
        public List<PartyMember> partyMembers = new List<PartyMember>();
        public string teamId = null;
        public PartyMember partyLeader = null;
        public bool isRemoteParty = false;
        public int statusCount = 0;
        public float checkStatusTimeout = 0;
        public int estimatedWaitTime = 0;
        public int activeGames = 0;
        public int currentTickets = 0;
        
        /// <summary>
        /// Returns every entry for the user, one per input id, or an empty list if none match.
        /// </summary>
        public List<PartyMember> GetPartyMembersByUserId(string userId)
        {
            List<PartyMember> foundItems = new List<PartyMember>();
            foreach (var pm in partyMembers)
            {
                if (pm.playerId == userId)
                {
                    foundItems.Add(pm);
                }
            }

            return foundItems;
        }

        /// <summary>
        /// Returns the first entry where both ids match, or null.
        /// </summary>
        public PartyMember GetPartyMemberByUserIdInputId(string userId, int inputId)
        {
            PartyMember found = null;
            foreach (var pm in partyMembers)
            {
                if (pm.playerId == userId && pm.inputId == inputId)
                {
                    found = pm;
                    break;
                }
            }

            return found;
        }
        
        public void AddPartyLeader(string userId, string displayName, PreferredRole role)
        {
            GameManager gm = GameManager.GMInstance;
            // The leader gets one entry per input id that the input manager reports as active;
            // only the first entry is flagged as leader and given the role.
            List<PartyMember> newMembers = CreatePartyMembers(userId, displayName, gm.inputManager.ActiveInputIds());
            PartyMember pm = newMembers[0];
            pm.isPartyLeader = true;
            pm.preferredRole = role;
            partyLeader = pm;
            // The team id is the leader's player id plus "-group", so player id u1 gives u1-group.
            teamId = $"{pm.playerId}-group";
            partyMembers.AddRange(newMembers);
        }

        public bool CanAddPlayerCount(int count)
        {
            // Caps the party at 8 entries: with 6 entries, adding 3 gives 9 and returns false,
            // while adding 2 gives 8 and returns true.
            return partyCount + count <= 8;
        }

        public void AddPartyMembers(string userId, string displayName, List<int> inputIds, PreferredRole role)
        {
            List<PartyMember> newMembers = CreatePartyMembers(userId, displayName, inputIds);
            // Only the first new entry carries the preferred role.
            newMembers[0].preferredRole = role;
            partyMembers.AddRange(newMembers);
        }

        public void RemovePartyMembers(string userId)
        {
            // Walks backward so that RemoveAt only shifts entries that have already been checked.
            for (var i = partyCount - 1; i >= 0; i--)
            {
                if (partyMembers[i].playerId == userId)
                {
                    partyMembers.RemoveAt(i);
                }
            }
        }

        public void RemovePartyMember(string userId, int inputId)
        {
            for (var i = partyCount - 1; i >= 0; i--)
            {
                PartyMember pm = partyMembers[i];
                if (pm.playerId == userId && pm.inputId == inputId)
                {
                    partyMembers.RemoveAt(i);
                }
            }
        }
        
        private List<PartyMember> CreatePartyMembers(string userId, string displayName, List<int> inputIds)
        {
            List<PartyMember> newPartyMembers = new List<PartyMember>(inputIds.Count);
            PartyMember pm = new PartyMember();
            pm.playerId = userId;
            pm.displayName = GameManager.GMInstance.stringSanitizer.SanitizeString(displayName);
            // An empty input id list still yields one member, which keeps the default input id.
            if (inputIds.Count > 0)
                pm.inputId = inputIds[0];
            newPartyMembers.Add(pm);
            for (int i = 1; i < inputIds.Count; i++)
            {
                PartyMember member = new PartyMember();
                member.playerId = userId;
                member.displayName = pm.displayName;
                member.inputId = inputIds[i];
                newPartyMembers.Add(member);
            }

            return newPartyMembers;
        }
    }

    public class PartyInvitation
    {
        public string teamId;
        public string discordPartyId;
        public string challengeId;
        public string ownerDisplayName;

        /// <summary>
        /// Only the owner display name is sanitized; the other values are stored as given.
        /// </summary>
        public PartyInvitation(string teamId, string challengeId, string ownerDisplayName, string discordPartyId)
        {
            this.teamId = teamId;
            this.challengeId = challengeId;
            this.discordPartyId = discordPartyId;
            this.ownerDisplayName = GameManager.GMInstance.stringSanitizer.SanitizeString(ownerDisplayName);
        }
    }
}
