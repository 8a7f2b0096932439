/*
 * Init readies the cancel container and subscribes Click to its held event; Click unsubscribes
 * itself, so one hold cancels quick match only once, then tells the role select.
 */
using UnityEngine;
public class RolePreference : MonoBehaviour
{
    public CancelContainer cancelContainer;
    BradeVik.KillerQueenX.RoleSelect roleSelect;

    public void Init(BradeVik.KillerQueenX.RoleSelect roleSelect)
    {
        cancelContainer.Init();
        cancelContainer.OnCancelButtonHeld += Click;
        this.roleSelect = roleSelect;
    }

    public void Click()
    {
        cancelContainer.OnCancelButtonHeld -= Click;
        this.roleSelect.CancelQuickMatch();
    }

    public void PlayCancelIntro()
    {
        cancelContainer.PlayAnim("Intro");
    }
}
