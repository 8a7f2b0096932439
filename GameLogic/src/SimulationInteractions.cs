using GameLogic.Math;
using GameLogic.Utility;

namespace GameLogic
{
    /// <summary>
    /// Contacts with entities that do not block movement: berries, stacks, deposits, gates, the
    /// snail and its head and gates, attack volumes against hit boxes and each other, laser shots.
    /// The match rules they start live in MatchGameMode; they run on the server during a match.
    /// </summary>
    public static partial class Simulation
    {
        /// <summary>
        /// Queues every entity the mover overlaps now or meets along delta, except its own family
        /// (parent, children, siblings) and entities it does not interact with.
        /// </summary>
        static void CollectPassiveCollisions(Game game, Entity mover, Vector2 delta, ObjectPool<PassiveObjectCollisionResponse> pool, Memory memory)
        {
            if (game.world.cells == null)
            {
                return;
            }
            Entity root = RootOf(game, mover);
            Rect rect = mover.colliderRect;
            WarpTraversal rectWarp = WarpForRect(game, rect, delta);
            World.TraceContext tc = game.world.TraceRect(game, rect, delta);
            for (int i = 0; i < tc.entities.Count; i++)
            {
                Entity e = tc.entities[i];
                if (e == mover || !e.inUse || !e.collides || e.isWall || e.isWarp || RootOf(game, e) == root || !EntitiesInteract(game, mover, e))
                {
                    continue;
                }
                float T = 1f, searchT = 1f;
                Vector2 normal = Vector2.zero;
                bool entered = false;
                WarpTraversal wt = WarpTraversal.None;
                bool hit = Intersect(rectWarp, GetWarpTraversalForEntity(game, e), mover.colliderVolume, mover.colliderCenter, e.colliderVolume, e.colliderCenter, ref wt, memory);
                if (hit)
                {
                    T = 0f;
                }
                else
                {
                    hit = TraceRectVsEntity(game, rect, rectWarp, delta, e, false, ref T, ref searchT, ref normal, ref entered, ref wt, memory);
                }
                if (hit)
                {
                    PassiveObjectCollisionResponse response = pool.New();
                    response.entity = mover;
                    response.hitEntity = e;
                    response.t = T;
                    response.normal = normal;
                    response.warpTraversal = wt;
                }
            }
            game.world.ReleaseTraceContext(tc);
        }

        /// <summary>
        /// Adds the entity's own contacts along delta to those already queued (its children's),
        /// handles them nearest first and empties the queue. Returns false when the entity was
        /// removed, moved or stopped by a contact, so the caller must not finish the move.
        /// </summary>
        public static bool HandlePassiveObjectCollisions(Game game, Entity entity, Vector2 delta, ref Entity perpendicularHurdle, ref float timeRemaining,
            float dT, ObjectPool<PassiveObjectCollisionResponse> passiveCollisionResponses, MoveSpec spec)
        {
            uint id = entity.id;
            Vector2 start = entity.pos;
            CollectPassiveCollisions(game, entity, delta, passiveCollisionResponses, game.simulationMemory);
            passiveCollisionResponses.Sort();

            bool keepGoing = true;
            for (int i = 0; i < passiveCollisionResponses.Count && keepGoing; i++)
            {
                PassiveObjectCollisionResponse response = passiveCollisionResponses[i];
                Entity a = response.entity, b = response.hitEntity;
                if (!a.inUse || !b.inUse || !a.collides || !b.collides || !EntitiesInteract(game, a, b))
                {
                    continue;
                }
                bool stop = false;
                if (!Touch(game, a, b, dT, ref stop))
                {
                    Touch(game, b, a, dT, ref stop);
                }
                if (stop)
                {
                    perpendicularHurdle = b;
                    timeRemaining = 0f;
                    keepGoing = false;
                }
                if (!entity.IsValid(id) || entity.pos != start)
                {
                    keepGoing = false;
                }
            }
            passiveCollisionResponses.Clear();
            return keepGoing;
        }

