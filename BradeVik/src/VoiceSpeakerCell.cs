/*
 * Shows one voice chat participant, with a name and an avatar hex that light up while that player
 * is talking. InitCell subscribes to the VoiceChatManager speaking event, and each event is
 * filtered by vivoxId, since every cell receives every member's events. UpdatePlayerAvatar looks
 * up the profile under the same id and loads its avatar image. When the load finishes,
 * CheckHasImage tells the animator whether a sprite is now present.
 */
using UnityEngine;
using UnityEngine.UI;
using BradeVik.KillerQueenX.Utility;
using GameLogic;
using TMPro;
using BradeVik.KillerQueenX;

public class VoiceSpeakerCell : MonoBehaviour
{
    public string vivoxId;
    public Color activeHexFrameColor;
    public Color activeNameColor;
    public Color activePlayerHexColor;
    public Color activeBaseOverlayColor;
    public Color inactiveHexFrameColor;
    public Color inactiveNameColor;
    public Color inactivePlayerHexColor;
    public Color inactiveBaseOverlayColor;
    public TextMeshProUGUI nameText;
    public Image hexFrameImage;
    public Image playerHexImage;
    public Image nameBackgroundImage;

    private VoiceSpeakerOverlay voiceSpeakerOverlay;
    private VoiceChatManager voiceChatManager;

    [SerializeField] private Animator hexAnimator;

    public void InitCell(Player player, VoiceChatManager.PlayerVoiceSettings voiceSettings, VoiceChatManager voiceChatManager)
    {
        // vivoxId is both the filter for speaking events and the key for the profile cache lookup.
        this.vivoxId = voiceSettings.vivoxId;
        this.voiceChatManager = voiceChatManager;
        // OnDestroy unsubscribes through voiceChatManager, so InitCell has to run before the cell
        // is destroyed.
        this.voiceChatManager.OnVoiceSessionMemberSpeaking += UpdateSpeakingEvent;
        this.nameText.text = player.displayNickname;
        // Each cell starts in the inactive colours until a speaking event arrives.
        UpdateSpeaking(false);
        CheckHasImage();
    }

    private void UpdateSpeakingEvent(string vivoxId, bool speaking)
    {
        if (this.vivoxId == vivoxId)
        {
            UpdateSpeaking(speaking);
        }
    }

    /// <summary>
    /// Stops a second avatar request from starting while one is pending; the completion callback
    /// clears it.
    /// </summary>
    bool avatarFetchInProgress = false;
    public void UpdatePlayerAvatar(AvatarManager avatarManager, ProfileCache profileCache)
    {
        if (!avatarFetchInProgress)
        {
            GameLogic.Profile profile = profileCache.GetProfileFromCache(vivoxId);
            // If the profile isn't cached yet nothing starts, and a later call can try again.
            if (profile != null)
            {
                avatarFetchInProgress = true;
                avatarManager.GetAvatar(profile, 0, 0, playerHexImage, false, () => { avatarFetchInProgress = false; CheckHasImage(); });
            }
        }
    }

    private void OnDestroy()
    {
        voiceChatManager.OnVoiceSessionMemberSpeaking -= UpdateSpeakingEvent;
        voiceChatManager = null;
        voiceSpeakerOverlay = null;
    }

    private void UpdateSpeaking(bool speaking)
    {
        if (speaking)
        {
            this.nameText.color = activeNameColor;
            this.nameBackgroundImage.color = activeBaseOverlayColor;
            this.hexFrameImage.color = activeHexFrameColor;
            this.playerHexImage.color = activePlayerHexColor;
        }
        else
        {
            this.nameText.color = inactiveNameColor;
            this.nameBackgroundImage.color = inactiveBaseOverlayColor;
            this.hexFrameImage.color = inactiveHexFrameColor;
            this.playerHexImage.color = inactivePlayerHexColor;
        }
    }

    public void CheckHasImage()
    {
        if(hexAnimator != null)
        {
            // The animator is optional; when present, "HasProfile" follows whether the hex image
            // has a sprite.
            hexAnimator.SetBool("HasProfile", playerHexImage.sprite != null);
        }
    }
}
