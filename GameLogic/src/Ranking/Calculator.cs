/*
 * Updates team players' ratings after a match by scoring each winner against the losing team's
 * average rating and each loser against the winning team's average. All of these results are then
 * handed to the Glicko2 calculator in one update.
 */
using System.Collections.Generic;
using Glicko2;

namespace GameLogic.Ranking
{
    public class PlayerCalculation
    {
        public string playerId;
        public Rating originalRating;
        public Rating newRating;
    }

    public class Calculator
    {
        /// <summary>
        /// Both averages come from originalRating before any result is added, so every player on a
        /// side faces the same opponent rating. The newRating objects are the ones placed in the
        /// results.
        /// </summary>
        public static void CalculateResults(
            RatingCalculator calculator,
            List<PlayerCalculation> winningTeamCalcs,
            List<PlayerCalculation> losingTeamCalcs
        ) {
            var winningTeam = GenerateAverageTeamPlayerRating(calculator, winningTeamCalcs);
            var losingTeam = GenerateAverageTeamPlayerRating(calculator, losingTeamCalcs);

            var results = new RatingPeriodResults();
            foreach (var winner in winningTeamCalcs) {
                results.AddResult(winner.newRating, losingTeam);
            }

            foreach (var loser in losingTeamCalcs) {
                results.AddResult(winningTeam, loser.newRating);
            }

            calculator.UpdateRatings(results);
        }

        /// <summary>
        /// Averages rating, deviation and volatility separately, so ratings of 1500 and 1700 give
        /// 1600. An empty team divides 0 by 0 and yields NaN.
        /// </summary>
        static Rating GenerateAverageTeamPlayerRating(RatingCalculator calculator, List<PlayerCalculation> team) {
            double totalRating = 0;
            double totalRatingDeviation = 0;
            double totalVolatility = 0;
            var teamCount = (double)team.Count;
            foreach (var player in team) {
                totalRating += player.originalRating.GetRating();
                totalRatingDeviation += player.originalRating.GetRatingDeviation();
                totalVolatility += player.originalRating.GetVolatility();
            }
            return new Rating(
                calculator,
                totalRating / teamCount,
                totalRatingDeviation / teamCount,
                totalVolatility / teamCount
            );
        }
    }
}
