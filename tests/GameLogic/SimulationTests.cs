/*
 * Drives Simulation.MoveEntity directly on the pod level, one fixed 1/60 s step at a time, without
 * running whole game ticks. It checks that a falling box lands on a platform and stops against the
 * platform's side, that crossing the right edge wraps around, and that a runner mounts the snail
 * and drives it to its goal. AddBox builds a 1×1 box collider, so its centre sits 0.5 from any
 * surface it touches, and Move repeats one MoveEntity step for a given number of ticks.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using GameLogic;
using GameLogic.Math;
using GameLogic.ServerCommands;
using GameLogic.Utility;
using Xunit;

namespace Tests.GameLogic
{
    /// <summary>
    /// Movement on the shipped "pod" level, whose screen edges (x ±21.8, y ±12.3) wrap around.
    /// </summary>
    [Collection("Working directory")]
    public class SimulationTests
    {
        const float dT = 1f / 60f;

        static Game NewGameOnPod([CallerFilePath] string path = "")
        {
            string assets = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", "..", "BradeVik", "Assets"));
            var platform = new DotNetGamePlatform { dataDir = assets };
            var game = new Game(new Logger("test"), platform, new PassthroughStringSanitizer());
            game.LoadLevel(Level.GetLevelByShortHand("pod"));
            return game;
        }

        static Entity AddBox(Game game, Vector2 pos)
        {
            Entity box = game.AddEntity();
            box.entityType = Entity.EntityType.Berry;
            box.collides = true;
            box.colliderVolume.type = Entity.ColliderVolumeType.Box;
            // A 1×1 size gives half-extents of 0.5, which is where the +0.5 and -0.5 in the
            // asserts come from.
            Simulation.SetEntityDim(game, box, new Vector2(1f, 1f));
            Simulation.ChangeEntityPosition(game, box, pos);
            return box;
        }

        static void Move(Game game, Entity entity, MoveSpec spec, int ticks)
        {
            for (int i = 0; i < ticks; i++)
                Simulation.MoveEntity(game, entity, dT, true, spec, game.simulationMemory);
        }

        [Fact]
        public void AMoverStopsAtAWallAndLandsGroundedOnAPlatform()
        {
            Game game = NewGameOnPod();
            Entity platform = null;
            // Picks the lowest wall that is narrower than 20 units, which is a platform rather
            // than a full-width floor.
            foreach (Entity e in game.gameState.entities)
                if (e.inUse && e.isWall && e.dim.x < 20f && (platform == null || e.pos.y < platform.pos.y))
                    platform = e;
            Rect top = platform.colliderRect;
            var falling = new MoveSpec { gravity = new Vector2(0f, -40f), maxAirVelocityV = new Vector2(-20f, 20f) };

            // The box's bottom starts 1.5 above the platform. Under gravity of -40 it falls that
            // far in about 0.27 s, roughly 17 ticks, well within the 60 moved.
            Entity box = AddBox(game, new Vector2(platform.pos.x, top.max.y + 2f));
            Move(game, box, falling, 60);
            Assert.True(box.isGrounded);
            Assert.Equal(top.max.y + 0.5f, box.pos.y, 2);
            // Landing zeroes the vertical speed as well as setting isGrounded.
            Assert.Equal(0f, box.dP.y);

            // Level with the platform, just left of it, pushed right into its side.
            Simulation.ChangeEntityPosition(game, box, new Vector2(top.min.x - 0.75f, platform.pos.y));
            box.dP = new Vector2(10f, 0f);
            // The default MoveSpec is used; in the wrap test below it leaves y unchanged.
            Move(game, box, new MoveSpec(), 60);
            Assert.Equal(top.min.x - 0.5f, box.pos.x, 2);
            Assert.Equal(0f, box.dP.x);
        }

        [Fact]
        public void CrossingTheScreenEdgeWarpsToTheOtherSide()
        {
            Game game = NewGameOnPod();
            Entity box = AddBox(game, new Vector2(21f, 0f));
            box.dP = new Vector2(6f, 0f);

            // 6 units/s for 20 ticks of 1/60 s comes to 2 units of travel.
            Move(game, box, new MoveSpec(), 20);

            // 21 + 2 = 23 lies past the right edge, so it comes back in one screen width left.
            Assert.Equal(23f - World.DesignScreenWidthUnits, box.pos.x, 2);
            // Only x wraps, and the default spec leaves y exactly at 0.
            Assert.Equal(0f, box.pos.y);
        }

        [Fact]
        public void ARunnerOnTheSnailDrivesItAlongTheTrackToItsGoal()
        {
            Game game = NewGameOnPod();
            // Reuses a logger that another test left on the static field, and creates one only
            // when none is set.
            Game.splunkLogger = Game.splunkLogger ?? new SplunkLogger(new Logger("test"), null);
            // Set directly rather than reached by ticking, so the snail's match-mode behaviour
            // applies.
            game.gameState.gameMode = GameState.GameMode.Match;
            Entity snail = null;
            foreach (Entity e in game.gameState.entities)
                if (e.inUse && e.isSnail)
                    snail = e;

            Entity runner = game.AddEntity(1, 0);
            runner.entityType = Entity.EntityType.Runner;
            runner.teamColor = Team.Color.Red;
            runner.collides = true;
            runner.colliderVolume.type = Entity.ColliderVolumeType.Box;
            Simulation.SetEntityDim(game, runner, RunnerBrain.dim);
            runner.AssignPlayerInteractionLayer();

            // Dropped onto the snail, the runner mounts it and the snail takes the runner's team.
            Simulation.ChangeEntityPosition(game, runner, snail.pos + new Vector2(0f, 1f));
            // Falls for at most 60 steps and stops as soon as the runner is riding.
            for (int i = 0; i < 60 && !runner.isRidingSnail; i++)
                Simulation.MoveEntity(game, runner, dT, true, RunnerBrain.moveSpec, game.simulationMemory);
            Assert.True(runner.isRidingSnail);
            Assert.Equal(Team.Color.Red, snail.teamColor);

            // Red's gate is on the right: holding right drives the snail there and scores.
            var input = new InputCommand { deltaTime = dT, right = true };
            float startX = snail.pos.x;
            // Up to 3,600 steps, which is 60 s. serverTime is advanced by hand because game.Tick
            // is never called. The same command is passed as current and previous input, so no
            // button edge occurs and right is simply held.
            for (int i = 0; i < 60 * 60 && !game.gameState.redTeam.snailWin; i++)
            {
                game.gameState.serverTime += dT;
                RunnerBrain.ServerThink(game, runner, input, input);
            }
            Assert.True(game.gameState.redTeam.snailWin);
            Assert.True(snail.pos.x > startX + 5f);
            // The runner stays on the snail, its x matching the snail's to 2 decimals.
            Assert.Equal(snail.pos.x, runner.pos.x, 2);
        }
    }
}
