/// <summary>
/// CycleStart is 0 and CycleEnd is 10, bounding the cycle's value range.
/// </summary>
public enum BlackTeamSnailGateColors
{
    CycleStart,
    CycleEnd = 10,
}
