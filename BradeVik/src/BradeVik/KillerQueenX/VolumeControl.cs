/*
 * Binds the master, music, SFX and voice chat sliders to the sound and voice managers. Awake loads
 * saved or default levels into the sliders, and the Adjust methods push slider changes out.
 * SaveVolumes hands the three audio slider values to the sound manager, without flush on wake and
 * with flush on destroy.
 */
using UnityEngine;
using UnityEngine.Audio;
using GameLogic;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace BradeVik.KillerQueenX {
    public class VolumeControl : MonoBehaviour
    {
        public Slider masterVolumeSlider;
        public Slider musicVolumeSlider;
        public Slider sfxVolumeSlider;
        public Slider chatVolumeSlider;

        /// <summary>
        /// SetChatSlider uses its own literal 50 for this span, so the two values must change
        /// together.
        /// </summary>
        int totalChatVolumeRange = 50;
        int totalChatSliderSteps = 10;
        int chatStepIncrement;

        VoiceChatManager voiceChatManager{ get { return GameManager.GMInstance.voiceChatManager; } }

        void Awake() {
            float masterValue = PlatformPlayerPrefs.GetFloat(SoundManager.PLAYER_PREF_MASTER_VOLUME_KEY, Game.gameConfiguration.defaultSFXAudioVolume);
            float sfxValue = PlatformPlayerPrefs.GetFloat(SoundManager.PLAYER_PREF_SFX_VOLUME_KEY, Game.gameConfiguration.defaultSFXSFXAudioVolume);
            float musicValue = PlatformPlayerPrefs.GetFloat(SoundManager.PLAYER_PREF_MUSIC_VOLUME_KEY, Game.gameConfiguration.defaultSFXMusicAudioVolume);

            masterVolumeSlider.value = masterValue;
            sfxVolumeSlider.value = sfxValue;
            musicVolumeSlider.value = musicValue;

            // 50 / 10 gives 5 voice volume units per chat slider step.
            chatStepIncrement = totalChatVolumeRange / totalChatSliderSteps;
            chatVolumeSlider.minValue = 0;
            chatVolumeSlider.maxValue = totalChatSliderSteps;
            SetChatSlider();
            SaveVolumes(false);
        }

        void SetChatSlider() {
            // Maps voice volume to slider steps, with -30 as the bottom and a span of 50. For
            // example, volume 0 gives 30 / 50 * 10 = 6.
            int raisedTo = voiceChatManager.volume - (-30);
            int totalRange = 50;
            float val = ((float)raisedTo / (float)totalRange) * totalChatSliderSteps;
            chatVolumeSlider.value = val;
        }

        public void AdjustVolumeMaster(float sliderVal) {
            SoundManager.AdjustVolume(SoundManager.MIXER_MASTER_VOLUME_KEY,sliderVal);
        }
        public void AdjustVolumeSFX(float sliderVal) {
            SoundManager.AdjustVolume(SoundManager.MIXER_SFX_VOLUME_KEY,sliderVal);
        }
        public void AdjustVolumeMusic(float sliderVal) {
            SoundManager.AdjustVolume(SoundManager.MIXER_MUSIC_VOLUME_KEY, sliderVal);
        }

        public void AdjustChatVolume(float sliderVal) {
            // The cast truncates, so 6.8 becomes step 6. Then 6 * 5 = 30, and -30 + 30 gives
            // volume 0, the inverse of SetChatSlider.
            int raisedTo = (int)sliderVal * chatStepIncrement;
            int amountFromMin = -30 + raisedTo;
            voiceChatManager.volume = amountFromMin;
        }

        public void SaveVolumes(bool flush) {
            SoundManager.AdjustVolume(masterVolumeSlider.value, sfxVolumeSlider.value, musicVolumeSlider.value, flush);
        }
        private void OnDestroy() {
            SaveVolumes(true);
        }
    }
}
