/*
 * Drives a reconnect prompt as a small state machine. Every assignment to state re-renders the
 * alert's text, buttons and focus through UpdateForState. AttemptReconnect moves the prompt into
 * an auth check or a reconnect attempt. It passes callbacks that land in MatchAvailable,
 * MatchUnavailable or WebServiceError, and a failed login also returns to NotAuthed. Quit works in
 * two steps: the first press shows the penalty warning and a second press closes the overlay.
 */
using GameLogic;
using GameLogic.WebService;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class ReconnectAlert : MonoBehaviour
{
    [SerializeField]
    AlertUI alertUI;
    [SerializeField]
    Button confirmButton;
    [SerializeField]
    Button quitButton;
    [SerializeField]
    DropShadowText confirmButtonText;
    [SerializeField]
    DropShadowText quitButtonText;
    [SerializeField]
    CanvasGroup canvasGroup;
    private UIManager uiManager;
    string attemptReconnectText = "Attempt to Reconnect";
    string quitText = "Quit";
    string okText = "OK";
    State _state;
    /// <summary>
    /// Always set state through this property rather than _state, or the panel will not refresh.
    /// </summary>
    private State state
    {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
            UpdateForState();
        }
    }

    enum State
    {
        Normal,
        Quitting,
        Attempting,
        MatchUnavailable,
        NotAuthed,
        LoggingIn
    }

    public void Init(UIManager uiManager)
    {
        this.uiManager = uiManager;
        // Assigning state here already renders the Normal texts and buttons before the alert is
        // initialized and shown as an overlay.
        state = State.Normal;
        alertUI.Init();
        this.uiManager.ShowOverlay(gameObject);
        alertUI.FindFirstSelectable();
    }

    private void UpdateForState()
    {
        // Cancel can close the alert in every state except Attempting, while the reconnect check
        // is running.
        alertUI.canBeClosedByCancel = state != State.Attempting;

        switch (state)
        {
            case State.Normal:
                alertUI.type = AlertUI.Type.Warning;
                alertUI.titleText.SetText("Leaving an active match has penalties");
                alertUI.bodyText.SetText("You were disconnected from the network.\nYour previous game is still active.\nAttempt to reconnect?");
                confirmButtonText.SetText(attemptReconnectText);
                confirmButton.gameObject.SetActive(true);
                quitButton.gameObject.SetActive(true);
                quitButtonText.SetText(quitText);
                confirmButton.Select();
                MakeButtonsInteractable(true);
                break;

            case State.Attempting:
                alertUI.type = AlertUI.Type.Normal;
                alertUI.titleText.SetText("Sit tight!");
                alertUI.bodyText.SetText("We're connecting you to the game");
                // Attempting and LoggingIn hide both buttons and make them non-interactable, so
                // the prompt can only move on when a callback sets a new state.
                confirmButton.gameObject.SetActive(false);
                quitButton.gameObject.SetActive(false);
                MakeButtonsInteractable(false);
                break;

            case State.NotAuthed:
                alertUI.type = AlertUI.Type.Warning;
                alertUI.titleText.SetText("Not Logged In");
                alertUI.bodyText.SetText("You must log in to reconnect.\nWould you like to try logging in");
                confirmButton.gameObject.SetActive(true);
                quitButton.gameObject.SetActive(true);
                confirmButtonText.SetText(okText);
                quitButtonText.SetText(quitText);
                confirmButton.Select();
                MakeButtonsInteractable(true);
                break;

            case State.LoggingIn:
                alertUI.type = AlertUI.Type.Normal;
                alertUI.titleText.SetText("Logging in");
                alertUI.bodyText.SetText("Attempting to sign in.");
                confirmButton.gameObject.SetActive(false);
                quitButton.gameObject.SetActive(false);
                MakeButtonsInteractable(false);
                break;

            case State.Quitting:
                alertUI.type = AlertUI.Type.Warning;
                // Only the top text gets the colored rich-text span; the shadow text gets the
                // plain sentence so the tags don't show in the shadow.
                string quitWarningHeaderColor = ColorUtility.ToHtmlStringRGB(alertUI.warningHeaderColor);
                alertUI.titleText.SetText("Leaving an active match has penalties");
                string quitBoldedBodyText = "Your rank will go down unless you\nconnect within <color=#" + quitWarningHeaderColor + ">60 seconds</color> of your initial drop";
                string quitBoldedShadowText = "Your rank will go down unless you\nconnect within 60 seconds of your initial drop";
                alertUI.bodyText.top.text = quitBoldedBodyText;
                alertUI.bodyText.shadow.text = quitBoldedShadowText;
                // Only the quit button stays visible, relabeled OK, so the next Quit call closes
                // the overlay.
                quitButton.gameObject.SetActive(true);
                confirmButton.gameObject.SetActive(false);
                quitButtonText.SetText(okText);
                quitButton.Select();
                MakeButtonsInteractable(true);
                break;

            case State.MatchUnavailable:
                alertUI.type = AlertUI.Type.Warning;
                string unavailableWarningHeaderColor = ColorUtility.ToHtmlStringRGB(alertUI.warningHeaderColor);
                alertUI.titleText.SetText("Match no longer available");
                string unavailableBoldedBodyText = "Ranked play is unavailable for <color=#" + unavailableWarningHeaderColor + ">30 minutes</color>";
                string unavailableBoldedShadowText = "Ranked play is unavailable for 30 minutes";
                alertUI.bodyText.top.text = unavailableBoldedBodyText;
                alertUI.bodyText.shadow.text = unavailableBoldedShadowText;
                confirmButton.gameObject.SetActive(false);
                quitButton.gameObject.SetActive(true);
                quitButtonText.SetText(okText);
                quitButton.Select();
                MakeButtonsInteractable(true);
                break;
        }
    }

    /// <summary>
    /// Acts only in Normal, LoggingIn and NotAuthed; it does nothing in every other state.
    /// LoggingIn comes back here from TryLogin's success callback, so the auth status is checked
    /// again after logging in.
    /// </summary>
    public void AttemptReconnect()
    {
        switch (state)
        {
            case State.Normal:
            case State.LoggingIn:
                if(GameManager.GMInstance.platformClient.authStatus == BradeVik.KillerQueenX.AuthStatus.NotAuthed)
                {
                    state = State.NotAuthed;
                }
                else
                {
                    state = State.Attempting;
                    // The coroutine runs on this component, so Unity stops it if this GameObject
                    // is deactivated or destroyed before a callback fires.
                    StartCoroutine(uiManager.matchFinder.CheckForRankedReconnect(MatchAvailable, MatchUnavailable, WebServiceError, 1f));
                }
                break;
            case State.NotAuthed:
                state = State.LoggingIn;
                TryLogin();
                break;
        }
    }

    private void MatchAvailable(GameLogic.WebService.Model.Connection connection)
    {
        // The state stays Attempting; the FindMatch view is pushed with a callback that connects
        // to the returned server connection.
        uiManager.Push("FindMatch", () => uiManager.matchFinder.ConnectToServer(connection));
    }

    private void MatchUnavailable()
    {
        state = State.MatchUnavailable;
    }

    private void TryLogin()
    {
        // Runs on the GameManager rather than this component, so the login flow is not stopped by
        // this alert's lifetime.
        GameManager.GMInstance.StartCoroutine(
            GameManager.GMInstance.platformClient.DoLoginFlow(false, 
            () => { AttemptReconnect(); },
            () => { WebServiceError(); }, true));
    }

    /// <summary>
    /// Shared by the reconnect check and the login flow. Either failure lands on NotAuthed, which
    /// offers a login again.
    /// </summary>
    private void WebServiceError()
    {
        state = State.NotAuthed;
    }

    /// <summary>
    /// Normal or NotAuthed goes to the penalty warning first. Quitting or MatchUnavailable closes
    /// the overlay. Attempting and LoggingIn ignore the call.
    /// </summary>
    public void Quit()
    {
        switch (state)
        {
            case State.Normal:
            case State.NotAuthed:
                state = State.Quitting;
                break;

            case State.Quitting:
            case State.MatchUnavailable:
                uiManager.CloseOverlay(false);
                break;
        }
    }

    private void MakeButtonsInteractable(bool interactable)
    {
        confirmButton.interactable = interactable;
        quitButton.interactable = interactable;
    }
}
