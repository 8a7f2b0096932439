/*
 * Shows, every frame, how many minutes of the profile's ranked timeout remain. When none remain,
 * it hides itself and tells the menu manager to set its submenu. Both profile and Init's manager
 * must be set first.
 */
using GameLogic;
using GameLogic.WebService.Model;
using UnityEngine;
using UnityEngine.UI;

public class RankedTimeout : MonoBehaviour
{
    [SerializeField]
    DropShadowText rankedTimeoutTimeRemaining;
    [SerializeField]
    DropShadowText rankedTimeoutMinutes;
    public GameLogic.Profile profile;
    private UIMenuManager uiMenuManager;

    public void Init(UIMenuManager uiMenuManager)
    {
        this.uiMenuManager = uiMenuManager;
    }

    public void Update()
    {
        float time = profile.TimeReaminingInRankedTimeout();
        if(time > 0)
        {
            // Rounds up, so 61 seconds shows 2 and 5 seconds shows 1.
            int minutes = Mathf.CeilToInt(time / 60f);
            rankedTimeoutTimeRemaining.SetText(minutes.ToString());
        }
        else
        {
            gameObject.SetActive(false);
            uiMenuManager.SetSubMenu();
        }
    }
}
