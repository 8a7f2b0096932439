/*
 * Shows one entry of a friends list: name, league icon, avatar, party-size icons and a status
 * line, styled according to the tab the cell sits in and whether the profile is offline. Init must
 * be called first to supply the avatar manager and the tab. UpdateForFriend then stores the
 * profile and refreshes the text, colours and avatar, and CheckHasImage tells the animator whether
 * an avatar sprite is present.
 */
using GameLogic;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ColorUtility = BradeVik.KillerQueenX.ColorUtility;

[RequireComponent(typeof(Button))]
public class FriendListCell : MonoBehaviour {
    public Color enabledHighlightColor;
    public DropShadowText nameText;
    public TextMeshProUGUI status;
    public Image playerImage;
    public Image playerCount1;
    public Image playerCount2;
    public Image leagueImage;
    public Image hexBorder;
    public GameLogic.Profile profile;
    public string challengeId;
    
    [SerializeField] private Sprite[] playerCountSprites;
    [SerializeField] private Button button;
    [SerializeField] public ButtonUI buttonUI;
    [SerializeField] private Animator _animator;
    
    private AvatarManager avatarManager;
    private FriendsList.TabType tabType;
    
    public void Init(AvatarManager avatarManager, FriendsList.TabType tabType)
    {
        this.avatarManager = avatarManager;
        this.tabType = tabType;
    }

    public void CheckCell()
    {
        CheckHasImage();
    }

    public void Deselect()
    {
        buttonUI.OnDeselect(null);
    }

    /// <summary>
    /// Sprites are indexed by count. Counts up to 4 use one icon; larger counts add a second icon
    /// for the remainder. For example, 6 shows sprite 4 and sprite 2. The first icon is shown only
    /// when the profile is online.
    /// </summary>
    public void UpdatePartyCount(int count)
    {
        playerCount1.gameObject.SetActive(online);
        if (count <= 4)
        {
            playerCount1.sprite = playerCountSprites[count];
            playerCount2.gameObject.SetActive(false);
            return;
        }
        playerCount1.sprite = playerCountSprites[4];
        playerCount2.gameObject.SetActive(true);
        playerCount2.sprite = playerCountSprites[count - 4];
    }

    /// <summary>
    /// The Unity null check together with activeSelf skips the refresh on destroyed or inactive
    /// cells. The button's colour block is saved before the styling calls and written back
    /// afterwards. CheckHasImage runs once now and again as the avatar callback, so the animator
    /// state catches up when the avatar arrives.
    /// </summary>
    public void UpdateForFriend(GameLogic.Profile profile) {
        this.profile = profile;
        if (this != null && gameObject.activeSelf)
        {
            ColorBlock colors = button.colors;
            SetName();
            SetStatusText();
            SetStyle();
            CheckHasImage();
            avatarManager.GetAvatar(profile, 0, 0, playerImage, false, CheckHasImage);
            button.colors = colors;
        }
    }

    private void SetStatusText()
    {
        UpdatePartyCount(profile.partyCount);
        // The guarded cases are tested before the plain Friends and AddFriend cases, so online
        // profiles get a status phrase and offline ones fall through to an empty status.
        // Invitations always hides the party-size icons.
        switch (tabType) {
            case FriendsList.TabType.Invitations:
                status.text = "Accept Friend Invite?";
                playerCount1.gameObject.SetActive(false);
                playerCount2.gameObject.SetActive(false);
                break;
            case FriendsList.TabType.Friends when online:
            case FriendsList.TabType.AddFriend when online:
                switch (profile.status) {
                    case GameLogic.Profile.Status.Online:
                        status.text = "In Lobby";
                        break;
                    case GameLogic.Profile.Status.Invited:
                        status.text = "Invite Sent";
                        break;
                    case GameLogic.Profile.Status.InGame:
                        status.text = "In Match";
                        break;
                    case GameLogic.Profile.Status.Member:
                        status.text = "In Party";
                        break;
                    case GameLogic.Profile.Status.CustomMatchLobby:
                        status.text = "Custom Match Lobby";
                        break;
                }
                break;
            case FriendsList.TabType.Friends:
            case FriendsList.TabType.AddFriend:
                status.text = null;
                break;
        }
    }

    /// <summary>
    /// Everything is reset to white before tinting, so a reused cell does not keep the colours of a
    /// previous profile. Only online friends get status-based colours, and offline friends are
    /// shown in the muted colour.
    /// </summary>
    private void SetStyle()
    {
        nameText.top.color = Color.white;
        hexBorder.color = Color.white;
        status.color = Color.white;
        switch (tabType) {
            case FriendsList.TabType.AddFriend:
            case FriendsList.TabType.Invitations:
                break;
            case FriendsList.TabType.Friends when online:
                switch(profile.status) {
                    case GameLogic.Profile.Status.Online:
                        break;
                    case GameLogic.Profile.Status.InGame:
                    case GameLogic.Profile.Status.CustomMatchLobby:
                        status.color = new Color(243/255f, 201/255f, 241/255f, 1);
                        break;
                    case GameLogic.Profile.Status.Invited:
                        status.color = new Color(52/255f, 232/255f, 1, 1);
                        hexBorder.color = new Color(52/255f, 232/255f, 1, 1);
                        break;
                    case GameLogic.Profile.Status.Member:
                        hexBorder.color = new Color(52 / 255f, 232 / 255f, 1, 1);
                        break;
                }
                break;
            case FriendsList.TabType.Friends:
                nameText.top.color = ColorUtility.mutedTextColor;
                hexBorder.color = ColorUtility.mutedTextColor;
                break;
        }
    }
    
    private bool online => profile.status != GameLogic.Profile.Status.Offline;

    /// <summary>
    /// The Friends tab shows the display name, while AddFriend and Invitations show the liquidId.
    /// </summary>
    private void SetName()
    {
        string name = null;
        switch (tabType) {
            case FriendsList.TabType.Friends:
                name = profile.displayName;
                break;
            case FriendsList.TabType.AddFriend:
            case FriendsList.TabType.Invitations:
                name = profile.liquidId;
                break;
        }
        nameText.SetText(name);
        leagueImage.sprite = LeagueSpriteUtility.GetSmallSpriteForLeague(profile.currentLeague);
    }

    /// <summary>
    /// The animator is updated only while it is active in the hierarchy. HasProfile is true once
    /// the player image has a sprite.
    /// </summary>
    public void CheckHasImage()
    {
        if (_animator != null && _animator.gameObject.activeInHierarchy)
        {
            _animator.SetBool("HasProfile", playerImage.sprite != null);
        }
    }
}
