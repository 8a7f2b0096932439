/*
 * At Start, each pulse animator restarts its current layer-0 state at a random normalized time
 * between 0 and 1, so the pulses play out of step.
 */
using UnityEngine;
using DG.Tweening;
using GameSparks.Api.Requests;
using GameLogic.Utility;

public class MapBackground : MonoBehaviour
{
    [SerializeField] private Animator[] pulseAnimators;

    void Start()
    {
        for (int i = 0; i < pulseAnimators.Length; i++)
        {
            AnimatorStateInfo animationState = pulseAnimators[i].GetCurrentAnimatorStateInfo(0);
            pulseAnimators[i].Play(animationState.fullPathHash, -1, Random.Range(0f, 1f));
        }
    }
}
