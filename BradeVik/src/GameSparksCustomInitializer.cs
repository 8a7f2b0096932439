using UnityEngine;

/// <summary>
/// Scene component that picks the backend environment; the web service addresses
/// (GameLogic.AWS.CreateUrl) are chosen by it.
/// </summary>
public class GameSparksCustomInitializer : MonoBehaviour
{
    public static GameSparksCustomInitializer Instance;

    public GameLogic.Env environment;

    void Awake()
    {
        Instance = this;
    }
}
