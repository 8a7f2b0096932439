/*
 * Waits on startup for the platform player prefs to load, migrates one stored setting, then checks
 * platform ownership. It either loads the intro scene or shows the no-ownership alert. Both the
 * success and failure callbacks release the wait, so a failed load still goes on to the ownership
 * check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BradeVik.KillerQueenX;

public class CheckIfFirstLaunch : MonoBehaviour
{
    private LoadScene loadScene;

    [SerializeField]
    private NoOwnership noOwnershipAlert;
    
    // Start is called before the first frame update
    void Start()
    {
        loadScene = GetComponent<LoadScene>();
        StartCoroutine(TestFirstLaunch());
    }
    
    IEnumerator TestFirstLaunch()
    {
        // Set by either callback; the loop below yields one frame at a time until it is true.
        bool proceed = false;
        PlatformPlayerPrefs.LoadPrefsFromBytes(() =>
        {
            proceed = true;
            
            // Preload input config
            Rewired.ReInput.userDataStore.Load();
            
            // Update player names setting
            if (!PlatformPlayerPrefs.HasKey("PlayerNamesPreference"))
            {
                // Runs only while PlayerNamesPreference is absent. An old AlwaysShowPlayerNames of
                // 0 becomes PlayerNamesPreference 2, any other value becomes 0, and a missing old
                // key also gives 0; the result is saved immediately.
                if (PlatformPlayerPrefs.HasKey("AlwaysShowPlayerNames"))
                {
                    if (PlatformPlayerPrefs.GetInt("AlwaysShowPlayerNames", 0) == 0)
                    {
                        PlatformPlayerPrefs.SetInt("PlayerNamesPreference", 2);
                    }
                    else
                    {
                        PlatformPlayerPrefs.SetInt("PlayerNamesPreference", 0);
                    }
                }
                else
                {
                    PlatformPlayerPrefs.SetInt("PlayerNamesPreference", 0);
                }

                PlatformPlayerPrefs.Save();
            }
        }, failureReason => {
            proceed = true;
            Debug.Log("Error loading PlayerPrefs " + failureReason.ToString());
        });

        while (!proceed)
        {
            // Delay to next frame
            yield return null;
        }

        // ValidOwnership and InvalidOwnership are passed as the success and failure callbacks.
        StartCoroutine(GameManager.GMInstance.platformClient.ValidateOwnership(ValidOwnership, InvalidOwnership));
    }

    void ValidOwnership()
    {
        loadScene.SceneLoad("Intro-Load");
    }

    void InvalidOwnership()
    {
        noOwnershipAlert.Show();
    }
}
