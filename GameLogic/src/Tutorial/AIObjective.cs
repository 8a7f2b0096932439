namespace GameLogic.Tutorial
{
    /// <summary>
    /// What a tutorial AI spawned at a map spawn location works towards; None is the map default.
    /// </summary>
    public class AIObjective
    {
        public enum Type
        {
            None,
            Stationary,
            AvoidQueen,
            Economy,
            Snail,
            Attack,
            All
        }
    }
}
