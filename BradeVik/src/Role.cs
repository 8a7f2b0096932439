/*
 * One choice in a role-selection list. Hovering with the pointer moves the shared control's cursor
 * to this choice, and Submit confirms it. Both push the control's current role and confirmed flag
 * to the party manager for this input. Init must supply the control before either runs.
 */
using GameLogic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Role : MonoBehaviour, IPointerEnterHandler
{
    RoleSelectionControl control;
    int index;
    int inputId;

    private AudioEvent selectSound;
    private AudioEvent toggleSound;

    public void Awake()
    {
        toggleSound = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.menuToggle);
        selectSound = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.menuSelect);
    }

    public void Init(RoleSelectionControl control, int index, int inputId)
    {
        this.control = control;
        this.index = index;
        this.inputId = inputId;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        control.MoveTo(index);
        SoundManager.PlaySFX(toggleSound);
        GameManager.GMInstance.partyManager.UpdateRole(inputId, control.preferredRole, control.confirmed);
        control.TriggerMousePointerEnter();
    }

    public void Submit()
    {
        control.MoveTo(index);
        control.ConfirmSelection(true);
        // Only input 0 also stores the party's preferred role; every input still gets UpdateRole.
        if (inputId == 0)
        {
            GameManager.GMInstance.partyManager.SetPreferredRole(control.preferredRole);
        }
        GameManager.GMInstance.partyManager.UpdateRole(inputId, control.preferredRole, control.confirmed);
        control.TriggerMousePointerEnter();
        SoundManager.PlaySFX(selectSound);
    }
}
