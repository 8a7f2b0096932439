/*
 * Runs the context menu for one selected friends-list cell. SetSubmenu stores the controller and
 * cell, shows the set of buttons that fits the list's active tab, rebuilds the layout, and hides
 * the menu if none of its option buttons ended up active. The button handlers pass the current
 * profile or cell on to the controller or to FriendsList. While the Friends tab is open, party
 * status events from PartyManager refresh the online buttons for the friend being shown. Awake
 * subscribes to those events and records the option children, and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using BradeVik.KillerQueenX;

public class FriendsList_Submenu : MonoBehaviour
{
    /// <summary>
    /// Supplies the active tab and menu type, and receives the friend-invitation, removal and
    /// close-submenu actions.
    /// </summary>
    [SerializeField] private FriendsList friendsList;

    [SerializeField] private GameObject onlineOptions;
    [SerializeField] private GameObject offlineOptions;

    [SerializeField] private RectTransform submenuRect;

    [SerializeField] public Button inviteButton;
    [SerializeField] public Button removeButton;
    [SerializeField] public Button profileButton;
    [SerializeField] public Button sendFriendInviteButton;
    [SerializeField] public Button acceptFriendInviteButton;
    [SerializeField] public Button declineInvitationButton;
    [SerializeField] public Button removeFriendButton;

    [SerializeField] private CanvasGroup canvasGroup;

    /// <summary>
    /// Set by SetSubmenu. currentProfile reads this cell's profile on every access, so handlers and
    /// events always use the most recently set cell.
    /// </summary>
    FriendListCell currentCell;

    private GameLogic.Profile currentProfile { get { return currentCell.profile; } }
    PartyManager partyManager;
    FriendsList.IFriendsListController controller;

    /// <summary>
    /// Filled once in Awake with the direct children of each options group. SomeOptionsAreEnabled
    /// counts only these objects, so children added later are not checked.
    /// </summary>
    List<GameObject> offlineOptionsObjects;
    List<GameObject> onlineOptionsObjects;

    void Awake()
    {
        // GameManager.GMInstance and its partyManager must already exist when this Awake runs.
        partyManager = GameManager.GMInstance.partyManager;
        partyManager.OnFriendPartyStatusChanged += OnFriendPartyStatusChanged;

        offlineOptionsObjects = new List<GameObject>();
        onlineOptionsObjects = new List<GameObject>();

        Transform oOptions = onlineOptions.transform;
        Transform offOptions = offlineOptions.transform;
        for (int i = 0; i < offOptions.childCount; i++)
        {
            Transform o = offOptions.GetChild(i);
            offlineOptionsObjects.Add(o.gameObject);
        }

        for (int i = 0; i < oOptions.childCount; i++)
        {
            Transform o = oOptions.GetChild(i);
            onlineOptionsObjects.Add(o.gameObject);
        }
    }

    bool profileButtonEnabled
    {
        get{
               return friendsList.menuType == FriendsList.MenuType.MainMenu;
        }
    }

    public bool SetSubmenu(FriendsList.IFriendsListController controller, FriendListCell cell)
    {
        this.controller = controller;
        this.currentCell = cell;

        canvasGroup.interactable = true;

        switch(friendsList.activeTab)
        {
            case FriendsList.TabType.Friends:
                SetFriendsListSubmenu();
                break;
            case FriendsList.TabType.AddFriend:
                SetAddFriendSubmenu();
                break;
            case FriendsList.TabType.Invitations:
                SetInvitationsSubmenu();
                break;
        } 

        // Rebuilds the layout now, so the submenu's size matches the buttons that were just shown
        // or hidden in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(submenuRect);

        // Returns false, and deactivates this menu, when no option child is active in the
        // hierarchy.
        bool optionsAreEnabled = SomeOptionsAreEnabled();

        return optionsAreEnabled;
    }

    void SetInvitationsSubmenu()
    {
        onlineOptions.gameObject.SetActive(true);
        offlineOptions.gameObject.SetActive(true);
        inviteButton.gameObject.SetActive(false);
        removeButton.gameObject.SetActive(false);
        sendFriendInviteButton.gameObject.SetActive(false);
        removeFriendButton.gameObject.SetActive(false);
        profileButton.gameObject.SetActive(profileButtonEnabled);
        acceptFriendInviteButton.gameObject.SetActive(true);
        declineInvitationButton.gameObject.SetActive(true);
        
        // Gives selection focus to the main action of this tab.
        acceptFriendInviteButton.Select();
    }

    void SetAddFriendSubmenu()
    {
        onlineOptions.gameObject.SetActive(true);
        offlineOptions.gameObject.SetActive(true);

        profileButton.gameObject.SetActive(profileButtonEnabled);
        sendFriendInviteButton.gameObject.SetActive(true);
        inviteButton.gameObject.SetActive(false);
        removeButton.gameObject.SetActive(false);
        acceptFriendInviteButton.gameObject.SetActive(false);
        declineInvitationButton.gameObject.SetActive(false);
        removeFriendButton.gameObject.SetActive(false);

        sendFriendInviteButton.Select();
    }

    void SetFriendsListSubmenu()
    {
        offlineOptions.gameObject.SetActive(true);
        // For an offline friend the whole online group stays hidden. Its children then count as
        // inactive in SomeOptionsAreEnabled, because that check uses activeInHierarchy.
        onlineOptions.gameObject.SetActive(currentProfile.online);

        acceptFriendInviteButton.gameObject.SetActive(false);
        declineInvitationButton.gameObject.SetActive(false);
        sendFriendInviteButton.gameObject.SetActive(false);

        profileButton.gameObject.SetActive(profileButtonEnabled);
        // The remove-friend button appears only when the profile's liquidFriend flag is true.
        removeFriendButton.gameObject.SetActive(currentProfile.liquidFriend);
        if (currentProfile.online)
        {
            UpdateOnlineButtons();
        }
        else
        {
            profileButton.Select();
        }
    }

    public void ViewProfile()
    {
        // The flag is set before the controller opens the profile.
        UIManager.Instance.fromFriendsList = true;
        controller.ViewProfile(currentProfile);
    }

    public void Invite()
    {
        controller.Invite(currentProfile);
        // Only Invite closes the submenu. The other handlers leave it open.
        friendsList.CloseSubmenu();
    }

    public void RemoveFromParty()
    {
        controller.RemoveFromParty(currentProfile);
    }

    public void SendFriendInvitation()
    {
        friendsList.SendFriendInvitation(currentProfile);
    }

    public void AcceptFriendInvitation()
    {
        friendsList.AcceptFriendInvitation(currentCell);
    }

    public void DeclineInvitation()
    {
        friendsList.DeclineInvitation(currentCell);
    }

    public void RemoveFriend()
    {
        friendsList.RemoveFriend(currentProfile);
    }

    public void UpdateOnlineButtons()
    {
        // Turns the group back on, because DeactiveOnlineButtons may have hidden it on an earlier
        // call.
        onlineOptions.SetActive(true);
        switch (currentProfile.status)
        {
            case GameLogic.Profile.Status.Online:
                inviteButton.gameObject.SetActive(true);
                removeButton.gameObject.SetActive(false);
                inviteButton.Select();
                break;
            // For a friend who is a member of a party, the remove button appears only when the
            // active party is remote and has at least one member with the friend's playerId.
            // Otherwise the whole online group is hidden.
            case GameLogic.Profile.Status.Member:
                inviteButton.gameObject.SetActive(false);
                Party activeParty = partyManager.GetActiveParty();
                bool isFriendInActiveParty = false;
                if (activeParty.isRemoteParty && activeParty.GetPartyMembersByUserId(currentProfile.playerId).Count > 0)
                {
                    isFriendInActiveParty = true;
                }

                if (isFriendInActiveParty) {
                    removeButton.gameObject.SetActive(true);
                    removeButton.Select();
                }
                else
                {
                    DeactiveOnlineButtons();
                }
                break;
            // Any other status hides both online buttons and their group, and focus moves to the
            // profile button.
            default:
                DeactiveOnlineButtons();
                break;            
        }

        // Needed here as well, because this method also runs from party events outside SetSubmenu.
        LayoutRebuilder.ForceRebuildLayoutImmediate(submenuRect);
    }

    void DeactiveOnlineButtons()
    {
        inviteButton.gameObject.SetActive(false);
        removeButton.gameObject.SetActive(false);
        onlineOptions.SetActive(false);
        profileButton.Select();
    }

    /// <summary>
    /// If the profile button is showing, its up-navigation target becomes the invite button when
    /// that is active, and the remove button otherwise.
    /// </summary>
    private void UpdateProfileButtonNavigation()
    {
        if (profileButton.gameObject.activeSelf)
        {
            Button prevButton;
            if (inviteButton.gameObject.activeSelf)
            {
                prevButton = inviteButton;
            }
            else
            {
                prevButton = removeButton;
            }

            Navigation profileButtonNav = profileButton.navigation;
            profileButtonNav.selectOnUp = prevButton;
            profileButton.navigation = profileButtonNav;
        }
    }

    void OnFriendPartyStatusChanged(GameLogic.Profile friend)
    {
        // Refreshes only when all three hold: the Friends tab is open, the event is for the friend
        // this menu shows, and the menu is active in the hierarchy.
        if (friendsList.activeTab == FriendsList.TabType.Friends &&
            friend.playerId == currentProfile.playerId &&
            gameObject.activeInHierarchy)
        {
            UpdateOnlineButtons();
        }
    }

    /// <summary>
    /// Counts the objects that are active in the hierarchy, so a child counts only if its parent
    /// group is also active. For example, two active children under an inactive group count as 0.
    /// </summary>
    int GetActiveGameObjectCount(List<GameObject> gos)
    {
        int count = 0;

        foreach(GameObject go in gos)
        {
            if (go.activeInHierarchy)
                count++;
        }

        return count;
    }

    bool SomeOptionsAreEnabled()
    {
        // The menu counts as enabled if either list has at least one active object.
        bool someOptionsAreEnabled = true;

        if (GetActiveGameObjectCount(offlineOptionsObjects) == 0 
            && GetActiveGameObjectCount(onlineOptionsObjects) == 0)
        {

            someOptionsAreEnabled = false;
            // The menu hides itself here, and SetSubmenu's caller also receives false.
            gameObject.SetActive(false);
        }

        return someOptionsAreEnabled;
    }

    void OnDestroy()
    {
        // Removes the handler added in Awake, so the PartyManager event stops calling into this
        // destroyed component.
        partyManager.OnFriendPartyStatusChanged -= OnFriendPartyStatusChanged;
    }
}
