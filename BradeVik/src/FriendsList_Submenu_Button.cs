/*
 * Shows a friends-list submenu button as highlighted while the event system has it selected.
 * Hovering with the pointer selects it, so mouse and controller share one highlight of enlarged
 * white text and overlay.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class FriendsList_Submenu_Button : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler
{
    public Image selectedOverlay;
    public TextMeshProUGUI text;

    public void OnSelect(BaseEventData eventData)
    {
        selectedOverlay.gameObject.SetActive(true);
        text.fontSize = 32;
        text.color = Color.white;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        selectedOverlay.gameObject.SetActive(false);
        text.color = BradeVik.KillerQueenX.ColorUtility.mutedTextColor;
        text.fontSize = 24;
        // Clears the Selectable's pointer-inside state so it does not keep showing a hover
        // highlight after selection moves elsewhere.
        GetComponent<Selectable>().OnPointerExit(null);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    void OnDisable()
    {
        selectedOverlay.gameObject.SetActive(false);
    }
}
