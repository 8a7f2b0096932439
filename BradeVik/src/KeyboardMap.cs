/*
 * Fills a fixed pool of keyboard binding rows for one Rewired player. SetInputs hides every row
 * and resets the shared counter, then each user-assignable category hands its bound actions to the
 * next free rows, each showing the action name, key name and a key-cap sprite chosen by key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class KeyboardMap : LayoutMap
{
    [SerializeField] private KeyboardMap_Control[] controls;

    [SerializeField] private Sprite _smallButton;
    [SerializeField] private Sprite _bigButton;
    [SerializeField] private Sprite _medButton;
    [SerializeField] private Sprite _extButton;

    private int counter;

    public override void SetInputs(Player player)
    {
        counter = 0;

        //turn off all controls to begin
        for (int i = 0; i < controls.Length; i++)
        {
            controls[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < ReInput.mapping.ActionCategories.Count; i++)
        {
            InputCategory inputCategory = ReInput.mapping.ActionCategories[i];
            if (inputCategory == null)
                continue;
            if (!inputCategory.userAssignable)
                continue;
            AssignActionsFromCategory(ReInput.mapping.ActionCategories[i].id, player);
        }
    }

    private void AssignActionsFromCategory(int categoryID, Player player)
    {
        // Each of the player's keyboard maps is scanned separately, so an action bound in two maps
        // fills two rows.
        IList<Rewired.ControllerMap> allControllerMaps = player.controllers.maps.GetMaps(ControllerType.Keyboard, 0);

        for (int i = 0; i < allControllerMaps.Count; i++)
        {
            foreach (InputAction action in ReInput.mapping.UserAssignableActionsInCategory(categoryID, true))
            {
                ActionElementMap[] elementMaps = allControllerMaps[i].GetElementMapsWithAction(action.name);
                if(elementMaps != null && elementMaps.Length > 0)
                {
                    // Once rows run out, this call returns; later categories still call in but
                    // return at their first bound action.
                    if (counter >= controls.Length)
                        return;

                    KeyboardMap_Control control = controls[counter];
                    if (control == null) 
                        return;

                    control.gameObject.SetActive(true);
                    // Only the first binding is shown when an action has several keys.
                    control.actionText.SetText(elementMaps[0].actionDescriptiveName);
                    control.inputText.text = elementMaps[0].elementIdentifierName;

                    Sprite sprite = _smallButton;
                    // For example, Space takes the big cap, Tab, Shift and ESC the medium one, and
                    // any other key the small one.
                    switch(elementMaps[0].elementIdentifierName)
                    {
                        case "Space":
                            sprite = _bigButton;
                            break;
                        case "Tab":
                        case "Shift":
                            sprite = _medButton;
                            break;
                        case "ESC":
                            sprite = _medButton;
                            break;
                        default:
                            sprite = _smallButton;
                            break;
                    }

                    control.button.sprite = sprite;
                    // The image is resized to the chosen sprite's own pixel size, so wider keys
                    // get wider caps.
                    control.button.SetNativeSize();

                    counter = Mathf.Clamp(counter + 1, 0, controls.Length);
                }
            }
        }
    }
}
