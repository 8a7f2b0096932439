/*
 * Shows one teammate row in the pause menu. Init sets the name, requests the avatar from the
 * profile cached under the voice id, and applies the initial mute state. ToggleMute flips the
 * state through SetMuteStatus, which updates the icon and label and forwards the state to the
 * voice chat manager. Every change, including the one in Init, therefore reaches voice chat.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;

public class PauseMenuTeamMember : MonoBehaviour
{
    [SerializeField] private Animator hexAnimator;

    public Sprite muteSprite;
    public Sprite unmuteSprite;

    public Image verbalStatusImage;
    public Image playerImage;
    public TextMeshProUGUI verbalStatsText;
    public DropShadowText nameText;

    public Color unmuteTextColor;
    private bool muted;
    private string vivoxId;

    public void Init(ProfileCache profileCache, AvatarManager avatarManager, GameLogic.Player player, string vivoxId, bool muted)
    {
        nameText.SetText(player.displayNickname);
        this.vivoxId = vivoxId;
        IPlatformClient platformClient = GameManager.GMInstance.platformClient;
        var profile = profileCache.GetProfileFromCache(vivoxId);
        // Without a cached profile no avatar is requested, and the image keeps whatever sprite it
        // already has.
        if (profile != null)
        {
            avatarManager.GetAvatar(profile, 0, 0, playerImage, false, CheckHasImage);
        }
        SetMuteStatus(muted);
        
        // Called right away as well as passed as the callback, so the animator matches the current
        // sprite now and again whenever GetAvatar invokes it.
        CheckHasImage();
    }

    public void SetMuteStatus(bool muted)
    {
        this.muted = muted;

        var color = Color.white;
        // A muted row offers "Unmute" with a fully opaque icon; an unmuted row offers "Mute" with
        // the icon at 0.8 alpha.
        if (this.muted)
        {
            verbalStatusImage.sprite = unmuteSprite;
            color.a = 1f;
            verbalStatusImage.color = color;

            verbalStatsText.text = "Unmute";
            verbalStatsText.color = unmuteTextColor;
        }
        else
        {
            verbalStatusImage.sprite = muteSprite;
            color.a = 0.8f;
            verbalStatusImage.color = color;

            verbalStatsText.text = "Mute";
            verbalStatsText.color = Color.white;
        }

        GameManager.GMInstance.voiceChatManager.SetMutedStatus(vivoxId, this.muted);
    }

    public void ToggleMute()
    {
        SetMuteStatus(!muted);
    }

    public void CheckHasImage()
    {
        if (hexAnimator != null)
        {
            hexAnimator.SetBool("HasProfile", playerImage.sprite != null);
        }
    }
}
