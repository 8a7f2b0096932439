/*
 * Runs the options screen, whose four tabs are shown one at a time by SetTabActive. SetTabActive
 * is called from UI and from per-player forward, back and cancel input that Update polls each
 * frame. Display, vsync, xInput and player-name choices take effect at once, and property setters
 * write them to PlatformPlayerPrefs; OnDestroy saves them. Start must run before Update and
 * OnDestroy. It caches the input manager and the control-mapping component, and subscribes to the
 * remapping popup events that pause tab and cancel handling. Changing xInput opens a modal alert
 * that locks the other canvas groups until CloseAlert.
 */
using BradeVik.KillerQueenX;
using Rewired;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Options : MonoBehaviour
{
    /// <summary>
    /// Order matters: the values index contentGameObjects and tabText. End is the count (4) used
    /// for bounds checks, not a real tab.
    /// </summary>
    public enum Tab
    {
        AudioVideoSettings,
        GameplaySettings,
        Controls,
        Credits,
        End
    }

    public const string PlayerNamePreferenceKey = "PlayerNamesPreference";

    /// <summary>
    /// Stored as an int that is also the dropdown index, so the dropdown's option order must follow
    /// this enum.
    /// </summary>
    public enum PlayerNameStates
    {
        ShowAll,
        StreamerMode,
        HideAll
    }

    public int alwaysShowPlayerNamesPreference
    {
        get => _alwaysShowPlayerNamesPreference;
        // Like resolution, fullScreen and vsync below, every assignment writes through to
        // PlatformPlayerPrefs, and OnDestroy calls Save when the screen closes.
        set
        {
            _alwaysShowPlayerNamesPreference = value;
            PlatformPlayerPrefs.SetInt(PlayerNamePreferenceKey, _alwaysShowPlayerNamesPreference);
        }
    }

    private int _alwaysShowPlayerNamesPreference;

    public CanvasGroup canvasGroup;
    public CanvasGroup navCanvasGroup;
    public CanvasGroup backKeyboardCanvasGroup;
    public CanvasGroup backButtonCanvasGroup;
    public CanvasGroup partyCanvasGroup;
    public UIView uiView;
    public DropShadowText[] tabText;
    public GameObject[] contentGameObjects;
    public Color activeTabFontColor;
    public Color inactiveTabFontColor;
    public VoiceOptions voiceOptions;

    [SerializeField] TMP_Dropdown resolutionDropdown;
    [SerializeField] TMP_Dropdown playerNameDropdown;
    [SerializeField] TextMeshProUGUI playerNameText;
    /// <summary>
    /// Cached by SetResolutionDropdown, so the dropdown index passed to SetResolution maps to the
    /// entry its label was built from.
    /// </summary>
    private Resolution[] resolutions;
    [SerializeField] GameObject fullScreenObj;
    [SerializeField] GameObject resolutionObj;
    [SerializeField] GameObject videoHeader;
    [SerializeField] GameObject vSyncObj;
    [SerializeField] GameObject xInputObj;
    [SerializeField] Toggle fullScreenToggle;
    [SerializeField] Toggle vSyncToggle;
    [SerializeField] Toggle xInputToggle;
    private InputManager inputManager;
    private Tab activeTab;
    private CustomControlMapping customControlMapping;
    /// <summary>
    /// True while the Rewired mapper's popup is open. Update then ignores cancel and tab input, so
    /// keys pressed while remapping don't also navigate.
    /// </summary>
    private bool pollingForCustomInput;
    [SerializeField] private Selectable firstVideoSelectable;
    [SerializeField] private Selectable firstAudioSelectable;
    [SerializeField] private Selectable firstGameplaySelectable;
    [SerializeField] private Selectable lastSelectable;
    /// <summary>
    /// Null until Start assigns it, which happens after Start's first SetTabActive call.
    /// </summary>
    private Selectable firstSelectable;
    private CanvasGroup navMenuCanvasGroup;
    [SerializeField] CancelContainer cancelContainer;
    
    [SerializeField] private Credits credits;
    [SerializeField] private Image navImageLeft;
    [SerializeField] private Image navImageRight;
    [SerializeField] private Image navInputImageLeft;
    [SerializeField] private Image navInputImageRight;

    public TMP_Dropdown alwaysShowNamesToggle;

    [SerializeField] GameObject notificationAlert;
    [SerializeField] GameObject xInputDescription;
    /// <summary>
    /// A one-shot flag that Start sets and SetXInput consumes.
    /// </summary>
    private bool suppressCallback;
    [SerializeField] Selectable alertSelect;

    private Vector2 _resolution;                // resolution has both width and height
    private bool _fullScreen;
    private bool _vsync;
    public Vector2 resolution
    {
        get => _resolution;
        set
        {
            _resolution = value;
            // Stored as ints, so any fractional part is dropped.
            PlatformPlayerPrefs.SetInt("ResolutionX", (int)value.x);
            PlatformPlayerPrefs.SetInt("ResolutionY", (int)value.y);
        }
    }
    public bool fullScreen
    {
        get => _fullScreen;
        set
        {
            _fullScreen = value;
            // Booleans are stored as 1 or 0.
            var val = value ? 1 : 0;
            PlatformPlayerPrefs.SetInt("Fullscreen", val);
        }
    }

    public bool vsync
    {
        get => _vsync;
        set
        {
            _vsync = value;
            var val = value ? 1 : 0;
            PlatformPlayerPrefs.SetInt("VSync", val);
        }
    }

    private void Awake()
    {
        // Defaults to 0 (ShowAll) when no preference exists. The setter writes the loaded value
        // back, and SetPlayerNamesPreference fills in the description text.
        alwaysShowPlayerNamesPreference = PlatformPlayerPrefs.GetInt(PlayerNamePreferenceKey, 0);
        SetPlayerNamesPreference(alwaysShowPlayerNamesPreference);
    }

    // Start is called before the first frame update
    void Start()
	{
        // Paired with OnDestroy, which turns main-menu interaction back on.
        UIManager.Instance.ToggleMainMenuInteractable(false);

        // With any controller connected, the back button's group is made non-interactable.
        if (GameManager.GMInstance.inputManager.ControllersConnected() > 0)
        {
            backButtonCanvasGroup.interactable = false;
        }

        inputManager = GameManager.GMInstance.inputManager;
		SetTabActive(Tab.AudioVideoSettings);
		// Content objects are indexed by Tab, so the Controls entry must carry the
		// CustomControlMapping component.
		customControlMapping = contentGameObjects[(int)Tab.Controls].GetComponent<CustomControlMapping>();
		customControlMapping.rewiredControlMapper.PopupWindowOpenedEvent += CustomInputPollingStarted;
		customControlMapping.rewiredControlMapper.PopupWindowClosedEvent += CustomInputPollingEnded;
		resolutionObj.gameObject.SetActive(true);
		fullScreenObj.gameObject.SetActive(true);
		videoHeader.gameObject.SetActive(true);
		vSyncObj.gameObject.SetActive(true);
		SetResolutionDropdown();
		fullScreenToggle.isOn = Screen.fullScreen;
		// Only a vSyncCount of exactly 1 counts as on; a count of 2 shows the toggle off.
		vSyncToggle.isOn = QualitySettings.vSyncCount == 1;
        
        firstSelectable = firstVideoSelectable;

		xInputObj.gameObject.SetActive(true);
        xInputDescription.SetActive(true);
        var isXInput = InputManager.xInput;
        // Assigning isOn raises the toggle's value-changed event only when the value differs. The
        // flag is set in exactly that case, so SetXInput skips one call and the initial sync
        // doesn't open the alert.
        if (xInputToggle.isOn != isXInput )
        {
            suppressCallback = true;
        }
        xInputToggle.isOn = isXInput;
        
        // Set navigation of Nav menu
        var menuNavigation = lastSelectable.navigation;
        menuNavigation.selectOnDown = firstSelectable;
        lastSelectable.navigation = menuNavigation;
        
        // Selected here because the SetTabActive call above ran while firstSelectable was still
        // null and skipped its own Select.
        firstSelectable.Select();
        alwaysShowNamesToggle.value = alwaysShowPlayerNamesPreference;
    }
    
    void OnDestroy()
    {
        if (UIManager.Instance != null)
        {
            UIManager.Instance.ToggleMainMenuInteractable(true);
        }
        
        customControlMapping.rewiredControlMapper.PopupWindowOpenedEvent -= CustomInputPollingStarted;
        customControlMapping.rewiredControlMapper.PopupWindowClosedEvent -= CustomInputPollingEnded;
        // Flushes every preference the setters wrote while the screen was open.
        PlatformPlayerPrefs.Save();
    }
    
    void CustomInputPollingStarted()
    {
	    pollingForCustomInput = true;
    }
    
    void CustomInputPollingEnded()
    {
	    pollingForCustomInput = false;
    }
    
    void SetResolutionDropdown()
    {
        resolutions = Screen.resolutions;
        resolutionDropdown.ClearOptions();
        List<string> options = new List<string>();
        int currentResolutionIndex = 0;
        for (int i = 0; i < resolutions.Length; i++)
        {
            // Example label: "1920 x 1080 60Hz".
            string dropdownEntryLabel = resolutions[i].width + " x " + resolutions[i].height + " " + resolutions[i].refreshRate + "Hz";

            options.Add(dropdownEntryLabel);
            // Matching uses size only. With several refresh rates at the current size, the last
            // one in the list wins; with no match, the first entry stays selected.
            if (resolutions[i].width == Screen.width && resolutions[i].height == Screen.height)
            {
                currentResolutionIndex = i;
            }
        }

        resolutionDropdown.AddOptions(options);
        resolutionDropdown.value = currentResolutionIndex;
        resolutionDropdown.RefreshShownValue();
    }
    
    public void SetResolution(int index)
    {
        // The index comes from the dropdown, whose options were built in the same order as
        // resolutions.
        Resolution resolution = resolutions[index];
        // Only the size changes; the current fullscreen mode is kept.
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        this.resolution = new Vector2(resolution.width, resolution.height);
    }

    public void SetFullScreen(bool isFullScreen)
    {
        Screen.fullScreen = isFullScreen;
        fullScreen = isFullScreen;
    }

    public void SetPlayerNamesPreference(int index)
    {
        alwaysShowPlayerNamesPreference = index;
        string descriptionString = string.Empty;
        // Example: index 1 shows the StreamerMode text. Values outside 0 to 2 match no case and
        // leave the description empty.
        switch ((PlayerNameStates)index)
        {
            case PlayerNameStates.ShowAll:
                descriptionString = "Player names will be shown in-game and in menus.";
                break;
            case PlayerNameStates.StreamerMode:
                descriptionString = "Player names besides players in your party will be hidden in-game and in menus.";
                break;
            case PlayerNameStates.HideAll:
                descriptionString = "Player and bot names will be hidden in-game";
                break;
        }
        
        playerNameText.text = descriptionString;
    }
    
    public void SetVSync(bool isVsync)
    {
        QualitySettings.vSyncCount = isVsync ? 1 : 0;
        vsync = isVsync;
    }

    public void SetXInput(bool isXInput)
    {
        if (suppressCallback)
        {
            suppressCallback = false;
            return;
        }
        InputManager.xInput = isXInput;
        
        // Locks the options, nav and keyboard-back groups so only the alert takes input;
        // CloseAlert undoes each of these.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        navCanvasGroup.interactable = false;
        navCanvasGroup.blocksRaycasts = false;
        backKeyboardCanvasGroup.interactable = false;
        backKeyboardCanvasGroup.blocksRaycasts = false;
        
        notificationAlert.gameObject.SetActive(true);
        alertSelect.Select();
    }

    public void CloseAlert()
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        navCanvasGroup.interactable = true;
        navCanvasGroup.blocksRaycasts = true;
        backKeyboardCanvasGroup.interactable = true;
        backKeyboardCanvasGroup.blocksRaycasts = true;
        
        notificationAlert.gameObject.SetActive(false);
        // Focus returns to the toggle that opened the alert.
        xInputToggle.Select();
    }

    public void SaveAndClose()
    {
	    // Persists Rewired's user data, which holds the control remapping made on the Controls
	    // tab.
	    ReInput.userDataStore.Save();
        UIManager.Instance.PopToFront();
        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.simpleNotifyEscape));
    }

    // Update is called once per frame
    void Update()
    {
        // Runs before the interactivity check, so the cancel hint follows the last-used device
        // even while the UI is locked.
        cancelContainer.ToggleInputType(ReInput.controllers.GetLastActiveControllerType());
        if(!UIManager.Instance.CanInteract)
        {
            return;
        }

        ToggleTabs(ReInput.controllers.GetLastActiveControllerType());
        if (!pollingForCustomInput && !notificationAlert.gameObject.activeSelf)
        {
            // Every active player's input is checked, so any of them can close the screen or
            // change tabs.
            foreach (var player in GameManager.GMInstance.inputManager.ActivePlayers())
            {
                // Cancel is ignored while either dropdown list is open, so cancelling inside a
                // dropdown doesn't also close the options.
                if (inputManager.GetButtonDown(player, RewiredConsts.Action.UICANCEL) && !resolutionDropdown.IsExpanded && !playerNameDropdown.IsExpanded)
                {
                    SaveAndClose();
                }
                
                int newTabIndex = -1;
                // Tabs step one at a time; there is no separate Audio tab to skip
                int delta = 1;
                if (inputManager.GetButtonDown(player, RewiredConsts.Action.UINAVIGATIONFORWARD))
                {
                    newTabIndex = (int) activeTab + delta;
                }

                // Checked after forward, so if both are pressed in the same frame, back wins.
                if (inputManager.GetButtonDown(player, RewiredConsts.Action.UINAVIGATIONBACK))
                {
                    newTabIndex = (int) activeTab - delta;
                }

                // Example: forward from Credits (3) gives 4, equal to End, and back from
                // AudioVideoSettings (0) gives -1. Both are rejected, so tabs don't wrap.
                if (newTabIndex >= 0 && newTabIndex < (int) Tab.End)
                {
                    SetTabActive(newTabIndex);
                }
            }
        }
    }

    public void SetTabActive(int intActiveTab)
	{
		activeTab = (Tab) intActiveTab;
		// contentGameObjects and tabText need at least Tab.End entries, in enum order.
		for (var i = 0; i < (int)Tab.End; i++)
		{
			if (i == (int) activeTab)
			{
				contentGameObjects[i].SetActive(true);
				tabText[i].SetTopColor(activeTabFontColor);
			}
			else
			{
				contentGameObjects[i].SetActive(false);
				tabText[i].SetTopColor(inactiveTabFontColor);
			}
		}

		switch (activeTab)
		{
			case Tab.AudioVideoSettings:
				// GameObject.Find only matches active objects, so these lookups must follow the
				// activation loop above. OnDeselect is called with no event data.
				GameObject
					.Find("SFXVolume/SliderContainer/Slider")
					.GetComponent<ButtonUI>()
					.OnDeselect(null);
				GameObject
					.Find("MusicVolume/SliderContainer/Slider")
					.GetComponent<ButtonUI>()
					.OnDeselect(null);
				// Null on the first call from Start, which selects it itself afterwards.
				if (firstSelectable != null)
				{
					firstSelectable.Select();
				}
				break;
			case Tab.GameplaySettings:
				voiceOptions.Focus();
                // Re-syncs the dropdown with the stored preference each time this tab opens.
                playerNameDropdown.value = _alwaysShowPlayerNamesPreference;
                firstGameplaySelectable.Select();
				break;
			case Tab.Controls:
				customControlMapping.Load();
				break;
            case Tab.Credits:
                credits.Reset();
                break;
        }
    }
	
	/// <summary>
	/// Lets callers pass a Tab directly; Start's call resolves to this overload.
	/// </summary>
	void SetTabActive(Tab intActiveTab)
    {
        SetTabActive((int)intActiveTab);
    }

	private void ToggleTabs(ControllerType type)
    {
        // Make the triangle arrows face the same direction regardless of flip
        if (type == ControllerType.Joystick)
        {
            navImageLeft.transform.localScale = Vector3.one;
            navImageRight.transform.localScale = new Vector3(-1, 1, 1);
            navInputImageLeft.gameObject.SetActive(false);
            navInputImageRight.gameObject.SetActive(false);
        }
        else
        {
            // Zero scale hides both arrows for any non-joystick device without deactivating them.
            navImageLeft.transform.localScale = Vector3.zero;
            navImageRight.transform.localScale = Vector3.zero;
        }
    }

    public void ShowPlayerNamesChanged(int value)
    {
        // Only stores and persists the value; unlike SetPlayerNamesPreference, it leaves the
        // description text unchanged.
        alwaysShowPlayerNamesPreference = value;
    }

    public void IntroCancelContainer()
    {
        cancelContainer.PlayAnim("Intro");
    }

    public void OutroCancelContainer()
    {
        cancelContainer.PlayAnim("Outro");
    }
}
