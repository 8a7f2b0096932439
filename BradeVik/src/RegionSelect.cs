/*
 * Builds one button per region endpoint inside an overlay. Clicking a button makes that region the
 * only preferred region and closes the overlay. When the view is dismissed, the chosen region is
 * reported to OnRegionClicked subscribers; it is null after Cancel or if nothing was clicked.
 */
using GameLogic;
using GameLogic.Utility;
using GameSparks.Api.Responses;
using BradeVik.KillerQueenX.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class RegionSelect : UIView
{
    public delegate void OnRegionClickedDelegate(RegionEndpoint endpoint);

    public event OnRegionClickedDelegate OnRegionClicked;

    [SerializeField]
    private Transform regionsContainer;
    [SerializeField]
    private GameObject inviteButtonPrefab;

    private RegionEndpoint selectedRegion;

    public override void Init()
    {
        base.Init();
        int firstSelectableIndex = 1;
        List<RegionEndpoint> endpoints = RegionEndpoints.GetEndpoints();
        for(int i = 0; i < endpoints.Count; i++)
        {
            // A fresh local for each loop pass, so each listener captures its own endpoint.
            RegionEndpoint region = endpoints[i];
            GameObject button = Instantiate(inviteButtonPrefab, regionsContainer);
            DropShadowText text = button.GetComponentInChildren<DropShadowText>();
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                RegionClicked(region);
            });
            text.SetText(region.name);
            button.SetActive(true);
        }
        // GetChild(1) needs at least two children in the container at this point, or it throws.
        regionsContainer.GetChild(firstSelectableIndex).tag = "FirstSelectable";
    }

    public void Cancel()
    {
        selectedRegion = null;
        uiManager.CloseOverlay(false);
    }

    /// <summary>
    /// Raised on every dismissal, including Cancel, so subscribers must handle a null region.
    /// </summary>
    public override void WillDismiss()
    {
        if(OnRegionClicked != null)
        {
            OnRegionClicked(selectedRegion);
        }
    }

    void RegionClicked(RegionEndpoint region)
    {
        selectedRegion = region;
        RegionManager.RemoveAllPreferredRegions();
        RegionManager.AddPreferredRegion(region);
        uiManager.CloseOverlay(false);
    }

    void OnDestroy()
    {
        if(OnRegionClicked == null)
        {
            return;
        }
        // Removes every subscriber before destruction so the event holds no references to them.
        foreach(var handler in OnRegionClicked.GetInvocationList())
        {
            OnRegionClicked -= (OnRegionClickedDelegate)handler;
        }
    }
}
