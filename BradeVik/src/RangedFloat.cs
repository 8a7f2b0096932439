/*
 * Serializable min and max pair, both defaulting to 1, sampled with Random.Range.
 */
using System;
using UnityEngine;

[Serializable]
public class RangedFloat
{
    public float minValue = 1;
    public float maxValue = 1;
}
