/*
 * A menu button bound to one NavItem. Init stores the UIMenuManager and initialises the ranked
 * timeout. SetType shows the item's texts and hides the timeout. SetRankedTimeout shows the
 * timeout for a profile, and OnClick hands the item back to the manager.
 */
using UnityEngine;
using UnityEngine.UI;
using GameLogic;

public class NavButton : MonoBehaviour
{
    private NavItem _item;
    public NavItem item { get { return _item; } }

    [SerializeField]
    private DropShadowText mainText;
    [SerializeField]
    private DropShadowText subText;
    [SerializeField]
    private RankedTimeout rankedTimeout;

    [SerializeField]
    private Animator animator;
    public Button button;

    private UIMenuManager uIMenuManager;

    public void Init(UIMenuManager uiMenuManager)
    {
        uIMenuManager = uiMenuManager;

        rankedTimeout.Init(uiMenuManager);
    }

    public void SetType(NavItem item)
    {
        _item = item;

        SetupButton();
    }

    private void SetupButton()
    {
        // SetType hides the timeout, so SetRankedTimeout must be called after it for the timeout
        // to stay visible.
        rankedTimeout.gameObject.SetActive(false);

        mainText.SetText(_item.mainText);
        subText.SetText(_item.subText);
    }

    public void SetRankedTimeout(GameLogic.Profile profile)
    {
        rankedTimeout.profile = profile;
        rankedTimeout.gameObject.SetActive(true);
    }

    public void OnClick()
    {
        uIMenuManager.NavButtonClicked(_item);
    }
}
