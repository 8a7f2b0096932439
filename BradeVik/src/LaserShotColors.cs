/// <summary>
/// Blue is 0 and Gold is 1; the black cycle runs from 2 to 12.
/// </summary>
public enum LaserShotColors
{
    Blue,
    Gold,

    BlackCycleStart,
    BlackCycleEnd = 12,
}
