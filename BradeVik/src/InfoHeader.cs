/*
 * Exposes the header's region selector and add-controller prompt, and forwards the input manager's
 * controller-availability event to the prompt's start-to-join display; subscribing in Awake and
 * unsubscribing in OnDestroy keeps the event from reaching a destroyed header.
 */
using UnityEngine;

public class InfoHeader : MonoBehaviour
{
    [SerializeField]
    RegionSelect_MainMenu _regionSelect;
    public RegionSelect_MainMenu regionSelect { get { return _regionSelect; } }

    [SerializeField]
    AddControllerPrompt _addControllerPrompt;
    public AddControllerPrompt addControllerPrompt { get { return _addControllerPrompt; } }

    private void OnControllerAvailable(bool available)
    {
        addControllerPrompt.ShowStartToJoin(available);
    }

    private void Awake()
    {
        GameManager.GMInstance.inputManager.OnControllerAvailable += OnControllerAvailable;
    }

    private void OnDestroy()
    {
        GameManager.GMInstance.inputManager.OnControllerAvailable -= OnControllerAvailable;
    }
}
