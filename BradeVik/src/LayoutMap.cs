/*
 * Fills a gamepad layout screen with the names of the actions bound for a Rewired player.
 * ControllerMap.SetInputs first blanks and hides every label, then walks each user-assignable
 * action category. For the player's last active controller it resolves each binding through the
 * gamepad template and passes the template element's name and the action's name to
 * MapActionNameToController, which shows the matching labels and writes or appends the text.
 * Labels with nothing mapped stay hidden, and the whole screen stays blank when the last active
 * controller has no gamepad template.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for layout screens that label controls from a player's current bindings.
/// </summary>
public abstract class LayoutMap : MonoBehaviour
{
    //This should take in a player and assign all of the tags used to what is currently being used
    public abstract void SetInputs(Player player);
}

public class ControllerMap : LayoutMap
{
    /// <summary>
    /// The label's parent object is what gets hidden and shown, so every assigned label needs a
    /// parent.
    /// </summary>
    [SerializeField]
    private DropShadowText rightShoulder1;
    [SerializeField]
    private DropShadowText leftShoulder1;
    [SerializeField]
    private DropShadowText rightShoulder2;
    [SerializeField]
    private DropShadowText leftShoulder2;

    [SerializeField]
    private DropShadowText dPadUp;
    [SerializeField]
    private DropShadowText dPadDown;
    [SerializeField]
    private DropShadowText dPadLeft;
    [SerializeField]
    private DropShadowText dPadRight;

    [SerializeField]
    private DropShadowText actionBottomRow1;
    [SerializeField]
    private DropShadowText actionBottomRow2;
    [SerializeField]
    private DropShadowText actionTopRow1;
    [SerializeField]
    private DropShadowText actionTopRow2;

    [SerializeField]
    private DropShadowText start;
    [SerializeField]
    private DropShadowText select;

    // These two blocks are analogs
    [SerializeField]
    private DropShadowText analogLeftUp;
    [SerializeField]
    private DropShadowText analogLeftDown;
    [SerializeField]
    private DropShadowText analogLeftLeft;
    [SerializeField]
    private DropShadowText analogLeftRight;
    [SerializeField]
    private DropShadowText analogRightUp;
    [SerializeField]
    private DropShadowText analogRightDown;
    [SerializeField]
    private DropShadowText analogRightLeft;
    [SerializeField]
    private DropShadowText analogRightRight;

    public override void SetInputs(Player player)
    {
        // Clearing has to come first: MapActionNameToController appends to whatever text a label
        // already holds, so a repeat call would otherwise add the bindings after the old ones.
        ClearInputs();

        // Categories are visited by index, and each one adds its bindings to the same labels, so
        // one label can collect actions from several categories.
        for (int i = 0; i < ReInput.mapping.ActionCategories.Count; i++)
        {
            InputCategory actionCategory = ReInput.mapping.ActionCategories[i];
            if (actionCategory != null && actionCategory.userAssignable)
                AssignActionsFromCategory(ReInput.mapping.ActionCategories[i].id, player);
        }
    }

    private void AssignActionsFromCategory(int categoryID, Player player)
    {
        // With no last active controller, or one without a gamepad template, this is null and
        // every label stays cleared.
        var gamepadControllerTemplate = player.controllers.GetLastActiveController()?.GetTemplate<IGamepadTemplate>();
        if (gamepadControllerTemplate == null)
        {
            return;
        }

        // Maps come from the same last active controller, so bindings on the player's other
        // controllers are not shown.
        var maps = player.controllers.maps.GetMaps(player.controllers.GetLastActiveController());
        for (int i = 0; i < maps.Count; i++)
        {
            // The action list is fetched again for each map, and each action's element maps in
            // that map are looked up by action id.
            var actions = ReInput.mapping.UserAssignableActionsInCategory(categoryID, true);

            foreach (var action in actions)
            {
                var actionMaps = maps[i].GetElementMapsWithAction(action.id);

                if (actionMaps != null)
                {
                    for (int j = 0; j < actionMaps.Length; j++)
                    {
                        List<ControllerTemplateElementTarget> targets = new List<ControllerTemplateElementTarget>();
                        // The template turns a controller-specific binding into generic gamepad
                        // elements. One binding can give several targets, and each target's
                        // descriptive name, such as "D-Pad Up" or "Left Stick X", picks the
                        // labels.
                        gamepadControllerTemplate.GetElementTargets(actionMaps[j], targets);
                        for (int k = 0; k < targets.Count; k++)
                        {
                            MapActionNameToController(targets[k].descriptiveName, actionMaps[j].actionDescriptiveName);
                        }
                    }
                }
                else
                {
                    // An action with no element maps in this map is logged and otherwise skipped.
                    Debug.LogWarning(action.descriptiveName + " mapping null");
                }
            }
        }
    }

    private void ClearInputs()
    {
        // Every assigned label gets empty text and a hidden parent; null fields are passed over,
        // so a layout can leave out any control.
        if (rightShoulder1 != null)
        {
            rightShoulder1.SetText("");
            rightShoulder1.transform.parent.gameObject.SetActive(false);
        }
        if (leftShoulder1 != null)
        {
            leftShoulder1.SetText("");
            leftShoulder1.transform.parent.gameObject.SetActive(false);
        }
        if (rightShoulder2 != null)
        {
            rightShoulder2.SetText("");
            rightShoulder2.transform.parent.gameObject.SetActive(false);
        }
        if (leftShoulder2 != null)
        {
            leftShoulder2.SetText("");
            leftShoulder2.transform.parent.gameObject.SetActive(false);
        }
        if (dPadUp != null)
        {
            dPadUp.SetText("");
            dPadUp.transform.parent.gameObject.SetActive(false);
        }
        if (dPadDown != null)
        {
            dPadDown.SetText("");
            dPadDown.transform.parent.gameObject.SetActive(false);
        }
        if (dPadLeft != null)
        {
            dPadLeft.SetText("");
            dPadLeft.transform.parent.gameObject.SetActive(false);
        }
        if (dPadRight != null)
        {
            dPadRight.SetText("");
            dPadRight.transform.parent.gameObject.SetActive(false);
        }
        if (analogRightUp != null)
        {
            analogRightUp.SetText("");
            analogRightUp.transform.parent.gameObject.SetActive(false);
        }
        if (analogRightDown != null)
        {
            analogRightDown.SetText("");
            analogRightDown.transform.parent.gameObject.SetActive(false);
        }
        if (analogRightLeft != null)
        {
            analogRightLeft.SetText("");
            analogRightLeft.transform.parent.gameObject.SetActive(false);
        }
        if (analogRightRight != null)
        {
            analogRightRight.SetText("");
            analogRightRight.transform.parent.gameObject.SetActive(false);
        }
        if (analogLeftUp != null)
        {
            analogLeftUp.SetText("");
            analogLeftUp.transform.parent.gameObject.SetActive(false);
        }
        if (analogLeftDown != null)
        {
            analogLeftDown.SetText("");
            analogLeftDown.transform.parent.gameObject.SetActive(false);
        }
        if (analogLeftLeft != null)
        {
            analogLeftLeft.SetText("");
            analogLeftLeft.transform.parent.gameObject.SetActive(false);
        }
        if (analogLeftRight != null)
        {
            analogLeftRight.SetText("");
            analogLeftRight.transform.parent.gameObject.SetActive(false);
        }
        if (actionBottomRow1 != null)
        {
            actionBottomRow1.SetText("");
            actionBottomRow1.transform.parent.gameObject.SetActive(false);
        }
        if (actionBottomRow2 != null)
        {
            actionBottomRow2.SetText("");
            actionBottomRow2.transform.parent.gameObject.SetActive(false);
        }
        if (actionTopRow1 != null)
        {
            actionTopRow1.SetText("");
            actionTopRow1.transform.parent.gameObject.SetActive(false);
        }
        if (actionTopRow2 != null)
        {
            actionTopRow2.SetText("");
            actionTopRow2.transform.parent.gameObject.SetActive(false);
        }
        if (start != null)
        {
            start.SetText("");
            start.transform.parent.gameObject.SetActive(false);
        }
        if (select != null)
        {
            select.SetText("");
            select.transform.parent.gameObject.SetActive(false);
        }
    }

    private void MapActionNameToController(string position, string description)
    {
        // A list because an axis name fills two labels: "Left Stick X" writes to both the left and
        // right labels of that stick, and "Left Stick Y" to both up and down.
        var dropShadowTexts = new List<DropShadowText>();

        switch (position)
        {
            case "Action Bottom Row 1":
                dropShadowTexts.Add(actionBottomRow1);
                break;
            case "Action Bottom Row 2":
                dropShadowTexts.Add(actionBottomRow2);
                break;
            case "Action Top Row 1":
                dropShadowTexts.Add(actionTopRow1);
                break;
            case "Action Top Row 2":
                dropShadowTexts.Add(actionTopRow2);
                break;
            case "D-Pad Up":
                dropShadowTexts.Add(dPadUp);
                break;
            case "D-Pad Right":
                dropShadowTexts.Add(dPadRight);
                break;
            case "D-Pad Left":
                dropShadowTexts.Add(dPadLeft);
                break;
            case "D-Pad Down":
                dropShadowTexts.Add(dPadDown);
                break;
            case "Right Shoulder 1":
                dropShadowTexts.Add(rightShoulder1);
                break;
            case "Right Shoulder 2":
                dropShadowTexts.Add(rightShoulder2);
                break;
            case "Left Shoulder 1":
                dropShadowTexts.Add(leftShoulder1);
                break;
            case "Left Shoulder 2":
                dropShadowTexts.Add(leftShoulder2);
                break;
            case "Left Stick X":
                dropShadowTexts.Add(analogLeftLeft);
                dropShadowTexts.Add(analogLeftRight);
                break;
            case "Left Stick Y":
                dropShadowTexts.Add(analogLeftUp);
                dropShadowTexts.Add(analogLeftDown);
                break;
            case "Left Stick Up":
                dropShadowTexts.Add(analogLeftUp);
                break;
            case "Left Stick Down":
                dropShadowTexts.Add(analogLeftDown);
                break;
            case "Left Stick Left":
                dropShadowTexts.Add(analogLeftLeft);
                break;
            case "Left Stick Right":
                dropShadowTexts.Add(analogLeftRight);
                break;
            case "Right Stick Up":
                dropShadowTexts.Add(analogRightUp);
                break;
            case "Right Stick Down":
                dropShadowTexts.Add(analogRightDown);
                break;
            case "Right Stick Left":
                dropShadowTexts.Add(analogRightLeft);
                break;
            case "Right Stick Right":
                dropShadowTexts.Add(analogRightRight);
                break;
            case "Right Stick X":
                dropShadowTexts.Add(analogRightLeft);
                dropShadowTexts.Add(analogRightRight);
                break;
            case "Right Stick Y":
                dropShadowTexts.Add(analogRightUp);
                dropShadowTexts.Add(analogRightDown);
                break;
            // "Center 2" goes to start and "Center 1" to select. A name not listed here leaves the
            // list empty, and the method does nothing.
            case "Center 2":
                dropShadowTexts.Add(start);
                break;
            case "Center 1":
                dropShadowTexts.Add(select);
                break;
        }

        for (int i = 0; i < dropShadowTexts.Count; i++)
        {
            DropShadowText text = dropShadowTexts[i];

            if (text != null)
            {
                // Shown before the text is written, which undoes the hide from ClearInputs for
                // each label that receives a binding.
                text.transform.parent.gameObject.SetActive(true);

                // Add Color for Killer Queen X assigned inputs, not perfect, but it works
                if (description.Contains("Alert"))
                {
                    if (!description.Contains("Hold"))
                    {
                        description = description.Replace(" Alert", "");
                    }
                    description = "<color=#FE5451>" + description;
                }
                else if (description.Contains("Emote"))
                {
                    if (!description.Contains("Hold"))
                    {
                        description = description.Replace(" Emote", "");
                    }
                    description = "<color=#6BA9C8>" + description;
                }

                string textString = "";

                // An empty label takes the description. A different existing text is kept and the
                // new one is appended after a grey " / ", so "Jump" plus "Dash" gives
                // "Jump<color=#A6A6A6> / Dash". Identical text is left as it is, so a binding
                // reached twice is not repeated.
                if (text.GetText() == "")
                    textString = description;
                else if (description != text.GetText())
                    textString = text.GetText() + "<color=#A6A6A6> / " + description;
                else
                    textString = text.GetText();

                text.SetText(textString);
            }
            else
            {
                // A matched case whose label field is unassigned is only logged with its position
                // name.
                Debug.Log(position);
            }
        }
    }
}
