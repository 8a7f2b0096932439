/*
 * Runs the gallery where players choose a slot, meaning a team plus a skin, with their own button
 * presses. Input is processed on the server: a new input id is given a player, unready players
 * step left or right through the slots or confirm, and ready players cancel. Confirming a slot
 * pushes teammates on the same slot to the next free one. The slot lists and two static claim maps
 * are shared state, rebuilt on each move. Tick waits for both teams to be populated, everyone to
 * be ready and EachTeamHasOneQueen to hold, runs a three-second countdown, and resets it whenever
 * those conditions lapse.
 */
using System.Collections.Generic;
using GameLogic.ServerCommands;
using System;
using System.Linq;


namespace GameLogic
{
    static class TeamSelectionGalleryGameMode
    {
        /// <summary>
        /// Slot order for the Red team. None is the queen slot, and any other skin makes a Runner.
        /// </summary>
        public static Entity.EntitySkin[] goldSkins = new Entity.EntitySkin[]
        {
            Entity.EntitySkin.None,
            Entity.EntitySkin.Stripes,
            Entity.EntitySkin.Skull,
            Entity.EntitySkin.Bandolier
        };

        /// <summary>
        /// Same skins in reverse, so blue's queen slot is last: Bandolier, Skull, Stripes, None.
        /// Both lists hold the same skins, so a map keyed by either covers both.
        /// </summary>
        public static Entity.EntitySkin[] blueSkins = goldSkins.Reverse().ToArray();
        /// <summary>
        /// Blue slots followed by gold slots, filled in the static constructor. Indices 0 to 3 are
        /// blue ending in None and 4 to 7 are gold starting with None, so the two queen slots sit
        /// next to each other at 3 and 4.
        /// </summary>
        public static Entity.EntitySkin[] combinedSkins;
        /// <summary>
        /// Static, so shared by every game using this class. Each slot-change call resets entries
        /// to false before marking the skins of ready players.
        /// </summary>
        static Dictionary<Entity.EntitySkin, bool> blueClaimedSkinsMap = new Dictionary<Entity.EntitySkin, bool>();
        static Dictionary<Entity.EntitySkin, bool> goldClaimedSkinsMap = new Dictionary<Entity.EntitySkin, bool>();

        static TeamSelectionGalleryGameMode()
        {
            combinedSkins = new Entity.EntitySkin[blueSkins.Length * 2];

            for (int _i = 0; _i < blueSkins.Length; ++_i)
            {
                combinedSkins[_i] = blueSkins[_i];
            }
            for (int _i = blueSkins.Length; _i < goldSkins.Length + blueSkins.Length; ++_i)
            {
                combinedSkins[_i] = goldSkins[_i - blueSkins.Length];
            }
        }

        public static void Start(Game game)
        {
            PlayerReadyUtility.UnreadyAllPlayers(game);
        }

        public static void ProcessInputCommand(Game game, InputCommand command, Actor actor)
        {
            if (game.isClient)
            {
                return;
            }

            var player = game.gameState.GetPlayer(actor.actorNr, command.inputID);
            // An input id with no player yet is assigned one here, so the first input from a new
            // controller joins it.
            if (player == null)
            {
                game.AssignPlayers(actor.actorNr, new int[] {command.inputID});
                player = game.gameState.GetPlayer(actor.actorNr, command.inputID);
            }

            if (player.isSpectator)
            {
                return;
            }

            // ButtonPressed gets both this tick's command and the previous tick's, so a press is
            // judged against the prior state.
            InputCommand previousCommand = player.GetInputCommandForSimTick(actor.simTick - 1);

            if (player.ready)
            {
                if (InputCommand.ButtonPressed(InputCommand.Flags.Cancel, command, previousCommand)
                    || InputCommand.ButtonPressed(InputCommand.Flags.Back, command, previousCommand))
                {
                    player.ready = false;
                }
            }
            else
            {
                if (InputCommand.ButtonPressed(InputCommand.Flags.Submit, command, previousCommand))
                {
                    ConfirmSelection(game, player);
                }
                // Right steps -1 and Left +1 through the slot order, and both are off in the demo.
                // Example: blue on index 2 (Stripes) pressing Left reaches 3 (blue None), and
                // pressing again reaches 4, gold None, on the Red team.
                if (!Game.gameConfiguration.gameParams.switchDemo && InputCommand.ButtonPressed(InputCommand.Flags.Right, command, previousCommand))
                {
                    HandleSlotChange(game, player, -1);
                }
                else if (!Game.gameConfiguration.gameParams.switchDemo && InputCommand.ButtonPressed(InputCommand.Flags.Left, command, previousCommand))
                {
                    HandleSlotChange(game, player, 1);
                }
            }
        }

