/// <summary>
/// Blue is 0 and Gold is 1, followed by a cycle range from 2 to 12.
/// </summary>
public enum QueenSpawnColors
{
    Blue,
    Gold,
    
    CycleStart,
    CycleEnd = 12,
}
