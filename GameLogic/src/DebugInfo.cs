/*
 * Holds one mutable, public list of integers that callers fill and read as debug data.
 */
using System.Collections.Generic;

using GameLogic.Utility;
using GameLogic.Utility.Extensions;
using GameLogic.Math;

namespace GameLogic
{
    public class DebugInfo
    {
        public List<int> cellsConsideredForPlayer = new List<int>();
    }
}
