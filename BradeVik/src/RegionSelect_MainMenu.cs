/*
 * Runs the main-menu region picker. Awake builds one toggle row per endpoint, restores the saved
 * preferences onto the toggles, wires controller navigation, and starts a latency fetch. Toggling
 * a row or the Recommended option updates RegionManager through RegionClicked, and UpdateButton
 * then refreshes the summary button. Opening refetches pings; closing starts the outro and stores
 * the preferences. SetOpen and SetClosed complete the open and close steps.
 */
using System.Collections.Generic;
using GameLogic.WebService.Model;
using BradeVik.KillerQueenX.Utility;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using GameLogic.Utility;
using GameLogic;

public class RegionSelect_MainMenu : MonoBehaviour
{
    public delegate void OnRegionClickedDelegate(RegionEndpoint endpoint);
    public event OnRegionClickedDelegate OnRegionClicked;

    [SerializeField]
    RectTransform regionsContainer;
    [SerializeField]
    RectTransform menu;
    [SerializeField]
    RectTransform background;
    [SerializeField]
    RectTransform regionContainer;
    [SerializeField]
    RegionSelect_Option optionPrefab;
    [SerializeField]
    RegionSelect_Button button;
    [SerializeField]
    Scrollbar scrollbar;
    [SerializeField]
    RegionSelect_Option_Recommended recommendedOption;

    [SerializeField]
    Sprite[] pingSprites;
    [SerializeField]
    Animator animator;

    /// <summary>
    /// Set from CloseRegionSelect until SetClosed, so open already reads false while the outro
    /// plays.
    /// </summary>
    bool isClosing;
    bool isOpen;
    PingUtility pingUtility;
    RegionSelect_Option[] options;
    /// <summary>
    /// Setting toggle.isOn can raise the toggle's value-changed event. While this is true,
    /// RegionClicked ignores those calls, so restoring saved choices does not write them back.
    /// </summary>
    bool awaking;
    /// <summary>
    /// Latency thresholds in ms, from high to low, shared by the button and the options; the first
    /// one a ping reaches picks that sprite index, and a ping below all four uses index 4.
    /// </summary>
    public static int[] LatencyRanges = new int[] { 150, 120, 80, 50 };

    bool _canOpen = true;
    public bool open { get { return isOpen && !isClosing; } }
    public bool canOpen { get { return _canOpen; } }

    private void Awake()
    {
        awaking = true;
        pingUtility = GameManager.GMInstance.pingUtility;
        List<RegionEndpoint> regionEndpoints = RegionManager.GetPreferredRegions();
        List<RegionEndpoint> endpoints = RegionEndpoints.GetEndpoints();
        options = new RegionSelect_Option[endpoints.Count];
        for (int i = 0; i < endpoints.Count; i++)
        {
            RegionEndpoint endpoint = endpoints[i];
            RegionSelect_Option option = Instantiate(optionPrefab, regionsContainer);
            option.SetRegion(endpoint, this);
            option.gameObject.SetActive(true);
            options[i] = option;
            option.toggle.isOn = RegionManager.IsPreferredRegion(endpoint);
            // The first row links up to Recommended, and Recommended links down to it.
            if (i == 0)
            {
                Navigation nav = option.toggle.navigation;
                nav.selectOnUp = recommendedOption.toggle;
                option.toggle.navigation = nav;

                nav = recommendedOption.toggle.navigation;
                nav.selectOnDown = option.toggle;
                recommendedOption.toggle.navigation = nav;
            }

            // With a single endpoint, the up link to Recommended set for the first row is kept.
            if (i == endpoints.Count - 1)
            {
                // The last row links up to the row above it and right to the scrollbar.
                Navigation nav = option.toggle.navigation;
                if (i > 0)
                {
                    nav.selectOnUp = options[i - 1].toggle;
                }
                nav.selectOnRight = scrollbar;
                option.toggle.navigation = nav;
            }
            // Each later row finishes the links of the row before it. With three rows, row 0 gets
            // down to row 1. Row 1 gets up to row 0 and down to row 2. Row 0 keeps its up link to
            // Recommended.
            if (i >= 1)
            {
                Navigation nav = options[i - 1].toggle.navigation;
                if (i > 1)
                {
                    nav.selectOnUp = options[i - 2].toggle;
                }
                nav.selectOnDown = options[i].toggle;
                nav.selectOnRight = scrollbar;
                options[i - 1].toggle.navigation = nav;
            }
        }
        // Runs before the latency fetch, so a single preferred region shows whatever ping
        // pingUtility already has, or none.
        UpdateButton();

        RetrieveLatencyInfo();
        awaking = false;
    }

