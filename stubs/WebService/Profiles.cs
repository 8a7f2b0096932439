// Stands in for the game's backend's player profiles, kept in memory: a new player starts from
// Profile's defaults with a new Glicko-2 rating; a match's results update them through the
// project's own ProfileUpdater; a ranked time-out set by a game server blocks matchmaking while it
// runs.
using System;
using System.Collections.Generic;
using System.Linq;
using GameLogic;
using GameLogic.Utility;
using GameLogic.WebService.Model;
using Glicko2;
using Newtonsoft.Json;
using Player = GameLogic.WebService.Model.Player;

namespace WebService
{
    public class Profiles
    {
        public static readonly TimeSpan TimeoutLength = TimeSpan.FromMinutes(10);

        readonly Dictionary<string, Profile> profiles = new Dictionary<string, Profile>();
        readonly Logger logger = new Logger("WebService");

        public UpdatePlayerStats.Response UpdatePlayerStats(UpdatePlayerStats.Request request)
        {
            lock (profiles)
            {
                var updated = request.players.Select(p => Get(p.externalPlayerId)).Distinct().ToList();
                var original = JsonConvert.DeserializeObject<List<Profile>>(JsonConvert.SerializeObject(updated));
                ProfileUpdater.Update(request.players, updated, request.matchType, logger);
                return new UpdatePlayerStats.Response { status = GameLogic.WebService.Model.UpdatePlayerStats.Response.Status.SUCCESS, matchType = request.matchType, profiles = updated, originalProfiles = original };
            }
        }

        public object SetTimeout(string playerId)
        {
            lock (profiles)
                Get(playerId).timeoutExpiration = DateTime.UtcNow + TimeoutLength;
            return new object();
        }

        /// <summary>
        /// The profiles of the players' users that are in a ranked time-out.
        /// </summary>
        public List<Profile> InTimeout(IEnumerable<Player> players)
        {
            lock (profiles)
                return players.Select(p => GameLogic.Player.GetUserId(p.playerId)).Distinct().Select(Get).Where(p => p.InRankedTimeout()).ToList();
        }

        public double Rating(string userId, MatchType matchType)
        {
            lock (profiles)
                return Get(userId).GetRankingDataForMatchType(matchType)?.rating ?? 0;
        }

        Profile Get(string userId)
        {
            if (!profiles.TryGetValue(userId, out Profile profile))
            {
                var calculator = new RatingCalculator();
                profiles[userId] = profile = new Profile { playerId = userId, rankedRankingData = new Profile.RankingData(new Rating(calculator)), unrankedRankingData = new Profile.RankingData(new Rating(calculator)) };
            }
            return profile;
        }
    }
}
