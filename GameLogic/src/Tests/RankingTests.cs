/*
 * Simulates team matches to watch how Glicko-2 ratings spread across a pool of players. Each
 * player starts with a default Rating and gets a hidden random priority from 1 to 100. The team
 * with the larger priority total always wins, so the ratings should come to follow priority. Each
 * game sorts players by rating, cuts the pool into groups of eight, drafts two teams of four,
 * records each player's result against the opposing team's average, and runs one rating update per
 * match. Run calls only the large-pool test, which prints each player's record, rating, deviation
 * and priority.
 */
using System;
using System.Collections.Generic;
using GameLogic.Ranking;
using System.Linq;
using Glicko2;

namespace GameLogic.Tests
{
    public class RankingTests
    {
        public static void Run()
        {
            TestLargerPoolOfPlayers(100, 800);
        }

        /// <summary>
        /// playerPoolCount must be a multiple of 8, or the last GetRange throws; with 800 players
        /// each game has 100 matches and 100 rating updates.
        /// </summary>
        static void TestLargerPoolOfPlayers(int gamesToSimulate, int playerPoolCount)
        {
            RatingCalculator calculator = new RatingCalculator();
            System.Random rand = new System.Random();

            List<TestRankPlayer> testPlayers = new List<TestRankPlayer>();
            Dictionary<string, Profile.Record> records = new Dictionary<string, Profile.Record>();
            for (int i = 1; i <= playerPoolCount; i++)
            {
                PlayerCalculation calc = new PlayerCalculation();
                calc.playerId = "player-" + i;
                calc.newRating = new Rating(calculator);

                var testPlayer = new TestRankPlayer();
                testPlayer.calculation = calc;
                // Next(1, 101) excludes the upper bound, so priority is 1..100 inclusive.
                testPlayer.priority = rand.Next(1, 101);
                testPlayers.Add(testPlayer);

                records[calc.playerId] = new Profile.Record();
            }

            for (int i = 0; i < gamesToSimulate; i++)
            {
                // The pool is re-sorted every game, so each match groups eight players with
                // neighbouring ratings.
                var orderedPool = testPlayers.OrderByDescending(p => p.calculation.newRating.GetRating()).ToList();
                int teamSize = 8;
                for (int j = 0; j < orderedPool.Count(); j += teamSize)
                {
                    // GetRange copies the next eight entries and throws if fewer than eight
                    // remain.
                    var matchPlayers = orderedPool.ToList().GetRange(j, teamSize);
                    List<TestRankPlayer> team1 = new List<TestRankPlayer>();
                    List<TestRankPlayer> team2 = new List<TestRankPlayer>();

                    List<TestRankPlayer> pickingTeam = team1;
                    List<TestRankPlayer> waitingTeam = team2;
                    int pickIndex = 0;
                    // Picks alternate teams, taking 1, 2, 2, 2, 1 players. Team1 gets sorted
                    // indices 0, 3, 4 and 7, and team2 gets 1, 2, 5 and 6, giving four players
                    // each with the two strongest split.
                    for (int pick = 0; pick < 5; pick++)
                    {
                        if (pick == 0 || pick == 4)
                        {
                            pickingTeam.Add(matchPlayers.ElementAt(pickIndex++));
                        }
                        else
                        {
                            pickingTeam.Add(matchPlayers.ElementAt(pickIndex++));
                            pickingTeam.Add(matchPlayers.ElementAt(pickIndex++));
                        }
                        var swapTeam = pickingTeam;
                        pickingTeam = waitingTeam;
                        waitingTeam = swapTeam;
                    }

                    int team1PriorityTotal = 0;
                    foreach (var p in team1)
                    {
                        team1PriorityTotal += p.priority;
                    }

                    int team2PriorityTotal = 0;
                    foreach (var p in team2)
                    {
                        team2PriorityTotal += p.priority;
                    }

                    List<TestRankPlayer> winners;
                    List<TestRankPlayer> losers;
                    // A tie in priority totals goes to team2.
                    if (team1PriorityTotal > team2PriorityTotal)
                    {
                        winners = team1;
                        losers = team2;
                    }
                    else
                    {
                        winners = team2;
                        losers = team1;
                    }

                    // Each side's average is built as a synthetic opponent, so every player is
                    // rated against one combined rating rather than against four players.
                    Rating winningTeamAverageRating = GenerateAverageRating(winners.Select(x => x.calculation).ToList(), calculator);
                    Rating losingTeamAverageRating = GenerateAverageRating(losers.Select(x => x.calculation).ToList(), calculator);

                    RatingPeriodResults results = new RatingPeriodResults();
                    foreach (var winner in winners)
                    {
                        // Each winner gets a win against the losing team's average, and each loser
                        // gets a loss against the winning team's average, with the winner passed
                        // first.
                        results.AddResult(winner.calculation.newRating, losingTeamAverageRating);
                        records[winner.calculation.playerId].win++;
                    }

                    foreach (var loser in losers)
                    {
                        results.AddResult(winningTeamAverageRating, loser.calculation.newRating);
                        records[loser.calculation.playerId].loss++;
                    }

                    // Each match is its own rating period, so later matches in the same game see
                    // ratings already moved by earlier ones.
                    calculator.UpdateRatings(results);
                }
            }

            var newOrderedPool = testPlayers.OrderByDescending(p => p.calculation.newRating.GetRating());

            Console.WriteLine("----- SKILL CALCULATION SIMULATION OF " + gamesToSimulate);
            foreach (var player in newOrderedPool)
            {
                Profile.Record record = records[player.calculation.playerId];
                Console.WriteLine(player.calculation.playerId + "\tW: " + record.win.ToString() + "\tL: " + record.loss.ToString() + "\tR: " + player.calculation.newRating.GetRating().ToString() + "\tRD: " + player.calculation.newRating.GetRatingDeviation().ToString() + "\tWeight: " + player.priority.ToString());
            }
        }

