/*
 * Signed force direction: Attractive is 1 and Repulsive is -1.
 */
namespace GameLogic.AI.PotentialFields
{
    public enum ForceType
    {
        Attractive = 1,
        Repulsive = -1
    }
}
