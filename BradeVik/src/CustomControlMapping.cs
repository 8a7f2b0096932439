/*
 * Opens the Rewired ControlMapper and then adjusts its UI: clears stale selection highlights,
 * focuses the first keyboard binding, hides the calibrate button, hides the settings and map
 * categories group when voice is disabled in the game's cvars, and moves the input list scrollbar
 * to value 1.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Rewired.UI.ControlMapper;

public class CustomControlMapping : MonoBehaviour
{
    public ControlMapper rewiredControlMapper;
    public Canvas controllerMappingCanvas;
    public Scrollbar inputScrollBar;

    #region Fields
    private GameObject _controllerGroup;
    private GameObject _keyboardHeader;
    private GameObject _keyboardColumn;
    private GameObject _calibrateButton;
    private Transform _scrollbar;
    private RectTransform _scrollbarTransform;
    private Transform _controllerColumn;
    #endregion

    #region Runtime
    public void Load()
    {
        rewiredControlMapper.Open();

        // Deselect is sent to every child selectable so no highlight is left over from an earlier
        // visit before a new one is selected.
        foreach (Selectable button in this.gameObject.GetComponentsInChildren<Selectable>())
        {
            button.OnDeselect(null);
        }

        // GameObject.Find only returns active objects, so these lookups run after Open; the result
        // is cached so later loads skip the search.
        if (_keyboardColumn == null) _keyboardColumn = GameObject.Find("InputGridInnerGroup/KeyboardColumn");
        // Focus goes to the first grandchild of the keyboard column.
        _keyboardColumn.transform.GetChild(0).GetChild(0).GetComponent<Selectable>().Select();

        //find get rid of calibrate
        if (_calibrateButton == null) _calibrateButton = GameObject.Find("CalibrateButton");
        _calibrateButton.gameObject.SetActive(false);

        if (!GameManager.GMInstance.cvars.voiceEnabled)
        {
            GameObject voiceChatPanel = GameObject.Find("SettingAndMapCategoriesGroup");
            if(voiceChatPanel != null)
            {
                voiceChatPanel.SetActive(false);
            }
        }

        inputScrollBar.value = 1;
    }
    #endregion
}
