/*
 * Lets any Rewired player scroll the scrollbar with UIVertical and accept with UISubmit once the
 * scrollbar value is at or below 0. Accepting increments the saved launchCount, enables category 3
 * maps for player 0 only, and submits acceptBtn.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

/// <summary>
/// Used to scroll through a confidentiality that requires aceptance
/// </summary>
public class ConfidentialityScroller : MonoBehaviour
{
    [SerializeField]
    private Scrollbar scrollBar;

    [SerializeField]
    private Button acceptBtn;

    [SerializeField]
    private float multiplier = 0.25f;

    private void Update()
    {
        foreach (Player player in ReInput.players.Players)
        {
            // Category 3 maps are enabled for every player on every frame, so any of them can
            // scroll and accept.
            player.controllers.maps.SetMapsEnabled(true, 3);
            float vScrollInput = player.GetAxis("UIVertical");
            // Scrollbar.value stays within 0..1. With multiplier 0.25, a full deflection moves it
            // 0.25 per second, so scrolling the whole range takes about four seconds.
            scrollBar.value += multiplier * vScrollInput * Time.unscaledDeltaTime;

            if (scrollBar.value <= 0 && player.GetButtonDown("UISubmit"))
            {
                SaveAcceptedAgreement();
                ResetInputMapsToPlayerOneOnly();
                this.acceptBtn.OnSubmit(null);
                // The first player who accepts ends the frame's loop.
                return;
            }
        }
    }

    private void ResetInputMapsToPlayerOneOnly()
    {
        foreach (Player player in ReInput.players.Players)
        {
            player.controllers.maps.SetMapsEnabled(player.id == 0, 3);
        }
    }

    private void SaveAcceptedAgreement()
    {
        int launchCount = PlatformPlayerPrefs.GetInt("launchCount", 0);
        launchCount++;
        PlatformPlayerPrefs.SetInt("launchCount", launchCount);
        PlatformPlayerPrefs.Save();
    }
}
