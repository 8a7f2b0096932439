/*
 * Shows the current region choice on the main-menu region button. It shows either one endpoint
 * with its ping and a latency bar sprite, or a summary label when the count is other than one. It
 * also shows a start-button glyph that matches the controller in use. RegionSelect_MainMenu feeds
 * it through the two SetInfo overloads and SetInputImage.
 */
using GameLogic.Utility;
using GameLogic.WebService.Model;
using BradeVik.KillerQueenX.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RegionSelect_Button : MonoBehaviour
{
    /// <summary>
    /// Null whenever the button shows a summary rather than a single region; RegionSelect_MainMenu
    /// checks this before patching in a fresh ping.
    /// </summary>
    public RegionEndpoint regionEndPoint;
    [SerializeField]
    DropShadowText ping;
    [SerializeField]
    DropShadowText region;
    [SerializeField]
    GameObject pingParent;
    [SerializeField]
    GameObject startText;
    [SerializeField]
    Image pingImage;
    [SerializeField]
    Image inputImage;
    [SerializeField]
    Sprite[] pingSprites;
    [SerializeField]
    Sprite dualShockStart;
    [SerializeField]
    Sprite switchStart;
    [SerializeField]
    Sprite joyconLStart;
    [SerializeField]
    Sprite xboxStart;
    [SerializeField]
    private Button _button;
    public Button button { get { return _button; } }

    /// <summary>
    /// -1 means no latency is known yet, which hides the ping display.
    /// </summary>
    int pingVal = -1;

    public void SetInfo(RegionEndpoint regionEndPoint, int ping)
    {
        this.regionEndPoint = regionEndPoint;
        region.SetText(regionEndPoint.name);
        pingVal = ping;
        UpdatePing();
    }

    /// <summary>
    /// RegionSelect_MainMenu calls this only with counts other than 1. Zero preferred regions reads
    /// as Recommended, and 2 or more reads as Multiple Regions with the count.
    /// </summary>
    public void SetInfo(int regionCount)
    {
        regionEndPoint = null;
        if (regionCount > 1)
        {
            region.SetText("Multiple Regions (" + regionCount + ")");
            pingParent.gameObject.SetActive(false);
        }
        else if(regionCount == 0)
        {
            region.SetText("Recommended Region");
            pingParent.gameObject.SetActive(false);
        }
    }

    private void UpdatePing()
    {
        // Zero or negative values hide the ping group instead of showing a number.
        if (pingVal > 0)
        {
            pingParent.gameObject.SetActive(true);

            Sprite pingSprite;
            // LatencyRanges runs from high to low, so the first threshold reached picks the
            // sprite. A ping of 130 fails 150, passes 120 and uses sprite 1; 40 passes none and
            // uses sprite 4. pingSprites needs five entries.
            if (pingVal >= RegionSelect_MainMenu.LatencyRanges[0])
            {
                pingSprite = pingSprites[0];
            }
            else if (pingVal >= RegionSelect_MainMenu.LatencyRanges[1])
            {
                pingSprite = pingSprites[1];
            }
            else if (pingVal >= RegionSelect_MainMenu.LatencyRanges[2])
            {
                pingSprite = pingSprites[2];
            }
            else if (pingVal >= RegionSelect_MainMenu.LatencyRanges[3])
            {
                pingSprite = pingSprites[3];
            }
            else
            {
                pingSprite = pingSprites[4];
            }
            pingImage.sprite = pingSprite;
            ping.SetText(pingVal.ToString());
        }
        else
        {
            pingParent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A null controller leaves everything unchanged. Keyboard and mouse hide the glyph. Other
    /// non-joystick types return without changes. Joysticks show a glyph chosen by controller
    /// family, or, for a generic pad, the start text instead.
    /// </summary>
    public void SetInputImage(Rewired.Controller controller)
    {
        if(controller != null)
        {
            switch (controller.type)
            {
                case Rewired.ControllerType.Keyboard:
                case Rewired.ControllerType.Mouse:
                    inputImage.gameObject.SetActive(false);
                    return;
                case Rewired.ControllerType.Joystick:
                    //noop
                    break;
                default:
                    return;
            }

            inputImage.gameObject.SetActive(true);
            startText.gameObject.SetActive(false);
            // The cast follows from the Joystick case above. Unlisted controller types keep
            // whatever sprite was set before.
            switch ( GameManager.GMInstance.inputManager.CheckSupportedController((Rewired.Joystick)controller))
            {
                case InputManager.SupportedControllerTypes.DualShock4:
                    inputImage.sprite = dualShockStart;
                    break;
                case InputManager.SupportedControllerTypes.Xbox360:
                case InputManager.SupportedControllerTypes.XboxOne:
                    inputImage.sprite = xboxStart;
                    break;
                case InputManager.SupportedControllerTypes.JoyConR:
                case InputManager.SupportedControllerTypes.JoyConDual:
                case InputManager.SupportedControllerTypes.SwitchConsole:
                case InputManager.SupportedControllerTypes.SwitchPro:
                    inputImage.sprite = switchStart;
                    break;
                case InputManager.SupportedControllerTypes.JoyConL:
                    inputImage.sprite = joyconLStart;
                    break;
                case InputManager.SupportedControllerTypes.Generic:
                    inputImage.gameObject.SetActive(false);
                    startText.gameObject.SetActive(true);
                    break;
                default:
                    break;
            }

        }
    }
}
