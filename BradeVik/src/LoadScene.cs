/*
 * Shows the cached loading canvas, if one was found at startup, before synchronously loading the
 * requested scene by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour
{
    private Canvas loadingCanvas;
    // Use this for initialization
    void Start ()
    {
        if(GameObject.Find("Loading Canvas"))
        { 
            loadingCanvas = GameObject.Find("Loading Canvas").GetComponent<Canvas>();
        }
    }
	
	public void SceneLoad(string sceneToLoad)
    {
        if (loadingCanvas != null)
        {
            loadingCanvas.enabled = true;
        }

        SceneManager.LoadScene(sceneToLoad);
    }
}