        static void ConfirmSelection(Game game, Player player)
        {
            // Refuses if a ready teammate already holds this skin. The confirming player is
            // unready at this point, so only teammates can match.
            for (int j = 0; j < game.gameState.playerCount; ++j)
            {
                Player otherPlayer = game.gameState.players[j];
                if (player.team == otherPlayer.team && player.entitySkin == otherPlayer.entitySkin && otherPlayer.ready)
                    return;
            }

            player.ready = true;

            // Leapfrog any players that selected the same option as the confirmed player
            for (int j = 0; j < game.gameState.playerCount; ++j)
            {
                // Every other teammate on the same skin is moved on by one slot. None of them can
                // be ready, because of the check above.
                Player otherPlayer = game.gameState.players[j];
                if (player.team == otherPlayer.team && player.entitySkin == otherPlayer.entitySkin
                    && (player.actorNr != otherPlayer.actorNr || player.inputID != otherPlayer.inputID))
                    HandleSlotChange(game, otherPlayer, 1);
            }
        }

        // Assumes player.team is not allowed to change (e.g. there are only two teams and the teams are locked independently)
        static void HandleSlotChangeTeamsLocked(Game game, Player player, int increment)
        {
            // Red cycles the gold list, and any other team cycles the blue list.
            Entity.EntitySkin[] skins = (player.team == Team.Red ? 
                TeamSelectionGalleryGameMode.goldSkins : TeamSelectionGalleryGameMode.blueSkins);

            // Get index of current selection
            int targetSkinIndex = 0;
            // If the current skin is not in the list, the walk starts from index 0.
            for (int i = 0; i < skins.Length; ++i)
            {
                if (skins[i] == player.entitySkin)
                {
                    targetSkinIndex = i;
                    break;
                }
            }

            // Automatic selection
            Dictionary<Entity.EntitySkin, bool> claimedSkinsMap = blueClaimedSkinsMap;

            // Find claimed team skins
            for (int i = 0; i < TeamSelectionGalleryGameMode.blueSkins.Length; ++i)
            {
                // The blue map serves both teams here, since its keys are the same skins as the
                // gold list.
                claimedSkinsMap[TeamSelectionGalleryGameMode.blueSkins[i]] = false;
            }
            for (int j = 0; j < game.gameState.playerCount; ++j)
            {
                Player otherPlayer = game.gameState.players[j];
                if (player.team == otherPlayer.team && otherPlayer.ready)
                {
                    claimedSkinsMap[otherPlayer.entitySkin] = true;
                }
            }

            // Walks in the increment's direction with wraparound until it finds a skin no ready
            // teammate holds, or returns to the start and keeps the current skin. Example: Red on
            // Stripes (1) going +1 tries Skull (2), and if a ready teammate has it, takes
            // Bandolier (3) if free.
            int initialSkinIndex = targetSkinIndex;
            bool exitLoop = false;
            while(!exitLoop)
            {
                targetSkinIndex += increment;
                if (targetSkinIndex >= skins.Length)
                {
                    targetSkinIndex = 0;
                }
                else if (targetSkinIndex < 0)
                {
                    targetSkinIndex = skins.Length - 1;
                }

                if (!claimedSkinsMap[skins[targetSkinIndex]] || targetSkinIndex == initialSkinIndex)
                {
                    exitLoop = true;
                }
            }

            player.entitySkin = skins[targetSkinIndex];
            // The slot decides the role: None makes a Queen, anything else a Runner.
            if (player.entitySkin == Entity.EntitySkin.None)
                player.type = Entity.EntityType.Queen;
            else
                player.type = Entity.EntityType.Runner;
        }

