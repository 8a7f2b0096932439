/*
 * Fills the custom match map toggles from the lobby's level list, tracks the last toggled map for
 * focus, and refuses an empty pool. ValidateMapPool shows a modal alert, locks the canvas group
 * and focuses the alert when no toggle is on; DisableAlert undoes that and returns focus to the
 * last toggled map, and canClose reports false while the alert is up.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomMatch_MapSelect : MonoBehaviour {

    [SerializeField] private Selectable initialSelectable;
    private GameLogic.CustomMatchLobbyState state;
    public CustomMatch_MapSelect_MapToggle[] mapToggles;
    [SerializeField] private GameObject alert;
    [SerializeField] private Selectable alertSelect;
    private Selectable lastSelected;

    [SerializeField] private CanvasGroup canvasGroup;

    /// <summary>
    /// False while the empty-pool alert is open.
    /// </summary>
    public bool canClose
    {
        get { return !alert.activeSelf; }
    }

    public void EnableMapSelect()
    {
        initialSelectable.Select();
        state = GameManager.GMInstance.currentClient.gameLogic.customMatchLobbyState;
        // Toggles are filled by index, so mapToggles must be at least as long as the lobby's level
        // list.
        for (int i =0; i< state.levels.Count; i++)
        {
            GameLogic.Level level = GameLogic.Level.GetLevelById(state.levels[i].levelId);

            // Loads the level image by name and by a path built from it, e.g. image name "X" gives
            // "Assets/Sprites/UI/Background/X.png".
            Sprite sprite = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>(level.levelImageName, "Assets/Sprites/UI/Background/" + level.levelImageName + ".png");
            mapToggles[i].SetMap(level.name, sprite, state.levels[i].levelId, state.levels[i].active);
        }
    }

    public void ToggleMap(CustomMatch_MapSelect_MapToggle mapToggle)
    {
        // Remembered so DisableAlert can return focus here; it is only set when a map has been
        // toggled.
        lastSelected = mapToggle.selectable;
        mapToggle.SetAnim(mapToggle.isOn);
    }

    public void SetMapToggleAnims()
    {
        for(int i = 0; i < mapToggles.Length; i++)
        {
            mapToggles[i].SetAnim(mapToggles[i].isOn);
        }
    }

    public void DisableAlert()
    {
        alert.gameObject.SetActive(false);
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        // Before this runs a map must have been toggled, or lastSelected is null.
        lastSelected.Select();
    }

    public bool ValidateMapPool()
    {
        bool hasSelected = false;

        for(int i = 0; i < mapToggles.Length; i++)
        {
            if(mapToggles[i].isOn)
            {
                hasSelected = true;
                break;
            }
        }

        if (!hasSelected)
        {
            alert.gameObject.SetActive(true);
            // Making the group non-interactive and ignoring raycasts locks the map list while the
            // alert is shown.
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            alertSelect.Select();
        }

        return hasSelected;
    }
}
