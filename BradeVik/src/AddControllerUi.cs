/*
 * Passes the chosen controller applet to the game manager, then closes this overlay.
 */
using System;
using Rewired;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Logger = GameLogic.Utility.Logger;

public class AddControllerUI : UIView
{
    [SerializeField]
    private Button                  _closeButton;
    public void SelectControllerApplet(Int32 val)
    {
        GameManager.GMInstance.EnableControllerApplet(val);
        // Invoking the button runs its listeners, so closing follows the same path as a click.
        _closeButton.onClick.Invoke();
    }

    public void Close()
    {
        if (uiManager != null)
            uiManager.CloseOverlay(true);             
    }

}
