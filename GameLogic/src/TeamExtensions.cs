/*
 * Extension helpers on Team.Color that classify a color, name it and map it to a small integer
 * index, with Red and Blue treated as the two playing teams and every other value falling through
 * to defaults.
 */
namespace GameLogic
{
    public static class TeamExtensions
    {
        public static bool IsGameTeam(this Team.Color color)
        {
            return color == Team.Color.Blue || color == Team.Color.Red;
        }

        /// <summary>
        /// Red is displayed as "Gold", and any value not named in a case yields "Blue".
        /// </summary>
        public static string ToString(this Team.Color color)
        {
            switch (color)
            {
                case Team.Color.None:
                    return "None";
                case Team.Color.Red:
                    return "Gold";
                case Team.Color.Blue:
                    return "Blue";
                case Team.Color.Spectator:
                    return "Spectator";
                default:
                    return "Blue";
            }
        }

        /// <summary>
        /// Red 0, Blue 1, Spectator 2; None and any other value share 3, the same value
        /// OtherTeamIndex returns for non-game colors.
        /// </summary>
        public static int Index(this Team.Color color)
        {
            switch (color)
            {
                case Team.Color.Red:
                    return 0;
                case Team.Color.Blue:
                    return 1;
                case Team.Color.Spectator:
                    return 2;
                default:
                    return 3;
            }
        }

        public static int OtherTeamIndex(this Team.Color color)
        {
            switch (color)
            {
                case Team.Color.Red:
                    return Team.Blue.Index();
                case Team.Color.Blue:
                    return Team.Red.Index();
                default:
                    return 3;
            }
        }

        /// <summary>
        /// Only the two game teams have an opposite; None, Spectator and any other value map to
        /// None.
        /// </summary>
        public static Team.Color OtherTeam(this Team.Color color)
        {
            switch (color)
            {
                case Team.Color.Red:
                    return Team.Blue;
                case Team.Color.Blue:
                    return Team.Red;
                default:
                    return Team.Color.None;
            }
        }
    }
}
