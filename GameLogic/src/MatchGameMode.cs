/*
 * Runs the server-side rules of a two-team match. It starts each game, ticks it while unpaused,
 * tracks idle players, and resolves the berry (economy), queen-kill (military) and snail win
 * conditions. Entity interactions write entity and team state here: riding or being eaten by a
 * snail, depositing berries, entering transform gates, and deaths and respawns.
 * GetWinConditionForTeam then reads that team state. Tick runs gameplay only while ShouldRunLogic
 * reports the game unpaused, but it always runs CheckWinConditions, which also drives the reset
 * delay into the next game, a tutorial restart or post-match. Several mutators do nothing when
 * game.isClient is true, so these changes only happen on the server.
 */
using System;
using System.Diagnostics;
using System.Linq;
using GameLogic.Animation;
using GameLogic.Utility;
using InteractionLayer = GameLogic.Entity.InteractionLayer;
using EntityType = GameLogic.Entity.EntityType;
using GameLogic.Stats;

namespace GameLogic
{
    /// <summary>
    /// Holds no per-game state apart from the static ClientLoadedTimeoutInterval; every method
    /// works on the Game passed in, through its gameState, statTracker and team objects.
    /// </summary>
    public static class MatchGameMode
    {
        /// <summary>
        /// Number of game wins a team needs to end the match; CheckWinConditions compares a team's
        /// matchPoints with it by equality right after each increment.
        /// </summary>
        public static int MatchPointsLimit { get { return Game.gameConfiguration.gameParams.gamesInMatch; } }
        /// <summary>
        /// Queen kills a team must score to win militarily; QueenKilled counts kills on the scoring
        /// team. Example: with 3, the third kill of one team's queen gives the other team the win.
        /// </summary>
        public static int MaxQueenLives { get { return Game.gameConfiguration.gameParams.maxQueenLives; } }

        public static float BerryDepositTime
        {
            get
            {
                // The deposit duration comes from the runner's deposit animation, so the server's
                // interaction deadline matches the length of that animation.
                return RunnerAnimator.configMap[Game.animationStates.deposit].duration;
            }
        }

        public static float BerryExitTime
        {
            get
            {
                // Same as BerryDepositTime, but for the runner's exitBerry animation, used when
                // the runner leaves a deposit.
                return RunnerAnimator.configMap[Game.animationStates.exitBerry].duration;
            }
        }

        /// <summary>
        /// Seconds passed as the timeout when Start marks players unready; this is a mutable
        /// static, so changing it affects every later game.
        /// </summary>
        public static float ClientLoadedTimeoutInterval = 30.0f;

        /// <summary>
        /// Starts each game paused; ShouldRunLogic unpauses it once PlayerReadyUtility reports all
        /// players ready. Team counters are cleared before the match state is reset and given a new
        /// ID, and idle timers are reset before spawning, so idle time is measured from this start.
        /// </summary>
        public static void Start(Game game)
        {
            game.gameState.paused = true;
            // Clears readiness for every player, with ClientLoadedTimeoutInterval as the timeout;
            // until AllPlayersReady passes, Tick skips all gameplay steps.
            PlayerReadyUtility.UnreadyAllPlayersWithTimeout(game, ClientLoadedTimeoutInterval);

            Team redTeam = game.gameState.redTeam;
            Team blueTeam = game.gameState.blueTeam;

            InitializeTeam(game, redTeam);
            InitializeTeam(game, blueTeam);

            // Cleared so CheckNearWinConditions can send its NearWinCondition command again this
            // game; it sends it at most once per game.
            game.gameState.nearWinCondition = false;
            game.ResetMatchState();
            game.gameState.matchState.GenerateID();
            ResetPlayerIdleTimers(game);

            // Players without an entity get one now, before AI players are spawned and pings are
            // recorded.
            SpawnPlayers(game);
            game.SpawnAIPlayers();
            game.statTracker.UpdatePlayerPings(game);

            Game.splunkLogger.Info(LogEvent.Type.GameStart, game);
        }

        /// <summary>
        /// Handles one input command on the server. If the sender has no entity yet, the command
        /// may spawn one; otherwise it only refreshes the idle timer in matchmaker matches. Because
        /// the isClient test comes first, ShouldRunLogic, which can unpause the game, is only
        /// evaluated on the server.
        /// </summary>
        public static void ProcessInputCommand(Game game, Actor actor, ServerCommands.InputCommand command)
        {
            if (!game.isClient && ShouldRunLogic(game))
            {
                var player = game.gameState.GetPlayer(actor.actorNr, command.inputID);

                if (game.gameState.GetEntityByActorNr(actor.actorNr, command.inputID) == null) // sync player to their corresponding entity
                {
                    // Spectators never spawn. A player who is not ready still spawns when the
                    // command has action set, so a press of the action input joins the game.
                    if (!player.isSpectator && (player.ready || command.action))
                    {
                        // When the switchDemo game parameter is on, this spawn is not treated as a
                        // first spawn.
                        var firstSpawn = !Game.gameConfiguration.gameParams.switchDemo;
                        game.SpawnPlayer(actor.actorNr, command.inputID, firstSpawn);
                    }
                }
                else
                {
                    // Idle tracking only applies to matchmaker matches, which is also the only
                    // case where GetIdleTimeoutInterval returns a nonzero timeout.
                    if (game.IsMatchmakerMatch())
                    {
                        UpdatePlayerIdleTimer(game, actor, player, command);
                    }
                }
            }
        }

        /// <summary>
        /// Runs from Start. Each human player who is not a spectator gets the current server time
        /// as a fresh idle baseline, has the per-game activity flag cleared, and is marked present.
        /// KickPlayersIdleThroughoutGame later uses these flags to find players who never gave
        /// input.
        /// </summary>
        private static void ResetPlayerIdleTimers(Game game)
        {
            for (int i = 0; i < game.gameState.playerCount; i++)
            {
                var player = game.gameState.players[i];
                if (!player.isSpectator && !player.aiControlled)
                {
                    player.lastActiveInputCommandServerTime = game.gameState.serverTime;
                    player.activeInputCommandThisGame = false;
                    player.presentAtStartOfGame = true;
                }
            }
        }

        private static void UpdatePlayerIdleTimer(Game game, Actor actor, Player player, ServerCommands.InputCommand command)
        {
            if (!player.isSpectator && !player.aiControlled)
            {
                // A command counts as activity when any bit in mask is set. A timestamp still at 0
                // is also refreshed, so the first command gives a baseline even with an empty mask
                // and sets activeInputCommandThisGame. An empty mask with a nonzero timestamp
                // leaves the timer running.
                if ((command.mask != 0) || player.lastActiveInputCommandServerTime == 0.0f)
                {
                    player.lastActiveInputCommandServerTime = game.gameState.serverTime;
                    player.activeInputCommandThisGame = true;
                }
            }
        }