    public bool Active()
    {
        return button.gameObject.activeSelf;
    }

    public void SetInputDevice(Rewired.Controller controller)
    {
        button.SetInputImage(controller);
    }

    /// <summary>
    /// Also hides or shows the summary button, which Active reports.
    /// </summary>
    public void ToggleCanOpen(bool val)
    {
        _canOpen = val;
        button.gameObject.SetActive(val);
    }

    public void OpenRegionSelect()
    {
        if (!isOpen)
        {
            isOpen = true;
            menu.gameObject.SetActive(true);
            animator.SetBool("Enabled", true);
            // Resets every row to the connecting display until fresh latencies arrive.
            foreach (var t in options) t.SetPing(-1);
            RetrieveLatencyInfo();
        }
    }

    public void CloseRegionSelect()
    {
        if (isOpen && !isClosing)
        {
            animator.SetBool("Enabled", false);
            isClosing = true;
            // Preferences are saved as the close starts, not once SetClosed runs.
            RegionManager.StorePreferredRegions();
        }
    }

    public void SetOpen()
    {
        recommendedOption.toggle.Select();
    }

    public void SetClosed()
    {
        isClosing = false;
        isOpen = false;
        menu.gameObject.SetActive(false);
    }

    /// <summary>
    /// Turning Recommended on switches every row off, and each row may remove its region through
    /// RegionClicked. The final call with null and false removes nothing; it only refreshes the
    /// button.
    /// </summary>
    public void RecommendedClicked(bool val)
    {
        if (val)
        {
            for (int i = 0; i < options.Length; i++)
            {
                if (options[i] != null)
                {
                    options[i].toggle.isOn = false;
                }
            }
        }
        RegionClicked(null, false);
    }

    /// <summary>
    /// A region with true adds it and with false removes it. A null region with true clears all
    /// preferences, and with false changes nothing. Every call that gets past awaking ends by
    /// refreshing the button.
    /// </summary>
    public void RegionClicked(RegionEndpoint region, bool val)
    {
        if(awaking)
        {
            return;
        }
        if (region != null)
        {
            if (val)
            {
                RegionManager.AddPreferredRegion(region);
            }
            else
            {
                RegionManager.RemovePreferredRegion(region);
            }
        }
        else
        {
            if (val)
            {
                RegionManager.RemoveAllPreferredRegions();
            }
        }
        UpdateButton();
    }

    void UpdateButton()
    {
        List<RegionEndpoint> preferredRegions = RegionManager.GetPreferredRegions();
        int preferredCount = preferredRegions.Count;
        // Recommended is on exactly when no region is preferred.
        recommendedOption.toggle.isOn = preferredCount == 0;

        if (preferredCount != 1)
        {
            button.SetInfo(preferredCount);
        }
        else
        {
            RegionEndpoint region = preferredRegions[0];
            // Uses the last latencies pingUtility has; with no entry for the region, ping stays -1
            // and the button hides its ping.
            List<LatencyInfo> latencyInfo = pingUtility.GetLatencyInfo();
            int ping = -1;
            foreach (LatencyInfo lat in latencyInfo)
            {
                if (region.region == lat.region)
                {
                    ping = lat.latencyInMS;
                    break;
                }
            }
            button.SetInfo(region, ping);
        }
    }

    void RetrieveLatencyInfo()
    {
        pingUtility.Start((List<LatencyInfo> latencyInfo) =>
        {
            // Unity's overloaded null check skips the callback if this component was destroyed
            // before the results arrived.
            if(this != null)
            {
                int selectedPing = -1;
                foreach (LatencyInfo lat in latencyInfo)
                {
                    // Records the single selected region's latency; if several entries match, the
                    // last match wins.
                    if (button.regionEndPoint != null && button.regionEndPoint.region == lat.region)
                    {
                        selectedPing = lat.latencyInMS;
                    }
                    foreach (RegionSelect_Option option in options)
                    {
                        if (option.regionEndpoint.region == lat.region)
                        {
                            option.SetPing(lat.latencyInMS);
                            break;
                        }
                    }
                }
                if (button.regionEndPoint != null)
                {
                    button.SetInfo(button.regionEndPoint, selectedPing);
                }
                // Any row still below zero got no matching latency and is marked N/A.
                foreach (var option in options)
                {
                    if (option.pingVal < 0)
                    {
                        option.SetFailed();
                    }
                }
            }
            
        }, false);
    }

    
}
