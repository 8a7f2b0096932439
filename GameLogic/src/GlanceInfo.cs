/*
 * Pairs a glance type with the ids of two entities, A and B.
 */
using System;

using GameLogic.Animation;
using GameLogic.Interfaces;
using GameLogic.Math;

namespace GameLogic
{
    public struct GlanceInfo
    {
        public Entity.GlanceType glanceType;
        public UInt32 entityAID;
        public UInt32 entityBID;
    };
}
