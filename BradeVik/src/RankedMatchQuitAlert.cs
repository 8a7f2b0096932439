/*
 * Runs a confirmation panel over the pause menu. Show plays the intro, focuses the stay button and
 * turns on the overlay image. Hide plays the outro and gives focus back to the pause menu's exit
 * button. ExitMatch disables its own exit button before handing off to the pause menu, and
 * ResetTriggers clears both pending animator triggers.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankedMatchQuitAlert : MonoBehaviour
{
    [SerializeField]
    PauseMenu pauseMenu;
    [SerializeField]
    Button stayButton;
    [SerializeField]
    Button exitMatchButton;
    [SerializeField]
    Animator animator;
    [SerializeField]
    Image pauseMenuOverlay;

    public void Show()
    {
        animator.SetTrigger("Intro");
        stayButton.Select();
        pauseMenuOverlay.enabled = true;
        exitMatchButton.enabled = true;
    }

    public void Hide()
    {
        animator.SetTrigger("Outro");
        pauseMenu.exitMatchButton.Select();
        pauseMenuOverlay.enabled = false;
    }

    public void ExitMatch()
    {
        exitMatchButton.enabled = false;
        pauseMenu.ExitMatch();
    }

    public void ResetTriggers()
    {
        animator.ResetTrigger("Intro");
        animator.ResetTrigger("Outro");
        pauseMenuOverlay.enabled = false;
    }
}
