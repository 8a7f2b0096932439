/*
 * Wraps a single log event kind covering game and match start and stop, deaths, transformations,
 * gate changes, and debug errors and warnings.
 */
namespace GameLogic.Utility
{
    public struct LogEvent
    {
        public enum Type
        {
            /// <summary>
            /// Game logs
            /// </summary>
            GameStart,

            GameStop,
            /// <summary>
            /// Match logs
            /// </summary>
            MatchStart,

            MatchStop,
            Death,
            Transformation,

            GateEmpty,

            GateReplenished,

            GateSwitchedTeam,

            /// <summary>
            /// Debug
            /// </summary>
            Error,
            Warning,

            /// <summary>
            /// End is last, so its value equals the number of kinds before it.
            /// </summary>
            End
        }

        public Type type;
    }
}
