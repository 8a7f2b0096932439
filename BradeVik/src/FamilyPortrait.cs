/*
 * An ISnapshot view that fires the Intro trigger and titles itself "Family Portrait" for the
 * FamilyPortrait snapshot, or "Family Reunion" for any other snapshot; Outro does nothing.
 */
using UnityEngine;
using GameLogic;

public class FamilyPortrait : MonoBehaviour, ISnapshot {
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private DropShadowText text;

    public void Intro(GameState.EndGameSnapshot snapshot, Team winningTeam) {
        animator.SetTrigger("Intro");
        if(snapshot == GameState.EndGameSnapshot.FamilyPortrait)
            text.SetText("Family Portrait");
        else
            text.SetText("Family Reunion");
    }

    public void Outro() {
        //Do Nothing
    }
}
