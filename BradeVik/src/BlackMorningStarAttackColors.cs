/// <summary>
/// Normal is 0; the green, yellow and red cycles span 5–15, 16–26 and 27–37.
/// </summary>
public enum BlackMorningStarAttackColors
{
    Normal,

    GreenCycleStart = 5,
    GreenCycleEnd = 15,
    
    YellowCycleStart = 16,
    YellowCycleEnd = 26,
    
    RedCycleStart = 27, 
    RedCycleEnd = 37,
}
