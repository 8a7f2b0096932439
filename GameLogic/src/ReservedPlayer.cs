/*
 * Holds a player's reservation data and keeps playerId, userId and inputId consistent. playerId
 * has the form "<user>-<input>". SetPlayerId parses it through Player's helpers, while the other
 * setters build it from parts.
 */
using GameLogic.Math;
using GameLogic.Utility;
using GameLogic.Utility.Extensions;
using GameLogic.WebService;

namespace GameLogic
{
    /// <summary>
    /// A temporarily reserved player composed of the user and input ids.
    /// Will be disposed if the user doesn't reconnect in time.
    /// </summary>
    public class ReservedPlayer
    {
        public int actorNr;

        public int inputId;
        public string playerId { get; private set; }

        public string userId { get; private set; }

        //From app init
        public WebService.Model.PreferredRole preferredRole;
        public double skill;

        public double connectionTimeoutTime;

        public Team.Color team;

        public bool inParty;
        public bool partyLeader;
        public string partyId;

        public void SetPlayerId(string playerId)
        {
            this.playerId = playerId;
            this.userId   = this.GetUserId(this.playerId);
            this.inputId  = this.GetInputId(this.playerId);
        }

        /// <summary>
        /// For example, ("abc", 1) gives playerId "abc-1".
        /// </summary>
        public void SetUserIdInputId(string userId, int inputId)
        {
            this.playerId = userId + "-" + inputId;
            this.userId   = userId;
            this.inputId  = inputId;
        }

        /// <summary>
        /// Puts the actor number where the user id normally goes, for example 5 and 0 give "5-0";
        /// neither userId nor actorNr is changed.
        /// </summary>
        public void SetActorNrInputId(int actorNr, int inputId)
        {
            this.inputId  = inputId;
            this.playerId = ConstructID(actorNr, inputId);
        }

        public static string ConstructID(int actorNr, int inputID)
        {
            return actorNr + "-" + inputID;
        }

        private string GetUserId(string playerId)
        {
            return Player.GetUserId(playerId);
        }

        private int GetInputId(string playerId)
        {
            return Player.GetInputId(playerId);
        }
    }
}
