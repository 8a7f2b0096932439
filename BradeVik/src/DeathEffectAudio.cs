/*
 * Plays a death sound once when the object starts: the queen sound if the object's name contains
 * "Queen", otherwise the general death sound, passing EntityRelation.None.
 */
using UnityEngine;

public class DeathEffectAudio : MonoBehaviour
{
    private AudioEvent deathEvent;
    private void Start()
    {
        if (this.gameObject.name.Contains("Queen"))
        {
            deathEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.QueenDeathGood);
        }
        else
        {
            deathEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.deathBad);
        }
        SoundManager.PlaySFX(deathEvent, 0f, MatchManager.EntityRelation.None, null);
    }

    void OnDestroy()
    {
	}
}
