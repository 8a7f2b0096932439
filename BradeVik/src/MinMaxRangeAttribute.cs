/*
 * Attribute holding a min and max bound, fixed at construction; SimpleAudioEvent tags its pitch
 * range with it.
 */
using System;
using UnityEngine;

public class MinMaxRangeAttribute : Attribute
{
    #region Properties

    public float Min { get; private set; }
    public float Max { get; private set; }

    #endregion

    public MinMaxRangeAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
