/*
 * Snail states: on the path, or at either gate, on either side.
 */
using GameLogic.Utility;

namespace GameLogic.zzzAIOld
{
    enum SnailState
    {
        Path,
        LeftGateCorrectSide,
        LeftGateIncorrectSide,
        RightGateCorrectSide,
        RightGateIncorrectSide
    }
}
