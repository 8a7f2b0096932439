// Stands in for the Glicko2 library's Rating: one player's rating, deviation and volatility on the
// Glicko scale (1500 / 350 for a new player).
namespace Glicko2
{
    public class Rating
    {
        private double rating;
        private double ratingDeviation;
        private double volatility;

        public Rating(RatingCalculator calculator)
            : this(calculator, calculator.DefaultRating, calculator.DefaultDeviation, calculator.DefaultVolatility)
        {
        }

        public Rating(RatingCalculator calculator, double rating, double ratingDeviation, double volatility)
        {
            this.rating = rating;
            this.ratingDeviation = ratingDeviation;
            this.volatility = volatility;
        }

        public double GetRating() { return rating; }
        public double GetRatingDeviation() { return ratingDeviation; }
        public double GetVolatility() { return volatility; }
        public void SetRating(double rating) { this.rating = rating; }

        internal void Set(double rating, double ratingDeviation, double volatility)
        {
            this.rating = rating;
            this.ratingDeviation = ratingDeviation;
            this.volatility = volatility;
        }
    }
}
