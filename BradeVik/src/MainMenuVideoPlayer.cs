/*
 * Plays a looping background clip from the streaming-assets folder into a shared render texture
 * shown on the "Quad" raw image. The component starts disabled in Awake, and PlayVideo enables it
 * unless the noMainMenuVideo cvar is set; the setup steps after that check do not depend on the
 * cvar. TogglePause needs PlayVideo to have run first, because videoPlayer is only assigned there,
 * and each PlayVideo call adds another VideoPlayer component.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class MainMenuVideoPlayer : MonoBehaviour
{
    public const string BackgroundVideoName = "bee-roll"; // video clip name
    private string MoviePath;
    private VideoPlayer videoPlayer;

    public GameObject lumaObject;
    public GameObject chromaObject;

    void Awake()
    {
        this.enabled = false;
    }
    private void Enable()
    {
        if (!GameManager.GMInstance.cvars.noMainMenuVideo)
        {
            this.enabled = true;
        }
    }
    
    public void PlayVideo()
    {
        Enable();

        videoPlayer = this.gameObject.AddComponent<VideoPlayer>();
        videoPlayer.isLooping = true;
        videoPlayer.renderMode = VideoRenderMode.RenderTexture;

        // in the inspector, this will show up as the default value that was set in the mp4 import settings
        videoPlayer.targetTexture = GameManager.GMInstance.assetSystem.LoadAsset<RenderTexture>("BeeRollRenderTexture", "Assets/Video/BeeRollRenderTexture.renderTexture");

        // raw image (quad)
        RawImage quadImage = GetQuadRawImage();

        quadImage.material = GameManager.GMInstance.assetSystem.LoadAsset<Material>("BeeRollRenderTexture", "Assets/Video/Materials/BeeRollRenderTexture.mat");
        quadImage.texture = videoPlayer.targetTexture;

        var moviePath = Application.streamingAssetsPath + "/" + BackgroundVideoName + ".mp4";

        videoPlayer.url = moviePath;
        videoPlayer.Play();
    }

    public void TogglePause(bool val)
    {
        if (val)
        {
            // The checks on isPaused make repeated calls with the same value do nothing.
            if (!videoPlayer.isPaused)
            {
                Debug.Log("pausing");
                videoPlayer.Pause();
            }
        } else
        {
            if (videoPlayer.isPaused)
            {
                videoPlayer.Play();
            }
        }
    }

    private RawImage GetQuadRawImage()
    {
        return GameObject.Find("Quad").GetComponent<RawImage>();
    }
}