        // Assumes player.team can change (or else you could have just called HandleSlotChangeTeamsLocked)
        static void HandleSlotChangeTeamsUnlocked(Game game, Player player, int increment)
        {
            // Get index of current selection
            int targetSkinIndex = (player.team == Team.Blue) ? 0 : TeamSelectionGalleryGameMode.blueSkins.Length;
            // The search starts in the player's own half, at 0 for Blue and 4 for any other team,
            // so the None that appears in both halves resolves to that team's queen slot.
            for ( ; targetSkinIndex < TeamSelectionGalleryGameMode.combinedSkins.Length; ++targetSkinIndex)
            {
                if (player.entitySkin == TeamSelectionGalleryGameMode.combinedSkins[targetSkinIndex])
                    break;
            }

            // Find claimed team skins
            for (int i = 0; i < TeamSelectionGalleryGameMode.blueSkins.Length; ++i)
            {
                blueClaimedSkinsMap[TeamSelectionGalleryGameMode.blueSkins[i]] = false;
            }
            for (int i = 0; i < TeamSelectionGalleryGameMode.goldSkins.Length; ++i)
            {
                goldClaimedSkinsMap[TeamSelectionGalleryGameMode.goldSkins[i]] = false;
            }
            for (int j = 0 ; j < game.gameState.playerCount; ++j)
            {
                var otherPlayer = game.gameState.players[j];
                // Ready players mark their skin in their own team's map: Red in the gold map, any
                // other team in the blue map.
                var claimedSkinsMap = (otherPlayer.team == Team.Red) ? 
                    goldClaimedSkinsMap : blueClaimedSkinsMap;

                if (otherPlayer.ready)
                {
                    claimedSkinsMap[otherPlayer.entitySkin] = true;
                }
            }

            // Same walk as the locked version but over all eight slots, checking each slot against
            // the map of the half it lies in. Example: blue on index 3 going +1 reaches 4, and if
            // no ready Red player holds None, the player becomes Red's queen.
            int initialSkinIndex = targetSkinIndex;
            bool exitLoop = false;
            while(!exitLoop)
            {
                targetSkinIndex += increment;
                if (targetSkinIndex >= TeamSelectionGalleryGameMode.combinedSkins.Length)
                {
                    targetSkinIndex = 0;
                }
                else if (targetSkinIndex < 0)
                {
                    targetSkinIndex = TeamSelectionGalleryGameMode.combinedSkins.Length - 1;
                }

                Dictionary<Entity.EntitySkin, bool> claimedSkinsMap = (targetSkinIndex < TeamSelectionGalleryGameMode.blueSkins.Length) 
                    ? blueClaimedSkinsMap : goldClaimedSkinsMap;

                if (!claimedSkinsMap[TeamSelectionGalleryGameMode.combinedSkins[targetSkinIndex]] || targetSkinIndex == initialSkinIndex)
                {
                    exitLoop = true;
                }
            }

            player.entitySkin = TeamSelectionGalleryGameMode.combinedSkins[targetSkinIndex];
            if (player.entitySkin == Entity.EntitySkin.None)
                player.type = Entity.EntityType.Queen;
            else
                player.type = Entity.EntityType.Runner;
            // The team follows the half the chosen slot lies in: 0 to 3 Blue, 4 to 7 Red.
            if (targetSkinIndex < TeamSelectionGalleryGameMode.blueSkins.Length)
                player.team = Team.Blue;
            else
                player.team = Team.Red;
        }

        static void HandleSlotChange(Game game, Player player, int increment)
        {
            // Ensure that every team can have 1+ queens (all skins will still be available across all teams)
            if (TeamSelectionGalleryGameMode.CanSwitchSides())
            {
                TeamSelectionGalleryGameMode.HandleSlotChangeTeamsUnlocked(game, player, increment);
            }
            else // The teams are locked
            {

                TeamSelectionGalleryGameMode.HandleSlotChangeTeamsLocked(game, player, increment);
            }
        }

