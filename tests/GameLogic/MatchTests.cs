/*
 * Runs a whole match of bots on a server game at fixed 1/60 s steps, with no one connected. Along
 * the way it records each game-mode change, each game's winner and win condition, every player
 * death, and the teams' berry and queen-kill totals. It then checks these against the stat tracker
 * and the tracker's JSON round trip. NewServerGame is shared with RecordingTests, and a second
 * test sends a lobby command to remove a local player that is not there.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GameLogic;
using GameLogic.Stats;
using GameLogic.Utility;
using Xunit;

namespace Tests.GameLogic
{
    using MatchGameMode = global::GameLogic.MatchGameMode;

    /// <summary>
    /// A match hosted as GameServer hosts one (an unranked server game, ticked at 60 Hz, here as
    /// fast as it runs), with no one connected: AI bots fill all eight slots on the shipped level.
    /// </summary>
    [Collection("Working directory")]
    public class MatchTests
    {
        static string Assets([CallerFilePath] string path = "")
        {
            // CallerFilePath makes the compiler pass this source file's path, so the assets are
            // found two folders above the test source rather than the build output.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", "..", "BradeVik", "Assets"));
        }

        internal static Game NewServerGame()
        {
            var logger = new Logger("test");
            // Game.splunkLogger is static, so this assignment affects every Game in the process.
            Game.splunkLogger = new SplunkLogger(logger, null);
            var game = new Game(logger, new DotNetGamePlatform { dataDir = Assets() }, new PassthroughStringSanitizer(), false);
            // Matches the unranked server game that the class summary describes.
            game.SetMatchType(global::GameLogic.MatchType.Unranked);
            return game;
        }

        [Fact]
        public void ABotsOnlyMatchRunsToPostMatchWithAWinnerAndTheTrackerCountsWhatHappened()
        {
            Game game = NewServerGame();
            var modes = new List<GameState.GameMode> { game.gameState.gameMode };
            var winners = new List<Team.Color>();
            var conditions = new List<GameState.WinCondition>();
            int deaths = 0;
            var berries = new Dictionary<Team.Color, int> { [Team.Red] = 0, [Team.Blue] = 0 };
            var queenKills = new Dictionary<Team.Color, int> { [Team.Red] = 0, [Team.Blue] = 0 };
            var dead = new HashSet<uint>();

            // Caps the run at 60*60*20 = 72,000 ticks, which is 20 minutes of game time at 60 Hz,
            // and stops early once the match reaches PostMatch.
            for (int tick = 0; tick < 60 * 60 * 20 && game.gameState.gameMode != GameState.GameMode.PostMatch; tick++)
            {
                // Taken before Tick so that a game's end is counted only on the one tick where
                // winCondition first becomes non-None.
                bool ended = game.gameState.gameMode == GameState.GameMode.Match &&
                    game.gameState.matchState.endGameState.winCondition != GameState.WinCondition.None;
                game.Tick(1f / 60f);
                // Appends only on a change, so modes lists transitions, not ticks.
                if (modes[modes.Count - 1] != game.gameState.gameMode)
                    modes.Add(game.gameState.gameMode);
                if (game.gameState.gameMode != GameState.GameMode.Match)
                    continue;

                // A death counts when died turns true for an id not in dead. The set keeps a body
                // that stays dead over many ticks from being counted twice, and removing the id on
                // respawn lets its next death count.
                foreach (Entity e in game.gameState.entities)
                    if (e.inUse && e.isPlayerEntity && e.died != dead.Contains(e.id))
                    {
                        deaths += e.died ? 1 : 0;
                        if (e.died) dead.Add(e.id); else dead.Remove(e.id);
                    }

                GameState.EndGameState end = game.gameState.matchState.endGameState;
                if (!ended && end.winCondition != GameState.WinCondition.None)
                {
                    // Team berry and queen-kill counts are added at the end of each game, which
                    // gives match-wide sums to compare with the tracker.
                    winners.Add(end.team);
                    conditions.Add(end.winCondition);
                    foreach (Team team in game.gameState.teams)
                    {
                        berries[team.color] += team.berryCount;
                        queenKills[team.color] += team.queenKills;
                    }
                }
            }

            // WaitingForConnections hands over to skin selection, then each game of the match
            // is announced by NextLevel, and the match ends in PostMatch.
            Assert.Equal(GameState.GameMode.PostMatch, game.gameState.gameMode);
            Assert.Equal(GameState.GameMode.WaitingForConnections, modes[0]);
            Assert.Equal(GameState.GameMode.SkinSelection, modes[1]);
            // Repeats the pair NextLevel, Match once per game won and flattens it. For three games
            // that is NextLevel, Match, NextLevel, Match, NextLevel, Match, compared with modes[2]
            // through modes[7].
            Assert.Equal(Enumerable.Repeat(new[] { GameState.GameMode.NextLevel, GameState.GameMode.Match }, winners.Count).SelectMany(m => m),
                modes.Skip(2).Take(2 * winners.Count));

            Tracker tracker = game.statTracker;
            Assert.Equal(winners, tracker.gameWinners);
            Assert.Equal(conditions, tracker.winConditions);
            Team.Color matchWinner = winners[winners.Count - 1];
            // The team that won the last game must have exactly MatchPointsLimit game wins, and
            // the other team must have fewer.
            Assert.Equal(MatchGameMode.MatchPointsLimit, winners.Count(w => w == matchWinner));
            Assert.True(winners.Count(w => w != matchWinner) < MatchGameMode.MatchPointsLimit);

            // Eight bots, each with its counts summed over the games.
            Assert.Equal(8, tracker.playerMatchStats.Count);
            Assert.Equal(deaths, tracker.playerMatchStats.Sum(p => p.deaths));
            // Every death that the snail did not cause was a bot's kill.
            Assert.Equal(deaths, tracker.playerMatchStats.Sum(p => p.kills + p.snailDeaths));
            foreach (Team.Color color in new[] { Team.Red, Team.Blue })
            {
                var team = tracker.playerMatchStats.Where(p => p.team == color).ToList();
                Assert.Equal(4, team.Count);
                Assert.Equal(berries[color], team.Sum(p => p.berries));
                Assert.Equal(queenKills[color], team.Sum(p => p.queenKills));
                // A positive snail stat is required only of a team that won at least one game by
                // the snail.
                if (conditions.Where((c, i) => c == GameState.WinCondition.Snail && winners[i] == color).Any())
                    Assert.True(team.Sum(p => p.snail) > 0f);
            }

            // The stats go out as JSON and read back the same.
            Tracker read = Tracker.Deserialize(tracker.Serialize());
            Assert.Equal(tracker.gameWinners, read.gameWinners);
            // Compared as tuples of the key fields, so the check does not depend on the stats
            // type's equality.
            Assert.Equal(tracker.playerMatchStats.Select(p => (p.playerId, p.kills, p.deaths, p.berries, p.snail)),
                read.playerMatchStats.Select(p => (p.playerId, p.kills, p.deaths, p.berries, p.snail)));
        }

        /// <summary>
        /// In a local match's lobby, a request to remove a local player that has no player (a
        /// repeated request) is ignored.
        /// </summary>
        [Fact]
        public void RemovingALocalPlayerThatIsNotThereIsIgnored()
        {
            Game game = NewServerGame();
            game.SetMatchType(global::GameLogic.MatchType.Local);
            // The mode is set directly, without ticking, so the command arrives while the game is
            // in the lobby.
            game.gameState.gameMode = GameState.GameMode.CustomMatchLobby;
            var command = new global::GameLogic.ServerCommands.CustomMatchLobbyControlRemoveLocalPlayer { inputID = 1 };

            // Packed to its wire form and handled as if actor 1 had sent it.
            game.ProcessServerCommand(command.Pack(), new Actor { actorNr = 1 });

            // No player was created or removed, and processing the command did not throw.
            Assert.Equal(0, game.gameState.playerCount);
        }
    }
}