        /// <summary>
        /// Follows the same flow with exactly eight players, so every game is a single match among
        /// the same players; Run does not call it.
        /// </summary>
        static void TestRankBasedOddsGlicko(int gamesToSimulate)
        {
            RatingCalculator calculator = new RatingCalculator();
            System.Random rand = new System.Random();

            List<TestRankPlayer> testPlayers = new List<TestRankPlayer>();
            for (int i = 1; i <= 8; i++)
            {
                PlayerCalculation calc = new PlayerCalculation();
                calc.playerId = "player-" + i;
                calc.newRating = new Rating(calculator);

                var testPlayer = new TestRankPlayer();
                testPlayer.calculation = calc;
                testPlayer.priority = rand.Next(1, 101);
                testPlayers.Add(testPlayer);
            }


            for (int i = 0; i < gamesToSimulate; i++)
            {
                List<TestRankPlayer> team1 = new List<TestRankPlayer>();
                List<TestRankPlayer> team2 = new List<TestRankPlayer>();
                // The ordering is lazy, but no rating changes until UpdateRatings, so every
                // ElementAt call during the draft sees the same order.
                var orderedPool = testPlayers.OrderByDescending(p => p.calculation.newRating.GetRating());

                List<TestRankPlayer> pickingTeam = team1;
                List<TestRankPlayer> waitingTeam = team2;
                int pickIndex = 0;
                for (int pick = 0; pick < 5; pick++)
                {
                    if (pick == 0 || pick == 4)
                    {
                        pickingTeam.Add(orderedPool.ElementAt(pickIndex++));
                    }
                    else
                    {
                        pickingTeam.Add(orderedPool.ElementAt(pickIndex++));
                        pickingTeam.Add(orderedPool.ElementAt(pickIndex++));
                    }
                    var swapTeam = pickingTeam;
                    pickingTeam = waitingTeam;
                    waitingTeam = swapTeam;
                }

                int team1PriorityTotal = 0;
                foreach (var p in team1)
                {
                    team1PriorityTotal += p.priority;
                }

                int team2PriorityTotal = 0;
                foreach (var p in team2)
                {
                    team2PriorityTotal += p.priority;
                }

                List<TestRankPlayer> winners;
                List<TestRankPlayer> losers;
                if (team1PriorityTotal > team2PriorityTotal)
                {
                    winners = team1;
                    losers = team2;
                }
                else
                {
                    winners = team2;
                    losers = team1;
                }

                Rating winningTeamAverageRating = GenerateAverageRating(winners.Select(x => x.calculation).ToList(), calculator);
                Rating losingTeamAverageRating = GenerateAverageRating(losers.Select(x => x.calculation).ToList(), calculator);

                RatingPeriodResults results = new RatingPeriodResults();
                foreach (var winner in winners)
                {
                    results.AddResult(winner.calculation.newRating, losingTeamAverageRating);
                }

                foreach (var loser in losers)
                {
                    results.AddResult(winningTeamAverageRating, loser.calculation.newRating);
                }

                calculator.UpdateRatings(results);
            }
        }

