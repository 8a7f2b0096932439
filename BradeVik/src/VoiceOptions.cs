/*
 * Keeps the voice chat settings panel in step with the preferences stored on the game's
 * VoiceChatManager. Each handler writes its preference straight away. Focus loads the stored
 * values into the toggles and restyles them. UpdateUIControls enables the push to talk, overlay
 * and volume controls only when voice access is available and "connect to voice" is on, then
 * colours each control as enabled or disabled.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using BradeVik.KillerQueenX;

public class VoiceOptions : MonoBehaviour
{
    public TextMeshProUGUI connectToVoiceText;
    public TextMeshProUGUI pushToTalkText;
    public TextMeshProUGUI chatVolumeText;
    public TextMeshProUGUI inGameOverlayText;
    public Toggle connectToVoiceToggle;
    public Toggle pushToTalkToggle;
    public Toggle inGameOverlayToggle;
    public Slider chatVolumeSlider;
    public Color disabledColor;
    public Color enabledColor;
    public Color enabledToggleColor;
    public Image chatVolumeFillImage;

    /// <summary>
    /// Looked up through GameManager on every access rather than cached.
    /// </summary>
    private VoiceChatManager voiceChatManager { get { return GameManager.GMInstance.voiceChatManager; } }

    public void ConnectToChatChanged(bool value)
    {
        voiceChatManager.connectToVoicePreference = value;
        // The dependent controls follow this toggle, so they are recalculated right after the
        // preference changes.
        this.UpdateUIControls();
    }

    public void PushToTalkChanged(bool value)
    {
        voiceChatManager.pushToTalkPreference = value;
    }

    public void InGameOverlayChanged(bool value)
    {
        voiceChatManager.inGameOverlayPreference = value;
    }

    public void Focus()
    {
        connectToVoiceToggle.isOn = voiceChatManager.connectToVoicePreference;
        pushToTalkToggle.isOn = voiceChatManager.pushToTalkPreference;
        inGameOverlayToggle.isOn = voiceChatManager.inGameOverlayPreference;
        UpdateUIControls();
        // Deselecting clears any leftover highlight state on these controls when the panel gains
        // focus.
        pushToTalkToggle.OnDeselect(null);
        chatVolumeSlider.OnDeselect(null);
        if (!connectToVoiceToggle.enabled)
        {
            connectToVoiceToggle.OnDeselect(null);
        }
    }

    private void UpdateUIControls()
    {
        //First deal with Connect To Voice Toggle state
        if (GameManager.GMInstance.platformClient.voiceAccess == VoiceAccess.Available)
        {
            connectToVoiceToggle.enabled = true;
        } else
        {
            // Without voice access the connect toggle is forced off, which in turn disables every
            // dependent control below.
            connectToVoiceToggle.isOn = false;
            connectToVoiceToggle.enabled = false;
        }

        SetToggleStyle(this.connectToVoiceToggle, this.connectToVoiceText);

        //Dependent on Connect To Voice Toggle state
        pushToTalkToggle.enabled = connectToVoiceToggle.isOn;
        chatVolumeSlider.enabled = connectToVoiceToggle.isOn;
        inGameOverlayToggle.enabled = connectToVoiceToggle.isOn;

        SetToggleStyle(this.pushToTalkToggle, this.pushToTalkText);
        SetToggleStyle(this.inGameOverlayToggle, this.inGameOverlayText);

        // The slider is coloured by hand here because SetToggleStyle works only with toggles.
        if (chatVolumeSlider.enabled)
        {
            chatVolumeText.color = enabledColor;
            chatVolumeFillImage.color = enabledColor;
        }
        else
        {
            chatVolumeText.color = disabledColor;
            chatVolumeFillImage.color = disabledColor;
        }
    }

    private void SetToggleStyle(Toggle toggle, TextMeshProUGUI text)
    {
        if (toggle.enabled)
        {
            // When enabled, the check graphic takes enabledToggleColor while the background and
            // label take enabledColor; when disabled, all three share disabledColor.
            toggle.graphic.color = enabledToggleColor;
            toggle.targetGraphic.color = enabledColor;
            text.color = enabledColor;
        }
        else
        {
            toggle.graphic.color = disabledColor;
            toggle.targetGraphic.color = disabledColor;
            text.color = disabledColor;
        }
    }
}
