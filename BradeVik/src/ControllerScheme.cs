/// <summary>
/// Game or UI; IMatchGameMode.GetControllerScheme returns one of these two values.
/// </summary>
public enum ControllerScheme
{
    Game,
    UI,
}