        /// <summary>
        /// Follows the same draft with eight players, but a coin flip decides the winner, so the
        /// ratings have no hidden skill to converge on.
        /// </summary>
        static void TestGlickoRun(int gamesToSimulate)
        {
            RatingCalculator calculator = new RatingCalculator();
            List<PlayerCalculation> testPlayers = new List<PlayerCalculation>();
            
            for (int i = 1; i <= 8; i++)
            {
                PlayerCalculation calc = new PlayerCalculation();
                calc.playerId = "player-" + i;
                calc.newRating = new Rating(calculator);
                testPlayers.Add(calc);
            }
            
            for (int i = 0; i < gamesToSimulate; i++)
            {
                List<PlayerCalculation> team1 = new List<PlayerCalculation>();
                List<PlayerCalculation> team2 = new List<PlayerCalculation>();

                var orderedPool = testPlayers.OrderByDescending(p => p.newRating.GetRating());

                List<PlayerCalculation> pickingTeam = team1;
                List<PlayerCalculation> waitingTeam = team2;
                int pickIndex = 0;
                for (int pick = 0; pick < 5; pick++)
                {
                    if (pick == 0 || pick == 4)
                    {
                        pickingTeam.Add(orderedPool.ElementAt(pickIndex++));
                    }
                    else
                    {
                        pickingTeam.Add(orderedPool.ElementAt(pickIndex++));
                        pickingTeam.Add(orderedPool.ElementAt(pickIndex++));
                    }
                    var swapTeam = pickingTeam;
                    pickingTeam = waitingTeam;
                    waitingTeam = swapTeam;
                }

                List<PlayerCalculation> winners;
                List<PlayerCalculation> losers;
                if (new System.Random().Next(2) == 0)
                {
                    winners = team1;
                    losers = team2;
                }
                else
                {
                    winners = team2;
                    losers = team1;
                }

                Rating winningTeamAverageRating = GenerateAverageRating(winners, calculator);
                Rating losingTeamAverageRating = GenerateAverageRating(losers, calculator);

                RatingPeriodResults results = new RatingPeriodResults();
                foreach (var winner in winners)
                {
                    results.AddResult(winner.newRating, losingTeamAverageRating);
                }

                foreach (var loser in losers)
                {
                    results.AddResult(winningTeamAverageRating, loser.newRating);
                }

                calculator.UpdateRatings(results);
            }
        }

        /// <summary>
        /// Rating, deviation and volatility are each summed and divided by a fixed 4, so the result
        /// is a true mean only for four-member teams. For example, ratings 1500, 1600, 1400 and
        /// 1500 give 1500.
        /// </summary>
        static Rating GenerateAverageRating(List<PlayerCalculation> team, RatingCalculator calculator)
        {
            double averageRating = 0.0;
            double averageDeviation = 0.0;
            double averageVol = 0.0;
            foreach(var p in team)
            {
                averageRating += p.newRating.GetRating();
                averageDeviation += p.newRating.GetRatingDeviation();
                averageVol += p.newRating.GetVolatility();
            }

            averageRating /= 4;
            averageDeviation /= 4;
            averageVol /= 4;

            return new Rating(calculator, averageRating, averageDeviation, averageVol);
        }

        /// <summary>
        /// This pairs a player's rating state with the hidden priority that decides match outcomes.
        /// </summary>
        class TestRankPlayer
        {
            public PlayerCalculation calculation;
            public int priority;
        }
    }

}
