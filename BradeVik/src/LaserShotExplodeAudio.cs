/*
 * Plays the laser shot explosion sound once on Awake; nothing is stopped or released on destroy.
 */
using UnityEngine;
using BradeVik.KillerQueenX;

public class LaserShotExplodeAudio : MonoBehaviour
{
	private AudioEvent explodeEvent;

	public void Awake()
	{
		this.explodeEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.laserShotExplosion);
		SoundManager.PlaySFX(this.explodeEvent);
	}
	void OnDestroy()
	{
	}
}
