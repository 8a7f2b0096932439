/// <summary>
/// Normal is 0, followed by Green, Yellow and Red at 1 to 3.
/// </summary>
public enum MorningStarAttackColors
{
    Normal,

    Green,
    Yellow,
    Red,
}
