/*
 * Applies one finished match to player profiles. Each reported PlayerStats is matched to a profile
 * by playerId, lifetime totals are added, and players are split into winners and losers. Ranked or
 * unranked matches with at least one of each then go through a Glicko-2 team calculation. The raw
 * result is then reshaped: non-placement players lose at most 10 from the calculation, dropped
 * players get a doubled penalty, one tie case keeps the old rating, and every rating is floored at
 * 200. UpdateRank and the records are written last. updateDb, keyed by playerId, ties each profile
 * to its stats and calculation across these passes.
 */
using Glicko2;
using GameLogic.Interfaces;
using static GameLogic.WebService.Model.UpdatePlayerStats;
using System.Collections.Generic;
using System.Linq;

namespace GameLogic
{
    public static class ProfileUpdater
    {
        /// <summary>
        /// Floor for any new rating. A computed 180 is stored as 200.
        /// </summary>
        const int RATING_LOWER_BOUND = 200;

        public class UpdateEntry
        {
            public Profile profile;
            public PlayerStats stats;
            public Ranking.PlayerCalculation calc;

            public UpdateEntry( Profile profile, PlayerStats stats )
            {
                this.profile = profile;
                this.stats = stats;
            }
        }

        public static void Update( List<PlayerStats> playerStats, List<Profile> profiles, MatchType matchType, ILogger logger )
        {
            Dictionary<string, UpdateEntry> updateDb = new Dictionary<string, UpdateEntry>();

            // True for both Ranked and Unranked. Any other match type only adds play minutes and
            // skips every rating and record change.
            bool ranked = ( matchType == MatchType.Ranked || matchType == MatchType.Unranked );

            // parse out winners vs losers
            List<Profile> winnerProfiles = new List<Profile>();
            List<Profile> loserProfiles = new List<Profile>();
            foreach ( PlayerStats stats in playerStats )
            {
                foreach ( Profile profile in profiles )
                {
                    // Profiles with no matching stats entry are never touched.
                    if ( profile.playerId == stats.externalPlayerId )
                    {
                        updateDb[ profile.playerId ] = new UpdateEntry( profile, stats );

                        if ( ranked )
                        {
                            profile.stats.berries += stats.berries;
                            profile.stats.deaths += stats.deaths;
                            profile.stats.kills += stats.kills;
                            profile.stats.snailDistance += stats.snailDistance;
                        }

                        // Seconds are converted to minutes, so 90 queen seconds adds 1.5.
                        profile.stats.queenMinutes += stats.queenSeconds / 60.0f;
                        profile.stats.warriorMinutes += stats.warriorSeconds / 60.0f;
                        profile.stats.runnerMinutes += stats.runnerSeconds / 60.0f;

                        if ( stats.winner )
                        {
                            winnerProfiles.Add( profile );
                        }
                        else
                        {
                            loserProfiles.Add( profile );
                        }
                    }
                }
            }

            // only adjust ranking for matches that have both winners and losers, otherwise games are canceled,
            // ranking should remain unchanged
            if ( winnerProfiles.Count() > 0 && loserProfiles.Count() > 0 )
            {
                if ( ranked )
                {
                    RatingCalculator calculator = new RatingCalculator();
                    List<Ranking.PlayerCalculation> winnerCalcs = GeneratePlayerCalcs( calculator, winnerProfiles, matchType );
                    List<Ranking.PlayerCalculation> loserCalcs = GeneratePlayerCalcs( calculator, loserProfiles, matchType );

                    // The loop below reads each calc's newRating as the outcome of this call.
                    // GeneratePlayerCalcs sets newRating equal to originalRating beforehand.
                    Ranking.Calculator.CalculateResults( calculator, winnerCalcs, loserCalcs );

                    foreach ( Ranking.PlayerCalculation calc in winnerCalcs.Concat( loserCalcs ) )
                    {
                        double original = calc.originalRating.GetRating();
                        double adjusted = calc.newRating.GetRating();
                        Profile profile = updateDb[ calc.playerId ].profile;

                        // A drop in the calculation is capped at 10 for non-placement players.
                        // Going from 1500 to 1480 is a change of -20, below -10, so 1490 is stored
                        // instead, keeping the new deviation and volatility.
                        int FLAT_WIN_SIZE = -10;
                        if ( profile.currentLeague != League.Type.Placement && adjusted - original < FLAT_WIN_SIZE )
                        {
                            logger.Debug( "---- ADJUSTING RATING TO FLAT -10 " + profile.playerId + " " + adjusted.ToString() + " vs " + original.ToString() );
                            calc.newRating = new Rating( calculator, calc.originalRating.GetRating() + FLAT_WIN_SIZE, calc.newRating.GetRatingDeviation(), calc.newRating.GetVolatility() );
                        }

                        updateDb[calc.playerId].calc = calc;
                    }

                    // Headcounts are weighted by playerCount. Winners are split into dropped
                    // (numDeserters) and stayed (numReported). Losers are split into dropped
                    // (numDropped) and stayed (numNotDropped).
                    int numReported = 0;
                    int numNotDropped = 0;
                    int numDeserters = 0;
                    int numDropped = 0;
                    foreach ( KeyValuePair<string, UpdateEntry> iterator in updateDb )
                    {
                        PlayerStats stats = iterator.Value.stats;
                        if ( stats.winner )
                        {
                            if ( stats.dropped )
                                numDeserters += stats.playerCount;
                            else
                                numReported += stats.playerCount;
                        }
                        else
                        {
                            if ( stats.dropped )
                                numDropped += stats.playerCount;
                            else
                                numNotDropped += stats.playerCount;
                        }
                    }


                    foreach ( KeyValuePair<string, UpdateEntry> iterator in updateDb )
                    {
                        UpdateEntry update = iterator.Value;
                        Profile.Record record = update.profile.GetRecordForMatchType( matchType );

                        // losers will only suffer decreases
                        if ( update.stats.dropped )
                        {
                            double adjustment = ( update.calc.newRating.GetRating() - update.calc.originalRating.GetRating() ) * 2;
                            if ( adjustment > 0 )
                                adjustment = -adjustment;
                            update.calc.newRating = new Rating( calculator, update.calc.originalRating.GetRating() + adjustment, update.calc.newRating.GetRatingDeviation(), update.calc.newRating.GetVolatility() );

                            ++record.loss;
                        }
                        // winners never go down
                        else if ( update.stats.winner )
                        {
                            ++record.win;
                        }
                        // tie, maintain height
                        else if ( numReported > numNotDropped && numDropped > numDeserters )
                        {
                            update.calc.newRating = update.calc.originalRating;
                        }
                        // loss fairly attained
                        else
                        {
                            ++record.loss;
                        }

                        // don't allow a rating to go below the lower bound
                        double temp = System.Math.Max( RATING_LOWER_BOUND, update.calc.newRating.GetRating() );
                        update.calc.newRating.SetRating( temp );

                        // UpdateRank writes the rating into the ranked or unranked data for this
                        // match type.
                        update.profile.UpdateRank( matchType, update.calc );

                        logger.Debug( "- " + update.profile.playerId + " - league: " + update.profile.currentLeague.ToString() + " newRecord: " + update.profile.rankedRecord.win.ToString() + "/" + update.profile.rankedRecord.loss.ToString() + " oR: " + update.calc.originalRating.GetRating().ToString() + " nR: " + update.calc.newRating.GetRating().ToString() + " oRD: " + update.calc.originalRating.GetRatingDeviation().ToString() + " nRD: " + update.calc.newRating.GetRatingDeviation().ToString() );
                    }
                }
            }
        }

        private static List<Ranking.PlayerCalculation> GeneratePlayerCalcs( RatingCalculator calculator, List<Profile> profiles, MatchType matchType )
        {
            List<Ranking.PlayerCalculation> list = new List<Ranking.PlayerCalculation>();

            foreach ( Profile profile in profiles )
            {
                Profile.RankingData rankingData = profile.GetRankingDataForMatchType( matchType );
                Ranking.PlayerCalculation calc = new Ranking.PlayerCalculation();
                calc.playerId = profile.playerId;
                // Two separate Rating objects are built, so newRating can be recomputed while
                // originalRating stays as the baseline for later comparisons.
                calc.originalRating = new Rating( calculator, rankingData.rating, rankingData.deviation, rankingData.volatility );
                calc.newRating = new Rating(calculator, rankingData.rating, rankingData.deviation, rankingData.volatility);

                list.Add( calc );
            }

            return list;
        }
    }
}
