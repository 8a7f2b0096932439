/*
 * Shows a four-button face-button diagram that highlights the button bound to one configured
 * Rewired action, using glyph sprites for the detected gamepad family. Awake points the diagram at
 * Rewired player 0 and draws it once, Start registers a last-active-controller-changed handler so
 * it redraws whenever the player switches devices, and OnDestroy unregisters it. Every redraw goes
 * through UpdateControllerType, which calls ResetButtons first and then either hides all four
 * buttons or hands the controller type and bound element name to SetButtons. The delegateSet flag
 * records whether the handler is registered, so removal happens at most once per registration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BradeVik.KillerQueenX;
using Rewired;
using RewiredConsts;
using ColorUtility = BradeVik.KillerQueenX.ColorUtility;

public class ControllerUI : MonoBehaviour
{

    #region Fields
    public GameObject left;
    public GameObject right;
    public GameObject top;
    public GameObject bottom;
    /// <summary>
    /// Amount added to both width and height of the bound button, e.g. 2 turns a 40x40 buttonSize
    /// into 42x42.
    /// </summary>
    public float sizeDelta = 2f;

    /// <summary>
    /// Id of the Rewired action whose binding is displayed, looked up through ReInput.mapping in
    /// UpdateControllerType.
    /// </summary>
    [SerializeField]
    [ActionIdProperty(typeof(RewiredConsts.Action))]
    private int actionType;

    [SerializeField] private Image leftGlyph;
    [SerializeField] private Image rightGlyph;
    [SerializeField] private Image topGlyph;
    [SerializeField] private Image bottomGlyph;

    /// <summary>
    /// Each sprite array is read by index 0 bottom, 1 right, 2 left, 3 top, so each needs at least
    /// four entries.
    /// </summary>
    [SerializeField] private Sprite[] ps4ActionButtonSprites;
    [SerializeField] private Sprite[] switchActionButtonSprites;
    [SerializeField] private Sprite[] xboxActionButtonSprites;

    /// <summary>
    /// Resting size every button is restored to in ResetButtons before the bound one is enlarged.
    /// </summary>
    public Vector2 buttonSize;

    private Player currentPlayer;

    #endregion

    #region Properties
    /// <summary>
    /// True after a redraw for any Switch controller type, including single Joy-Cons; reset to
    /// false at the start of each SetButtons.
    /// </summary>
    public bool isSwitch
    {
        get { return _isSwitch; }
    }
    private bool _isSwitch = false;

    /// <summary>
    /// Guards RemoveDelegate so the handler is only removed after SetDelegate actually added it.
    /// </summary>
    private bool delegateSet = false;
    #endregion

    #region Private Functions
    private void Awake()
    {
        // At Awake the handler is not yet registered, so this only draws the diagram once; Start
        // registers it.
        SetPlayer(0);
    }

    private void Start()
    {
        SetDelegate();
    }

    public void SetPlayer(int rewiredPlayerId)
    {

        // Captured before RemoveDelegate clears delegateSet; reading it afterwards would always
        // give false and the new player would never get the handler.
        bool reattach = delegateSet;
        RemoveDelegate();

        currentPlayer = ReInput.players.GetPlayer(rewiredPlayerId);

        // If the id gives no player, the old handler stays removed and the diagram is not redrawn.
        if (currentPlayer != null)
        {
            if (reattach)
            {
                SetDelegate();
            }
            else
            {
                UpdateControllerType(currentPlayer, currentPlayer.controllers.GetLastActiveController());
            }
        }
    }
    #endregion

    #region Button Animation
    private void SetDelegate()
    {
        // Removing first keeps the same handler from being added twice when Start and SetPlayer
        // both register.
        RemoveDelegate(); // just in case
        // When Rewired is not ready nothing is registered and delegateSet stays false.
        if (ReInput.isReady)
        {
            currentPlayer.controllers.AddLastActiveControllerChangedDelegate(UpdateControllerType);
            delegateSet = true;

            UpdateControllerType(currentPlayer, currentPlayer.controllers.GetLastActiveController());
        }
    }

    private void RemoveDelegate()
    {
        if (ReInput.isReady && delegateSet)
        {
            currentPlayer.controllers.RemoveLastActiveControllerChangedDelegate(UpdateControllerType);
            delegateSet = false;
        }
    }

    void OnDestroy()
    {
        RemoveDelegate();
    }

    /// <summary>
    /// Puts every button back to its inactive, unenlarged state so AdjustActiveButton's additive
    /// size change starts from buttonSize; DisableButtons may have hidden them, so they are
    /// reactivated here.
    /// </summary>
    private void ResetButtons()
    {
        top.gameObject.SetActive(true);
        left.gameObject.SetActive(true);
        right.gameObject.SetActive(true);
        bottom.gameObject.SetActive(true);


        // Reset Top
        top.GetComponent<RectTransform>().sizeDelta = buttonSize;
        top.transform.Find("Top").GetComponent<Image>().color = ColorUtility.buttonInactiveColor;

        // Reset Right
        right.GetComponent<RectTransform>().sizeDelta = buttonSize;
        right.transform.Find("Top").GetComponent<Image>().color = ColorUtility.buttonInactiveColor;

        // Reset Bottom
        bottom.GetComponent<RectTransform>().sizeDelta = buttonSize;
        bottom.transform.Find("Top").GetComponent<Image>().color = ColorUtility.buttonInactiveColor;

        // Reset Left
        left.GetComponent<RectTransform>().sizeDelta = buttonSize;
        left.transform.Find("Top").GetComponent<Image>().color = ColorUtility.buttonInactiveColor;

        // Reset label colors to default color
        bottomGlyph.color = new Color(1, 1, 1, 1);
        rightGlyph.color = new Color(1, 1, 1, 1);
        leftGlyph.color = new Color(1, 1, 1, 1);
        topGlyph.color = new Color(1, 1, 1, 1);

        // All glyphs start hidden; SetButtons shows only the one for the bound button.
        bottomGlyph.gameObject.SetActive(false);
        topGlyph.gameObject.SetActive(false);
        leftGlyph.gameObject.SetActive(false);
        rightGlyph.gameObject.SetActive(false);
    }

    /// <summary>
    /// Picks glyph sprites from the controller type, then enlarges and colours the button whose
    /// template element name matches; a name matching no case leaves every button at rest and every
    /// glyph hidden.
    /// </summary>
    private void SetButtons(InputManager.SupportedControllerTypes type, string inputName)
    {
        GameObject buttonToAdjust = null;

        Vector2 changeSize = new Vector2(sizeDelta, sizeDelta);

        _isSwitch = false;

        switch (type)
        {
            case InputManager.SupportedControllerTypes.DualShock4:
                {
                    bottomGlyph.sprite = ps4ActionButtonSprites[0];
                    rightGlyph.sprite = ps4ActionButtonSprites[1];
                    leftGlyph.sprite = ps4ActionButtonSprites[2];
                    topGlyph.sprite = ps4ActionButtonSprites[3];
                }
                break;

            case InputManager.SupportedControllerTypes.JoyConDual:
            case InputManager.SupportedControllerTypes.SwitchConsole:
            case InputManager.SupportedControllerTypes.SwitchPro:
                {
                    bottomGlyph.sprite = switchActionButtonSprites[0];
                    rightGlyph.sprite = switchActionButtonSprites[1];
                    leftGlyph.sprite = switchActionButtonSprites[2];
                    topGlyph.sprite = switchActionButtonSprites[3];
                    _isSwitch = true;
                }
                break;

            case InputManager.SupportedControllerTypes.Xbox360:
            case InputManager.SupportedControllerTypes.XboxOne:
                {
                    bottomGlyph.sprite = xboxActionButtonSprites[0];
                    rightGlyph.sprite = xboxActionButtonSprites[1];
                    leftGlyph.sprite = xboxActionButtonSprites[2];
                    topGlyph.sprite = xboxActionButtonSprites[3];
                }
                break;
            // Single Joy-Cons and unknown types keep the previous sprites but make them fully
            // transparent, so the bound button is still enlarged and coloured, just without a
            // glyph.
            case InputManager.SupportedControllerTypes.JoyConL:
            case InputManager.SupportedControllerTypes.JoyConR:
                {
                    bottomGlyph.color = new Color(1, 1, 1, 0);
                    rightGlyph.color = new Color(1, 1, 1, 0);
                    leftGlyph.color = new Color(1, 1, 1, 0);
                    topGlyph.color = new Color(1, 1, 1, 0);
                    _isSwitch = true;
                }
                break;
            default:
                {
                    bottomGlyph.color = new Color(1, 1, 1, 0);
                    rightGlyph.color = new Color(1, 1, 1, 0);
                    leftGlyph.color = new Color(1, 1, 1, 0);
                    topGlyph.color = new Color(1, 1, 1, 0);

                }
                break;
        }

        // Maps gamepad template element names to buttons: bottom row 1 to bottom, bottom row 2 to
        // right, top row 1 to left, top row 2 to top, matching the sprite index order.
        switch (inputName)
        {
            case "Action Bottom Row 1":
                buttonToAdjust = bottom;
                bottomGlyph.gameObject.SetActive(true);
                AdjustActiveButton(buttonToAdjust, changeSize, new Vector2(-sizeDelta, 0));
                break;
            case "Action Bottom Row 2":
                buttonToAdjust = right;
                rightGlyph.gameObject.SetActive(true);
                AdjustActiveButton(buttonToAdjust, changeSize, new Vector2(sizeDelta, 0));
                break;
            case "Action Top Row 1":
                buttonToAdjust = left;
                leftGlyph.gameObject.SetActive(true);
                AdjustActiveButton(buttonToAdjust, changeSize, new Vector2(0, -sizeDelta));
                break;
            case "Action Top Row 2":
                buttonToAdjust = top;
                topGlyph.gameObject.SetActive(true);
                AdjustActiveButton(buttonToAdjust, changeSize, new Vector2(0, sizeDelta));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Colours the button's child named "Top" and grows its size; renaming that child makes Find
    /// return null.
    /// </summary>
    private void AdjustActiveButton(GameObject obj, Vector2 sizeDeltaAdjustment, Vector2 positionAdjustment)
    {
        obj.transform.Find("Top").GetComponent<Image>().color = ColorUtility.buttonActionColor;
        // Additive, so it relies on ResetButtons having set buttonSize first, or repeated redraws
        // would keep growing the button.
        obj.GetComponent<RectTransform>().sizeDelta += sizeDeltaAdjustment;
    }

    /// <summary>
    /// Handler for Rewired's last-active-controller change and the direct redraw path; any failed
    /// step (not a joystick, no gamepad template, action not mapped, no template targets) hides the
    /// whole diagram.
    /// </summary>
    private void UpdateControllerType(Rewired.Player player, Controller controller)
    {
        ResetButtons();

        // Rewired can report no last-active controller, so the game's input manager supplies one.
        if (controller == null)
        {

            controller = GameManager.GMInstance.inputManager.GetActiveController(player);
        }

        // Keyboards and mice have no face buttons to show, so only joysticks continue.
        if (controller.type != ControllerType.Joystick)
        {
            DisableButtons();
            return;
        }

        IGamepadTemplate joyTemplate = controller.GetTemplate<IGamepadTemplate>();


        // get first target of taunt action
        if (joyTemplate == null)
        {
            DisableButtons();
            return;
        }

        // this takes the user's custom keybinding into account, so its
        // preferable to other methods like from the game manager
        ActionElementMap elementMap = player.controllers.maps.GetFirstElementMapWithAction(ReInput.mapping.GetAction(actionType).id, false);

        if (elementMap == null)
        {
            DisableButtons();
            return;
        }
        // Filled by GetElementTargets with the template elements the mapped physical element
        // corresponds to.
        List<ControllerTemplateElementTarget> targetResults = new List<ControllerTemplateElementTarget>();
        joyTemplate.GetElementTargets(elementMap, targetResults);

        if (targetResults.Count <= 0)
        {
            DisableButtons();
            return;
        }

        // Determine Gamepad Type
        Joystick joyController = controller as Joystick;
        InputManager.SupportedControllerTypes sct = GameManager.GMInstance.inputManager.CheckSupportedController(joyController);
        // Only the first target is shown, identified by its descriptive name, which SetButtons
        // matches against its fixed element names.
        SetButtons(sct, targetResults[0].descriptiveName);
    }

    /// <summary>
    /// Hides the diagram; ResetButtons at the next redraw shows it again.
    /// </summary>
    private void DisableButtons()
    {

        top.gameObject.SetActive(false);
        left.gameObject.SetActive(false);
        right.gameObject.SetActive(false);
        bottom.gameObject.SetActive(false);
    }
    #endregion
}
