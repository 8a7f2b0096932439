/*
 * Shows the alert by activating its object, and hides it through an Animator trigger.
 */
using UnityEngine;

public class PostMatchDisconnectAlert : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        // This only sets the trigger, so the object stays active here.
        animator.SetTrigger("Outro");
    }
}
