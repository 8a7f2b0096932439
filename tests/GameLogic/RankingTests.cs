/*
 * Checks the team Glicko-2 calculation against hand-worked numbers, in which each player is rated
 * on one game against the other team's average. A second test runs the project's own ranking
 * simulation and passes if it returns without throwing.
 */
using System.Collections.Generic;
using GameLogic.Ranking;
using Glicko2;
using Xunit;

namespace Tests.GameLogic
{
    public class RankingTests
    {
        static PlayerCalculation Player(RatingCalculator calculator, double rating, double deviation)
        {
            // Both ratings start equal, and CalculateResults writes only into newRating, which
            // leaves originalRating for comparison.
            return new PlayerCalculation
            {
                originalRating = new Rating(calculator, rating, deviation, 0.06),
                newRating = new Rating(calculator, rating, deviation, 0.06),
            };
        }

        [Fact]
        public void WinnersGainAndLosersLoseTheGlicko2AmountsAgainstTheOtherTeamsAverage()
        {
            var calculator = new RatingCalculator();
            var winners = new List<PlayerCalculation> { Player(calculator, 1600, 200), Player(calculator, 1400, 300) };
            var losers = new List<PlayerCalculation> { Player(calculator, 1550, 100), Player(calculator, 1450, 250) };

            Calculator.CalculateResults(calculator, winners, losers);

            // Team averages: winners 1500/250, losers 1500/175 (volatility 0.06). Each player has
            // one game against the other side's average; Glickman's steps 1-8 with tau 0.5 give:
            var expected = new[,] { { 1661.40, 179.96 }, { 1584.01, 242.22 }, { 1525.87, 98.08 }, { 1354.65, 218.26 } };
            // Winners come first and then losers, matching the row order of expected.
            var all = new List<PlayerCalculation>(winners);
            all.AddRange(losers);
            for (int i = 0; i < all.Count; i++)
            {
                Assert.Equal(expected[i, 0], all[i].newRating.GetRating(), 2);
                Assert.Equal(expected[i, 1], all[i].newRating.GetRatingDeviation(), 2);
                // A single game always narrows each player's deviation here.
                Assert.True(all[i].newRating.GetRatingDeviation() < all[i].originalRating.GetRatingDeviation());
                // Volatility stays at 0.06 to 4 decimals after one game.
                Assert.Equal(0.06, all[i].newRating.GetVolatility(), 4);
            }
        }

        [Fact]
        public void ProjectRankingSimulationRunsToItsEnd()
        {
            // The simulation has no assertions here. An exception thrown from Run fails the test.
            global::GameLogic.Tests.RankingTests.Run();
        }
    }
}
