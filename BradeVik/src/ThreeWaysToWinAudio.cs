/*
 * Loads the three-ways-to-win stinger during Awake, so it is ready when Start plays it once as a
 * sound effect.
 */
using UnityEngine;

public class ThreeWaysToWinAudio : MonoBehaviour
{
    AudioEvent stingerEvent;

    public void Awake()
    {
        stingerEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.threeWaysToWin);
        
    }

    // Use this for initialization
    void Start()
    {
        SoundManager.PlaySFX(stingerEvent, 0, MatchManager.EntityRelation.None, null);
    }
    public void OnDestroy()
    {
        
    }
}
