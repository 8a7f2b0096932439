/*
 * Starts the current layer-0 animation at a random normalized time so instances run out of phase,
 * then disables the Animator in low performance mode.
 */
using UnityEngine;

public class StarAnimationController : MonoBehaviour
{
    void Start()
    {
        Animator animator = GetComponent<Animator>();
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        animator.Play(state.fullPathHash, -1, Random.Range(0f, 1f));
        if (GameManager.GMInstance.lowPerformanceMode)
            animator.enabled = false;
    }
}
