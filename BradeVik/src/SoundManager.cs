/*
 * Keeps one persistent audio manager and plays every sound on a new AudioSource component added to
 * the manager's own object. PlaySFX is the entry point: it stops pending delayed sounds when a
 * round-over event arrives, then plays at once or after the event's delay through PlayNow. PlayNow
 * sends the source to the event's mixer group and starts a coroutine that destroys the source once
 * its clip length has passed. Sources linked to a GameObject sit in two parallel lists, and Update
 * pans them from that object's x position each frame. Volume sliders are turned into decibels on
 * the mixer and saved to player prefs, and tracked sources are faded or destroyed when a scene
 * unloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using BradeVik.KillerQueenX;
using UnityEngine;
using UnityEngine.Audio;
using Debug = UnityEngine.Debug;
using GameSparks.Api;
using GameLogic;
using GameSparks.Api.Requests;
using static MatchManager;
using Rewired;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = System.Object;
using Random = UnityEngine.Random;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Set by FadeSoundImmediate and cleared by EnableSoundImmediate; while set, GetSFXVolume
    /// returns 0, so new sources start silent.
    /// </summary>
    private static bool isMuted = false;
    /// <summary>
    /// Makes the first PlaySFX call apply the saved volumes again before anything plays.
    /// </summary>
    private static bool firstSound = true;

    //NEW WAR DRUM STUFF
    public static AudioEvent warDrums;

    //player prefs
    public static string PLAYER_PREF_MASTER_VOLUME_KEY = "sound.defaultMasterVolume";
    /// <summary>
    /// Keys for the linear 0-1 slider values kept in PlatformPlayerPrefs.
    /// </summary>
    public static string PLAYER_PREF_SFX_VOLUME_KEY = "sound.defaultSfxVolume";
    public static string PLAYER_PREF_MUSIC_VOLUME_KEY = "sound.defaultMusicVolume";
    public static string PLAYER_PREF_VOICE_VOLUME_KEY = "sound.defaultVoiceVolume";

    //mixer stuff
    public static string MIXER_MASTER_VOLUME_KEY = "MasterAudioVolume";
    public static string MIXER_SFX_VOLUME_KEY = "SFXAudioVolume";
    public static string MIXER_MUSIC_VOLUME_KEY = "MusicAudioVolume";
    public static string MIXER_COMM_VOLUME_KEY = "CommunicationsAudioVolume";
    /// <summary>
    /// Mixer parameter that DanceOn and DanceOff set.
    /// </summary>
    public static string MIXER_DANCE_EFFECT_KEY = "DanceEffectVolume";
	
	//instance
    static SoundManager _instance;

    //audio things
    public enum MixerGroup
    {
	    None,
	    SFX,
	    Music,
	    Communications
    }
    
    public AudioMixerGroup sfxMixerGroup;
    public AudioMixerGroup musicMixerGroup;
    public AudioMixerGroup communicationsMixerGroup;
    
    //each sfx sound is spawned as a new audio source
    List<AudioSource> sfxSources;
    //for panning sounds with the position of their game object
    List<GameObject> sfxObjectsWhichNeedPanning;
    /// <summary>
    /// Parallel to sfxObjectsWhichNeedPanning: index i in both lists is the same sound, so every
    /// add and removal changes both lists together.
    /// </summary>
    List<AudioSource> sfxAudiosourcesWhichNeedPanning;
    
    /// <summary>
    /// Entries are removed only by the round-over cancel loop in PlaySFX.
    /// </summary>
    List<Coroutine> sfxDelayedCoroutines;

    //debug
    static bool soundDebug = false;
    
    /// <summary>
    /// Static so that static methods can reach it; null until Awake, which is why AdjustVolume and
    /// the dance methods check it.
    /// </summary>
    static AudioMixer audioMixer;
    
    static string currentMusic = "none";

    //set when the music is faded without a scene change
    private static bool changeMusicWithinScene = false;
    
    private void Awake()
    {
	    // A second manager destroys its whole GameObject and returns before touching any shared
	    // state, so the first instance stays in place.
	    if (_instance != null && _instance != this)
	    {
		    Destroy(gameObject);
		    return;
	    }
	    _instance = this;

	    _instance.sfxSources = new List<AudioSource>();
	    // Needs an AudioSource with an output mixer group on the same object; the mixer comes from
	    // that group.
	    audioMixer = GetComponent<AudioSource>().outputAudioMixerGroup.audioMixer;
	    
	    // Runs after audioMixer is set, because AdjustVolume does nothing while the mixer is null.
	    SetDefaultValues();

	    // soundDebug is only read by SoundDebugLog.
	    if (SystemInfo.deviceName.Contains("sounddev"))
	    {
		    soundDebug = true;
		    
	    }
    }

    private void Update()
    {
	    // The list is created lazily by GetSFXSource, so it stays null until a sound is tied to a
	    // GameObject.
	    if (_instance.sfxObjectsWhichNeedPanning != null)
	    {
		    // Walks backwards so that RemoveAt does not shift entries that have not been visited
		    // yet.
		    for (int i = _instance.sfxObjectsWhichNeedPanning.Count - 1; i >= 0; i--)
		    {
			    GameObject gameObject = _instance.sfxObjectsWhichNeedPanning[i];

			    if (gameObject != null)
			    {
				    AudioSource audioSource = _instance.sfxAudiosourcesWhichNeedPanning[i];
				    if (audioSource != null)
				    {
					    if (audioSource.isPlaying)
					    {
						    // Same mapping as the berry sounds: an object at x = -11 pans to -0.5.
						    audioSource.panStereo = gameObject.transform.position.x/22f;
						    
					    }
					    else
					    {
						    //stop tracking
						    _instance.sfxObjectsWhichNeedPanning.RemoveAt(i);
						    _instance.sfxAudiosourcesWhichNeedPanning.RemoveAt(i);

					    }
				    }
			    }
		    }
	    }
    }

    public static void PlaySceneStartAudio(string scene)
    {
	    DanceOff();
	    
	    // A missing music pref reads as 0, so it counts as muted music too: the no-music event
	    // plays and the method returns without updating currentMusic.
	    if (PlatformPlayerPrefs.GetFloat(PLAYER_PREF_MUSIC_VOLUME_KEY, 0f) < 0.01f)
	    {
		    PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.noMusicGlue), 0f, EntityRelation.None);
		    return;
	    }

	    // Unlisted scenes, and the two empty cases, play nothing but still record the scene in
	    // currentMusic.
	    switch (scene)
	    {
		    case "MainMenu":
			    PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.mainMenuMusic), 0f, EntityRelation.None);
			    break;

		    case "PostMatch":
			    PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.postMatchSoundtrack), 0f, EntityRelation.None);
			    break;

		    case "TiledScene":
			    PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.levelBackground), 0f, EntityRelation.None);
			    break;

		    case "FindingMatch":
			    PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.skinSelectSoundtrack), 0f, EntityRelation.None);
			    break;
		    case "SkinSelection":
			    PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.skinSelectSoundtrack2), 0f, EntityRelation.None);
			    break;
		    case "Spectate":
			    PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.menuSubtleSoundtrack), 0f, EntityRelation.None);
			    break;
		    case "CustomMatchLobby":
			    PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.customMatchSoundtrack), 0f, EntityRelation.None);
			    break;
		    case "RoleSelect":
			    PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.blackTeamSoundtrack), 0f, EntityRelation.None);
			    break;

		    case "TutorialSelection":
			    PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.tutorialSelectSoundtrack), 0f, EntityRelation.None);
			    break;
		    case "ConfidentialityAgreement":
			    break;
		    case "Loading":
			    break;
	    }

	    currentMusic = scene;
    }

    public static void Initialize()
    {
	    // Loads only once; PlayWarDrums before this passes null, which PlaySFX ignores.
	    if (warDrums == null)
	    {
		    warDrums = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.warDrums);
	    }
    }

    private static void SetDefaultValues()
    {
	    // Each default comes from the game configuration and is used only when no pref has been
	    // saved.
	    float sliderMasterVol =
		    PlatformPlayerPrefs.GetFloat(PLAYER_PREF_MASTER_VOLUME_KEY, Game.gameConfiguration.defaultSFXAudioVolume);

	    float sliderSFXVol =
		    PlatformPlayerPrefs.GetFloat(PLAYER_PREF_SFX_VOLUME_KEY, Game.gameConfiguration.defaultSFXSFXAudioVolume);

	    float sliderMusicVol =
		    PlatformPlayerPrefs.GetFloat(PLAYER_PREF_MUSIC_VOLUME_KEY, Game.gameConfiguration.defaultSFXMusicAudioVolume);

	    // flush is false, so the values are written to prefs without calling Save.
	    AdjustVolume(sliderMasterVol, sliderSFXVol, sliderMusicVol, false);
    }

    private void Start()
    {
	    SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    public static void AdjustVolume(float sliderMasterVol, float sliderSFXVol, float sliderMusicVol, bool flush)
    {
	    // Each slider goes to the mixer in decibels and is also stored as a raw slider value, so
	    // SetDefaultValues can read it back later.
	    AdjustVolume(MIXER_MASTER_VOLUME_KEY, sliderMasterVol);
	    AdjustVolume(MIXER_SFX_VOLUME_KEY, sliderSFXVol);
	    AdjustVolume(MIXER_MUSIC_VOLUME_KEY, sliderMusicVol);
	    PlatformPlayerPrefs.SetFloat(PLAYER_PREF_MASTER_VOLUME_KEY, sliderMasterVol);
	    PlatformPlayerPrefs.SetFloat(PLAYER_PREF_SFX_VOLUME_KEY, sliderSFXVol);
	    PlatformPlayerPrefs.SetFloat(PLAYER_PREF_MUSIC_VOLUME_KEY, sliderMusicVol);

	    if (flush)
	    {
		    PlatformPlayerPrefs.Save();
	    }
    }

    public static void AdjustVolume(string key, float sliderValue)
    {
	    if (audioMixer != null)
	    {
		    // Turns a linear slider into decibels: 1 gives 0 dB, 0.5 gives about -6 dB, and 0.1
		    // gives -20 dB.
		    float vol = Mathf.Log10(sliderValue) * 20;
		    // Setting SFX also moves Communications 20 dB below it, so an SFX value of -6 dB puts
		    // communications at -26 dB.
		    audioMixer.SetFloat(key, vol);
			
			//make communications quieter
			if (key == MIXER_SFX_VOLUME_KEY)
				audioMixer.SetFloat(MIXER_COMM_VOLUME_KEY, vol - 20f);

	    }
    }

    public static float GetVolume(string key)
    {
	    float curVol;
	    // Returns the mixer's decibel value and needs audioMixer, which Awake sets.
	    audioMixer.GetFloat(key, out curVol);
	    return curVol;
    }

    void OnSceneUnloaded(Scene scene)
    {
	    // The intro loader scene leaves its sounds alone; with music muted, the method returns
	    // before the list is touched.
	    if(scene.name == "Intro-Load" || _instance == null)
		    return;
	    
	    if (PlatformPlayerPrefs.GetFloat(PLAYER_PREF_MUSIC_VOLUME_KEY, 0f) < 0.01f)
		    return;
	    
	    // Every tracked entry is removed from sfxSources. Playing ones are destroyed at once when
	    // switchDemo is set, or faded otherwise, and the fade coroutine destroys them when it
	    // ends.
	    for (int i = _instance.sfxSources.Count - 1; i >= 0; i--)
	    {
		    AudioSource source = _instance.sfxSources[i];
		    if (source != null && source.isPlaying)
		    {
			    if (GameLogic.Game.gameConfiguration.gameParams
				    .switchDemo) //dev hack to get rid of sounds immediately
			    {
				    Destroy(source);
			    }
			    else
			    {
				    _instance.StartCoroutine(FadeAudioSource(source));
			    }
		    }
		    _instance.sfxSources.RemoveAt(i);
	    }
    }

    IEnumerator FadeAudioSource(AudioSource audioSourceToFade)
    {
	    // Each step subtracts deltaTime / 3, so a source at volume 1 takes about three seconds of
	    // elapsed frame time to drop below 0.01.
	    float secondsToFade = 2f;
	    if (audioSourceToFade != null)
	    {
		    //fade out
		    while (audioSourceToFade.volume > 0.01 && audioSourceToFade.isPlaying)
		    {
			    audioSourceToFade.volume -= (Time.deltaTime) / (secondsToFade + 1f);
			    yield return new WaitForFixedUpdate();
			    // Ends the loop if something else destroyed the source during the wait.
			    if (audioSourceToFade == null)
			    {
				    break;
			    }
		    }

		    // Removes only the AudioSource component, not the manager's GameObject.
		    Destroy(audioSourceToFade);
	    }
    }
    
    public static void EndLevelSequence()
    {
	    SoundManager instance = _instance;

	    // Stops sources playing the listed war-drum and pad clips; null entries are pruned, and
	    // stopped sources stay in the list until RemoveSFXSource runs.
	    for (int i = instance.sfxSources.Count - 1; i >= 0; i--)
	    {
		    AudioSource source = instance.sfxSources[i];
		    if (source != null)
		    {
			    if (source.clip.name == "mx_war_drums_a" || source.clip.name == "mx_war_drums_b" ||
			        source.clip.name == "mx_war_drums_c" || source.clip.name == "KQB Pads E")
			    {
				    source.Stop();
			    }
		    }
		    else
		    {
			    instance.sfxSources.RemoveAt(i);
		    }
	    }
    }
    
    
    public static float GetSFXVolume()
    {
	    float volume;
	    
	    // While muted this is 0; otherwise it is the master value read from the mixer.
	    if (isMuted)
	    {
		    volume = 0f;
	    }
	    else
	    {
		    audioMixer.GetFloat(MIXER_MASTER_VOLUME_KEY, out volume);
	    }

	    return volume;
    }
    
    public static bool IsMuted()
    {
	    return isMuted;
    }
    
    public static void PlayWarDrums()
    {
	    PlaySFX(warDrums);
    }

    //PUBLIC STATIC METHODS
    public static void PlaySFX(AudioEvent whichAudioEvent, float panPosition = 0f, EntityRelation entityRelation = EntityRelation.None, GameObject whichGameObject = null)
    {
	    // A null event, such as one that never loaded, returns with no effect.
	    if (whichAudioEvent == null)
	    {
		    return;
	    }
	    
	    if (firstSound)
	    {
		    SetDefaultValues();
		    firstSound = false;
	    }

	    SoundManager instance = _instance;

	    //round over sounds cancel any delayed sounds
	    if (whichAudioEvent.name == "snd_roundOverLose" || whichAudioEvent.name == "snd_roundOverWin")
	    {
		    // Round-over events are matched by event name, and every pending delayed sound is
		    // stopped before this one plays.
		    if (instance.sfxDelayedCoroutines != null)
		    {
			    for (int i = instance.sfxDelayedCoroutines.Count - 1; i >= 0; i--)
			    {
				    instance.StopCoroutine(instance.sfxDelayedCoroutines[i]);
				    instance.sfxDelayedCoroutines.RemoveAt(i);
			    }
		    }
	    }
	    
	    // Every event passed in must be a SimpleAudioEvent, or this cast throws an
	    // InvalidCastException.
	    SimpleAudioEvent s = (SimpleAudioEvent) whichAudioEvent;

	    // Delays under 0.01 s play at once; longer ones go through PlayDelayed, and the coroutine
	    // handle is kept so a round-over can cancel it.
	    if (s.delayBeforeStart < 0.01f)
	    {
		    PlayNow(whichAudioEvent, panPosition, entityRelation, whichGameObject);
	    }
	    else
	    {
		    Coroutine delayed = instance.StartCoroutine(instance.PlayDelayed(whichAudioEvent, s.delayBeforeStart, panPosition, entityRelation, whichGameObject));
		    if (_instance.sfxDelayedCoroutines == null)
		    {
			    _instance.sfxDelayedCoroutines = new List<Coroutine>();
		    }
		    _instance.sfxDelayedCoroutines.Add(delayed);
	    }
    }

	private static void PlayNow(AudioEvent whichAudioEvent, float panPosition = 0f, EntityRelation entityRelation = EntityRelation.None, GameObject whichGameObject = null)
	{
		SoundManager instance = _instance;

		bool shouldPlay = true;
		SimpleAudioEvent s = (SimpleAudioEvent) whichAudioEvent;
	    
		//don't play if there are no clips
		if (s.clips.Length < 1)
		{
			return;
		}
	    
		// A monophonic event is skipped when any active AudioSource in the scene, even one outside
		// this manager, has a clip with the same name as one of its clips.
		if (s.monophonic)
		{
			if (_instance.sfxSources != null)
			{
				shouldPlay = !CheckAudioSourcesNew(s);
			}
		}

		if (!shouldPlay)
		{
			return;
		}
	    
		// Sets the pan once; if a GameObject was passed, Update overwrites the pan each frame
		// while the sound plays.
		AudioSource sfxSource = instance.GetSFXSource(whichAudioEvent.name, whichGameObject);
		sfxSource.panStereo = panPosition;
    
		// None and any other value fall back to the SFX group.
		switch (whichAudioEvent.GetMixerGroup())
		{
			case MixerGroup.SFX:
				sfxSource.outputAudioMixerGroup = _instance.sfxMixerGroup;
				break;
			case MixerGroup.Music:
				sfxSource.outputAudioMixerGroup = _instance.musicMixerGroup;
				break;
			case MixerGroup.Communications:
				sfxSource.outputAudioMixerGroup = _instance.communicationsMixerGroup;
				break;
			default:
				sfxSource.outputAudioMixerGroup = _instance.sfxMixerGroup;
				break;
		}
	    
		whichAudioEvent.PlaySound(sfxSource, entityRelation);
		// The removal coroutine starts after PlaySound, so it reads whatever clip the source holds
		// at that moment to find how long to wait.
		instance.StartCoroutine(instance.RemoveSFXSource(sfxSource));
	}

	//stops the playing sounds that are tracking the given game object
	public static void StopAttack(GameObject whichGameObject)
	{
		// Only entries for this object that are still playing are stopped and removed from both
		// lists.
		if (whichGameObject == null)
		{
			return;
		}

		if (_instance.sfxObjectsWhichNeedPanning != null)
		{
			for (int i = _instance.sfxObjectsWhichNeedPanning.Count - 1; i >= 0; i--)
			{
				if (_instance.sfxObjectsWhichNeedPanning[i] == whichGameObject)
				{
					AudioSource audioSource = _instance.sfxAudiosourcesWhichNeedPanning[i];
					if (audioSource != null && audioSource.isPlaying)
					{
						audioSource.Stop();
						_instance.sfxObjectsWhichNeedPanning.RemoveAt(i);
						_instance.sfxAudiosourcesWhichNeedPanning.RemoveAt(i);
					}
				}
			}
		}
	}

    IEnumerator PlayDelayed(AudioEvent whichAudioEvent, float delayTime, float panPosition = 0f, EntityRelation entityRelation = EntityRelation.None, GameObject whichGameObject = null)
    {
	    yield return new WaitForSeconds(delayTime);
	    PlayNow(whichAudioEvent, panPosition, entityRelation, whichGameObject);
    }

    //PRIVATE METHODS
    
	AudioSource GetSFXSource(string eventName, GameObject whichGameObject = null)
	{
		// Each sound gets its own component on the manager's object, kept in sfxSources until
		// RemoveSFXSource or a scene fade takes it out.
		AudioSource newSource = gameObject.AddComponent<AudioSource> ();
		newSource.name = eventName;
		newSource.loop = false;
		newSource.playOnAwake = false;
		// Starts at 0 while muted.
		newSource.volume = GetSFXVolume();
		sfxSources.Add (newSource);
		
		//track which gameobject this is playing from
		if (whichGameObject)
		{
			if (_instance.sfxObjectsWhichNeedPanning == null)
			{
				_instance.sfxObjectsWhichNeedPanning = new List<GameObject>();
			}

			if (_instance.sfxAudiosourcesWhichNeedPanning == null)
			{
				_instance.sfxAudiosourcesWhichNeedPanning = new List<AudioSource>();
			}

			_instance.sfxObjectsWhichNeedPanning.Add(whichGameObject);
			_instance.sfxAudiosourcesWhichNeedPanning.Add(newSource);
		}

		return newSource;
	}

	IEnumerator RemoveSFXSource(AudioSource sfxSource)
	{
		float timeToWait = 0f;
		// With no clip the wait is 0, so the source is removed on the next frame.
		if (sfxSource.clip != null)
		{
			timeToWait = sfxSource.clip.length;
		}
		
		yield return new WaitForSeconds(timeToWait);
		// Looping sources are kept, and stay in sfxSources until a scene unload or a fade deals
		// with them.
		if (sfxSource != null && !sfxSource.loop)
		{
			sfxSources.Remove(sfxSource);
			Destroy(sfxSource);
		}
	}

	public static bool CheckAudioSources(string whichAudioEventName)
	{
		bool foundSource = false;
		
		// Searches every active AudioSource and returns on the first clip whose name equals the
		// given string.
		AudioSource[] array = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		
		for (int i = array.Length - 1; i >= 0; i--)
		{
			if (array[i].clip != null)
			{
				if (whichAudioEventName == array[i].clip.name)
				{ 
					foundSource = true;
					return foundSource;
				}
			}
		}

		return foundSource;
	}
	
	public static bool CheckAudioSourcesNew(SimpleAudioEvent whichAudioEvent)
	{
		bool foundSource = false;
		
		// Returns true if any active source holds any of the event's clips, comparing clip names
		// only.
		AudioSource[] array = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		
		for (int i = whichAudioEvent.clips.Length - 1; i >= 0; i--)
		{
			for (int j = array.Length - 1; j >= 0; j--)
			{
				if (array[j].clip != null)
				{
					if (whichAudioEvent.clips[i].name == array[j].clip.name)
					{
						foundSource = true;
						break;
					}
				}

				if (foundSource)
				{
					break;
				}
			}
		}

		return foundSource;
	}

	public static void DisableSoundImmediate()
	{
		// Does the same as FadeSoundImmediate.
		FadeSoundImmediate();
	}
	
	//used to fade out sounds even though the scene isn't changing
	public static void FadeSoundImmediateFlag()
	{
		changeMusicWithinScene = true;
		FadeSoundImmediate();
	}
    
    public static void FadeSoundImmediate()
    {
        SoundManager instance = _instance;

        // Walks backwards, pruning null and stopped sources; playing ones fade out, except the
        // four stinger clips, which keep playing.
        for (int i = instance.sfxSources.Count - 1; i >= 0; i--)
        {
            AudioSource source = instance.sfxSources[i];
            
            if(source == null)
            {
	            instance.sfxSources.RemoveAt(i);
	            continue;
            }
            if(source.isPlaying == false)
            {
	            instance.sfxSources.RemoveAt(i);
	            continue;
            }

            if(source.clip.name != "PG KQ Stinger 1 Correct" && source.clip.name != "pg_stinger_5" && source.clip.name != "PG KQ Stinger 7 tempo slower" && source.clip.name != "PG KQ Stinger 3 flourish" && source != null)
                instance.StartCoroutine(instance.FadeAudioSource(source));
        }
        
        // After the fades start, new sources begin at volume 0 until EnableSoundImmediate is
        // called.
        isMuted = true;
    }
    
    public static void EnableSoundImmediate()
    {
	    SoundManager instance = _instance;
	    // Affects only sources created after this call; fading sources are not restored.
	    isMuted = false;
    }
    
    public static void DanceOn()
    {
	    if (audioMixer != null)
	    {
		    audioMixer.SetFloat(MIXER_DANCE_EFFECT_KEY, -0.2f);
	    }
    }
    
    //dance effect off when a scene starts
    public static void DanceOff()
    {
	    if (audioMixer != null)
	    {
		    audioMixer.SetFloat(MIXER_DANCE_EFFECT_KEY, -80f);
	    }
    }
    
    /// <summary>
    /// Calls are dropped unless the DEBUG symbol is defined, and even then they log only when Awake
    /// has set soundDebug.
    /// </summary>
    [Conditional ("DEBUG")]
    public static void SoundDebugLog(string whatToSendToTheConsoleWindow)
    {
	    if (soundDebug)
	    {
		    Debug.Log("<color=red> SOUNDMANAGER: " + whatToSendToTheConsoleWindow + "</color>");
	    }
    }
}
