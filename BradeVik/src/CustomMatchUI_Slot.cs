using GameLogic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One seat of the custom match lobby, on a team or among the unassigned: empty, a bot or a
/// player. Selecting it makes it the lobby's selected slot.
/// </summary>
public class CustomMatchUI_Slot : MonoBehaviour, ISelectHandler
{
    public enum OccupantTypes
    {
        /// <summary>A lobby seat that holds neither a player nor a bot yet.</summary>
        None,
        Empty,
        Player,
        Bot
    }

    public Selectable button;
    [SerializeField]
    private DropShadowText nameText;
    [SerializeField]
    private Image playerImage;
    [SerializeField]
    private Animator animator;

    [HideInInspector]
    public AvatarManager avatarManager;

    public int slotVal { get; private set; }
    public Team.Color team { get; private set; }
    public OccupantTypes occupantType { get; private set; }
    /// <summary>The lobby seat shown here; null when the seat is empty.</summary>
    public CustomMatchLobbyState.Player slot { get; private set; }
    /// <summary>The game's player in the seat; null for bots and empty seats.</summary>
    public GameLogic.Player player { get; private set; }
    public Sprite playerImageSprite { get { return playerImage.sprite; } }

    public void Init(int slotVal, Team.Color team)
    {
        this.slotVal = slotVal;
        this.team = team;
        SetState(null, null, true);
    }

    /// <summary>
    /// Shows the seat's occupant. The avatar is asked for again only when the occupant changed or
    /// when forced, as after new profiles arrive.
    /// </summary>
    public void SetState(CustomMatchLobbyState.Player slot, GameLogic.Player player, bool forceUpdate)
    {
        OccupantTypes newType = OccupantTypes.Empty;
        if (slot != null)
        {
            newType = slot.IsBot ? OccupantTypes.Bot : slot.IsPlayer ? OccupantTypes.Player : OccupantTypes.None;
        }
        bool changed = newType != occupantType || (player == null) != (this.player == null) || (player != null && player.id != this.player.id);

        occupantType = newType;
        this.slot = slot;
        this.player = player;
        nameText.SetText(player != null ? player.displayNickname : "");

        if (changed || forceUpdate)
        {
            playerImage.sprite = null;
            if (player != null)
            {
                var profile = GameManager.GMInstance.profileCache.GetProfileFromCache(player.externalPlayerId);
                avatarManager.GetAvatar(profile, player.playerIndex, player.inputID, playerImage, true);
            }
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        GetComponentInParent<CustomMatchUI>().SetSelected(this);
    }

    public void PlayOutro()
    {
        animator.SetTrigger("Outro");
    }
}
