// Stands in for the Glicko2 library's RatingCalculator: the Glicko-2 rating period update
// (rating, deviation and volatility) as described in Glickman's "Example of the Glicko-2 system".
using System;
using System.Collections.Generic;

namespace Glicko2
{
    public class RatingCalculator
    {
        const double Scale = 173.7178;
        const double Tau = 0.5;
        const double ConvergenceTolerance = 0.000001;

        internal double DefaultRating { get { return 1500; } }
        internal double DefaultDeviation { get { return 350; } }
        internal double DefaultVolatility { get { return 0.06; } }

        /// <summary>
        /// Every rating that took part in a game is updated from the ratings all players had
        /// before the period, so the order of the results does not matter.
        /// </summary>
        public void UpdateRatings(RatingPeriodResults results)
        {
            var games = new Dictionary<Rating, List<KeyValuePair<Rating, double>>>();
            foreach (var game in results.games)
            {
                AddGame(games, game.Key, game.Value, 1.0);
                AddGame(games, game.Value, game.Key, 0.0);
            }

            var updated = new List<KeyValuePair<Rating, double[]>>();
            // Only ratings that appear in at least one game are collected and updated here, so a
            // rating with no game in the period keeps its old deviation; the Glicko-2 system, and
            // the library's calculator with it, also widens the deviation of a participant who
            // played no game.
            foreach (var player in games)
            {
                updated.Add(new KeyValuePair<Rating, double[]>(player.Key, Calculate(player.Key, player.Value)));
            }
            foreach (var player in updated)
            {
                player.Key.Set(player.Value[0], player.Value[1], player.Value[2]);
            }
        }

        static void AddGame(Dictionary<Rating, List<KeyValuePair<Rating, double>>> games, Rating player, Rating opponent, double score)
        {
            List<KeyValuePair<Rating, double>> list;
            if (!games.TryGetValue(player, out list))
            {
                list = new List<KeyValuePair<Rating, double>>();
                games[player] = list;
            }
            list.Add(new KeyValuePair<Rating, double>(opponent, score));
        }

        double[] Calculate(Rating player, List<KeyValuePair<Rating, double>> games)
        {
            double mu = (player.GetRating() - DefaultRating) / Scale;
            double phi = player.GetRatingDeviation() / Scale;
            double sigma = player.GetVolatility();

            // Estimated variance v and improvement sum over the period's games.
            double vInverse = 0;
            double scoreSum = 0;
            foreach (var game in games)
            {
                double muJ = (game.Key.GetRating() - DefaultRating) / Scale;
                double g = G(game.Key.GetRatingDeviation() / Scale);
                double e = 1.0 / (1.0 + Math.Exp(-g * (mu - muJ)));
                vInverse += g * g * e * (1 - e);
                scoreSum += g * (game.Value - e);
            }
            double v = 1.0 / vInverse;
            double delta = v * scoreSum;

            double newSigma = NewVolatility(delta, phi, v, sigma);
            double phiStar = Math.Sqrt(phi * phi + newSigma * newSigma);
            double newPhi = 1.0 / Math.Sqrt(1.0 / (phiStar * phiStar) + 1.0 / v);
            double newMu = mu + newPhi * newPhi * scoreSum;

            return new double[] { Scale * newMu + DefaultRating, Scale * newPhi, newSigma };
        }

        static double G(double phi)
        {
            return 1.0 / Math.Sqrt(1.0 + 3.0 * phi * phi / (Math.PI * Math.PI));
        }

        /// <summary>
        /// Solves f(x) = 0 for x = ln(sigma'^2) by the Illinois variant of regula falsi.
        /// </summary>
        static double NewVolatility(double delta, double phi, double v, double sigma)
        {
            double a = Math.Log(sigma * sigma);
            Func<double, double> f = x =>
            {
                double ex = Math.Exp(x);
                double d = phi * phi + v + ex;
                return ex * (delta * delta - phi * phi - v - ex) / (2 * d * d) - (x - a) / (Tau * Tau);
            };

            double A = a;
            double B;
            if (delta * delta > phi * phi + v)
            {
                B = Math.Log(delta * delta - phi * phi - v);
            }
            else
            {
                int k = 1;
                while (f(a - k * Tau) < 0)
                {
                    k++;
                }
                B = a - k * Tau;
            }

            double fA = f(A);
            double fB = f(B);
            while (Math.Abs(B - A) > ConvergenceTolerance)
            {
                double C = A + (A - B) * fA / (fB - fA);
                double fC = f(C);
                if (fC * fB <= 0)
                {
                    A = B;
                    fA = fB;
                }
                else
                {
                    fA = fA / 2;
                }
                B = C;
                fB = fC;
            }
            return Math.Exp(A / 2);
        }
    }
}
