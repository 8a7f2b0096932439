/*
 * Names the league tiers. Placement is -1, so Bronze starts at 0.
 */
using System;

namespace GameLogic
{
    public class League
    {
        public enum Type
        {
            Placement = -1,
            Bronze,
            Silver,
            Gold,
            Platinum,
            Obsidian
        }
    }
}