        /// <summary>
        /// Applies the contact of a with b and returns true if there is a rule for the pair; stop
        /// is set when the mover has to stay where it is.
        /// </summary>
        static bool Touch(Game game, Entity a, Entity b, float dT, ref bool stop)
        {
            GameState.GameMode mode = game.gameState.gameMode;
            if (game.isClient || (mode != GameState.GameMode.Match && mode != GameState.GameMode.Tutorial))
            {
                return true;
            }

            if (a.isRunner && !a.isRidingSnail)
            {
                if (b.isBerry && !b.isThrownBerry && MatchGameMode.CanPickUpBerry(a))
                {
                    MatchGameMode.PickUpLooseBerry(game, a, b);
                }
                else if (b.isBerryStack && b.berryCount > 0 && MatchGameMode.CanPickUpBerry(a))
                {
                    a.isHoldingBerry = true;
                    a.AssignPlayerInteractionLayer();
                    MatchGameMode.RemoveBerryFromStack(game, b);
                }
                else if (b.isBerryDeposit && a.isHoldingBerry && b.teamColor == a.teamColor && !b.isOccupied
                    && b.berryDepositInteractionType == Entity.BerryDepositInteractionType.None)
                {
                    MatchGameMode.StartBerryDepositInteraction(game, a, b, Entity.BerryDepositInteractionType.Deposit);
                }
                else if (b.isTransformGate && a.isHoldingBerry && b.isOpen && a.gateEnteredId == 0)
                {
                    EnterGate(game, a, b);
                    stop = true;
                }
                else if (b.isSnail && CanRideSnail(game, a, b))
                {
                    MatchGameMode.RideSnail(game, a, b);
                }
                else if (b.isSnailHead)
                {
                    Entity snail = RootOf(game, b);
                    if (snail.isSnail && snail.teamColor != Team.None && snail.teamColor != a.teamColor && !snail.isSnailEating && AttackSystem.CanBeAttacked(a))
                    {
                        MatchGameMode.BlockSnail(game, a, snail, b);
                    }
                }
            }
            else if (a.isSnail && b.isSnailGate)
            {
                // The snail scores at its own gate once it is driven into it.
                if (a.teamColor != Team.None && b.entityReferenceIds[0] == a.id && a.facingRight == (b.pos.x > a.pos.x))
                {
                    MatchGameMode.ScoreSnailWin(game, a.teamColor, a);
                }
            }
            else if (a.isBerry && a.isThrownBerry && b.isBerryDeposit)
            {
                if (!b.isOccupied && b.berryDepositInteractionType == Entity.BerryDepositInteractionType.None)
                {
                    MatchGameMode.StartBerryThrowIn(game, a, b);
                }
            }
            else if (a.isAttackVolume && b.isHitBox)
            {
                ResolveAttack(game, a, b, dT);
            }
            else if (a.isAttackVolume && b.isAttackVolume)
            {
                Clash(game, a, b, dT);
            }
            else if (a.isAttackVolume && b.isBerry && !b.isThrownBerry)
            {
                // A weapon kicks a loose berry away from its owner; a shield pushes it.
                Entity owner = RootOf(game, a);
                Vector2 impulse = owner.attackType == Attack.Type.Shield ? BerryBrain.shieldPushImpulse : BerryBrain.kickImpulse;
                b.dP = new Vector2(owner.facingRight ? impulse.x : -impulse.x, impulse.y);
            }
            else if (a.isLaserShot && b.isHitBox)
            {
                Entity victim = RootOf(game, b);
                if (victim != b && AttackSystem.CanAttack(a, victim))
                {
                    Entity shooter = a.entityReferenceCount > 0 ? game.gameState.GetEntityByEntityID(a.entityReferenceIds[0]) : null;
                    MatchGameMode.KillEntity(game, victim, shooter ?? a, a.pos);
                    if (!Game.gameConfiguration.laserShot.passThroughPlayers)
                    {
                        // Stopped by a player: the shot goes without a wall blast, and without a kill for the player it hit.
                        game.RemoveEntity(a.id);
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A runner carrying a berry enters the gate; RunnerBrain starts the transformation on its
        /// next server think (or frees the gate if it belongs to the other team).
        /// </summary>
        static void EnterGate(Game game, Entity runner, Entity gate)
        {
            runner.gateEnteredId = gate.id;
            runner.serverTimeToTransform = game.gameState.serverTime;
            runner.dP = Vector2.zero;
            gate.isActivating = true;
            // Only the actor is recorded: with the runner's inputID as well, GetEntityByActorNr
            // could find the gate instead of the runner.
            gate.actorNr = runner.actorNr;
            gate.isPlayerControlled = true;
        }

        static bool CanRideSnail(Game game, Entity runner, Entity snail)
        {
            float threshold = Game.gameConfiguration.snail.rideThreshold;
            return snail.teamColor == Team.None && !snail.isSnailEating && !runner.isHoldingBerry
                && runner.berryDepositInteractionType == Entity.BerryDepositInteractionType.None && runner.gateEnteredId == 0
                && game.gameState.serverTime >= runner.serverTimeCanRideSnail
                && (threshold <= 0f || System.Math.Abs(runner.pos.x - snail.pos.x) <= threshold);
        }

        /// <summary>
        /// A killing attack volume touching an enemy hit box kills its owner, unless the victim's
        /// shield is up (the shield glances, and a breaking attack takes it away) or a wall hides
        /// the hit from attacks that need a visibility test.
        /// </summary>
        static void ResolveAttack(Game game, Entity volume, Entity hitBox, float dT)
        {
            Entity attacker = RootOf(game, volume);
            Entity victim = RootOf(game, hitBox);
            if (attacker == volume || victim == hitBox || volume.glanceOnly || !AttackSystem.CanAttack(attacker, victim))
            {
                return;
            }
            Attack attack = attacker.attack;
            if (attacker.attackType == Attack.Type.Shield || !attack.kills)
            {
                return;
            }
            if (victim.hasShield && victim.attackType == Attack.Type.Shield)
            {
                Entity shield = game.GetAttackVolume(victim, 0);
                if (shield != null && shield.collides)
                {
                    Clash(game, volume, shield, dT);
                    return;
                }
            }

            AttackVolumeInteraction interaction = new AttackVolumeInteraction
            {
                attackVolume = volume,
                attackVolumeOwner = attacker,
                attackVolumeOwnerPos = attacker.pos,
                attackVolumePos = volume.colliderCenter,
                hitEntity = hitBox,
                hitEntityOwner = victim,
                hitEntityPos = hitBox.colliderCenter,
                hitEntityWarpTraversal = GetWarpTraversalForEntity(game, hitBox)
            };
            if (attack.needsVisibilityTest && !AttackSystem.CheckAttackVisibility(game, ref interaction))
            {
                return;
            }
            MatchGameMode.KillEntity(game, victim, attacker, attacker.pos);
        }

        /// <summary>
        /// Two enemy weapons meeting glance off each other; a shield involved makes it a shield
        /// glance and goes on cooldown (a breaking attack removes it).
        /// </summary>
        static void Clash(Game game, Entity volumeA, Entity volumeB, float dT)
        {
            Entity a = RootOf(game, volumeA);
            Entity b = RootOf(game, volumeB);
            if (a == volumeA || b == volumeB || a == b || !Game.gameConfiguration.allowAttackGlances
                || (a.teamColor == b.teamColor && !Game.gameConfiguration.debugParams.allowTeamKills))
            {
                return;
            }
            Entity shielded = b.attackType == Attack.Type.Shield ? b : a.attackType == Attack.Type.Shield ? a : null;
            if (shielded != null)
            {
                Entity other = shielded == a ? b : a;
                AttackSystem.DisableShield(game, shielded);
                if (other.attack.breaks)
                {
                    shielded.hasShield = false;
                }
            }
            Vector2 edgeNormal = (volumeB.colliderCenter - volumeA.colliderCenter).normalized;
            if (edgeNormal == Vector2.zero)
            {
                edgeNormal = a.facingVector;
            }
            BrainHelpers.InitiateGlance(game, a, b, (volumeA.colliderCenter + volumeB.colliderCenter) * 0.5f, edgeNormal,
                shielded != null ? Entity.GlanceType.Shield : Entity.GlanceType.Regular, dT);
        }

        /// <summary>
        /// Mass-weighted impulse along normal (pointing from a to b) for two approaching entities;
        /// b may be null, an immovable partner. friction damps the sliding part the same way.
        /// </summary>
        public static void HandleCollisionResponse(Game game, Entity a, Entity b, float restitution, float friction, float dT, Vector2 normal)
        {
            float inverseMassA = a.inverseMass;
            float inverseMassB = b != null ? b.inverseMass : 0f;
            float inverseMassSum = inverseMassA + inverseMassB;
            if (inverseMassSum == 0f)
            {
                return;
            }
            Vector2 relative = (b != null ? b.dP : Vector2.zero) - a.dP;
            float along = Vector2.Dot(relative, normal);
            if (along >= 0f)
            {
                return;
            }
            Vector2 impulse = normal * (-(1f + restitution) * along / inverseMassSum);
            impulse += (relative - normal * along) * (friction / inverseMassSum);
            a.dP -= impulse * inverseMassA;
            if (b != null)
            {
                b.dP += impulse * inverseMassB;
            }
        }
    }
}
