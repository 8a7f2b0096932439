/*
 * Runs the main menu panel by mapping one of three fixed lists of menu items onto a pool of
 * reusable nav buttons. SetupMenu fills the buttons by index, hides the leftover slots, decides
 * which buttons can be clicked, and links the active ones for up and down navigation. Choosing
 * Online, Local or Back records the target in activeSubmenu and fires the animator's "Swap"
 * trigger. SetSubMenu then rebuilds the buttons for that target, and FullSwapComplete clears
 * isSwapping so the next swap can start. CloseMenu keeps the requested view in _targetView, and
 * CloseComplete pushes that view onto the UIManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BradeVik.KillerQueenX;
using DG.Tweening;
using System;
using GameLogic;

public class UIMenuManager : MonoBehaviour
{
    /// <summary>
    /// Button slots are reused by index, so there must be at least as many as the longest list
    /// (six, for mainNavStructure), or SetupMenu indexes past the end.
    /// </summary>
    [SerializeField] private List<NavButton> navButtons;
    private List<NavItem> mainNavStructure;
    private List<NavItem> onlineNavStructure;
    private List<NavItem> localNavStructure;
    /// <summary>
    /// NavItem.None means the main list is showing; InSubmenu and SetSubMenu both decide from this
    /// value.
    /// </summary>
    private NavItem activeSubmenu;
    private UIManager uimanager;
    private GameObject buttons;
    [SerializeField] private Animator animator;
    private string _targetView;
    [SerializeField] RankedTimeout rankedTimeoutNotice;
    /// <summary>
    /// Set while a swap is running so SwapOutEnum can hold back a second swap until
    /// FullSwapComplete clears it.
    /// </summary>
    private bool isSwapping;
    GameManager gameManager;
    GameLogic.Profile profile;

    void Awake()
    {
        gameManager = GameManager.GMInstance;
        uimanager = GameObject.Find("UIManager").GetComponent<UIManager>();
        buttons = gameObject.transform.Find("Buttons").gameObject;
        activeSubmenu = NavItem.None;
        mainNavStructure = new List<NavItem>() { NavItem.Online, NavItem.Local, NavItem.Spectate, NavItem.Profile, NavItem.Options, NavItem.Quit };
        onlineNavStructure = new List<NavItem>() { NavItem.QuickPlay, NavItem.Ranked, NavItem.CustomMatch, NavItem.Back };
        localNavStructure = new List<NavItem>() { NavItem.LocalPlay, NavItem.Tutorial, NavItem.Back };

        foreach (NavButton navButton in navButtons)
        {
            navButton.Init(this);
        }
        // The buttons are built before OnControllerPanelUpdated runs, because that method picks
        // the first active, clickable button as the panel's return target.
        SetupMenu(mainNavStructure);
        OnControllerPanelUpdated(uimanager.controllerPanel);
        uimanager.controllerPanel.OnUIUpdated += OnControllerPanelUpdated;
        gameManager.platformClient.OnAuthStatusUpdated += SetupProfile;
        // Called once directly after subscribing, so the auth status at startup is read even if it
        // never changes later.
        SetupProfile(gameManager.platformClient.authStatus);
    }

    void SetupProfile(AuthStatus authStatus)
    {
        // Only an authed status keeps a profile; with null, SetupMenu skips the ranked timeout
        // check altogether.
        if (authStatus == AuthStatus.Authed)
        {
            profile = gameManager.platformClient.GetAccount();
        }
        else
        {
            profile = null;
        }
    }

    public bool InSubmenu()
    {
        return activeSubmenu.type != NavItem.Type.None;
    }

    private void SetupMenu(List<NavItem> menuTypes)
    {
        PartyManager partyManager = GameManager.GMInstance.partyManager;
        bool isPartyLeader = partyManager.isPartyLeader;

        for (int i = 0; i < menuTypes.Count; i++)
        {
            NavItem item = menuTypes[i];
            NavButton navButton = navButtons[i];
            navButton.gameObject.SetActive(true);
            navButton.SetType(item);

            // A ranked timeout is checked before the party rules, so a timed-out Ranked button
            // shows its timeout state rather than only being disabled.
            if (profile != null && profile.InRankedTimeout() && item.type == NavItem.Type.Ranked)
            {
                navButton.button.interactable = false;
                navButton.SetRankedTimeout(profile);
            }
            else if ((item.partyLeaderOnly && !isPartyLeader) || (item.disableForRemoteParty && partyManager.InRemoteParty()))
            {
                navButton.button.interactable = false;
            }
            else
            {
                navButton.button.interactable = true;
            }
        }

        // Worked example: with six slots and the three-item local list, hideButtons is 3 and the
        // loop turns off indexes 5, 4 and 3, counting back from the end.
        int hideButtons = navButtons.Count - menuTypes.Count;
        for (int i = 0; i < hideButtons; i++)
        {
            int buttonIndex = navButtons.Count - (1 + i);
            navButtons[buttonIndex].gameObject.SetActive(false);
        }

        // Chains vertical navigation through active, clickable buttons only, skipping the rest.
        // For slots A, B (disabled) and C, A gets selectOnDown C and C gets selectOnUp A, while
        // A's up link is cleared as the top of the chain.
        Button previousButton = null;
        for (int i = 0; i < navButtons.Count; i++)
        {
            Button button = navButtons[i].button;
            if (button.gameObject.activeSelf && button.interactable)
            {
                if (previousButton == null)
                {
                    Navigation previousButtonNavigation = button.navigation;
                    previousButtonNavigation.selectOnUp = null;
                    previousButtonNavigation.selectOnDown = null;
                    button.navigation = previousButtonNavigation;
                    previousButton = button;
                }
                else
                {
                    Navigation topButtonNavigation = previousButton.navigation;
                    topButtonNavigation.selectOnDown = button;
                    previousButton.navigation = topButtonNavigation;

                    Navigation bottomButtonNavigation = button.navigation;
                    bottomButtonNavigation.selectOnUp = previousButton;
                    button.navigation = bottomButtonNavigation;
                    previousButton = button;
                }
            }
        }

        // Turns input back on and moves focus to the first usable button of the new list.
        ToggleMainMenuInteractable(true);
    }

    public void NavButtonClicked(NavItem item)
    {
        // When interaction is blocked, the click does nothing and plays no sound.
        if (UIManager.Instance.CanInteract)
        {
            switch (item.type)
            {
                case NavItem.Type.Online:
                case NavItem.Type.Local:
                    SwapOut(item);
                    break;
                case NavItem.Type.Spectate:
                case NavItem.Type.Profile:
                case NavItem.Type.Tutorial:
                    // Spectate, Profile and Tutorial close the menu only if UIManager approves the
                    // action; Options closes without that check.
                    if (uimanager.ValidateMenuAction(item.type))
                    {
                        CloseMenu(item.targetView);
                    }
                    break;
                case NavItem.Type.Options:
                    CloseMenu(item.targetView);
                    break;
                case NavItem.Type.Back:
                    SwapOut(NavItem.None);
                    break;
                case NavItem.Type.QuickPlay:
                    uimanager.StartUnrankedMatch();
                    break;
                case NavItem.Type.Ranked:
                    StartRankedMatch();
                    break;
                case NavItem.Type.CustomMatch:
                    uimanager.StartCustomMatch();
                    break;
                case NavItem.Type.LocalPlay:
                    uimanager.StartLocalMatch();
                    break;
                case NavItem.Type.LocalWireless:
                    uimanager.StartLocalWireless();
                    break;
                case NavItem.Type.Quit:
                    ApplicationQuit();
                    break;
            }
            // The select sound plays for every click that passes CanInteract, even when validation
            // above kept the menu open.
            SoundManager.PlaySFX(
                GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.menuSelect),
                0f,
                MatchManager.EntityRelation.None,
                null
            );
        }
    }

    void SwapOut(NavItem item)
    {
        StartCoroutine(SwapOutEnum(item));
    }

    IEnumerator SwapOutEnum(NavItem item)
    {
        // Waits frame by frame while a swap is already in progress, so quick presses queue up
        // instead of overlapping.
        yield return new WaitWhile(() => { return isSwapping; });
        isSwapping = true;
        ToggleMainMenuInteractable(false);
        // Clears the selection so no button from the outgoing list stays highlighted during the
        // animation.
        EventSystem.current.SetSelectedGameObject(null);
        // Set before the trigger so that SetSubMenu, run during the swap, builds the new list.
        activeSubmenu = item;
        animator.SetTrigger("Swap");
    }

    public void FullSwapComplete()
    {
        isSwapping = false;
        ToggleMainMenuInteractable(true);
    }

    public void SetSubMenu()
    {
        // Other item types leave the buttons as they are.
        switch (activeSubmenu.type)
        {
            case NavItem.Type.Online:
                SetupMenu(onlineNavStructure);
                break;
            case NavItem.Type.Local:
                SetupMenu(localNavStructure);
                break;
            case NavItem.Type.None:
                SetupMenu(mainNavStructure);
                break;
        }
    }

    public void ApplicationQuit()
    {
        Debug.Log("--- ON APP QUIT");
        UnityEngine.Application.Quit();
    }

    void OnDestroy()
    {
        uimanager.controllerPanel.OnUIUpdated -= OnControllerPanelUpdated;
        gameManager.platformClient.OnAuthStatusUpdated -= SetupProfile;
    }

    void StartRankedMatch()
    {
        uimanager.StartRankedMatch();
        SoundManager.FadeSoundImmediateFlag();
        SoundManager.PlaySceneStartAudio("FindingMatch");
    }

    private bool menuOpen = true;
    public void CloseMenu(string targetView = "", bool animated = true)
    {
        // The menuOpen guard turns repeated calls into no-ops until OpenMenu runs.
        if (menuOpen)
        {
            RectTransform rt = gameObject.GetComponent<RectTransform>();
            // Without animation the panel moves left by one width; for example, x 0 with width 500
            // becomes x -500.
            Vector2 finalPosition = new Vector2(rt.anchoredPosition.x - rt.rect.width, 0);
            _targetView = targetView;
            // The animated path hands movement to the animator's "Active" bool, and finalPosition
            // is used only when no animation is wanted.
            if (animated)
            {
                animator.SetBool("Active", false);
            }
            else
            {
                rt.anchoredPosition = finalPosition;
            }
            menuOpen = false;
            ToggleMainMenuInteractable(false);
        }
    }

    public void OpenMenu(bool animated = true)
    {
        if (!menuOpen)
        {
            RectTransform rt = gameObject.GetComponent<RectTransform>();
            Vector2 finalPosition = new Vector2(rt.anchoredPosition.x + rt.rect.width, 0);
            // The auth status is read again on every open, so a profile that changed while the
            // menu was closed is up to date.
            SetupProfile(gameManager.platformClient.authStatus);
            if (animated)
            {
                animator.SetBool("Active", true);
            }
            else
            {
                rt.anchoredPosition = finalPosition;
            }
            // Lets the view refresh its controller focus when it comes back.
            gameObject.GetComponent<UIView>().UpdateUI();
            EventSystem.current.SetSelectedGameObject(null);
            menuOpen = true;
            ToggleMainMenuInteractable(true);
        }
    }

    public void ToggleMainMenuInteractable(bool val)
    {
        // don't allow interactions on most menus
        if (!uimanager.OnMainMenu && val) { return; }

        if (!val)
            EventSystem.current.SetSelectedGameObject(null);

        GetComponent<CanvasGroup>().interactable = val;
        GetComponent<CanvasGroup>().blocksRaycasts = val;
        if (val)
        {
            Focus();
        }
    }

    public void Focus()
    {
        if (uimanager.OnMainMenu)
        {
            for (int i = 0; i < navButtons.Count; i++)
            {
                NavButton navButton = navButtons[i];
                if (navButton.gameObject.activeSelf && navButton.button.interactable)
                {
                    EventSystem.current.SetSelectedGameObject(navButton.gameObject);
                    navButton.button.Select();
                    // The extra OnSelect call forces the selected visual state onto the button
                    // along with the EventSystem selection.
                    navButton.button.OnSelect(null);
                    break;
                }
            }
        }
    }

    private void OnControllerPanelUpdated(ControllerPanel panel)
    {
        // Only the party leader can move right into the controller panel; for others selectOnRight
        // is null, so pressing right does nothing.
        Selectable firstSelectable = GameManager.GMInstance.partyManager.isPartyLeader ? panel.GetFirstSelectable() : null;
        for (int i = 0; i < buttons.transform.childCount; i++)
        {
            Button button = buttons.transform.GetChild(i).GetComponent<Button>();
            Navigation navigation = button.navigation;
            navigation.selectOnRight = firstSelectable;
            button.navigation = navigation;
        }

        Button returnButton = null;
        // The panel's return target is the first active, clickable nav button for a leader, and
        // null for anyone else.
        if (GameManager.GMInstance.partyManager.isPartyLeader)
        {
            for (int i = 0; i < navButtons.Count; i++)
            {
                NavButton navButton = navButtons[i];
                if (navButton.gameObject.activeSelf && navButton.button.interactable)
                {
                    returnButton = navButton.button;
                    break;
                }
            }
        }
        panel.UpdateHexReturnNavigation(returnButton);
    }

    private void CloseComplete()
    {
        // An empty target view means the menu simply closes and nothing new is pushed.
        if (!string.IsNullOrEmpty(_targetView))
        {
            uimanager.Push(_targetView);
        }
    }

    public void ShowRankedTimeout(GameLogic.Profile profile)
    {
        // The profile is replaced and the current list rebuilt, so the Ranked button shows the
        // timeout at once.
        this.profile = profile;
        SetSubMenu();
    }

    public void TogglePartyLeaderControls(bool isPartyLeader)
    {
        // On losing leadership inside a submenu, the menu swaps back to the main list; otherwise
        // it is rebuilt in place so leader-only items refresh.
        if (!isPartyLeader)
        {
            if (activeSubmenu.type != NavItem.Type.None)
            {
                SwapOut(NavItem.None);
            }
            else
            {
                SetSubMenu();
            }
        }
        else
        {
            SetSubMenu();
        }
        // Right navigation and the return target depend on leadership, so both are routed again
        // after every change.
        OnControllerPanelUpdated(uimanager.controllerPanel);
    }

    private void RouteButtonNavigation(Button topButton, Button bottomButton)
    {
        // Either button may be null; only the non-null side is linked, and a null on one side
        // clears the other's link.
        if (topButton != null)
        {
            Navigation topButtonNavigation = topButton.navigation;
            topButtonNavigation.selectOnDown = bottomButton;
            topButton.navigation = topButtonNavigation;
        }
        if (bottomButton != null)
        {
            Navigation bottomButtonNavigation = bottomButton.navigation;
            bottomButtonNavigation.selectOnUp = topButton;
            bottomButton.navigation = bottomButtonNavigation;
        }
    }
}
