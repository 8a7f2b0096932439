/*
 * Shows the keyboard prompts for Keyboard and for Mouse, and shows the controller prompts for any
 * other ControllerType, such as a joystick. Exactly one of the two objects is active after each
 * call.
 */
using UnityEngine;
using Rewired;

public class MouseControllerSwapContainer : MonoBehaviour
{
    public GameObject keyboard;
    public GameObject controller;
    [SerializeField] private ControllerUI controllerUI;

    public void ToggleInputType(ControllerType type)
    {
        switch (type)
        {
            case ControllerType.Keyboard:
                keyboard.SetActive(true);
                controller.SetActive(false);
                break;
            case ControllerType.Mouse:
                keyboard.SetActive(true);
                controller.SetActive(false);
                break;
            default:
                keyboard.SetActive(false);
                controller.SetActive(true);
                break;
        }
    }
}
