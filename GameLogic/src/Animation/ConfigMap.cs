/*
 * Maps a state id to its Config. Looking up an id that is not present throws through the
 * Dictionary indexer.
 */
using System.Collections.Generic;

namespace GameLogic.Animation
{
    public class ConfigMap : Dictionary<int, Config>
    {
    }
}
