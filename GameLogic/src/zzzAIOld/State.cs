/*
 * Task states for fetching and delivering berries, riding or blocking the snail, plus None.
 */
using GameLogic.Utility;

namespace GameLogic.zzzAIOld
{
    enum State
    {
        None,
        // for berry
        FetchBerryFromStack,
        DeliverBerry,
        RideSnail,
        BlockSnail,
    }
}
