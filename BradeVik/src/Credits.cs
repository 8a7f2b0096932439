/*
 * Scrolls a credits RectTransform upward until it reaches a set height, waits, snaps it back to
 * where it started and, after another delay, scrolls again, looping for as long as the component
 * runs.
 */
using UnityEngine;

public class Credits : MonoBehaviour
{
    #region Fields
    bool isScrolling;

    private float startCreditsYPosition = -2430f;
    public RectTransform creditsScrollText;
    public float maximumCreditsYPosition;
    public float scrollSpeed;
    public float scrollStartDelay = 4f;
    public float scrollResetDelay = 4f;
    public float scrollStartAfterResetDelay = 2f;

    #endregion

    #region Scroll Control
    private void Awake()
    {
        // The serialized start value is replaced by the text's actual position, so Reset returns
        // to wherever the scene placed it.
        startCreditsYPosition = creditsScrollText.anchoredPosition.y;
    }

    private void StartScrolling()
    {
        isScrolling = true;
    }

    public void StopScrolling()
    {
        isScrolling = false;
    }

    public void Reset()
    {
        creditsScrollText.anchoredPosition = new Vector2(creditsScrollText.anchoredPosition.x, startCreditsYPosition);
        // Invoke looks the method up by name, so renaming StartScrolling or Reset silently breaks
        // the loop.
        Invoke("StartScrolling", scrollStartAfterResetDelay);
    }

    #endregion

    #region Runtime
    private void Update()
    {
        if (isScrolling)
        {
            // Moves up by scrollSpeed units per second; once y reaches maximumCreditsYPosition
            // scrolling stops and Reset runs after scrollResetDelay seconds.
            if (creditsScrollText.anchoredPosition.y < maximumCreditsYPosition)
            {
                creditsScrollText.anchoredPosition = new Vector2(creditsScrollText.anchoredPosition.x, creditsScrollText.anchoredPosition.y + (scrollSpeed * Time.deltaTime));
            }
            else
            {
                StopScrolling();
                Invoke("Reset", scrollResetDelay);
            }
        }
    }
    #endregion
}
