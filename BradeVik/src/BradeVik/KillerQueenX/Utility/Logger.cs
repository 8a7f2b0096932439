namespace BradeVik.KillerQueenX.Utility
{
    /// <summary>
    /// The client's logger is the game logic's named logger; Log is the shared unnamed one.
    /// </summary>
    public class Logger : GameLogic.Utility.Logger
    {
        public static readonly Logger Log = new Logger("");

        public Logger(string name) : base(name)
        {
        }
    }
}
