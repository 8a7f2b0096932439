/*
 * Keeps one music object alive across scene loads and fades its AudioSource. The first instance
 * marks itself persistent and optionally fades in, while later copies destroy themselves in Start.
 * Loading any scene not named MainMenu fades the music out, then unsubscribes and destroys the
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicFadeLogic : MonoBehaviour
{
    public bool fadeInOnLoad;
    private static MusicFadeLogic _instance;
    private float secondsToFade = 4f;

    private void Awake()
    {
        // Volume is zeroed in Awake, before Start begins the fade, so the first frame is silent.
        if (this.fadeInOnLoad)
            this.GetComponent<AudioSource>().volume = 0.0f;
    }

    private void Start()
    {
        if ( _instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);

            SceneManager.sceneLoaded += OnSceneLoaded;
            if (fadeInOnLoad)
                StartCoroutine(fadeAudio(true));
        }
        else 
        {
            Destroy(gameObject);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != "MainMenu")
        { 
            // Stops a fade-in that is still running so the two fades do not fight.
            StopAllCoroutines();
            StartCoroutine(fadeAudio (false)); 
        }
    }

    IEnumerator fadeAudio(bool fadeIn)
    {
        AudioSource _audioSource = GetComponent<AudioSource>();   

        if (fadeIn)
        {
            while (_audioSource.volume < 1.0f)
            {
                // Each frame adds deltaTime / 5 (four seconds plus one), so the full range from 0
                // to 1 takes about five seconds, about 300 frames at 60 fps.
                _audioSource.volume += Time.deltaTime / (secondsToFade + 1.0f);

                yield return new WaitForEndOfFrame();
            }
        }
        else if (!fadeIn)
        {
           while (_audioSource.volume > 0.0f)
           {
                _audioSource.volume -= Time.deltaTime / (secondsToFade + 1.0f);

                yield return new WaitForEndOfFrame();
           }

            SceneManager.sceneLoaded -= OnSceneLoaded;
            Destroy(gameObject);
        }
    }
}
