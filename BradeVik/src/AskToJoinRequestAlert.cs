/*
 * Shows an overlay for one incoming join request with the requester's username, and passes the
 * player's choice to the request before closing the overlay. Init must run first, because Accept
 * and Decline use the stored request and UIManager.
 */
using static BradeVik.KillerQueenX.Utility.DiscordUtility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AskToJoinRequestAlert : MonoBehaviour
{
    [SerializeField]
    private DropShadowText titleText;

    [SerializeField]
    private AlertUI alertUI;

    private AskToJoinRequest request;

    private UIManager uiManager;

    public void Init(
        UIManager uiManager,
        AskToJoinRequest request)
    {
        this.uiManager = uiManager;
        this.request = request;
        titleText.SetText(request.username);
        alertUI.Init();
        this.uiManager.ShowOverlay(gameObject);
        // Runs after ShowOverlay, so the first selectable is looked up only once the overlay is
        // up.
        alertUI.FindFirstSelectable();
    }

    public void Accept()
    {
        request.Accept();
        uiManager.CloseOverlay(false);
    }

    public void Decline()
    {
        request.Decline();
        uiManager.CloseOverlay(false);
    }
}
