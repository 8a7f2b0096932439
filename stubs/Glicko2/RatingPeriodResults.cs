// Stands in for the Glicko2 library's RatingPeriodResults: the games of one rating period, each a
// win of one rating over another.
using System.Collections.Generic;

namespace Glicko2
{
    public class RatingPeriodResults
    {
        internal readonly List<KeyValuePair<Rating, Rating>> games = new List<KeyValuePair<Rating, Rating>>();

        public void AddResult(Rating winner, Rating loser)
        {
            games.Add(new KeyValuePair<Rating, Rating>(winner, loser));
        }
    }
}
