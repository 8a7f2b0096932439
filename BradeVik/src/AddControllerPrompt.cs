/*
 * Shows the hint for adding players: ShowStartToJoin asks the game manager's input and party
 * managers which of two messages fits, and ToggleVisible shows or hides the whole prompt.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AddControllerPrompt : MonoBehaviour
{
    [SerializeField] private GameObject switchPrompt;
    [SerializeField] private DropShadowText _text;
    [SerializeField] private CanvasGroup _canvasGroup;
    public DropShadowText text
    {
        get
        {
            return _text;
        }
    }

    public void ShowStartToJoin(bool val)
    {
        // The join message needs both checks to pass, and switchPrompt is hidden on either branch.
        if (GameManager.GMInstance.inputManager.ControllerAvailable() && GameManager.GMInstance.partyManager.ControllersCanJoin() )
        {
            switchPrompt.SetActive(false);
            text.gameObject.SetActive(true); 
            text.SetText("Controller Detected, Press Any Button to Join");
        }
        else
        {
            switchPrompt.SetActive(false);
            text.gameObject.SetActive(true); 
            text.SetText("Plug In Additional Controllers To Add Players"); 
        }
    }

    public void ToggleVisible(bool val)
    {
        // Only the alpha changes; the group's interactable and raycast flags are left as they are.
        _canvasGroup.alpha = val ? 1 : 0;
    }
}
