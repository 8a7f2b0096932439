/*
 * An ISnapshot view that only fires its animator's Intro trigger, whatever the snapshot or winning
 * team; Outro does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class BasicSnapshot : MonoBehaviour, ISnapshot {

    [SerializeField]
    Animator animator;
    public void Intro(GameLogic.GameState.EndGameSnapshot snapshot, GameLogic.Team winningTeam) {
        animator.SetTrigger("Intro");
    }

    public void Outro() {
        //Do nothing
    }
}
