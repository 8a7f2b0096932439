/*
 * Plays the laser shot sound effect once, as soon as the component wakes; OnDestroy does nothing.
 */
using UnityEngine;
using GameLogic;
using GameLogic.Animation;
using BradeVik.KillerQueenX;

public class LaserShotAudio : MonoBehaviour
{
	private AudioEvent shotEvent;

	public void Awake()
	{
		this.shotEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.laserShot);
		SoundManager.PlaySFX(this.shotEvent);
	}
	public void OnDestroy()
	{
	}
}
