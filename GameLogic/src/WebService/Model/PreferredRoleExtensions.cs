/*
 * Turns each PreferredRole into a lowercase word, or an empty string for unlisted values.
 */
namespace GameLogic.WebService.Model
{
    public static class PreferredRoleExtensions
    {
        /// <summary>
        /// Every enum already has an instance ToString(), which C# prefers over extensions, so
        /// role.ToString() never reaches this method. Call it as
        /// PreferredRoleExtensions.ToString(role).
        /// </summary>
        public static string ToString(this PreferredRole preferredRole) {
            switch(preferredRole) {
                case PreferredRole.Worker: {
                    return "worker";
                }
                case PreferredRole.Either: {
                    return "either";
                }
                case PreferredRole.Queen: {
                    return "queen";
                }
            }
            return "";
        }
    }
}
