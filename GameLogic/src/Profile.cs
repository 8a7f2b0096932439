/*
 * Holds a player's identity, presence, league, lifetime stats, and a separate rating and win/loss
 * record for ranked and unranked play. Ratings are kept as plain doubles in RankingData and
 * overwritten by UpdateRank from a Glicko-2 calculation result. GetRankingDataForMatchType and
 * GetRecordForMatchType pick the ranked or unranked copy and return null for any other match type.
 * The constructor creates the records, stats and external ids, but both RankingData fields start
 * null until they are assigned.
 */
using Glicko2;
using GameLogic.Interfaces;
using System;
namespace GameLogic
{
    public class Profile
    {
        public string liquidId;
        public string playerId;
        public string displayName;
        public ExternalIds externalIds;
        public double highestRankingRating;
        public RankingData rankedRankingData;
        public RankingData unrankedRankingData;
        public Record rankedRecord;
        public Record unrankedRecord;
        public Stats stats;
        /// <summary>
        /// Written only by UpdateRank for ranked matches, as the change in the floored rating.
        /// </summary>
        public short rankingAdjustment;
        public League.Type previousLeague;
        public League.Type currentLeague;
        public DateTime timeoutExpiration;
        public Status status;
        public int partyCount;
        public string avatarUrl; // url of avatar pic
        public int rankInLeague;
        public int defaultAvatar;
        public float promotionPercentComplete;
        /// <summary>
        /// The cast truncates the float, so 2.7 is shown as "2".
        /// </summary>
        public string requiredPlacementMatchesString{ get { return ((int)requiredPlacementMatches).ToString(); } }
        public float requiredPlacementMatches;
        public bool liquidFriend;

        public enum Status
        {
            Online,
            Offline,
            Invited,
            InGame,
            Member,
            CustomMatchLobby
        }

        /// <summary>
        /// True for every status except Offline, including Invited and InGame.
        /// </summary>
        public bool online
        {
            get { return (status != Status.Offline); }
        }

        public bool inGame
        {
            get { return (status == Status.InGame); }
        }

        public string combinedId
        {
            // Appends a fixed suffix, so the player id "abc" gives "abc-0".
            get { return playerId + "-0"; }
        }
        public Type type
        {
            get
            {
                // The first non-null id wins, checked in the order steam, nintendo, xbox, discord,
                // test. A profile with none of these stays Placeholder.
                Type result = Type.Placeholder;
                if ( externalIds.steam != null ) 
                {
                    result = Type.Steam;
                }
                else if ( externalIds.nintendo != null )
                {
                    result = Type.NX; 
                }
                else if ( externalIds.xbox != null )
                {
                    result = Type.Xbox; 
                }
                else if (externalIds.discord != null)
                {
                    result = Type.Discord;
                }
                else if ( externalIds.test != null )
                {
                    result = Type.Test; 
                }
                return result;
            }
        }

        public enum Type
        {
            Test,
            Placeholder,
            Steam,
            Discord,
            NX,
            Xbox
        }

        public Profile()
        {
            rankedRecord = new Record();
            unrankedRecord = new Record();
            stats = new Stats();
            externalIds = new ExternalIds();
        }

        public float TimeReaminingInRankedTimeout()
        {
            // Returns -1 when no timeout is active, otherwise the remaining seconds.
            float result = -1;

            if ( InRankedTimeout() )
            {
                result = (float)(timeoutExpiration - DateTime.UtcNow).TotalSeconds;
            }

            return result;
        }

        public bool InRankedTimeout()
        {
            // The expiration time is compared with the current UTC time, so it is read as a UTC
            // value.
            return timeoutExpiration > DateTime.UtcNow;
        }

        public void UpdateRank( MatchType matchType, Ranking.PlayerCalculation calc )
        {
            RankingData rankingData = GetRankingDataForMatchType( matchType );
            // Match types other than ranked and unranked, or ranking data that was never set,
            // leave the profile unchanged.
            if( rankingData != null )
            {
                // The floored rating is captured before it is overwritten, so the adjustment is a
                // difference of floors. Going from 1500.7 to 1492.2 gives 1492 - 1500 = -8.
                int originalRating = rankingData.roundedRating;
                rankingData.rating = calc.newRating.GetRating();
                rankingData.deviation = calc.newRating.GetRatingDeviation();
                rankingData.volatility = calc.newRating.GetVolatility();

                if (matchType == MatchType.Ranked)
                {
                    // Update highest ranking rating.
                    if (rankingData.rating > highestRankingRating)
                        highestRankingRating = rankingData.rating;

                    rankingAdjustment = (short)(rankingData.roundedRating - originalRating);
                }
            }
        }

        public RankingData GetRankingDataForMatchType( MatchType matchType )
        {
            RankingData rankingData = null;
            switch ( matchType )
            {
                case MatchType.Ranked:
                    rankingData = rankedRankingData;
                    break;

                case MatchType.Unranked:
                    rankingData = unrankedRankingData;
                    break;
            }
            return rankingData;
        }

        public Record GetRecordForMatchType(MatchType matchType)
        {
            Record record = null;
            switch (matchType)
            {
                case MatchType.Ranked:
                    record = rankedRecord;
                    break;

                case MatchType.Unranked:
                    record = unrankedRecord;
                    break;
            }
            return record;
        }

        public void Sanitize(IStringSanitizer sanitizer)
        {
            // Only the display name and the liquid id are passed through the sanitizer.
            displayName = sanitizer.SanitizeString( displayName );
            liquidId = sanitizer.SanitizeString( liquidId );
        }

        public class RankingData 
        {
            public double rating;
            public double deviation;
            public double volatility;
            /// <summary>
            /// Floors rather than rounds, so 1499.9 gives 1499.
            /// </summary>
            public int roundedRating { get { return (int)System.Math.Floor(rating); } }

            public RankingData() {}

            /// <summary>
            /// Copies the rating, deviation and volatility out of a Glicko-2 Rating.
            /// </summary>
            public RankingData(Rating rating)
            {
                this.rating = rating.GetRating();
                this.deviation = rating.GetRatingDeviation();
                this.volatility = rating.GetVolatility();
            }
        }

        public class Record
        {
            public int win;
            public int loss;

            public Record() { }

            public Record( int win, int loss )
            {
                this.win = win;
                this.loss = loss;
            }
        }

        public class Stats
        {
            public int kills;
            public int deaths;
            public int berries;
            public float snailDistance;
            public float runnerMinutes;
            public float warriorMinutes;
            public float queenMinutes;

            public Stats()
            {}
        }

        public class ExternalIds
        {
            public string discord;
            public string nintendo;
            public string test;
            public string steam;
            public string xbox;

            public ExternalIds()
            {

            }
        }
    }
}
