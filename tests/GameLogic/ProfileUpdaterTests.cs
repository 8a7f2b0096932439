/*
 * Runs one ranked result through ProfileUpdater.Update for five profiles that all start at a
 * rating of 1500 with deviation 200. Two players win and three lose: a placement player, a league
 * player, and a player who dropped out. The test then checks the new ratings, the win and loss
 * record, the peak rating, the rating adjustment, and the summed match stats.
 */
using System.Collections.Generic;
using GameLogic;
using GameLogic.Utility;
using Xunit;
using PlayerStats = GameLogic.WebService.Model.UpdatePlayerStats.PlayerStats;

namespace Tests.GameLogic
{
    using Profile = global::GameLogic.Profile;

    public class ProfileUpdaterTests
    {
        static Profile Profile(string id, League.Type league, double rating)
        {
            // rating and highestRankingRating start equal, so any rise shows up as a new peak.
            return new Profile
            {
                playerId = id,
                currentLeague = league,
                highestRankingRating = rating,
                rankedRankingData = new Profile.RankingData { rating = rating, deviation = 200, volatility = 0.06 },
            };
        }

        static PlayerStats Stats(string id, bool winner, bool dropped = false)
        {
            // Every player has the same stats, so whatever totals are checked on one profile hold
            // for all of them.
            return new PlayerStats { externalPlayerId = id, playerCount = 1, winner = winner, dropped = dropped, kills = 3, deaths = 2, berries = 4, snailDistance = 50, queenSeconds = 90 };
        }

        [Fact]
        public void ARankedResultRaisesWinnersAndLowersLosersWithTheFlatCapAndTheLeaverPenalty()
        {
            var profiles = new List<Profile>
            {
                Profile("w1", League.Type.Placement, 1500), Profile("w2", League.Type.Gold, 1500),
                Profile("placed", League.Type.Placement, 1500), Profile("gold", League.Type.Gold, 1500), Profile("leaver", League.Type.Placement, 1500),
            };
            var stats = new List<PlayerStats> { Stats("w1", true), Stats("w2", true), Stats("placed", false), Stats("gold", false), Stats("leaver", false, dropped: true) };

            ProfileUpdater.Update(stats, profiles, MatchType.Ranked, new Logger("test"));

            Profile w1 = profiles[0], placed = profiles[2], gold = profiles[3], leaver = profiles[4];
            Assert.True(w1.rankedRankingData.rating > 1500);
            Assert.True(w1.rankedRankingData.deviation < 200);
            Assert.Equal(w1.rankedRankingData.rating, w1.highestRankingRating);
            // The adjustment is the rounded new rating minus the starting 1500.
            Assert.Equal(w1.rankedRankingData.roundedRating - 1500, w1.rankingAdjustment);
            Assert.Equal(1, w1.rankedRecord.win);

            // A placement loser takes the whole Glicko-2 loss, a leaver twice that, and a loser
            // with a league loses 10 points at most.
            double loss = placed.rankedRankingData.rating - 1500;
            Assert.True(loss < -10);
            // The leaver's drop must equal twice the placement loser's, to 6 decimal places.
            Assert.Equal(2 * loss, leaver.rankedRankingData.rating - 1500, 6);
            // The flat cap at work: the gold loser goes from 1500 to exactly 1490.
            Assert.Equal(1490, gold.rankedRankingData.rating, 6);
            foreach (Profile loser in new[] { placed, gold, leaver })
                Assert.Equal((0, 1), (loser.rankedRecord.win, loser.rankedRecord.loss));

            // The match's stats are added to each profile's totals.
            Assert.Equal((3, 2, 4, 50f, 1.5f), (w1.stats.kills, w1.stats.deaths, w1.stats.berries, w1.stats.snailDistance, w1.stats.queenMinutes));
        }
    }
}
