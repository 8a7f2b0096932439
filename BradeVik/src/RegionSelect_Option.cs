/*
 * Shows one region row in the main-menu picker, with a checkbox toggle, the region name and a
 * latency readout. Its states are connecting, a numbered ping with a bar sprite, or N/A. Toggling
 * it reports the change to the owning RegionSelect_MainMenu, which SetRegion must assign first.
 */
using GameLogic.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RegionSelect_Option : MonoBehaviour
{
    [SerializeField]
    private Sprite[] pingSprites;
    [SerializeField]
    private Image pingImage;
    [SerializeField]
    private TextMeshProUGUI region;
    [SerializeField]
    private TextMeshProUGUI ping;
    [SerializeField]
    private GameObject checkbox;
    [SerializeField]
    private Toggle _toggle;
    public Toggle toggle { get { return _toggle; } }
    [SerializeField]
    private GameObject pingParent;
    [SerializeField]
    private GameObject connectingParent;
    [SerializeField]
    private Color disabledColor;
    /// <summary>
    /// -1 means no latency yet, and RegionSelect_MainMenu treats any value below 0 after a fetch as
    /// failed.
    /// </summary>
    public int pingVal { get; private set; } = -1;
    private RegionSelect_MainMenu _regionSelect;
    private RegionEndpoint _regionEndpoint;
    public RegionEndpoint regionEndpoint { get { return _regionEndpoint; } }

    /// <summary>
    /// Dims the name and ping to disabledColor and hides the checkmark when switched off, then
    /// forwards the change.
    /// </summary>
    public void ToggleRegion(bool val)
    {
        region.color = val ? Color.white : disabledColor;
        ping.color = val ? Color.white : disabledColor;
        checkbox.SetActive(val);
        _regionSelect.RegionClicked(_regionEndpoint, val);
    }

    public void SetRegion(RegionEndpoint regionEndpoint, RegionSelect_MainMenu regionSelect)
    {
        _regionEndpoint = regionEndpoint;
        _regionSelect = regionSelect;
        region.text = regionEndpoint.name;
    }

    /// <summary>
    /// A positive ping shows the number and bar; 0 or -1 shows the connecting indicator instead.
    /// </summary>
    public void SetPing(int ping)
    {
        pingVal = ping;
        if (pingVal > 0)
        {
            pingParent.gameObject.SetActive(true);
            UpdatePing();
            connectingParent.gameObject.SetActive(false);
        }
        else
        {
            pingParent.gameObject.SetActive(false);
            connectingParent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows N/A in the ping group without the bar sprite; pingVal is left as it was.
    /// </summary>
    public void SetFailed()
    {
        pingParent.gameObject.SetActive(true);
        connectingParent.gameObject.SetActive(false);
        pingImage.gameObject.SetActive(false);
        ping.SetText("N/A");
    }

    private void UpdatePing()
    {
        pingImage.gameObject.SetActive(true);
        Sprite pingSprite;
        // Same thresholds as the main-menu button: 90 fails 150 and 120, passes 80 and uses sprite
        // 2; under 50 uses sprite 4.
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
}
