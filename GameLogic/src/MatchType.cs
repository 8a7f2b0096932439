using GameLogic.WebService.Model;

namespace GameLogic
{
    public enum MatchType
    {
        /// <summary>
        /// Custom is fixed at 0; the rest follow in order, and End is a count sentinel.
        /// </summary>
        Custom = 0,
        Ranked,
        Unranked,
        Tutorial,
        Local,
        End,
        /// <summary>
        /// Team layouts of the skin selection screen; they follow End so the numbers above keep.
        /// </summary>
        FFA,
        Onslaught
    }
}
