/*
 * Shows the highlight overlay while the button is selected and turns pointer hover into selection,
 * so mouse and controller highlighting share one path.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonUI : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler
{
    public Image selectedOverlay;
    // Start is called before the first frame update
    public void Start()
    {

    }

    public void OnSelect(BaseEventData eventData)
    {
        if (selectedOverlay != null)
        {
            selectedOverlay.gameObject.SetActive(true);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (selectedOverlay != null)
        {
            selectedOverlay.gameObject.SetActive(false);
        }
        // Needs a Selectable on the same object; this clears its pointer-hover state once the
        // selection moves away.
        this.GetComponent<Selectable>().OnPointerExit(null);
    }

    #region IPointerEnterHandler implementation
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover does nothing while the EventSystem is already selecting or while the Selectable is
        // disabled.
        if (!EventSystem.current.alreadySelecting && GetComponent<Selectable>().enabled)
        {
            EventSystem.current.SetSelectedGameObject(this.gameObject);
        }
    }
    #endregion
}
