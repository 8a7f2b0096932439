/*
 * Models a gate with up to two upgrade slots, filled in enum order, plus timing for blessings.
 * Ids, counts and timing fields are marked for game-state serialization. HasUpgradeAvailable and
 * FirstAvailableUpgradeIndex read the slots, taking the entity's shield and speed state into
 * account. Bless makes every filled slot available again and records how long the gate went
 * between blessings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GameLogic.Math;
using GameLogic.Utility;
using GameLogic.Utility.Extensions;

namespace GameLogic
{
    [GameStateSerializerObject]
    public class TransformGate
    {
        [GameStateSerializerField]
        public UInt32 entityID;

        [GameStateSerializerField]
        public int upgradeCount;

        [GameStateSerializerField(false, 0, false, 0, GameStateSerializer.DeltaEncodingType.Normal)]
        public float timeBlessed;

        // How long a runner had the gate before being blessed
        [GameStateSerializerField(false, 0, false, 0, GameStateSerializer.DeltaEncodingType.Normal)]
        public float timeHeld;

        /// <summary>
        /// The slot array has this fixed length, so passing more than two upgrades to the
        /// constructor indexes past its end.
        /// </summary>
        const int MaxUpgradeCount = 2;

        public Upgrade[] upgrades;

        public bool selectionLocked;

        /// <summary>
        /// Fills every slot with an Upgrade object, so CopyTo can write into existing objects.
        /// </summary>
        public TransformGate()
        {
            upgrades = new Upgrade[MaxUpgradeCount];

            for (int i = 0; i < MaxUpgradeCount; ++i)
            {
                upgrades[i] = new Upgrade();
            }

            upgradeCount = 0;

            timeBlessed = 0;
            timeHeld = 0;
        }

        public TransformGate(UInt32 entityID, List<Upgrade.Type> upgrades) : this()
        {
            this.entityID = entityID;

            // Sorting by enum value makes slot order independent of input order: [Shield, Sword]
            // becomes Sword in slot 0 and Shield in slot 1.
            IOrderedEnumerable<Upgrade.Type> orderedUpgrades = upgrades.OrderBy(u => (int)u);

            for (int i = 0; i < orderedUpgrades.Count(); ++i)
            {
                this.upgrades[i].type = orderedUpgrades.ElementAt(i);
                this.upgrades[i].available = true;
                ++upgradeCount;
            }
        }

        /// <summary>
        /// The target gate's slots must already hold Upgrade objects, as both constructors ensure.
        /// </summary>
        public void CopyTo(TransformGate gate)
        {
            gate.entityID = entityID;
            gate.upgradeCount = upgradeCount;

            for (int i = 0; i < upgrades.Length; ++i)
            {
                upgrades[i].CopyTo(gate.upgrades[i]);
            }
        }

        /// <summary>
        /// Scans every slot, including unfilled ones, whose available flag stays at its default of
        /// false.
        /// </summary>
        public bool HasUpgradeAvailable()
        {
            bool hasUpgrade = false;

            for (int i = 0; i < upgrades.Length; ++i)
            {
                Upgrade upgrade = upgrades[i];

                if (upgrade.available)
                {
                    hasUpgrade = true;
                    break;
                }
            }

            return hasUpgrade;
        }

        /// <summary>
        /// Shield and Speed slots are skipped when the entity already has that effect. For example,
        /// with [Speed, Shield] and an entity that is boosted but has no shield, the result is 1.
        /// When no slot qualifies, the result is 0, the same as slot 0.
        /// </summary>
        public UInt32 FirstAvailableUpgradeIndex(Entity entity)
        {
            UInt32 index = 0;

            for (UInt32 i = 0; i < upgradeCount; ++i)
            {
                Upgrade upgrade = upgrades[i];

                if (upgrade.available)
                {
                    bool addUpgrade = false;

                    if (upgrade.type != Upgrade.Type.Shield && upgrade.type != Upgrade.Type.Speed)
                    {
                        addUpgrade = true;
                    }
                    else if (upgrade.type == Upgrade.Type.Shield && !entity.hasShield)
                    {
                        addUpgrade = true;
                    }
                    else if (upgrade.type == Upgrade.Type.Speed && !entity.hasSpeedBoost)
                    {
                        addUpgrade = true;
                    }

                    if (addUpgrade)
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Sets all upgrades to be available
        /// </summary>
        /// <returns>
        /// Returns true if this function had an effect (at least 1 upgrade was unavailable)
        /// </returns>
        public bool Bless(Game game)
        {
            // Counts only slots that flip from unavailable to available, which decides the return
            // value.
            int availableUpgradeCount = 0;

            for (int i = 0; i < upgradeCount; ++i)
            {
                if (!upgrades[i].available)
                {
                    upgrades[i].available = true;

                    availableUpgradeCount++;
                }
            }

            // timeHeld is the gap since the previous blessing, for example 55 - 40 = 15; the first
            // blessing leaves it unchanged.
            if (timeBlessed > 0)
            {
                timeHeld = game.gameState.serverTime - timeBlessed;
            }

            timeBlessed = game.gameState.serverTime;

            return availableUpgradeCount > 0;
        }
    }
}