        static void CheckTeamSelection(Game game, Entity entity) { }

        public static void Tick(Game game, float dT)
        {
            CheckReady(game);
        }

        static bool BothQueensReady(Game game)
        {
            bool redQueenReady = false;
            bool blueQueenReady = false;

            for (int j = 0; j < game.gameState.playerCount; ++j)
            {
                Player player = game.gameState.players[j];
                if (player.IsQueen && player.ready)
                {
                    if (!player.ready)
                    {
                        break;
                    }
                    else
                    {
                        if (player.team == Team.Red)
                            redQueenReady = true;
                        else
                            blueQueenReady = true;
                    }
                }
            }

            return redQueenReady && blueQueenReady;
        }

        static bool CanSwitchSides()
        {
			return !Game.gameConfiguration.gameParams.switchDemo;
        }

        static void CheckReady(Game game)
        {
            var teamPlayerCounts = game.GetTeamPlayerCounts();
            bool allReady = true;
            if (teamPlayerCounts[Team.Red.Index()] == 0 || teamPlayerCounts[Team.Blue.Index()] == 0)
            {
                allReady = false;
            }

            // Failing any condition resets the countdown on that tick, so a single unready player
            // cancels a running start.
            if (allReady && PlayerReadyUtility.AllPlayersReady(game) && game.gameState.EachTeamHasOneQueen())
            {
                // The first qualifying tick schedules the start three seconds ahead, so serverTime
                // 50 gives 53. Later ticks refresh the shown seconds and start the match when the
                // target is reached.
                if (CountdownInProgress(game))
                {
                    if (UpdateCountdown(game))
                    {
                        // Moves any unready non-spectator onto a skin no ready teammate holds and
                        // readies them before loading.
                        for (int i = 0; i < game.gameState.playerCount; i++)
                        {
                            var player = game.gameState.players[i];
                            if (!player.ready && !player.isSpectator)
                            {
                                // Set unready players to unique skins (and READY them) so that they don't have
                                // to move while the match is loading.
                                bool done = false;
                                while (!done)
                                {
                                    bool clashingSkin = false;
                                    for (int j = 0; j < game.gameState.playerCount; ++j)
                                    {
                                        Player otherPlayer = game.gameState.players[j];
                                        if (otherPlayer.ready
                                            && player.team == otherPlayer.team && player.entitySkin == otherPlayer.entitySkin)
                                        {
                                            clashingSkin = true;
                                            break;
                                        }
                                    }
                                    if (clashingSkin)
                                    {
                                        // Moves on one slot and rechecks. When sides can be
                                        // switched, this can also change the player's team.
                                        HandleSlotChange(game, player, 1);
                                    }
                                    else
                                    {
                                        player.ready = true;
                                        done = true;
                                    }
                                }
                            }
                        }
                        game.StartMatch(false, true, true);
                    }
                }
                else
                {
                    StartCountdown(game, 3f);
                }
            }
            else
            {
                ResetCountdown(game);
            }
        }

        public static void ResetCountdown(Game game)
        {
            game.gameState.serverTimeToStartGame = 0f;
            game.gameState.startGameCountdown = 0;
        }

        public static bool CountdownInProgress(Game game)
        {
            // Zero means no countdown is in progress.
            return game.gameState.serverTimeToStartGame != 0f;
        }

        public static void StartCountdown(Game game, float time)
        {
            game.gameState.serverTimeToStartGame = game.gameState.serverTime + time;
        }

        public static bool UpdateCountdown(Game game)
        {
            bool startGame = false;
            // Remaining seconds rounded up, for example 53 minus 51.4 shows 2.
            game.gameState.startGameCountdown = (int)System.Math.Ceiling(game.gameState.serverTimeToStartGame - game.gameState.serverTime);
            if (game.gameState.serverTimeToStartGame <= game.gameState.serverTime)
            {
                startGame = true;
            }
            return startGame;
        }
    }
}
