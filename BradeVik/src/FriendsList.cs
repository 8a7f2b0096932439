/*
 * Drives a three-tab friends panel on top of the platform client, the party manager and GameSparks
 * requests. The tabs are the friends list, search-to-add and pending invitations. Init stores the
 * caller's controller and close hooks, then opens a tab through SetActiveTab, which swaps the
 * visible content one frame later in a coroutine. Each tab's list is rebuilt from scratch by
 * clearing its cell list and instantiating FriendListCell prefabs; each click listener captures
 * the cell's position in the matching list. Pressing a cell opens one shared submenu beside it.
 * While the submenu, alert or loading screen is up, ToggleInteractable locks the menu canvas
 * group. Closing runs the caller's enumerator, hides the object and then calls the completion
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Rewired;
using TMPro;
using GameLogic;
using GameLogic.Utility.Extensions;

/// <summary>
/// All manager references are taken from the GameManager singleton in Awake, so Awake must have run
/// before Init or any public method is called. The handlers subscribed there are removed again in
/// OnDestroy.
/// </summary>
public class FriendsList : UIView
{
    [SerializeField]
    Animator hexAnimator;
    [SerializeField]
    private Image avatarImage;
    [SerializeField]
    private Image leagueImage;
    [SerializeField]
    private DropShadowText nameText;

    [SerializeField]
    private DropShadowText liquidIdText;

    [SerializeField]
    private FriendListCell friendCell;
    [SerializeField]
    TMP_InputField searchField;
    [SerializeField]
    TextMeshProUGUI placeholder;
    [SerializeField]
    TextMeshProUGUI myFriendsLabel;
    [SerializeField]
    TextMeshProUGUI addFriendsLabel;
    [SerializeField]
    TextMeshProUGUI invitationsLabel;
    [SerializeField]
    public FriendsList_Submenu submenu;

    private PartyManager partyManager;
    private IPlatformClient platformClient;
    private InputManager inputManager;
    AvatarManager avatarManager;
    GameObject viewport;
    IFriendsListController controller;

    [SerializeField]
    private RectTransform myFriendsScrollRect;
    [SerializeField]
    private RectTransform addFriendScrollRect;
    [SerializeField]
    private RectTransform pendingInvitesScrollRect;
    [SerializeField]
    private VerticalLayoutGroup onlineLayoutGroup;
    [SerializeField]
    private VerticalLayoutGroup offlineLayoutGroup;
    [SerializeField]
    private VerticalLayoutGroup searchLayoutGroup;
    [SerializeField]
    private VerticalLayoutGroup inviteLayoutGroup;
    [SerializeField]
    private VerticalLayoutGroup recentLayoutGroup;
    [SerializeField]
    FriendsList_ToggleButton onlineButton;
    [SerializeField]
    FriendsList_ToggleButton offlineButton;
    [SerializeField]
    private FriendsList_ToggleButton searchResultsButton;
    [SerializeField]
    private FriendsList_ToggleButton recentlyPlayedButton;
    [SerializeField]
    private FriendsList_ToggleButton inviteButton;
    [SerializeField]
    private Button searchSubmitButton;
    [SerializeField]
    private GameObject controllerImage;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private GameObject searchCursor;

    private List<FriendListCell> myFriendCells;
    private List<FriendListCell> addFriendsCells;
    private List<FriendListCell> pendingInvitationsCells;
    /// <summary>
    /// Minimum length a query needs. SearchValueChanged checks the raw text length to enable
    /// submit, while Search checks the trimmed text before sending; for example "abcde" (5) leaves
    /// submit off and "abcdef" (6) enables it.
    /// </summary>
    const int MinSearchCharacters = 6;
    const string DefaultPlaceholderText = "Enter LiquidID to Add Friends";
    /// <summary>
    /// Current tab. End is set by BackPressed so the next Init falls back to Friends instead of
    /// reopening the last tab; Update only ever moves within Friends..Invitations.
    /// </summary>
    public TabType activeTab;
    [SerializeField]
    private Image tabImage;
    /// <summary>
    /// Indexed directly by the tab index in SetActiveTab, so it needs an entry for every index from
    /// 0 to 2.
    /// </summary>
    [SerializeField]
    private Sprite[] tabSprites;
    public RectTransform addFriendRectTransform;
    [SerializeField]
    public ScrollRect myFriendsContent;
    [SerializeField]
    public ScrollRect addFriendsContent;
    [SerializeField]
    public ScrollRect pendingInvitationsContent;

    /// <summary>
    /// The selectable that focus returns to when the submenu closes. Press handlers also compare
    /// against it to tell a second press on the same cell, which closes the submenu instead of
    /// reopening it. ToggleInteractable falls back to the tab's first item only when this is null.
    /// </summary>
    private Selectable lastSelected;
    [SerializeField]
    private Selectable myFriendsFirstSelect;
    [SerializeField]
    private Selectable addFriendsFirstSelect;
    [SerializeField]
    private Selectable pendingInvitesFirstSelect;
    [SerializeField]
    private TextMeshProUGUI searchText;
    [SerializeField]
    private TextMeshProUGUI recentlyPlayedText;
    [SerializeField]
    private TextMeshProUGUI onlineText;
    [SerializeField]
    private TextMeshProUGUI invitationText;
    [SerializeField]
    private Image navImageLeft;
    [SerializeField]
    private Image navImageRight;
    [SerializeField]
    private Image navInputImageLeft;
    [SerializeField]
    private Image navInputImageRight;
    [SerializeField]
    private GameObject pendingInvitationNotification;
    [SerializeField]
    private GameObject loadingScreen;
    [SerializeField]
    TextMeshProUGUI onlineCounter;
    [SerializeField]
    AlertUI alert;
    [SerializeField]
    CanvasGroup menu;

    GameManager gameManager;

    /// <summary>
    /// Shows the shared alert as a warning and blocks the menu. A null title or body hides that
    /// text object instead of setting it. A fresh confirm button is instantiated from the cancel
    /// prefab on each call. Its click runs dismissCallback, re-enables the menu, moves focus to the
    /// add-friends selectable, destroys the button and hides the alert.
    /// </summary>
    public void ShowError(string title, string body, string confirmText = "OK", System.Action dismissCallback = null)
    {
        alert.type = AlertUI.Type.Warning;
        EventSystem.current.SetSelectedGameObject(null);
        ToggleInteractable(false);
        alert.gameObject.SetActive(true);

        if (title == null)
        {
            alert.titleText.gameObject.SetActive(false);
        }
        else
        {
            alert.titleText.SetText(title);
        }

        if (body == null)
        {
            alert.bodyText.gameObject.SetActive(false);
        }
        else
        {
            alert.bodyText.SetText(body);
        }

        // A button is only added when confirmText has visible characters.
        if (!confirmText.IsNullOrWhitespace())
        {
            var confirmButton = Instantiate(alert.cancelButtonPrefab, alert.buttonContainer.transform);
            confirmButton.GetComponent<DropShadowText>().SetText(confirmText);

            var bt = confirmButton.GetComponent<Button>();
            bt.onClick.AddListener(() =>
            {
                dismissCallback?.Invoke();
                ToggleInteractable(true);
                EventSystem.current.SetSelectedGameObject(addFriendsFirstSelect.gameObject);
                Destroy(bt.gameObject);
                alert.gameObject.SetActive(false);
            });

            // Focus goes to the new button so controller users can dismiss the alert straight
            // away.
            EventSystem.current.SetSelectedGameObject(bt.gameObject);
            bt.Select();
        }
    }

    /// <summary>
    /// True only when neither the submenu nor the alert is showing. CloseFriendsList respects this
    /// unless forceClose is set.
    /// </summary>
    public bool canClose
    {
        get
        {
            return !submenu.gameObject.activeSelf && !alert.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// For each party member, updates the matching friend cell's party count to the party's size.
    /// Members without a cell are skipped.
    /// </summary>
    void OnPartyUpdated(Party party)
    {
        for (var i = 0; i < party.partyCount; i++)
        {
            var partyMember = party.partyMembers[i];
            var cell = CellForUserId(partyMember.playerId);
            if (cell != null)
            {
                cell.UpdatePartyCount(party.partyCount);
            }
        }
    }

    /// <summary>
    /// Linear search by playerId over myFriendCells, done only while the Friends tab is active. On
    /// any other tab, or when nothing matches, the result is null.
    /// </summary>
    public FriendListCell CellForUserId(string userId)
    {
        List<FriendListCell> list = null;

        switch (activeTab)
        {
            case TabType.Friends:
                list = myFriendCells;
                break;
        }

        FriendListCell cell = null;
        if (list != null)
        {
            for (var i = 0; i < list.Count; i++)
            {
                var c = list[i];
                if (c.profile.playerId == userId)
                {
                    cell = c;
                    break;
                }
            }
        }

        return cell;
    }

    IEnumerator ShowSwitchKeyboard()
    {
        yield break;
    }

    /// <summary>
    /// Clears the field and reruns Search, which empties the results and sends nothing for text
    /// shorter than MinSearchCharacters. OnSearchDeselect then restores the placeholder and moves
    /// focus off the field.
    /// </summary>
    void CancelSearchEntry()
    {
        searchField.text = null;
        Search();
        OnSearchDeselect();
    }

    /// <summary>
    /// Caches the managers and wraps the avatar cache in a new AvatarManager. It subscribes to
    /// auth, party, invite and controller-change events, and creates each cell list only if it is
    /// null.
    /// </summary>
    void Awake()
    {
        gameManager = GameManager.GMInstance;
        partyManager = gameManager.partyManager;
        platformClient = gameManager.platformClient;
        inputManager = gameManager.inputManager;
        avatarManager = new AvatarManager(gameManager.avatarCache);
        closeFriendsListEnumerator = closeFriendsListEnumerator;
        closeCompleteCallback = closeCompleteCallback;
        isClosing = false;
        menuType = menuType;
        // This also disables menu interaction; ListProfilesEnum turns it off once a list has
        // loaded.
        ToggleLoadingScreen(true);
        searchSubmitButton.gameObject.SetActive(true);

        platformClient.OnAuthStatusUpdated += AuthStatusChanged;
        partyManager.OnPartyUpdated += OnPartyUpdated;
        partyManager.OnFriendPartyStatusChanged += OnFriendPartyStatusChanged;
        platformClient.OnPendingInvitesUpdated += OnPendingInvitesUpdated;

        // UpdateControllerType will then show or hide the controller icon whenever the player
        // switches input device.
        ReInput.controllers.AddLastActiveControllerChangedDelegate(UpdateControllerType);

        if (myFriendCells == null)
            myFriendCells = new List<FriendListCell>();

        if (addFriendsCells == null)
            addFriendsCells = new List<FriendListCell>();

        if (pendingInvitationsCells == null)
            pendingInvitationsCells = new List<FriendListCell>();
    }

    public enum MenuType
    {
        MainMenu,
        CustomMatch
    }

    /// <summary>
    /// The values double as tab indices 0..2 for SetActiveTab, tabSprites and the stepping in
    /// Update. End marks that no tab is remembered.
    /// </summary>
    public enum TabType
    {
        Friends,
        AddFriend,
        Invitations,
        End
    }

    public MenuType menuType;

    IEnumerator closeFriendsListEnumerator;
    System.Action closeCompleteCallback;

    /// <summary>
    /// Fills the header from the account and disables submit when the search text is empty. It
    /// reopens the remembered tab, or Friends when activeTab is End.
    /// </summary>
    public void Init(MenuType menuType, IFriendsListController controller, IEnumerator closeFriendsListEnumerator, System.Action closeCompleteCallback)
    {
        this.controller = controller;
        this.closeFriendsListEnumerator = closeFriendsListEnumerator;
        this.closeCompleteCallback = closeCompleteCallback;
        isClosing = false;
        this.menuType = menuType;
        // Activates the loading screen directly, so unlike ToggleLoadingScreen it leaves menu
        // interactivity unchanged. While it is up, the tab coroutine skips selecting a first item.
        loadingScreen.gameObject.SetActive(true);
        searchSubmitButton.gameObject.SetActive(true);
        var profile = platformClient.GetAccount();
        // CheckHasImage is passed to GetAvatar and also called right away, so the hex animator
        // reflects the sprite present now.
        avatarManager.GetAvatar(profile, 0, 0, avatarImage, false, CheckHasImage);
        CheckHasImage();
        nameText.SetText(profile.displayName);
        liquidIdText.SetText(profile.liquidId);
        leagueImage.sprite = LeagueSpriteUtility.GetSmallSpriteForLeague(profile.currentLeague);
        SetPlaceholderTextIfNecessary();
        if (searchField.text == null || searchField.text == "")
        {
            searchSubmitButton.interactable = false;
        }

        if (activeTab != TabType.End)
        {
            SetActiveTab((int)activeTab);
        }
        else
        {
            SetActiveTab((int)TabType.Friends);
        }
    }

    /// <summary>
    /// Each cell is deactivated before Destroy so it leaves the layout at once, since Unity only
    /// destroys at the end of the frame. Emptying the list makes the indices captured by old click
    /// listeners refer to the next rebuild's cells.
    /// </summary>
    private void ClearCells(List<FriendListCell> cells)
    {
        for (var i = 0; i < cells.Count; i++)
        {
            cells[i].gameObject.SetActive(false);
            Destroy(cells[i].gameObject);
        }
        cells.Clear();
    }

    /// <summary>
    /// Temporarily activates the content and both groups so the clear and the rebuild act on active
    /// objects. Group visibility is then restored from the toggle buttons, and the content is
    /// hidden again if another tab is active.
    /// </summary>
    private void ClearMyFriendsCells()
    {
        myFriendsContent.gameObject.SetActive(true);
        onlineLayoutGroup.gameObject.SetActive(true);
        offlineLayoutGroup.gameObject.SetActive(true);
        ClearCells(myFriendCells);
        onlineLayoutGroup.gameObject.SetActive(onlineButton.toggle.isOn);
        offlineLayoutGroup.gameObject.SetActive(offlineButton.toggle.isOn);
        if (activeTab != TabType.Friends)
        {
            myFriendsContent.gameObject.SetActive(false);
        }
        RedrawCellsLayout();
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Same pattern as ClearMyFriendsCells for search results. It also resets the hint text shown
    /// when there are no results.
    /// </summary>
    private void ClearSearchCells()
    {
        searchText.transform.parent.gameObject.SetActive(true);
        searchText.text = "LiquidID search will show up here";
        addFriendsContent.gameObject.SetActive(true);
        searchLayoutGroup.gameObject.SetActive(true);
        ClearCells(addFriendsCells);
        searchLayoutGroup.gameObject.SetActive(searchResultsButton.toggle.isOn);
        if (activeTab != TabType.AddFriend)
        {
            addFriendsContent.gameObject.SetActive(false);
        }
        RedrawCellsLayout();
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Same pattern for invitations. It also re-activates the invite group's parent, which the
    /// other clears leave alone.
    /// </summary>
    private void ClearPendingInvitationsCells()
    {
        pendingInvitationsContent.gameObject.SetActive(true);
        inviteLayoutGroup.gameObject.SetActive(true);
        inviteLayoutGroup.transform.parent.gameObject.SetActive(true);
        ClearCells(pendingInvitationsCells);
        inviteLayoutGroup.gameObject.SetActive(inviteButton.toggle.isOn);
        if (activeTab != TabType.Invitations)
        {
            pendingInvitationsContent.gameObject.SetActive(false);
        }
        RedrawCellsLayout();
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Sets the animator's HasProfile flag from whether an avatar sprite is loaded. It does nothing
    /// when no animator is assigned.
    /// </summary>
    public void CheckHasImage()
    {
        if (hexAnimator != null)
        {
            hexAnimator.SetBool("HasProfile", avatarImage.sprite != null);
        }
    }

    /// <summary>
    /// Reads the first active player each frame, so at least one active player must exist. The nav
    /// icons follow that player's last controller. All other input handling is skipped while the
    /// submenu is open.
    /// </summary>
    void Update()
    {
        InputManager.PlayerMap inputPlayer = inputManager.ActivePlayers()[0];
        ToggleTabs(inputPlayer.player.controllers.GetLastActiveController().type);
        if (!submenu.gameObject.activeSelf)
        {
            // Keyboard and mouse submit a search with Return; any other controller uses UISUBMIT.
            // Either way the search field must be the current selection.
            if (inputPlayer.player.controllers.GetLastActiveController().type == ControllerType.Mouse ||
                inputPlayer.player.controllers.GetLastActiveController().type == ControllerType.Keyboard)
            {
                if (Input.GetKeyDown(KeyCode.Return) && EventSystem.current.currentSelectedGameObject == searchField.gameObject)
                {
                    Search();
                }
            }
            else
            {
                if (inputManager.GetButtonDown(inputPlayer, RewiredConsts.Action.UISUBMIT) && EventSystem.current.currentSelectedGameObject == searchField.gameObject)
                {
                    Search();
                }
            }

            // Tab stepping waits until loading has finished, so a half-built list can't be
            // switched away from.
            if (!loadingScreen.activeSelf)
            {
                // The index stays -1 when neither button fires, which fails the range check below.
                // Back adds 1 and forward subtracts 1, and forward wins if both fire in one frame.
                // For example, on AddFriend (1) back gives Invitations (2) and forward gives
                // Friends (0); from Invitations back gives 3, which is rejected, so tabs don't
                // wrap.
                var index = -1;
                var direction = 1;
                if (inputManager.GetButtonDown(inputPlayer, RewiredConsts.Action.UINAVIGATIONBACK))
                {
                    index = (int)activeTab + direction;
                }

                if (inputManager.GetButtonDown(inputPlayer, RewiredConsts.Action.UINAVIGATIONFORWARD))
                {
                    index = (int)activeTab - direction;
                }

                if (index >= 0 && index <= (int)TabType.Invitations)
                {
                    SetActiveTab(index);
                }
            }
        }
    }

    /// <summary>
    /// On Friends this does a full reload, which also updates the badge through RefreshFriendList.
    /// On AddFriend only the badge is updated, and on Invitations that list is rebuilt. End does
    /// nothing.
    /// </summary>
    private void OnPendingInvitesUpdated()
    {
        switch (activeTab)
        {
            case TabType.Friends:
                ListProfiles();
                break;

            case TabType.AddFriend:
                UpdatePendingNotificationBadge();
                break;

            case TabType.Invitations:
                RefreshPendingInvitations();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Updates the first cell whose playerId matches, whatever tab is active. myFriendCells keeps
    /// its cells until the next friends refresh clears them.
    /// </summary>
    private void OnFriendPartyStatusChanged(GameLogic.Profile friend)
    {
        foreach (var cell in myFriendCells)
        {
            if (cell.profile.playerId == friend.playerId)
            {
                cell.UpdateForFriend(friend);
                break;
            }
        }
    }

    /// <summary>
    /// Forces an immediate layout rebuild of the active tab's group or groups. This way sizes are
    /// right in the same frame rather than after Unity's deferred layout pass.
    /// </summary>
    void RedrawCellsLayout()
    {
        switch (activeTab)
        {
            case TabType.Invitations:
                LayoutRebuilder.ForceRebuildLayoutImmediate(inviteLayoutGroup.GetComponent<RectTransform>());
                break;

            case TabType.AddFriend:
                LayoutRebuilder.ForceRebuildLayoutImmediate(searchLayoutGroup.GetComponent<RectTransform>());
                break;

            case TabType.Friends:
                LayoutRebuilder.ForceRebuildLayoutImmediate(onlineLayoutGroup.GetComponent<RectTransform>());
                LayoutRebuilder.ForceRebuildLayoutImmediate(offlineLayoutGroup.GetComponent<RectTransform>());
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Rebuilds the friend cells from GetFriends sorted by display name, placing each one under the
    /// online or offline group and counting both. Each listener captures i, which matches the
    /// cell's index in myFriendCells because the list is emptied first and cells are appended in
    /// the same order. For example, Cara (online), Ann (offline) and Ben (online) sort to Ann, Ben,
    /// Cara: Ann is cell 0 under offline, and onlineCount ends at 2.
    /// </summary>
    void RefreshFriendList()
    {
        ClearMyFriendsCells();
        var profiles = platformClient.GetFriends().OrderBy(f => f.displayName).ToList();
        var onlineCount = 0;
        var offlineCount = 0;
        for (var i = 0; i < profiles.Count; i++)
        {
            var profile = profiles[i];

            Transform parent;
            if (profile.online)
            {
                parent = onlineLayoutGroup.transform;
                onlineCount++;
            }
            else
            {
                parent = offlineLayoutGroup.transform;
                offlineCount++;
            }

            var go = Instantiate(friendCell, parent);
            var button = go.GetComponent<Button>();
            var cell = go.GetComponent<FriendListCell>();
            cell.Init(avatarManager, TabType.Friends);
            cell.UpdateForFriend(profile);
            myFriendCells.Add(cell);
            var thisFriendIndex = i;
            button.onClick.AddListener(() => { FriendPressed(thisFriendIndex, button); });
        }
        // The no-one-online hint is shown only when onlineCount is zero.
        onlineText.transform.parent.gameObject.SetActive(onlineCount == 0);
        onlineButton.SetTextValue(onlineCount.ToString());
        offlineButton.SetTextValue(offlineCount.ToString());

        onlineCounter.text = onlineCount.ToString();
        LayoutRebuilder.ForceRebuildLayoutImmediate(myFriendsScrollRect);
        UpdatePendingNotificationBadge();
    }

    private void UpdatePendingNotificationBadge()
    {
        var invites = platformClient.GetPendingInvitations();
        // The badge shows whenever at least one invitation is pending, whatever tab is active.
        pendingInvitationNotification.SetActive(invites.Count > 0);
    }

    /// <summary>
    /// While one run is waiting for the end of the frame, further calls are dropped, so several
    /// events in one frame cause one refresh. Only the Friends or Invitations list is reloaded. The
    /// loading screen is always hidden at the end, which also re-enables the menu.
    /// </summary>
    private IEnumerator ListProfilesEnum()
    {
        if (!listProfilesInProcess)
        {
            listProfilesInProcess = true;

            // wait till the end of the frame to ensure updates are applied
            yield return new WaitForEndOfFrame();

            if (activeTab == TabType.Friends)
            {
                RefreshFriendList();
            }
            else if (activeTab == TabType.Invitations)
            {
                RefreshPendingInvitations();
            }

            ToggleLoadingScreen(false);
            RedrawCellsLayout();
            listProfilesInProcess = false;
        }
    }

    bool listProfilesInProcess = false;

    /// <summary>
    /// Unity can't start a coroutine on an inactive object, so calls made while the panel is hidden
    /// are ignored.
    /// </summary>
    public void ListProfiles()
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(ListProfilesEnum());
        }
    }

    /// <summary>
    /// Any auth status change force-closes the panel, bypassing canClose. CloseFriendsList still
    /// does nothing if the panel is inactive.
    /// </summary>
    public void AuthStatusChanged(AuthStatus status)
    {
        CloseFriendsList(true);
    }

    bool isClosing;

    /// <summary>
    /// The controller delegate is only removed while ReInput.isReady. It also clears non-party
    /// profiles from the shared profile cache.
    /// </summary>
    void OnDestroy()
    {
        if (ReInput.isReady)
        {
            ReInput.controllers.RemoveLastActiveControllerChangedDelegate(UpdateControllerType);
        }
        platformClient.OnAuthStatusUpdated -= AuthStatusChanged;
        partyManager.OnPartyUpdated -= OnPartyUpdated;
        partyManager.OnFriendPartyStatusChanged -= OnFriendPartyStatusChanged;
        platformClient.OnPendingInvitesUpdated -= OnPendingInvitesUpdated;
        GameManager.GMInstance.profileCache.ClearNonPartyMembers();
    }

    /// <summary>
    /// Handled in priority order: an open submenu is closed, a focused search field is cleared, and
    /// otherwise a close starts unless one is already running. Setting End makes the next Init open
    /// the Friends tab.
    /// </summary>
    public void BackPressed()
    {
        if (submenu.gameObject.activeSelf)
        {
            CloseSubmenu();
            return;
        }

        if (EventSystem.current.currentSelectedGameObject == searchField.gameObject)
        {
            CancelSearchEntry();
            return;
        }
        else if (!isClosing)
        {
            activeTab = TabType.End;
            CloseFriendsList();
        }
    }

    /// <summary>
    /// isClosing blocks repeated BackPressed closes until CloseCleanup resets it.
    /// </summary>
    public void CloseFriendsList(bool forceClose = false)
    {
        if ((canClose || forceClose) && gameObject.activeSelf)
        {
            isClosing = true;
            StartCoroutine(StartCloseFriendsList());
        }
    }

    /// <summary>
    /// Yielding the stored enumerator runs the caller's closing sequence as a nested coroutine to
    /// completion before cleanup. The object is deactivated before closeCompleteCallback, so the
    /// callback runs with the panel already hidden.
    /// </summary>
    IEnumerator StartCloseFriendsList()
    {
        CloseSubmenu();
        yield return closeFriendsListEnumerator;
        CloseCleanup();
        gameObject.SetActive(false);
        closeCompleteCallback();
    }

    /// <summary>
    /// Drops the controller and calls OnDeselect on lastSelected so its selected state is cleared
    /// before the panel is deactivated.
    /// </summary>
    void CloseCleanup()
    {
        controller = null;
        isClosing = false;
        if (lastSelected != null)
        {
            lastSelected.OnDeselect(null);
            lastSelected = null;
        }
    }

    public void SetLastSelected(Selectable selected)
    {
        lastSelected = selected;
    }

    /// <summary>
    /// The menu is re-enabled while lastSelected is still set, so ToggleInteractable doesn't jump
    /// to the tab's first item; focus then goes back to lastSelected. This also runs at the start
    /// of SetActiveTab and on closing, even with no submenu open.
    /// </summary>
    public void CloseSubmenu()
    {
        ToggleInteractable(true);
        submenu.gameObject.SetActive(false);
        if (lastSelected != null)
        {
            lastSelected.Select();
            lastSelected = null;
        }
    }

    /// <summary>
    /// When a tab is shown, re-checks each cell's avatar and clears its selected look. A null list
    /// is ignored.
    /// </summary>
    public void RefreshCells(List<FriendListCell> cells)
    {
        if (cells != null)
        {
            foreach (var c in cells)
            {
                c.CheckHasImage();
                c.Deselect();
            }
        }
    }

    /// <summary>
    /// The controller icon is hidden for keyboard or mouse and shown for any other type. A null
    /// controller leaves it unchanged.
    /// </summary>
    public void UpdateControllerType(Controller controller)
    {
        if (controller != null)
        {
            switch (controller.type)
            {
                case ControllerType.Keyboard:
                case ControllerType.Mouse:
                    controllerImage.gameObject.SetActive(false);
                    break;
                default:
                    controllerImage.gameObject.SetActive(true);
                    break;
            }
        }

    }

    /// <summary>
    /// A second press on the cell whose submenu is open closes it. An offline friend opens nothing
    /// unless the submenu's profile button is already active. Otherwise the submenu moves level
    /// with the cell, opens with the menu locked, and closes again if SetSubmenu returns false.
    /// </summary>
    public void FriendPressed(int index, Selectable selectable)
    {
        if (submenu.gameObject.activeSelf && lastSelected == selectable)
        {
            CloseSubmenu();
            SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.uiPanelOut));
            return;
        }

        var profile = myFriendCells[index];

        if (!profile.profile.online && !submenu.profileButton.gameObject.activeSelf)
        {
            return;
        }

        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.uiPanelIn));
        lastSelected = selectable;
        // Keeps the submenu's x and takes the pressed cell's world y, so it appears beside that
        // cell.
        submenu.transform.position = new Vector3(submenu.transform.position.x, selectable.transform.position.y,
            0f);
        submenu.gameObject.SetActive(true);
        ToggleInteractable(false);
        if (!submenu.SetSubmenu(controller, profile))
        {
            CloseSubmenu();
        }
    }

    /// <summary>
    /// A joystick shows both nav arrows, with the right one mirrored by a -1 x scale, and hides the
    /// input images. Any other type collapses the arrows to zero scale and leaves the input images
    /// as they were.
    /// </summary>
    void ToggleTabs(ControllerType type)
    {
        switch (type)
        {
            case ControllerType.Joystick:
                navImageLeft.transform.localScale = Vector3.one;
                navImageRight.transform.localScale = new Vector3(-1, 1, 1);
                navInputImageLeft.gameObject.SetActive(false);
                navInputImageRight.gameObject.SetActive(false);
                break;

            default:
                navImageLeft.transform.localScale = Vector3.zero;
                navImageRight.transform.localScale = Vector3.zero;
                break;
        }
    }

    /// <summary>
    /// Waits until the end of the frame, then shows only the chosen tab's content and label,
    /// refreshes its cells and scrolls it to the top. Unless loading is up, it also selects the
    /// tab's first item.
    /// </summary>
    IEnumerator SetActiveTabEnum(int index)
    {
        yield return new WaitForEndOfFrame();

        switch (index)
        {
            // myFriendsContent
            case 0:
                myFriendsContent.gameObject.SetActive(true);
                addFriendsContent.gameObject.SetActive(false);
                pendingInvitationsContent.gameObject.SetActive(false);
                myFriendsLabel.gameObject.SetActive(true);
                addFriendsLabel.gameObject.SetActive(false);
                invitationsLabel.gameObject.SetActive(false);
                onlineLayoutGroup.gameObject.SetActive(true);
                offlineLayoutGroup.gameObject.SetActive(true);
                onlineCounter.gameObject.SetActive(true);
                RefreshCells(myFriendCells);

                if (!loadingScreen.activeSelf)
                {
                    myFriendsFirstSelect.Select();
                    lastSelected = myFriendsFirstSelect;
                }

                offlineLayoutGroup.SetLayoutVertical();
                onlineLayoutGroup.SetLayoutVertical();
                LayoutRebuilder.ForceRebuildLayoutImmediate(myFriendsScrollRect);
                // A zero anchored position puts the scroll content back at its origin.
                myFriendsContent.content.anchoredPosition = Vector2.zero;
                // The friends list is rebuilt last, after RefreshCells has touched the previous
                // cells.
                RefreshFriendList();
                break;
            // Add Friend
            case 1:
                addFriendsContent.gameObject.SetActive(true);
                myFriendsContent.gameObject.SetActive(false);
                pendingInvitationsContent.gameObject.SetActive(false);
                myFriendsLabel.gameObject.SetActive(false);
                addFriendsLabel.gameObject.SetActive(true);
                invitationsLabel.gameObject.SetActive(false);
                searchLayoutGroup.gameObject.SetActive(true);
                onlineCounter.gameObject.SetActive(false);
                RefreshCells(addFriendsCells);

                if (!loadingScreen.activeSelf)
                {
                    addFriendsFirstSelect.Select();
                    lastSelected = addFriendsFirstSelect;
                }

                // When the results toggle is off, it is opened only if there are search results to
                // show.
                if (!searchResultsButton.toggle.isOn)
                {
                    searchResultsButton.ToggleBox(addFriendsCells.Count > 0);
                }

                searchLayoutGroup.SetLayoutVertical();
                UpdatePendingNotificationBadge();
                LayoutRebuilder.ForceRebuildLayoutImmediate(addFriendRectTransform);
                addFriendsContent.content.anchoredPosition = Vector2.zero;
                break;
            // Invitations
            case 2:
                myFriendsContent.gameObject.SetActive(false);
                addFriendsContent.gameObject.SetActive(false);
                pendingInvitationsContent.gameObject.SetActive(true);
                RefreshPendingInvitations();
                myFriendsLabel.gameObject.SetActive(false);
                addFriendsLabel.gameObject.SetActive(false);
                invitationsLabel.gameObject.SetActive(true);
                onlineCounter.gameObject.SetActive(false);
                inviteLayoutGroup.gameObject.SetActive(true);
                pendingInvitationsContent.gameObject.transform.parent.gameObject.SetActive(true);
                // Viewing the invitations tab hides the pending badge.
                pendingInvitationNotification.SetActive(false);
                RefreshCells(pendingInvitationsCells);

                if (!loadingScreen.activeSelf)
                {
                    pendingInvitesFirstSelect.Select();
                    lastSelected = pendingInvitesFirstSelect;
                }

                if (!inviteButton.toggle.isOn)
                {
                    inviteButton.ToggleBox(pendingInvitationsCells.Count > 0);
                }

                inviteLayoutGroup.SetLayoutVertical();
                LayoutRebuilder.ForceRebuildLayoutImmediate(pendingInvitesScrollRect);
                pendingInvitationsContent.content.anchoredPosition = Vector2.zero;
                break;

            default:
                break;
        }

        Canvas.ForceUpdateCanvases();
        // The x offset is made positive for Friends and AddFriend and negative for Invitations.
        // For example, -120 or 120 becomes 120 on the first two tabs and -120 on Invitations, with
        // y kept.
        var xPosition = Mathf.Abs(addFriendRectTransform.anchoredPosition.x);

        if (index == (int)TabType.Invitations)
        {
            xPosition = -xPosition;
        }
        addFriendRectTransform.anchoredPosition = new Vector2(xPosition, addFriendRectTransform.anchoredPosition.y);
    }

    /// <summary>
    /// The index must be 0..2, since it indexes tabSprites directly and is cast to TabType.
    /// activeTab and the tab sprite change at once, but the content changes a frame later, so code
    /// running in between sees the new tab with the old content.
    /// </summary>
    public void SetActiveTab(int index)
    {
        CloseSubmenu();

        activeTab = (TabType)index;

        var sprite = tabSprites[index];
        tabImage.sprite = sprite;
        StartCoroutine(SetActiveTabEnum(index));
    }

    /// <summary>
    /// Uses the untrimmed length. For example, " abcde" (6 with a leading space) enables submit,
    /// but Search trims it to 5 and sends nothing.
    /// </summary>
    public void SearchValueChanged()
    {
        if (searchField.text == null || searchField.text.Length < MinSearchCharacters)
        {
            searchSubmitButton.interactable = false;
        }
        else
        {
            searchSubmitButton.interactable = true;
        }
    }

    /// <summary>
    /// Clears old results first. With a trimmed query of at least MinSearchCharacters, it disables
    /// submit and the first selectable and sends a searchByLiquidId event. On success it adds a
    /// cell per returned profile other than the user's own; on error it only re-enables the
    /// controls. The layout rebuild at the end runs before any response arrives.
    /// </summary>
    public void Search()
    {
        Debug.Log($"----- SEARCH START");
        var text = searchField.text;

        ClearSearchCells();

        if (text == null)
        {
            searchText.transform.parent.gameObject.SetActive(true);
            searchText.text = "LiquidID search will show up here";
        }
        else
        {
            text = text.Trim();

            if (text.Length >= MinSearchCharacters)
            {
                addFriendsFirstSelect.Select();
                searchSubmitButton.interactable = false;
                addFriendsFirstSelect.interactable = false;
                searchResultsButton.ToggleBox(true);
                new LogEventRequest()
                    .SetEventKey("searchByLiquidId")
                    .SetEventAttribute("query", text)
                    .Send(success =>
                    {
                        var account = platformClient.GetAccount();
                        var profiles = GameSparksBasePlatformClient.DeserializeProfiles(success.ScriptData.GetGSDataList("profiles"));
                        // index counts only the cells actually added, keeping each listener's
                        // capturedIndex aligned with addFriendsCells. For example, results [A,
                        // self, B] give A index 0 and B index 1.
                        var index = 0;
                        searchSubmitButton.interactable = true;
                        addFriendsFirstSelect.interactable = true;
                        addFriendsFirstSelect.Select();
                        if (profiles.Count > 0)
                        {
                            searchText.transform.parent.gameObject.SetActive(false);
                            for (var i = 0; i < profiles.Count; i++)
                            {
                                var profile = profiles[i];
                                // Each returned profile passes through the GameManager's string
                                // sanitizer before its cell is filled.
                                profile.Sanitize(GameManager.GMInstance.stringSanitizer);
                                if (account.playerId != profile.playerId)
                                {
                                    var go = Instantiate(friendCell, addFriendScrollRect);
                                    var button = go.GetComponent<Button>();
                                    var cell = go.GetComponent<FriendListCell>();
                                    cell.Init(avatarManager, TabType.AddFriend);
                                    cell.UpdateForFriend(profile);
                                    addFriendsCells.Add(cell);
                                    var capturedIndex = index;
                                    button.onClick.AddListener(() => { SearchResultPressed(capturedIndex, button); });
                                    index = index + 1;
                                }
                            }
                        }
                        else
                        {
                            searchText.transform.parent.gameObject.SetActive(true);
                            searchText.text = $"No player found with that LiquidID.\nCheck the spelling and try again?";
                        }
                    }, error =>
                    {
                        searchSubmitButton.interactable = true;
                        addFriendsFirstSelect.interactable = true;
                    });
            }
        }

        searchLayoutGroup.SetLayoutVertical();
        LayoutRebuilder.ForceRebuildLayoutImmediate(searchLayoutGroup.GetComponent<RectTransform>());
        Canvas.ForceUpdateCanvases();
    }

    public void SelectSearchBar()
    {
        searchField.Select();
    }

    /// <summary>
    /// Clears the placeholder and shows the cursor object. The caret moves to the end of the text
    /// without extending a selection.
    /// </summary>
    public void OnSearchFocus()
    {
        placeholder.text = null;
        searchCursor.SetActive(true);
        searchField.MoveToEndOfLine(false, false);
    }

    /// <summary>
    /// The default hint is restored only when the field is empty, so typed text is never hidden
    /// behind it.
    /// </summary>
    void SetPlaceholderTextIfNecessary()
    {
        if (searchField.text == null || searchField.text == "")
        {
            placeholder.text = DefaultPlaceholderText;
        }
    }

    public void OnSearchDeselect()
    {
        SetPlaceholderTextIfNecessary();
        addFriendsFirstSelect.interactable = true;
        addFriendsFirstSelect.Select();
    }

    /// <summary>
    /// Same toggle and placement as FriendPressed, but without the offline check; the cell comes
    /// from addFriendsCells.
    /// </summary>
    public void SearchResultPressed(int index, Selectable selectable)
    {
        if (submenu.gameObject.activeSelf && lastSelected == selectable)
        {
            CloseSubmenu();
            SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.uiPanelOut));
            return;
        }

        var profile = addFriendsCells[index];
        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.uiPanelIn));
        lastSelected = selectable;
        submenu.transform.position = new Vector3(submenu.transform.position.x, selectable.transform.position.y,
            0f);
        submenu.gameObject.SetActive(true);
        ToggleInteractable(false);
        if (!submenu.SetSubmenu(controller, profile))
        {
            CloseSubmenu();
        }
    }
    /// <summary>
    /// Rebuilds the invitation cells from GetPendingInvitations and shows the empty hint when there
    /// are none. Each cell stores its challengeId for the accept and decline requests.
    /// </summary>
    public void RefreshPendingInvitations()
    {
        ClearPendingInvitationsCells();
        var profiles = platformClient.GetPendingInvitations();

        invitationText.transform.parent.gameObject.SetActive(profiles.Count == 0);
        inviteButton.SetTextValue(profiles.Count.ToString());

        for (var i = 0; i < profiles.Count; i++)
        {
            var invitation = profiles[i];
            var go = Instantiate(friendCell, pendingInvitesScrollRect);
            var button = go.GetComponent<Button>();
            var cell = go.GetComponent<FriendListCell>();
            cell.Init(avatarManager, TabType.Invitations);
            cell.UpdateForFriend(invitation.profile);
            cell.challengeId = invitation.challengeId;
            pendingInvitationsCells.Add(cell);
            var capturedIndex = i;
            button.onClick.AddListener(() => { PendingInvitationPressed(capturedIndex, button); });
        }
        Canvas.ForceUpdateCanvases();
    }
    /// <summary>
    /// Same toggle and placement as FriendPressed, using pendingInvitationsCells.
    /// </summary>
    public void PendingInvitationPressed(int index, Selectable selectable)
    {
        if (submenu.gameObject.activeSelf && lastSelected == selectable)
        {
            CloseSubmenu();
            SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.uiPanelOut));
            return;
        }

        var profile = pendingInvitationsCells[index];
        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.uiPanelIn));
        lastSelected = selectable;
        submenu.transform.position = new Vector3(submenu.transform.position.x, selectable.transform.position.y, 0f);
        submenu.gameObject.SetActive(true);
        ToggleInteractable(false);
        if (!submenu.SetSubmenu(controller, profile))
        {
            CloseSubmenu();
        }
    }

    /// <summary>
    /// lastSelected is set before CloseSubmenu so focus lands on the invitations' first item.
    /// ListProfiles is passed to RefreshFriendsList so the list is rebuilt from refreshed data.
    /// </summary>
    private void RemovePendingInvitationCell(FriendListCell cell)
    {
        lastSelected = pendingInvitesFirstSelect;
        CloseSubmenu();
        platformClient.RefreshFriendsList(ListProfiles);
        pendingInvitesFirstSelect.Select();
    }

    /// <summary>
    /// On success it shows a notification and closes the submenu. On error, FRIEND_REQUEST_PENDING
    /// gives the already-sent text, and any other message, including ALREADY_FRIENDS, gives the
    /// already-in-list text; the submenu closes before the alert opens.
    /// </summary>
    public void SendFriendInvitation(GameLogic.Profile profile)
    {
        new LogEventRequest().SetEventKey("addLiquidFriend")
            .SetEventAttribute("playerToAdd", profile.playerId).Send(success =>
            {
                gameManager.notificationManager.ShowNotification(profile.displayName, "Friend request sent", Notification.Type.Invitation, profile);
                CloseSubmenu();
            },
            error =>
            {
                var error_msg = "";
                switch (error.Errors.GetString("errorMessage"))
                {
                    case "FRIEND_REQUEST_PENDING":
                        error_msg = "Friend invite already sent to this player.";
                        break;
                    case "ALREADY_FRIENDS":
                    default:
                        error_msg = "This player is already in your friends list.";
                        break;
                }

                CloseSubmenu();
                ShowError(null, error_msg);
            });
    }

    /// <summary>
    /// The loading screen's state is set first because ToggleInteractable refuses to enable the
    /// menu while it is active.
    /// </summary>
    void ToggleLoadingScreen(bool val)
    {
        loadingScreen.SetActive(val);
        ToggleInteractable(!val);
    }

    /// <summary>
    /// Enabling is ignored while the loading screen is up. Disabling clears the EventSystem
    /// selection. Enabling with no lastSelected focuses the active tab's first item; with
    /// lastSelected set, the caller is left to restore focus.
    /// </summary>
    void ToggleInteractable(bool val)
    {
        if (val && loadingScreen.activeSelf)
            return;

        menu.interactable = val;
        menu.blocksRaycasts = val;

        if (!val)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
        else if (lastSelected == null)
        {
            switch (activeTab)
            {
                case TabType.Friends:
                    myFriendsFirstSelect.Select();
                    EventSystem.current.SetSelectedGameObject(myFriendsFirstSelect.gameObject);
                    break;
                case TabType.AddFriend:
                    addFriendsFirstSelect.Select();
                    EventSystem.current.SetSelectedGameObject(addFriendsFirstSelect.gameObject);
                    break;
                case TabType.Invitations:
                    pendingInvitesFirstSelect.Select();
                    EventSystem.current.SetSelectedGameObject(pendingInvitesFirstSelect.gameObject);
                    break;
            }
        }
    }

    /// <summary>
    /// Shows loading, then accepts the stored challenge. Success and error both end in
    /// RemovePendingInvitationCell, so the list is refreshed either way. On success the loading
    /// screen stays until ListProfilesEnum hides it.
    /// </summary>
    public void AcceptFriendInvitation(FriendListCell cell)
    {
        ToggleLoadingScreen(true);

        new AcceptChallengeRequest().SetChallengeInstanceId(cell.challengeId).Send(success =>
        {
            gameManager.notificationManager.ShowNotification(cell.profile.displayName, "And you are now friends", Notification.Type.FriendAdded, cell.profile);
            RemovePendingInvitationCell(cell);
        },
            error =>
            {
                Debug.Log($"---- ERROR ACCEPTING INVITATION: {error.JSONString}");
                ToggleLoadingScreen(false);
                RemovePendingInvitationCell(cell);
            });
    }

    /// <summary>
    /// Mirrors AcceptFriendInvitation with a decline request. Both outcomes refresh the list.
    /// </summary>
    public void DeclineInvitation(FriendListCell cell)
    {
        ToggleLoadingScreen(true);
        new DeclineChallengeRequest().SetChallengeInstanceId(cell.challengeId).Send(success =>
        {
            Debug.Log($"---- DECLINE ACCEPT ----");
            gameManager.notificationManager.ShowNotification(cell.profile.displayName, "Friend request declined", Notification.Type.FriendAdded, cell.profile);
            RemovePendingInvitationCell(cell);
        }, error =>
        {
            Debug.Log($"---- DECLINE ERROR: {error.JSONString}");
            ToggleLoadingScreen(false);
            RemovePendingInvitationCell(cell);
        });
    }

    /// <summary>
    /// On success it closes the submenu, shows a notification and refreshes the friends list, and
    /// ListProfilesEnum hides the loading screen. On error only the loading screen is hidden, and
    /// the submenu stays open.
    /// </summary>
    public void RemoveFriend(GameLogic.Profile profile)
    {
        ToggleLoadingScreen(true);

        new LogEventRequest().SetEventKey("removeLiquidFriend")
            .SetEventAttribute("playerToRemove", profile.playerId)
            .Send(success =>
            {
                CloseSubmenu();
                gameManager.notificationManager.ShowNotification(profile.displayName, "Removed as friend", Notification.Type.FriendAdded, profile);
                platformClient.RefreshFriendsList(ListProfiles);
            }, error =>
            {
                ToggleLoadingScreen(false);
            });
    }

    /// <summary>
    /// The default controller: it forwards invites and removals to PartyManager with a sound effect
    /// each, and opens profiles through UIManager.
    /// </summary>
    public class FriendsListController : IFriendsListController
    {
        private PartyManager partyManager;

        public FriendsListController()
        {
            partyManager = GameManager.GMInstance.partyManager;
        }

        public void Invite(GameLogic.Profile profile)
        {
            partyManager.InviteFriendToParty(profile);
            SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.friendInvite));
        }

        /// <summary>
        /// Marks the profile Offline with a party count of zero before asking PartyManager to drop
        /// the player.
        /// </summary>
        public void RemoveFromParty(GameLogic.Profile profile)
        {
            profile.status = GameLogic.Profile.Status.Offline;
            profile.partyCount = 0;
            partyManager.DropPlayer(profile.playerId);
            SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.friendLeft));
        }

        public void ViewProfile(GameLogic.Profile profile)
        {
            UIManager.Instance.ShowProfile(profile);
        }
    }

    /// <summary>
    /// The actions the panel hands to the submenu through SetSubmenu. The implementation is
    /// supplied by Init's caller.
    /// </summary>
    public interface IFriendsListController
    {
        void Invite(GameLogic.Profile profile);

        void RemoveFromParty(GameLogic.Profile friend);

        void ViewProfile(GameLogic.Profile profile);
    }
}
