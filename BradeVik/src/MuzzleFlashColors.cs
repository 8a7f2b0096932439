/// <summary>
/// Blue is 0 and Gold is 1; the black cycle spans 2 through 12.
/// </summary>
public enum MuzzleFlashColors
{
    Blue,
    Gold,

    BlackCycleStart,
    BlackCycleEnd = 12,
}
