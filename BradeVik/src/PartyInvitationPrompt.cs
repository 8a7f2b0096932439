/*
 * Overlay that presents one incoming party invitation and answers it through the party manager.
 * Init creates the alert UI, which SetInvitation then fills with the inviter's name and Accept and
 * Decline buttons, so SetInvitation has to follow Init. Accepting, declining and dismissing all
 * act on the stored invitation, and dismissal counts as a decline.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartyInvitationPrompt : UIView
{
    public GameObject alertPrefab;
    AlertUI alertUI;
    BradeVik.KillerQueenX.PartyInvitation invitation;

    public override void Init() 
    {
        base.Init();

        alertUI = Instantiate(alertPrefab, transform).GetComponent<AlertUI>();

        // Assigning the listener replaces any handler already stored there. When the challenge is
        // withdrawn, the player is told the party was disbanded and the overlay closes.
        GameSparks.Api.Messages.ChallengeWithdrawnMessage.Listener =
            (GameSparks.Api.Messages.ChallengeWithdrawnMessage message) => {
                GameManager.GMInstance.notificationManager.ShowNotification("Party Disbanded", "The group leader has disbanded the party", BradeVik.KillerQueenX.Notification.Type.General, null);
                uiManager.CloseOverlay(false);
            };
	}

    public override void WillDismiss()
    {
        GameManager.GMInstance.partyManager.DeclineInvitation(invitation);
    }

    public void AcceptInvitation()
    {
        GameManager.GMInstance.partyManager.AcceptInvitation(invitation);
        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.friendAccept), 0, MatchManager.EntityRelation.None);
        // Off the main menu, the stack is popped to the front before the overlay closes.
        if(!uiManager.OnMainMenu)
        {
            uiManager.PopToFront();
        }
        uiManager.CloseOverlay(false);
        uiManager.TogglePartyLeaderControls(false);
    }

    public void DeclineInvitation()
    {
        GameManager.GMInstance.partyManager.DeclineInvitation(invitation);
        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.friendDecline), 0, MatchManager.EntityRelation.None);
        uiManager.CloseOverlay(false);
    }

    public void SetInvitation(BradeVik.KillerQueenX.PartyInvitation invitation)
    {
        this.invitation = invitation;

        // Calling this again adds another pair of buttons beside the existing ones.
        alertUI.titleText.SetText(invitation.ownerDisplayName);
        alertUI.bodyText.SetText("has invited you to their party!");

        // create confirm button
        var confirmButton = GameObject.Instantiate(alertUI.confirmButtonPrefab, alertUI.buttonContainer.transform);
        confirmButton.GetComponent<DropShadowText>().SetText("Accept");
        confirmButton.GetComponent<Button>().onClick.AddListener(() => AcceptInvitation());

        // create cancel button
        var cancelButton = GameObject.Instantiate(alertUI.cancelButtonPrefab, alertUI.buttonContainer.transform);
        cancelButton.GetComponent<DropShadowText>().SetText("Decline");
        cancelButton.GetComponent<Button>().onClick.AddListener(() => DeclineInvitation());
    }
}
