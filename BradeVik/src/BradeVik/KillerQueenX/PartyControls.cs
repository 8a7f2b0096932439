/*
 * Sets up a party panel's leave button and its position. The button label reads "Disband" or
 * "Leave Group" depending on leader status. Party size moves the panel and picks slanted or boxed
 * keyboard-hint sprites. SetLeaderControls and SetButtonsActive set whether the leave button is
 * active, and CheckPartyCount reads that state. Call CheckPartyCount after them so the sprites
 * match the button as it is now.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BradeVik.KillerQueenX
{
    public class PartyControls : MonoBehaviour
    {
        [SerializeField] private GameObject leaveButton;
        [SerializeField] private TextMeshProUGUI leaveText;
        [SerializeField] private TextMeshProUGUI leaveTextShadow;
        [SerializeField] private Image keyboardOutline;
        [SerializeField] private Image keyboardFill;
        [SerializeField] private Sprite slantOutline;
        [SerializeField] private Sprite boxOutline;
        [SerializeField] private Sprite slantFill;
        [SerializeField] private Sprite boxFill;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private ControllerUI leaveControllerUI;

        /// <summary>
        /// Read-only access, so other code can use the serialized group but cannot replace it.
        /// </summary>
        public CanvasGroup canvasGroup
        {
            get
            {
                return _canvasGroup;
            }
        }

        public void SetLeaderControls(bool showLeaderControls)
        {
            if (showLeaderControls)
            {
                leaveText.text = "Disband";
                leaveTextShadow.text = "Disband";
            }
            else
            {
                leaveText.text = "Leave Group";
                leaveTextShadow.text = "Leave Group";
            }

            // The button is activated in both cases, so hiding it afterwards needs
            // SetButtonsActive(false).
            leaveButton.gameObject.SetActive(true);
        }

        public void SetButtonsActive(bool leaveButtonActive)
        {
            // Force to active and reinit
            leaveButton.SetActive(true);
            leaveButton.SetActive(leaveButtonActive);
        }

        public void CheckPartyCount(int partyCount)
        {
            // With 2 or more members the panel moves to x = 20 and its sprites may change. With 1
            // or 0 members it returns to x = 0 and the sprites stay as they were. Only x changes;
            // y is kept.
            if (partyCount > 1)
            {
                rectTransform.anchoredPosition = new Vector2(20, rectTransform.anchoredPosition.y);
                if (keyboardOutline != null)
                {
                    // A hidden leave button gets slant sprites and a shown one gets box sprites.
                    // Only the outline is null-checked, so keyboardFill must be assigned whenever
                    // keyboardOutline is.
                    if (!leaveButton.gameObject.activeSelf)
                    {
                        keyboardOutline.sprite = slantOutline;
                        keyboardFill.sprite = slantFill;
                    }
                    else
                    {
                        keyboardOutline.sprite = boxOutline;
                        keyboardFill.sprite = boxFill;
                    }
                }
            }
            else
            {
                rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            }
        }
    }
}
