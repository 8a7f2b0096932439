/*
 * Sets up an alert dialog's buttons and text colors on top of UIView. UpdateUI links every child
 * of buttonContainer into one left-to-right chain of explicit navigation and tags the first one
 * "FirstSelectable" before calling the base UpdateUI. Assigning the type property recolors the
 * title and body. ExecuteInEditMode makes the script run in the editor as well.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

[ExecuteInEditMode]
public class AlertUI : UIView
{
    public enum Type
    {
        Normal,
        Warning
    }

    public GameObject confirmButtonPrefab;
    public GameObject confirmButtonSlantedPrefab;
    public GameObject cancelButtonPrefab;
    public GameObject buttonContainer;
    public DropShadowText bodyText;
    public DropShadowText titleText;

    public bool canBeClosedByCancel = true;

    [SerializeField]
    private Type _type = Type.Normal;
    /// <summary>
    /// Only the property setter recolors; a value written straight into the serialized _type field
    /// leaves the text colors unchanged.
    /// </summary>
    public Type type
    {
        get
        {
            return this._type;
        }
        set
        {
            this._type = value;
            UpdateFontColorsForType();
        }
    }

    public Color normalHeaderColor;
    public Color warningHeaderColor;
    public Color normalBodyColor;
    public Color warningBodyColor;

    public override bool CanBeClosedByCancel()
    {
        return canBeClosedByCancel;
    }

    public override void UpdateUI()
    {
        Button lastButton = null;
        // Each child must carry a Button, or GetComponent returns null and the navigation access
        // throws. With buttons A, B and C: A gets the tag, then B.left=A and A.right=B, then
        // C.left=B and B.right=C, so A has no left link and C has no right link.
        for (int i = 0; i < buttonContainer.transform.childCount; i++)
        {
            Button curButton = buttonContainer.transform.GetChild(i).GetComponent<Button>();
            Navigation curButtonNav = curButton.navigation;
            curButtonNav.mode = Navigation.Mode.Explicit;

            // skips the first iteration because we have no last button yet
            if (i != 0)
            {
                curButtonNav.selectOnLeft = lastButton;

                // Navigation is a struct, so the copy has to be changed and then assigned back for
                // the change to take effect.
                Navigation lastButtonNav = lastButton.navigation;
                lastButtonNav.selectOnRight = curButton;
                lastButton.navigation = lastButtonNav;
            }
            else
            {
                curButton.gameObject.tag = "FirstSelectable";
            }

            curButton.navigation = curButtonNav;
            lastButton = curButton;
        }

        base.UpdateUI();
    }

    private void UpdateFontColorsForType()
    {
        Color headerColor;
        Color bodyColor;
        if (this._type == Type.Normal)
        {
            headerColor = this.normalHeaderColor;
            bodyColor = this.normalBodyColor;
        }
        else
        {
            headerColor = this.warningHeaderColor;
            bodyColor = this.warningBodyColor;
        }

        this.titleText.SetTopColor(headerColor);
        this.bodyText.SetTopColor(bodyColor);
    }
}
