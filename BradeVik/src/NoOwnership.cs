/*
 * A panel that activates itself on Show and quits the application through GameManager when
 * QuitClicked runs.
 */
using UnityEngine;

public class NoOwnership : MonoBehaviour
{
    public void QuitClicked()
    {
        GameManager.GMInstance.QuitApplication();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
}
