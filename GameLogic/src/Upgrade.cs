/*
 * Represents one upgrade slot, an availability flag plus a type, copied by value through CopyTo.
 * Static state holds image paths rebuilt from configuration and a reused builder for the developer
 * console legend. UpgradeTypeFromAttackType maps an attack type to the matching upgrade type,
 * falling back to None.
 */
using System.Collections.Generic;
using System.Text;

using GameLogic.Math;

using GameLogic.Utility;

namespace GameLogic
{
    [GameStateSerializerObject]
    public class Upgrade
    {
        [GameStateSerializerField]
        public bool available;

        [GameStateSerializerField]
        public Type type;

        public struct TypeComparer : IEqualityComparer<Type>
        {
            public bool Equals(Type x, Type y)
            {
                return x == y;
            }

            public int GetHashCode(Type obj)
            {
                return ((int)obj).GetHashCode();
            }
        }

        /// <summary>
        /// None and End bound the real types, and the legend lists values 1 through End-1, so new
        /// types go before End.
        /// </summary>
        public enum Type
        {
            None = 0,
            Sword,
            MorningStar,
            PhysicalMorningStar,
            KFP3,
            Lance,
            Laser,
            Speed,
            Shield,
            End
        }

        /// <summary>
        /// Shared by every ListDevConMenu call and reset at the start of each one.
        /// </summary>
        private static StringBuilder devConStringBuilder;

        public static Dictionary<Upgrade.Type, string> imagePaths;

        static Upgrade()
        {
            devConStringBuilder = new StringBuilder();
            imagePaths = new Dictionary<Type, string>();
        }

        /// <summary>
        /// Rebuilds the map from scratch: disabled entries get no path, and a later entry with the
        /// same type overwrites an earlier one.
        /// </summary>
        public static void UpdateConfig(List<GameConfigurationSerializer.Upgrade> upgrades)
        {
            imagePaths.Clear();
            foreach (GameConfigurationSerializer.Upgrade upgrade in upgrades)
            {
                if (upgrade.enabled)
                {
                    imagePaths[upgrade.type] = upgrade.imagePath;
                }
            }
        }

        public void CopyTo(Upgrade upgrade)
        {
            upgrade.available = available;
            upgrade.type = type;
        }

        public static string ListDevConMenu()
        {
            // Setting Length to 0 empties the builder, which allows Capacity to be set to 0 and
            // release its buffer.
            devConStringBuilder.Length = 0;
            devConStringBuilder.Capacity = 0;

            devConStringBuilder.AppendLine("Upgrade Legend:");
            // Produces one line per type, such as "- Sword : 1".
            for (int i = 1; i < (int)Type.End; ++i)
            {
                Type upgrade = (Type)i;
                devConStringBuilder.Append("- ");
                devConStringBuilder.Append(upgrade.ToString());
                devConStringBuilder.Append(" : ");
                devConStringBuilder.Append(i);
                devConStringBuilder.Append("\n");
            }

            return devConStringBuilder.ToString();
        }

        /// <summary>
        /// Attack types without a case map to None; this mapping never yields PhysicalMorningStar
        /// or Speed.
        /// </summary>
        public static Type UpgradeTypeFromAttackType(Attack.Type attackType)
        {
            Type upgradeType = Type.None;

            switch (attackType)
            {
                case Attack.Type.Sword:
                    upgradeType = Type.Sword;
                    break;
                case Attack.Type.MorningStar:
                    upgradeType = Type.MorningStar;
                    break;
                case Attack.Type.Shield:
                    upgradeType = Type.Shield;
                    break;
                case Attack.Type.KFP3:
                    upgradeType = Type.KFP3;
                    break;
                case Attack.Type.Lance:
                    upgradeType = Type.Lance;
                    break;
                case Attack.Type.Laser:
                    upgradeType = Type.Laser;
                    break;
            }

            return upgradeType;
        }
    }
}
