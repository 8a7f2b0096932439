using UnityEngine;

/// <summary>
/// The instructions panel shown before a match starts, with the last seconds of the countdown.
/// </summary>
public class ThreeWaysToWinUI : MonoBehaviour
{
    [SerializeField]
    private DropShadowText countdownText;

    /// <summary>
    /// Puts the panel in the canvas container, over the scene's anchor object (foreground).
    /// </summary>
    public void Init(GameObject canvas, GameObject canvasContainer, GameObject foreground, bool isTutorial)
    {
        transform.SetParent(canvasContainer.transform, false);
        transform.position = foreground.transform.position;
    }

    public void UpdateCountdown(int countdown)
    {
        countdownText.SetText(countdown.ToString());
    }
}
