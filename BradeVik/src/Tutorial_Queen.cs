/*
 * Hides this object after reporting the animation complete to the tutorial selection, passing
 * false or true to CompleteAnim.
 */
using GameLogic;
using UnityEngine;

public class Tutorial_Queen : MonoBehaviour
{
    [SerializeField]
    TutorialSelection tutorialSelection;

    public void Disable()
    {
        tutorialSelection.CompleteAnim(false);
        gameObject.SetActive(false);
    }

    public void DisableWithCallback()
    {
        tutorialSelection.CompleteAnim(true);
        gameObject.SetActive(false);
    }
}