        /// <summary>
        /// Disconnects human players on game teams whose last active input is at least idleTimeout
        /// seconds old. Example: a timeout of 60, last input at 100 and server time 160 give 100 +
        /// 60 &lt;= 160, so the player is disconnected. A timestamp of 0 never triggers a
        /// disconnect here.
        /// </summary>
        private static void CheckIdlePlayers(Game game)
        {
            float idleTimeout = GetIdleTimeoutInterval(game);
            // A timeout of 0 means idle kicking is off, which is the case for every match that is
            // not a matchmaker match.
            if (idleTimeout != 0.0f)
            {
                for (int i = 0; i < game.gameState.playerCount; i++)
                {
                    var player = game.gameState.players[i];
                    if (player.team.IsGameTeam() && !player.aiControlled)
                    {
                        if ((player.lastActiveInputCommandServerTime > 0.0f) 
                            && (player.lastActiveInputCommandServerTime + idleTimeout <= game.gameState.serverTime))
                        {
                            // These players are disconnected so that the server will reflect that they are not participating
                            // in the game anymore. The clients will respond to the server by showing that the player has disconnected.
                            // We don't want "disconnected" to show up at the game results screen for a player who was abandoned by their partner.
                            // So mark the player as having disconnected due to an event we initiated on the server.
                            game.logger.Debug("Disconnecting inactive player " + player.nickname);
                            game.platform.DisconnectActorWithError(player.actorNr, NetLib.NetChannelError.Timeout);
                            // Setting the timestamp to now restarts the timeout window, so the
                            // same player does not meet the condition again on the following
                            // ticks.
                            player.lastActiveInputCommandServerTime = game.gameState.serverTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a game's reset delay ends outside the tutorial. In matchmaker matches that are
        /// not custom, it disconnects game-team players who were present at Start but sent no
        /// active command during the whole game. This applies even if their idle timer never ran
        /// out.
        /// </summary>
        private static void KickPlayersIdleThroughoutGame(Game game)
        {
            if (game.IsMatchmakerMatch() && !game.IsCustomMatch())
            {
                for (int i = 0; i < game.gameState.playerCount; i++)
                {
                    var player = game.gameState.players[i];
                    if (player.team.IsGameTeam() && player.presentAtStartOfGame && !player.activeInputCommandThisGame)
                    {
                        // These players are disconnected so that the server will reflect that they are not participating
                        // in the game anymore. The clients will respond to the server by showing that the player has disconnected.
                        // We don't want "disconnected" to show up at the game results screen for a player who was abandoned by their partner.
                        // So mark the player as having disconnected due to an event we initiated on the server.
                        game.logger.Debug("Disconnecting inactive player(no input commands this game): " + player.nickname);
                        game.platform.DisconnectActorWithError(player.actorNr, NetLib.NetChannelError.Timeout);
                        // As in CheckIdlePlayers, the timestamp is moved to now so the idle
                        // timeout does not fire for this player right after the disconnect.
                        player.lastActiveInputCommandServerTime = game.gameState.serverTime;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the idle timeout in seconds: the custom-match value for custom matchmaker matches,
        /// the normal value for other matchmaker matches, and 0 for everything else.
        /// CheckIdlePlayers treats 0 as disabled.
        /// </summary>
        private static float GetIdleTimeoutInterval(Game game)
        {
            float rv = 0.0f;
            if (game.IsMatchmakerMatch())
            {
                if (game.IsCustomMatch())
                {
                    rv = Game.gameConfiguration.gameParams.kickAfterIdleSecondsCustomMatch;
                }
                else
                { 
                    rv = Game.gameConfiguration.gameParams.kickAfterIdleSeconds;
                }
            }
            return rv;
        }

        /// <summary>
        /// Per-frame step. While unpaused it runs, in order: the idle check, the AI top-up, the
        /// near-win check, the start countdown and entity thinking, so entities think after any
        /// start gates have been removed this tick. Win checking runs on every tick, even while
        /// paused, because it also advances the end-of-game reset delay.
        /// </summary>
        public static void Tick(Game game, float dT)
        {
            if (ShouldRunLogic(game))
            {
                CheckIdlePlayers(game);

                // In unranked matches AddAIPlayers may add AI players; a positive return makes
                // SpawnPlayers give them entities right away.
                if (game.IsUnrankedMatch() && (game.AddAIPlayers() > 0))
                {
                    SpawnPlayers(game);
                }

                CheckNearWinConditions(game);
                CheckToStartGame(game);

                game.ThinkEntities(dT);
            }

            CheckWinConditions(game, dT);

            // Once the stat tracker's current game has a win condition, end-of-game snapshots are
            // checked with the game mode and that condition, and the tracker's EndGame runs.
            if (game.statTracker.currentGame.winCondition != GameState.WinCondition.None)
            {
                var matchMode = game.gameState.gameMode == GameState.GameMode.Match;
                EndGameSnapshotChecker.Check(game, matchMode, game.statTracker.currentGame.winCondition);
                game.statTracker.EndGame(game);
            }
        }

        /// <summary>
        /// Sends a single NearWinCondition client command when the game is close to ending. Berry
        /// or snail closeness only counts when both teams have berry deposits and a static snail
        /// gate exists. Queen-kill closeness only counts when both teams have queen spawn
        /// locations.
        /// </summary>
        private static void CheckNearWinConditions(Game game)
        {
            if (game.gameState.nearWinCondition)
            {
                return;
            }

            bool checkEconomic = false;
            bool checkMilitary = false;

            Team blueTeam = game.gameState.blueTeam;
            Team redTeam = game.gameState.redTeam;

            // Each flag needs both teams to have at least one berry deposit (or, in the next line,
            // one queen spawn location), so a map without that win type never triggers it.
            bool anyTeamCanWinBerry = blueTeam.berryDepositIDs.Count > 0 && redTeam.berryDepositIDs.Count > 0;
            bool anyTeamCanWinMilitia = blueTeam.queenSpawnLocations.Count > 0 && redTeam.queenSpawnLocations.Count > 0;

            // Economy win criteria
            int redBerriesToWin = redTeam.berryDepositIDs.Count - redTeam.berryCount;
            // Example: 12 deposits with 10 filled leaves 2 berries to win, which meets the
            // threshold of 2 or fewer.
            int blueBerriesToWin = blueTeam.berryDepositIDs.Count - blueTeam.berryCount;

            if (redBerriesToWin <= 2 || blueBerriesToWin <= 2)
            {
                checkEconomic = true;
            }

            // Military win criteria            
            int redQueenLives = MaxQueenLives - redTeam.queenKills;
            // queenKills counts kills a team has scored (see QueenKilled), so each value is how
            // many more queen kills that team needs; exactly 1 triggers the military check.
            int blueQueenLives = MaxQueenLives - blueTeam.queenKills;
            if (redQueenLives == 1 || blueQueenLives == 1)
            {
                checkMilitary = true;
            }


            // Snail win criteria
            bool anyTeamCanWinSnail = false;

            bool distanceMatch = false;
            // Only static entity slots are scanned. Any snail gate makes the snail win type
            // available, and the gate's first Snail reference within 6 units of the gate counts as
            // near.
            for (int i = 0; i < game.gameState.staticEntityCount; i++)
            {
                Entity e = game.gameState.entities[i];
                if (e.isSnailGate)
                {
                    anyTeamCanWinSnail = true;
                    Entity snailGate = e;
                    Entity snailRef = game.gameState.GetEntityReferenceOfType(snailGate, EntityType.Snail, 0);
                    Math.Vector2 distance = snailGate.pos - snailRef.pos;
                    // Example: a gate at (10, 0) and its snail at (5, 0) are 5 units apart, which
                    // is under 6, so the scan stops with distanceMatch set.
                    if (distance.magnitude < 6)
                    {
                        distanceMatch = true;
                        break;
                    }
                }
            }

            bool triggerNearWin = false;
            // Economic closeness and snail distance share one branch, which also requires both a
            // snail gate and berry deposits on both teams. Military closeness is checked on its
            // own.
            if (anyTeamCanWinSnail && anyTeamCanWinBerry && (checkEconomic || distanceMatch))
            {
                triggerNearWin = true;
            }
            else if (anyTeamCanWinMilitia && checkMilitary)
            {
                triggerNearWin = true;
            }


            // Send NearWinCondition ClientCommand
            if (triggerNearWin)
            {
                // With the flag set, the early return at the top skips all later checks until
                // Start clears it for the next game.
                game.gameState.nearWinCondition = true;
                var clientCommand = new ClientCommands.ClientCommand(-1, ClientCommands.ClientCommand.Type.NearWinCondition, null);
                game.gameState.AddClientCommand(clientCommand);
            }
        }

        /// <summary>
        /// Custom matches make sure each team has a queen, giving one to a player when
        /// none is assigned.
        /// </summary>
        private static void InitializeTeam(Game game, Team team)
        {
            // Clears the per-game counters that GetWinConditionForTeam and CheckNearWinConditions
            // read, so each game starts with no berries, queen kills or snail win. matchPoints is
            // not touched here, so the match score carries across games.
            team.berryCount = 0;
            team.queenKills = 0;
            team.lastBerryDepositEntityId = 0;
            team.snailWin = false;
            team.lastAlertTime = 0.0;

            MatchType matchType = game.gameState.matchType;
            if (matchType == MatchType.Custom)
            {
                if (game.gameState.QueenCountOnTeam(team.color) == 0)
                {
                    game.AssignQueenOnTeam(team.color);
                }
            }
        }

        /// <summary>
        /// Has a side effect: while no win condition is recorded, it unpauses the game once every
        /// player is ready. It never sets paused itself, so after a win it only reports the current
        /// paused flag.
        /// </summary>
        private static bool ShouldRunLogic(Game game)
        {
            if (game.gameState.matchState.endGameState.winCondition == GameState.WinCondition.None)
            {
                if (PlayerReadyUtility.AllPlayersReady(game))
                {
                    game.gameState.paused = false;
                }
            }
            return !game.gameState.paused;
        }

        /// <summary>
        /// Runs the pre-game countdown; a serverTimeToStartGame above 0 means a countdown is
        /// active. At the deadline, start gates are removed, the start time is recorded and both
        /// fields are set to 0, so this happens once. Before the deadline the countdown is whole
        /// seconds rounded up: deadline 10.0 and time 7.2 give ceil(2.8) = 3.
        /// </summary>
        private static void CheckToStartGame(Game game)
        {
            if (game.gameState.serverTimeToStartGame > 0.0f && game.gameState.serverTimeToStartGame <= game.gameState.serverTime)
            {
                InitiateNonPlayerEntities(game);
                game.statTracker.SetGameStartTime(game.gameState.serverTime);
                game.gameState.serverTimeToStartGame = 0.0f;
                game.gameState.startGameCountdown = 0;
            }
            else if (game.gameState.serverTimeToStartGame > 0.0f)
            {
                game.gameState.startGameCountdown = (int)System.Math.Ceiling(game.gameState.serverTimeToStartGame - game.gameState.serverTime);
            }
        }

        /// <summary>
        /// Gives an entity to each non-spectating player that lacks one. AI-controlled players
        /// spawn through SpawnAIPlayer only when AI is enabled in the configuration; otherwise they
        /// take the same spawn call as humans.
        /// </summary>
        private static void SpawnPlayers(Game game)
        {

            for (int i = 0; i < game.gameState.playerCount; i++)
            {
                var player = game.gameState.players[i];
                var entity = game.gameState.GetEntityByActorNr(player.actorNr, player.inputID);
                bool isSpectator = player.isSpectator;
                if (!isSpectator && entity == null)
                {
                    if (Game.gameConfiguration.ai.enabled && player.aiControlled)
                    {
                        game.SpawnAIPlayer(player);
                    }
                    else
                    {
                        game.SpawnPlayer(player.actorNr, player.inputID, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the start countdown ends. It removes every StartGate entity found in the
        /// first 500 entity slots and leaves all other entities as they are.
        /// </summary>
        internal static void InitiateNonPlayerEntities(Game game)
        {
            for (int i = 0; i < 500; i++)
            {
                Entity startGate = game.gameState.entities[i];
                if (startGate.entityType == Entity.EntityType.StartGate)
                {
                    game.RemoveEntity(startGate);
                }
            }
        }

        /// <summary>
        /// Mounts a runner on a snail. The snail takes the rider's team and speed boost, and the
        /// rider gets a reference to the snail, which DisengageSnail and EndEntityInteractions use
        /// to find it again.
        /// </summary>
        internal static void RideSnail(Game game, Entity runner, Entity snail)
        {
            snail.teamColor = runner.teamColor;
            snail.hasSpeedBoost = runner.hasSpeedBoost;

            runner.isRidingSnail = true;
            runner.AddEntityReferenceId(snail.id);

            Entity snailHead = game.gameState.GetEntityReferenceOfType(snail, EntityType.SnailHead, 0);

            // Blue riders and snails face left and all other teams face right. The head's x offset
            // is negated for blue, so the head sits on the side the snail faces and gets that
            // team's head layer.
            if (runner.teamColor == Team.Blue)
            {
                runner.facingRight = false;
                snail.facingRight = false;
                snailHead.interactionLayer = InteractionLayer.BlueSnailHead;
                Simulation.ChangeLocalPosition(game, snail, snailHead, new Math.Vector2(-Game.gameConfiguration.snail.headOffset.x, Game.gameConfiguration.snail.headOffset.y), false);
            }
            else
            {
                runner.facingRight = true;
                snail.facingRight = true;
                snailHead.interactionLayer = InteractionLayer.GoldSnailHead;
                Simulation.ChangeLocalPosition(game, snail, snailHead, new Math.Vector2(Game.gameConfiguration.snail.headOffset.x, Game.gameConfiguration.snail.headOffset.y), false);
            }

            PlayerGameStats playerGameStats = game.statTracker.GetCurrentGamePlayerStats(runner.actorNr, runner.inputID);
            // The snail's position at mount time is stored in this player's current-game stats.
            // Stats may be missing for this runner, so they are null-checked.
            if (playerGameStats != null)
            {
                playerGameStats.startingSnailPos = snail.pos;
            }

            // After the runner is placed for riding, the snail's horizontal velocity is zeroed and
            // the rider loses invincibility, so a rider can be hit from the moment they mount.
            RunnerBrain.MoveRunnerForSnail(game, runner, snail);
            snail.dP.x = 0;
            runner.DisableInvinciblity();

            runner.interactionLayer = InteractionLayer.SnailRider;
        }

        /// <summary>
        /// Starts the snail eating a runner. The runner stops, drops any berry and is moved onto
        /// the snail, and the two are linked by references both ways. The precondition, asserted
        /// first, is that the snail is not already eating. CheckToFinishSnailEating kills the
        /// runner once the deadline set here passes.
        /// </summary>
        internal static void BlockSnail(Game game, Entity runner, Entity snail, Entity snailHead)
        {
            Game.staticPlatform.Assert(!snail.isSnailEating, "Snail is already eating.  Cannot eat another yet");

            runner.dP = Math.Vector2.zero;
            runner.ddP = Math.Vector2.zero;

            if (runner.isHoldingBerry)
            {
                RunnerBrain.DropBerry(game, runner);
            }

            float eatingTime;
            // A boosted snail uses the eatSpeed animation length and others use eat, so the
            // deadline always equals the animation clients see.
            if (snail.hasSpeedBoost)
            {
                eatingTime = SnailAnimator.configMap[Game.animationStates.eatSpeed].duration;
            }
            else
            {
                eatingTime = SnailAnimator.configMap[Game.animationStates.eat].duration;
            }
            // Example: an eat duration of 3.0 at server time 50.0 sets the deadline to 53.0.
            snail.serverTimeForSnailToFinishEating = game.gameState.serverTime + eatingTime;

            runner.facingRight = snail.facingRight;
            Simulation.ChangeEntityPosition(game, runner, snail.pos, true);
            runner.DisableInvinciblity();
            runner.isBeingEatenBySnail = true;

            // With no interaction layer, the runner takes part in no interactions while being
            // eaten.
            runner.interactionLayer = InteractionLayer.None;

            snail.AddEntityReferenceId(runner.id);
            runner.AddEntityReferenceId(snail.id);
        }

        /// <summary>
        /// Ends a snail's eating. A surviving runner is placed just past the snail head on the side
        /// the snail faces and is grounded. Whenever a runner is given, its eaten flag and both
        /// references are cleared. A null runner only resets the snail's deadline to 0.
        /// </summary>
        internal static void UnblockSnail(Game game, Entity runner, Entity snail, bool runnerLives)
        {
            if (runner != null)
            {
                if (runnerLives)
                {
                    float snailHeadDistance = 0.0f;
                    float extraOffset = 0.01f;
                    Entity snailHead = game.gameState.GetEntityReferenceOfType(snail, EntityType.SnailHead, 0);
                    if (snail.facingRight)
                    {
                        // Example: facing right, a head collider max x of 20 and a runner width of
                        // 1 give 20 + 0.5 + 0.01 = 20.51, so the runner's edge lands just clear of
                        // the head.
                        snailHeadDistance = snailHead.colliderRect.max.x + runner.dim.x * 0.5f + extraOffset;
                    }
                    else
                    {
                        snailHeadDistance = snailHead.colliderRect.min.x - runner.dim.x * 0.5f - extraOffset;
                    }
                    // The runner gets its player layer back before it is moved, ending the None
                    // layer that BlockSnail set.
                    runner.AssignPlayerInteractionLayer();
                    Simulation.ChangeEntityPosition(game, runner, new Math.Vector2(snailHeadDistance, snailHead.pos.y), true);
                    Simulation.GroundEntity(game, runner, runner.colliderCenter, -1);
                }

                runner.isBeingEatenBySnail = false;
                snail.RemoveEntityReferenceId(runner.id);
                runner.RemoveEntityReferenceId(snail.id);
            }

            snail.serverTimeForSnailToFinishEating = 0.0f;
        }

        public static void CheckToFinishSnailEating(Game game, Entity snail)
        {
            // Polled for a snail. Once the server time reaches the eating deadline, it searches
            // the snail's references for the runner being eaten, removing references to entities
            // that no longer exist along the way.
            if (snail.isSnailEating && (game.gameState.serverTime >= snail.serverTimeForSnailToFinishEating))
            {
                Entity runner = null;
                for (int i = 0; i < snail.entityReferenceCount; i++)
                {
                    uint id = snail.entityReferenceIds[i];
                    Entity entity = game.gameState.GetEntityByEntityID(id);
                    if (entity == null)
                    {
                        snail.RemoveEntityReferenceId(id);
                    }
                    else if (entity.isRunner && entity.isBeingEatenBySnail)
                    {
                        runner = entity;
                        break;
                    }
                }

                if (runner != null)
                {
                    // The snail is the killer. For a player runner, KillEntity reaches
                    // EndEntityInteractions through KillPlayer and RunnerKilled, which also calls
                    // UnblockSnail because isBeingEatenBySnail is still set; the call below then
                    // unlinks again without moving the dead runner.
                    KillEntity(game, runner, snail, snail.pos, false);
                    UnblockSnail(game, runner, snail, false);
                }
            }
        }

        /// <summary>
        /// True while a match is underway; CheckWinConditions clears it when a team reaches
        /// MatchPointsLimit, and ResetForNewMatch clears it as well.
        /// </summary>
        internal static bool MatchInProgress(Game game)
        {
            return game.gameState.inMatch;
        }


        /// <summary>
        /// Only runners with empty hands can pick up a berry.
        /// </summary>
        internal static bool CanPickUpBerry(Entity entity)
        {
            return ((entity.isRunner ) && (entity.isHoldingBerry == false));
        }

        internal static void PickUpLooseBerry(Game game, Entity runner, Entity berry)
        {
            // The loose berry entity is removed, and from then on the berry exists only as
            // isHoldingBerry. EndEntityInteractions creates a new berry entity from that flag if
            // the runner dies or is removed.
            runner.isHoldingBerry = true;
            runner.AssignPlayerInteractionLayer();
            game.RemoveEntity(berry.id);
        }

        /// <summary>
        /// Starts a timed deposit or exit at a berry deposit, on the server only. The deposit is
        /// marked activating and loses its interaction layer until EndBerryDepositInteraction runs.
        /// The runner stops, stops colliding and is moved onto the deposit. A null runner is
        /// allowed; StartBerryThrowIn uses it for thrown berries.
        /// </summary>
        internal static void StartBerryDepositInteraction(Game game, Entity runner, Entity berryDeposit,
            Entity.BerryDepositInteractionType interactionType)
        {
            if (!game.isClient)
            {
                // For an exit, the runner's team picks the deposit to leave from through
                // GetExitBerryDepsoit, and the rest of this call works on that deposit instead of
                // the one passed in.
                if (interactionType == Entity.BerryDepositInteractionType.Exit)
                {
                    berryDeposit =
                        game.gameState.teams[runner.teamColor.Index()].GetExitBerryDepsoit(game, berryDeposit);
                }

                // Interaction types other than Deposit and Exit get a duration of 0. Example: a
                // deposit at server time 40 with a 1.5 s deposit animation gets an end time of
                // 41.5.
                float interactionTime = 0.0f;
                switch (interactionType)
                {
                    case Entity.BerryDepositInteractionType.Deposit:
                        interactionTime = BerryDepositTime;
                        break;
                    case Entity.BerryDepositInteractionType.Exit:
                        interactionTime = BerryExitTime;
                        break;
                }

                berryDeposit.isActivating = true;
                berryDeposit.serverTimeToEndBerryDepositInteraction = game.gameState.serverTime + interactionTime;
                // 0 means no interacting entity; EndBerryDepositInteraction only looks up a runner
                // when this value is nonzero.
                berryDeposit.interactingEntityId = runner != null ? runner.id : 0;
                berryDeposit.berryDepositInteractionType = interactionType;

                berryDeposit.interactionLayer = InteractionLayer.None;

                if (runner != null)
                {
                    runner.berryDepositInteractionType = interactionType;
                    runner.interactingEntityId = berryDeposit.id;
                    runner.dP = new Math.Vector2(0, 0);
                    runner.collides = false;

                    if (interactionType == Entity.BerryDepositInteractionType.Deposit ||
                        interactionType == Entity.BerryDepositInteractionType.Exit)
                    {
                        // The berry leaves the runner's hands when the deposit starts, so a runner
                        // killed mid-deposit drops no berry. Red runners face left and all others
                        // face right.
                        runner.isHoldingBerry = false;
                        if (runner.teamColor == Team.Red)
                        {
                            runner.facingRight = false;
                        }
                        else
                        {
                            runner.facingRight = true;
                        }
                    }

                    // A depositing runner loses its interaction layer and sits above the deposit
                    // by the configured offset. An exiting runner is placed on the deposit itself
                    // with its layer unchanged.
                    if (interactionType == Entity.BerryDepositInteractionType.Deposit)
                    {
                        runner.interactionLayer = InteractionLayer.None;
                        Simulation.ChangeEntityPosition(game, runner,
                            new Math.Vector2(berryDeposit.pos.x,
                                berryDeposit.pos.y + Game.gameConfiguration.animationParams.runner.berryDepositOffset),
                            true);
                    }
                    else
                    {
                        Simulation.ChangeEntityPosition(game, runner, berryDeposit.pos, true);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a deposit with a thrown berry at once. The berry's single reference is credited as
        /// the depositor, but only if it is on the deposit's team. The berry is then removed, and a
        /// deposit without a runner is started and immediately ended, so the team's berry count
        /// rises with no exit step.
        /// </summary>
        internal static void StartBerryThrowIn(Game game, Entity berry, Entity berryDeposit)
        {
            // Only a berry with exactly one reference credits anyone; with none or several, no
            // deposit stat is added.
            if (berry.entityReferenceCount == 1)
            {
                Entity runner = game.gameState.GetEntityByEntityID(berry.entityReferenceIds[0]);
                if (runner != null && runner.teamColor == berryDeposit.teamColor)
                {
                    game.statTracker.IncrementBerryDepositCount(runner.actorNr, runner.inputID, true);
                }
            }

            game.RemoveEntity(berry.id);
            StartBerryDepositInteraction(game, null, berryDeposit, Entity.BerryDepositInteractionType.Deposit);
            EndBerryDepositInteraction(game, berryDeposit);
        }

        /// <summary>
        /// Completes or cancels a deposit's current interaction, whose type must be Deposit or Exit
        /// (both other values are asserted against). A completed Deposit occupies the deposit, adds
        /// to the team's berry count and chains straight into an Exit. A completed Exit releases
        /// the runner and reopens the deposit. Cancel, used by EndEntityInteractions, skips scoring
        /// and reopens the deposit.
        /// </summary>
        internal static void EndBerryDepositInteraction(Game game, Entity berryDeposit, bool cancel = false)
        {
            if (!game.isClient)
            {
                game.platform.Assert(berryDeposit.berryDepositInteractionType != Entity.BerryDepositInteractionType.None,
                    "berrydepositinteractionType == berryInteractionType.None");
                game.platform.Assert(
                    berryDeposit.berryDepositInteractionType != Entity.BerryDepositInteractionType.End,
                    "berrydepositinteractionType == berryInteractionType.End");

                // The team is chosen by the deposit's colour, not the runner's.
                Team team = game.gameState.teams[berryDeposit.teamColor.Index()];
                Entity runner = null;

                if (berryDeposit.interactingEntityId != 0)
                {
                    runner = game.gameState.GetEntityByEntityID(berryDeposit.interactingEntityId);
                }

                if ((cancel == false) &&
                    berryDeposit.berryDepositInteractionType == Entity.BerryDepositInteractionType.Deposit)
                {
                    berryDeposit.isOccupied = true;
                    // GetWinConditionForTeam compares berryCount with the number of deposits, so
                    // this increment can end the game on the next CheckWinConditions.
                    team.berryCount++;
                    team.lastBerryDepositEntityId = berryDeposit.id;
                }

                // The deposit's fields are cleared before any Exit starts, because
                // StartBerryDepositInteraction below writes new values into these same fields;
                // clearing them afterwards would wipe the exit.
                berryDeposit.isActivating = false;
                berryDeposit.interactingEntityId = 0;
                berryDeposit.serverTimeToEndBerryDepositInteraction = 0.0f;
                berryDeposit.berryDepositInteractionType = Entity.BerryDepositInteractionType.None;

                if (cancel)
                {
                    // Red deposits return to the GoldBerryDeposit layer and all others to
                    // BlueBerryDeposit, making the deposit interactable again.
                    berryDeposit.interactionLayer = berryDeposit.teamColor == Team.Red
                        ? InteractionLayer.GoldBerryDeposit
                        : InteractionLayer.BlueBerryDeposit;
                }
                else
                {
                    if (runner != null)
                    {
                        // The runner's own type is read and cleared before the chained Exit sets
                        // it again.
                        var interactionType = runner.berryDepositInteractionType;
                        runner.berryDepositInteractionType = Entity.BerryDepositInteractionType.None;

                        if (interactionType == Entity.BerryDepositInteractionType.Deposit)
                        {
                            StartBerryDepositInteraction(game, runner, berryDeposit, Entity.BerryDepositInteractionType.Exit);
                            game.statTracker.IncrementBerryDepositCount(runner.actorNr, runner.inputID, false);
                        }
                        else
                        {
                            runner.collides = true;
                            // Example: after the exit animation the runner collides again, is
                            // invincible for invincibilityAfterBerryDepositTime, is placed near
                            // the deposit, and gets exitBerryImpulse, with x negated for red so it
                            // leaves to the left.
                            runner.MakeInvincibleFor(game, Game.gameConfiguration.gameParams.invincibilityAfterBerryDepositTime);
                            Simulation.SafePlaceEntity(game, runner, berryDeposit.pos);

                            if (interactionType == Entity.BerryDepositInteractionType.Exit)
                            {
                                berryDeposit.interactionLayer = berryDeposit.teamColor == Team.Red
                                    ? InteractionLayer.GoldBerryDeposit
                                    : InteractionLayer.BlueBerryDeposit;

                                Math.Vector2 impulse = Game.gameConfiguration.runner.exitBerryImpulse;
                                if (runner.teamColor == Team.Red)
                                {
                                    impulse = new Math.Vector2(-impulse.x, impulse.y);
                                }

                                runner.dP = impulse;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On the server, flags the team's snail win. The first player entity found riding a snail
        /// is recorded as winner along with this snail. Win conditions are then checked at once
        /// with dT 0, rather than on the next Tick.
        /// </summary>
        internal static void ScoreSnailWin(Game game, Team.Color teamColor, Entity snail)
        {
            if (!game.isClient)
            {
                Team team = game.gameState.teams[teamColor.Index()];
                team.snailWin = true;
                for (int i = 0; i < game.gameState.playerCount; i++)
                {
                    var player = game.gameState.players[i];
                    if (player != null)
                    {
                        var entity = game.gameState.GetEntityByActorNr(player.actorNr, player.inputID);
                        if (entity != null && entity.isRidingSnail)
                        {
                            game.gameState.matchState.endGameState.winningEntityId = entity.id;
                            game.gameState.matchState.endGameState.snailId = snail.id;
                            break;
                        }
                    }
                }

                CheckWinConditions(game, 0);
            }
        }

        internal static void RemoveBerryFromStack(Game game, Entity berryStack) 
        {
            if (!game.isClient)
            {
                // Takes one berry from a stack; when the count reaches 0, the stack loses its
                // interaction layer.
                berryStack.berryCount--;
                if (berryStack.berryCount == 0)
                {
                    berryStack.interactionLayer = InteractionLayer.None;
                }
            }
        }

        /// <summary>
        /// Undoes every interaction an entity is part of when it dies or is removed. It drops a
        /// held berry as a new loose berry, releases a snail being ridden, ends being eaten, leaves
        /// a transform gate and cancels a berry deposit interaction. Each check is independent, so
        /// an entity in several of these states has all of them undone.
        /// </summary>
        internal static void EndEntityInteractions(Game game, Entity entity)
        {
            if (entity.isHoldingBerry)
            {
                var berry = game.AddBerryEntity();
                Simulation.ChangeEntityPosition(game, berry, entity.pos, true);
                // The new berry inherits the carrier's position, velocity and acceleration, so it
                // keeps moving the way the carrier was moving.
                berry.dP = entity.dP;
                berry.ddP = entity.ddP;
            }

            if (entity.isRidingSnail)
            {
                Entity snail = game.gameState.GetEntityReferenceOfType(entity, EntityType.Snail, 0);
                // If the rider's snail is eating, the eaten runner is released alive beside the
                // snail head before the rider dismounts.
                if (snail.isSnailEating) {
                    Entity target = game.gameState.GetEntityReferenceOfType(snail, EntityType.Runner, 0);
                    UnblockSnail(game, target, snail, true);
                }
                DisengageSnail(game, entity);
            }

            if (entity.isBeingEatenBySnail)
            {
                Entity snail = game.gameState.GetEntityReferenceOfType(entity, EntityType.Snail, 0);
                UnblockSnail(game, entity, snail, false);
            }

            if (entity.gateEnteredId != 0)
            {
                var gate = game.gameState.GetEntityByEntityID(entity.gateEnteredId);
                // forceDeactivation is true, so the gate is freed even when it is occupied during
                // a transformation.
                DeactivateGate(game, entity, gate, true);
            }

            if (entity.berryDepositInteractionType != Entity.BerryDepositInteractionType.None)
            {
                var berryDeposit = game.gameState.GetEntityByEntityID(entity.interactingEntityId);
                // Cancel is passed, so no berry is scored and the deposit reopens without starting
                // an exit.
                EndBerryDepositInteraction(game, berryDeposit, true);
            }
        }

        /// <summary>
        /// Frees a transform gate and the entity that entered it. Without forceDeactivation an
        /// occupied gate is left alone. TransformEntity marks the gate occupied, so during a
        /// transformation only the forced calls from FinishTransformation and EndEntityInteractions
        /// clear it.
        /// </summary>
        internal static void DeactivateGate(Game game, Entity entity, Entity gate, bool forceDeactivation = false)
        {
            if (!gate.isOccupied || forceDeactivation)
            {
                gate.isActivating = false;
                gate.isOccupied = false;
                // Ownership goes back to the server actor with a null input ID, and the boost and
                // shield copied from the entity are dropped.
                gate.actorNr = Game.ServerActorNr;
                gate.inputID = Entity.NullEntityID;
                gate.isPlayerControlled = false;
                gate.hasSpeedBoost = false;
                gate.hasShield = false;

                var transformGate = game.gameState.GetGateByEntityID(gate.id);
                // Unlocks upgrade selection on the gate's TransformGate record.
                transformGate.selectionLocked = false;



                entity.gateEnteredId = 0;
                entity.serverTimeToTransform = 0.0f;
                entity.isActivating = false;
                entity.isOccupied = false;
            }
        }

        /// <summary>
        /// Looks up the gate from the entity's gateEnteredId and deactivates it without forcing, so
        /// a gate that is mid-transformation stays occupied.
        /// </summary>
        internal static void DeactivateGate(Game game, Entity entity)
        {
            var gate = game.gameState.GetEntityByEntityID(entity.gateEnteredId);
            DeactivateGate(game, entity, gate);
        }

        /// <summary>
        /// Runners have no death handling beyond ending their interactions.
        /// </summary>
        internal static void RunnerKilled(Game game, Entity entity)
        {
            EndEntityInteractions(game, entity);
        }

        /// <summary>
        /// Credits a queen kill to the opposing team and returns true while that team still lacks a
        /// military win. Example: with MaxQueenLives 3, a third kill of blue's queen makes red's
        /// queenKills 3, so this returns false and KillPlayer treats the death as final.
        /// </summary>
        internal static bool QueenKilled(Game game, Team.Color killedQueenTeam)
        {
            var scoringTeamColor = (killedQueenTeam == Team.Red) ? Team.Blue : Team.Red;
            var scoringTeam = game.gameState.teams[scoringTeamColor.Index()];
            scoringTeam.queenKills++;
            game.platform.Assert(scoringTeam.queenKills <= MaxQueenLives, "scoringTeam.queenKills > MatchGameMode.MaxQueenLives");
            return scoringTeam.queenKills != MaxQueenLives;
        }

        /// <summary>
        /// Starts a transformation inside a gate. A held berry is discarded rather than dropped,
        /// and the entity stops colliding, dying and interacting. The gate becomes occupied and
        /// copies the entity's boost and shield. The first upgrade available to this entity is
        /// preselected, and serverTimeToTransform records when the transformation is due.
        /// </summary>
        internal static void TransformEntity(Game game, Entity entity, Entity gateEntity)
        {
            entity.isHoldingBerry = false;
            entity.interactionLayer = InteractionLayer.None; // Don't allow interactions during transformation
            entity.isActivating = false;
            entity.isOccupied = true;
            entity.collides = false;
            entity.canDie = false;

            gateEntity.isActivating = false;
            gateEntity.isOccupied = true;
            gateEntity.hasSpeedBoost = entity.hasSpeedBoost;
            gateEntity.hasShield = entity.hasShield;

            TransformGate transformGate = game.gameState.GetGateByEntityID(gateEntity.id);
            gateEntity.selectedUpgradeIndex = transformGate.FirstAvailableUpgradeIndex(entity);

            entity.serverTimeToTransform = game.gameState.serverTime + Game.gameConfiguration.gameParams.timeToTransform;
        }

        /// <summary>
        /// Applies the gate's selected upgrade on the server. Speed adds a boost, each weapon
        /// upgrade turns the entity into a Warrior with the matching attack, and Shield adds a
        /// shield and resets its animation. The entity then collides and can die again, gets brief
        /// invincibility, the gate is force-freed, and the entity is grounded from the gate
        /// position.
        /// </summary>
        public static void FinishTransformation(Game game, Entity entity, ServerCommands.InputCommand currenInputCommand, ServerCommands.InputCommand lastInputCommand)
        {
            if (!game.isClient)
            {

                // gateEnteredId is read first because DeactivateGate below sets it to 0.
                var gateEntityId = entity.gateEnteredId;

                var gateEntity = game.gameState.GetEntityByEntityID(gateEntityId);
                var transformGate = game.gameState.GetGateByEntityID(gateEntity.id);
                var upgrade = transformGate.upgrades[gateEntity.selectedUpgradeIndex];
                // The used upgrade becomes unavailable when consumableGates is on and stays
                // available otherwise.
                upgrade.available = !Game.gameConfiguration.gameParams.consumableGates;

                switch (upgrade.type)
                {
                    case Upgrade.Type.Speed:
                        entity.hasSpeedBoost = true;
                        entity.AssignPlayerInteractionLayer();
                        break;

                    case Upgrade.Type.Sword:
                    case Upgrade.Type.MorningStar:
                    case Upgrade.Type.PhysicalMorningStar:
                    case Upgrade.Type.KFP3:
                    case Upgrade.Type.Lance:
                    case Upgrade.Type.Laser:
                        game.ChangeEntityType(entity, Entity.EntityType.Warrior, Attack.AttackTypeForUpgrade(upgrade.type));
                        game.statTracker.UpdateTransformationStats(entity.actorNr, entity.inputID, game.gameState.serverTime);
                        break;

                    case Upgrade.Type.Shield:
                        entity.hasShield = true;
                        var shield = game.GetAttackVolume(entity, 0);
                        ++shield.tweenBreak;
                        shield.animationData[0].Initialize(AnimatorType.Shield, Game.animationStates.idle, 0.0f);
                        break;
                }

                entity.collides = true;
                entity.canDie = true;
                entity.MakeInvincibleFor(game, Game.gameConfiguration.gameParams.invincibilityAfterTransformTime);

                DeactivateGate(game, entity, gateEntity, true);

                // A new Warrior gets one animator update with zero elapsed time, so its animation
                // matches the new type right away.
                if (entity.isWarrior)
                {
                    WarriorAnimator.Update(game, entity, 0.0f, currenInputCommand, lastInputCommand);
                }

                // Once a gate has no upgrades left, it loses its team colour and the empty gate is
                // logged.
                if (!transformGate.HasUpgradeAvailable())
                {
                    gateEntity.teamColor = Team.None;
                    Game.splunkLogger.Info(LogEvent.Type.GateEmpty, game, gateEntity);
                }

                Simulation.GroundEntity(game, entity, gateEntity.pos, -100);
                Game.splunkLogger.InfoTransformationEvent(game, entity, upgrade.type);
            }
        }

        /// <summary>
        /// Dismounts a rider. The snail becomes neutral, with no team and no boost, and
        /// interactable again, while its head is disabled. The rider gets its player layer back and
        /// a cooldown before it can ride again. The stat tracker receives the snail's final
        /// position.
        /// </summary>
        internal static void DisengageSnail(Game game, Entity ridingEntity)
        {
            Entity snail = game.gameState.GetEntityReferenceOfType(ridingEntity, EntityType.Snail, 0);
            Entity snailHead = game.gameState.GetEntityReferenceOfType(snail, EntityType.SnailHead, 0);

            snail.interactionLayer = InteractionLayer.Snail;
            snailHead.interactionLayer = InteractionLayer.None;
            snail.teamColor = Team.None;
            snail.hasSpeedBoost = false;

            ridingEntity.isRidingSnail = false;
            ridingEntity.AssignPlayerInteractionLayer();
            ridingEntity.RemoveEntityReferenceId(snail.id);
            // Example: server time 20 and a snailRideCooldown of 2 set serverTimeCanRideSnail to
            // 22.
            ridingEntity.serverTimeCanRideSnail = game.gameState.serverTime + Game.gameConfiguration.snail.snailRideCooldown;
            ridingEntity.serverTimeTillNextDust = game.gameState.serverTime + 0.05f;

            game.statTracker.UpdateSnailDistance(ridingEntity.actorNr, ridingEntity.inputID, snail.pos);
            game.statTracker.MarkSnailDisengaged();
        }

        /// <summary>
        /// Marks a player entity dead and decides whether it respawns. A queen's death goes through
        /// QueenKilled; on the last life the killer is recorded as winner, and there is no death
        /// animation or respawn, but win conditions are checked at once. A runner first ends its
        /// interactions. Returns whether the kill was scored, which is the same as whether the
        /// entity respawns.
        /// </summary>
        private static bool KillPlayer(Game game, Entity killer, Entity victim, Math.Vector2 killerPos, bool playDeathAnimation)
        {
            victim.died = true;
            victim.collides = false;
            EntityType deathAnimationType = EntityType.DeathAnimationWarrior;
            bool scoreKill = true;
            if (victim.isQueen)
            {
                bool queenStillHasLivesRemaining = MatchGameMode.QueenKilled(game, victim.teamColor);
                deathAnimationType = EntityType.DeathAnimationQueen;
                scoreKill = queenStillHasLivesRemaining;
                if (!queenStillHasLivesRemaining && (killer != null))
                {
                    game.gameState.matchState.endGameState.winningEntityId = killer.id;
                    game.gameState.matchState.endGameState.killingEntityPos = killerPos;
                }
            }
            else if (victim.isRunner)
            {
                MatchGameMode.RunnerKilled(game, victim);
                deathAnimationType = EntityType.DeathAnimationRunner;
            }

            if (scoreKill)
            {
                if (playDeathAnimation)
                {
                    game.AddDeathAnimationEntity(deathAnimationType, victim.pos, victim.teamColor);
                }

                victim.deathPosition = victim.pos;

                victim.hasSpeedBoost = false;
                victim.hasShield = false;

                if (victim.isDashing)
                {
                    BrainHelpers.EndDash(game, victim);
                }

                // The respawn is scheduled startSpawnTimeDelay seconds from now, with
                // invincibility.
                MatchGameMode.RespawnPlayer(game, victim, Game.gameConfiguration.gameParams.startSpawnTimeDelay, false, true);
            }
            else
            {
                MatchGameMode.CheckWinConditions(game, 0);
            }

            // Current-life stats are reset for every victim, including a queen on her last life.
            game.statTracker.ResetCurrentPlayerStats(victim.actorNr, victim.inputID);

            return scoreKill;
        }

        /// <summary>
        /// Entry point for kills. A victim already marked died is ignored until it respawns, so
        /// repeated hits count once. Player victims update kill and death stats and go through
        /// KillPlayer. Laser shots are removed, with a blast animation when the killer is not a
        /// player entity. Returns true only when KillPlayer scores the kill, so a queen's final
        /// death and laser shots return false.
        /// </summary>
        internal static bool KillEntity(Game game, Entity victim, Entity killer, Math.Vector2 killerPos, bool playDeathAnimation = true)
        {
            bool didActuallyKillSomeone = false;
            if (!victim.died)
            {
                if ((killer != null) && killer.isPlayerEntity)
                {
                    game.statTracker.IncrementKillCount(killer.actorNr, killer.inputID, killer.mainAttackType, victim.isQueen);
                }
                if (victim.isPlayerEntity)
                {
                    EntityType entityType = victim.entityType;
                    if (entityType == EntityType.Runner)
                    {
                        game.statTracker.IncrementWorkerDeathCount(victim.actorNr, victim.inputID, game.gameState.serverTime, killer.isSnail);
                    }
                    else
                    {
                        game.statTracker.IncrementWarriorAndQueenDeathCount(victim.actorNr, victim.inputID, game.gameState.serverTime);
                    }
                    Game.splunkLogger.Info(LogEvent.Type.Death, game, victim, killer);
                    didActuallyKillSomeone = KillPlayer(game, killer, victim, killerPos, playDeathAnimation);
                }
                else if (victim.isLaserShot)
                {
                    // If the shot didn't come from the wall, then add a death animation for the blast (won't have this
                    // action post so doesn't need to appear in ClientGameScreen
                    if (!killer.isPlayerEntity)
                    {
                        // Example: a shot moving right, width 2, centred at (10, 0) gets its blast
                        // at (10, 0) + (1, 0) * 2 * 0.5 = (11, 0), its leading edge.
                        Math.Vector2 blastPos = victim.colliderRect.center + victim.dP.normalized * victim.colliderRect.width * 0.5f;
                        game.AddDeathAnimationEntity(EntityType.LaserWallBlast, blastPos, victim.teamColor);
                    }
                    game.RemoveEntity(victim.id);
                }
            }

            return didActuallyKillSomeone;
        }

        /// <summary>
        /// Resets a player entity to its player's base type and starting weapon, unless the
        /// retainWeaponAfterDeath debug flag is on. It clears flaps and animation, then either
        /// schedules a delayed spawn or revives at once. Queens start in the fall animation with
        /// willBeFalling false, and all other types start idle with willBeFalling true.
        /// WarpPlayerToSpawn moves the entity last.
        /// </summary>
        internal static void RespawnPlayer(Game game, Entity entity, float startSpawnTimeDelay,
            bool skipSpawn, bool makeInvincible)
        {
            var player = game.gameState.GetPlayer(entity.actorNr, entity.inputID);
            var weaponType = Attack.Type.None;
            if (player.type == EntityType.Runner)
            {
                weaponType = RunnerBrain.attackType;
            }
            else if (player.type == EntityType.Queen)
            {
                weaponType = QueenBrain.attackType;
            }
            else if (player.type == EntityType.Warrior)
            {
                // None here means a warrior chooses its weapon from its inventory.
                weaponType = Attack.Type.None; // select from inventory
            }

            var debugParams = Game.gameConfiguration.debugParams;
            if (!debugParams.retainWeaponAfterDeath)
            {
                game.ChangeEntityType(entity, player.type, weaponType);
            }
            entity.ResetPlayer(game);

            bool willBeFalling = true;

            BrainHelpers.ClearFlaps(entity);

            if (entity.isQueen)
            {
                willBeFalling = false;
                entity.animationData[0].animationState = Game.animationStates.fall;
            }
            else
            {
                entity.animationData[0].animationState = Game.animationStates.idle;
            }
            entity.animationData[0].animationCurrentTime = 0.0f;

            var respawnTime = Entity.RespawnTime(entity.entityType);

            if (!debugParams.instantSpawn && !skipSpawn)
            {
                // Example: server time 30, a delay of 1.0 and a respawn time of 2.5 give a
                // startSpawnTime of 31 and a respawnTime of 33.5.
                entity.startSpawnTime = game.gameState.serverTime + startSpawnTimeDelay;
                entity.respawnTime = entity.startSpawnTime + respawnTime;
            }
            else
            {
                // The instant path, taken with the instantSpawn debug flag or skipSpawn, revives
                // the entity on the spot with collision restored.
                entity.died = false;
                entity.collides = true;
                entity.respawnTime = 0.0f;
                entity.startSpawnTime = -1.0f;
            }

            if (makeInvincible)
            {
                // The invincibility window is respawnTime plus invincibilityAfterSpawnTime,
                // counted from now; startSpawnTimeDelay is not included.
                entity.MakeInvincibleFor(game, respawnTime + Game.gameConfiguration.gameParams.invincibilityAfterSpawnTime);
            }

            game.WarpPlayerToSpawn(entity,willBeFalling,skipSpawn);
        }

        internal static void RemoveEntity(Game game, uint id)
        {
            // Called for removed entities; an ID with no entity does nothing.
            var entity = game.gameState.GetEntityByEntityID(id);
            if (entity != null)
            {
                EndEntityInteractions(game, entity);
            }
        }

        /// <summary>
        /// The checks run in rising priority, and each overwrites the one before. A team meeting
        /// several at once reports Snail over Military over Economy. Economy needs at least one
        /// deposit and every deposit filled; Military needs queenKills of at least MaxQueenLives.
        /// </summary>
        private static GameState.WinCondition GetWinConditionForTeam(Team team)
        {
            GameState.WinCondition winCondition = GameState.WinCondition.None;
            if (team.berryDepositIDs.Count > 0 && team.berryCount == team.berryDepositIDs.Count)
            {
                winCondition = GameState.WinCondition.Economy;
            }
            if (team.queenKills >= MaxQueenLives)
            {
                winCondition = GameState.WinCondition.Military;
            }
            if (team.snailWin)
            {
                winCondition = GameState.WinCondition.Snail;
            }
            return winCondition;
        }

        /// <summary>
        /// Has two phases. While no end state exists, each team is asked for a win: if both have
        /// one, a random team wins, otherwise the single winner does. The end state is set, the
        /// reset delay starts, and the winner gains a match point, with MatchPointsLimit ending the
        /// match. Once an end state exists, the method waits out the delay, then restarts the
        /// tutorial, starts the next game or goes to post-match.
        /// </summary>
        internal static void CheckWinConditions(Game game, float dT)
        {
            if (game.gameState.matchState.endGameState.winCondition == GameState.WinCondition.None)
            {
                Team team0 = game.gameState.redTeam;
                Team team1 = game.gameState.blueTeam;

                GameState.WinCondition winCondition0 = GetWinConditionForTeam(team0);
                GameState.WinCondition winCondition1 = GetWinConditionForTeam(team1);

                if ((winCondition0 != GameState.WinCondition.None) || (winCondition1 != GameState.WinCondition.None))
                {
                    Team winningTeam = null;
                    Team losingTeam = null;
                    if ((winCondition0 != GameState.WinCondition.None) && (winCondition1 != GameState.WinCondition.None))
                    {
                        // game.random.Next(2) picks team index 0 or 1, and the end state uses only
                        // the winner's own condition.
                        winningTeam = game.gameState.teams[game.random.Next(2)];
                        losingTeam = game.gameState.teams[winningTeam.color.OtherTeamIndex()];

                        //only use an EndGameState condition if it corresponds to the winning team
                        if (winningTeam.color == Team.Red)
                        {
                            game.SetEndGameState(winCondition0, Team.Red);
                        }
                        else
                        {
                            game.SetEndGameState(winCondition1, Team.Blue);
                        }
                    }
                    else if (winCondition0 != GameState.WinCondition.None)
                    {
                        winningTeam = team0;
                        losingTeam = team1;
                        game.SetEndGameState(winCondition0, Team.Color.Red);
                    }
                    else
                    {
                        winningTeam = team1;
                        losingTeam = team0;
                        game.SetEndGameState(winCondition1, Team.Color.Blue);
                    }

                    // must set the endGameState before because game.StartResetDelay sends snapshots to clients
                    if (game.gameState.matchState.endGameState.winCondition != GameState.WinCondition.None)
                    {
                        game.StartResetDelay(Game.gameConfiguration.gameParams.matchEndScreenTime);

                        if (winningTeam != null)
                        {
                            game.platform.Assert(losingTeam != null, "losing team == null");
                            // Example: with a MatchPointsLimit of 3, a team going from 2 to 3
                            // points ends the match; inMatch false then sends the next reset to
                            // TransitionToPostMatch.
                            winningTeam.matchPoints++;

                            Game.splunkLogger.Info(LogEvent.Type.GameStop, game);

                            if (winningTeam.matchPoints == MatchPointsLimit)
                            {
                                Game.splunkLogger.Info(LogEvent.Type.MatchStop, game);
                                game.gameState.inMatch = false;
                            }
                        }
                    }
                }
            }

            else if (game.ResetDelayInProgress() && game.ResetDelayFinished(dT))
            {
                if (game.gameState.gameMode == GameState.GameMode.Tutorial)
                {
                    // A Blue end-state team restarts the tutorial with no level, and any other
                    // team restarts the current tutorialLevel. The value is read before
                    // ResetForNewMatch changes match state.
                    var restartClientState = game.gameState.matchState.endGameState.team == Team.Blue;
                    ResetForNewMatch(game);
                    game.gameState.inMatch = true;
                    game.RemoveAIPlayers();

                    if (restartClientState)
                    {
                        game.StartTutorial(null);
                    }
                    else
                    {
                        game.StartTutorial(game.gameState.tutorialLevel);
                    }
                }
                else
                {
                    // Players who gave no input all game are dropped before the next game or
                    // post-match begins.
                    KickPlayersIdleThroughoutGame(game);

                    if (game.gameState.inMatch)
                    {
                        // Teams switch sides for each new game within the same match.
                        bool playerTeamsSwitchSides = true;
                        game.StartMatch(false, false, playerTeamsSwitchSides);
                    }
                    else
                    {
                        TransitionToPostMatch(game);
                    }
                }
            }
        }

        /// <summary>
        /// For matchmaker matches, ranked games punish reserved players who have a connection
        /// timeout recorded and qualify for punishment. A running random-spectate recording is
        /// stopped. If player stats can be updated, the game waits in WaitingForRankedScoreUpdate
        /// while the platform updates them. Otherwise, and for all other matches, post-match starts
        /// at once.
        /// </summary>
        internal static void TransitionToPostMatch(Game game)
        {
            if (game.IsMatchmakerMatch())
            {
                if (game.IsRankedMatch())
                {
                    // Apply timeout punishment
                    for (int i = 0; i < game.reservedPlayers.Count; i++)
                    {
                        var reservedPlayer = game.reservedPlayers[i];
                        if ((reservedPlayer.connectionTimeoutTime > 0) &&
                            game.CanApplyTimeoutPunishment(reservedPlayer))
                        {
                            game.platform.ApplyTimeoutPunishment(reservedPlayer.userId);
                        }
                    }
                }

                // Stop spectate matches
                if (game.IsRecordingRandomSpectateMatch() && game.spectateRecorder.isRecording)
                {
                    game.spectateRecorder.StopRecording();
                }

                // Check for aborted matches, don't update stats on an aborted match
                if (game.platform.CanUpdatePlayerStats())
                {
                    // Post-match is not started on this path; the game is left in the
                    // WaitingForRankedScoreUpdate mode instead.
                    game.gameState.gameMode = GameState.GameMode.WaitingForRankedScoreUpdate;
                    game.platform.UpdatePlayerStats(game.statTracker);
                }
                else
                {
                    game.StartPostMatch();
                }
            }
            else
            {
                game.StartPostMatch();
            }
        }

        public static void ResetForNewMatch(Game game)
        {
            // Ends the match and resets both teams; the tutorial restart in CheckWinConditions
            // calls this and then sets inMatch back to true.
            game.gameState.inMatch = false;
            game.gameState.redTeam.ResetForNewMatch();
            game.gameState.blueTeam.ResetForNewMatch();
            game.gameState.GenerateID(); // Since we may have destroyed staticEntities and turned snails we need to remap ids
        }
    }
}
