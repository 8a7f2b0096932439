/// <summary>
/// Normal is 0 and the colors run to Black at 3; End is 4, one past Black.
/// </summary>
public enum GateColors
{
    Normal,

    Blue,
    Gold,

    Black,
    End
}
