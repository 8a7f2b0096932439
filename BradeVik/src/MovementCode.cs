/// <summary>
/// Jump skips 3 to take 4, so Left, Right and Jump each occupy a separate bit.
/// </summary>
public enum MovementCode
{
    None,

    Left,
    Right,

    Jump = 4,
}
