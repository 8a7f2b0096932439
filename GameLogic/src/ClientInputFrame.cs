/*
 * Holds the current and previous input command plus a flag about simulating children.
 */
using GameLogic.ServerCommands;

namespace GameLogic
{
    public struct ClientInputFrame 
    {
        public InputCommand currentInputCommand;
        public InputCommand lastInputCommand;
        public bool simulateChildren;
    }
}
