/*
 * Shows a player's profile screen: an overview of match stats and time per role, plus leaderboards
 * fetched with GameSparks requests. Start takes services from GameManager, and BuildProfile fills
 * the overview, creates a fixed pool of leaderboard rows, wires navigation and opens the Overview
 * tab. HandleInput runs every frame for each active player and handles cancel, tab switching and
 * league stepping. ToggleLeaderboardTypes and ToggleLeaderboardRanks load boards only after
 * UpdateLeaderboardType and UpdateLeaderboardRank have armed them. Their success callbacks refill
 * the rows and call SetLeaderboardNavigation, which rebuilds explicit Unity UI navigation from the
 * shared tab, board and league state.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using BradeVik.KillerQueenX;
using System;
using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameLogic;

/// <summary>
/// Screen view for one profile. It relies on the base view's Start, Pop, uiManager and _animator.
/// </summary>
public class Profile : UIView
{
    /// <summary>
    /// Must be assigned before Start runs, because Start passes it straight to BuildProfile and the
    /// FindMe load reads its league.
    /// </summary>
    public GameLogic.Profile profile;
    /// <summary>
    /// Taken from GameManager in Start. It supplies the friends list that decides whether the
    /// Friends toggle is shown and which ids the Friends board requests.
    /// </summary>
    IPlatformClient platformClient;
    /// <summary>
    /// SetTabActive reads this old value to switch off the previous tab's canvas group before it
    /// stores the new tab.
    /// </summary>
    Tab activeTab = Tab.Overview;
    /// <summary>
    /// League whose board the League view requests and from which horizontal input steps. It holds
    /// the enum default until a league load or step sets it.
    /// </summary>
    League.Type currentLeagueType;
    private bool profileLoaded = false;
    private bool leaderboardsLoaded = false;
    /// <summary>
    /// Gate for ToggleLeaderboardTypes, armed through UpdateLeaderboardType when the Leaderboards
    /// tab opens.
    /// </summary>
    private bool shouldUpdateType = false;
    /// <summary>
    /// Values are used as ints for the animator's GoToPage parameter and as tabText indices. End is
    /// the count bound of the tab loop and is not a real page.
    /// </summary>
    public enum Tab { Overview, Leaderboards, End }
    /// <summary>
    /// Values other than None index navToggles, so the scene's toggles must follow this order. None
    /// (-1) marks that no board has loaded yet.
    /// </summary>
    public enum LeaderboardTypes { None = -1, Friends = 0, League = 1, Top100 = 2, FindMe = 3 }

    [SerializeField]
    GameObject primaryNavigationContainer = default;

    /// <summary>
    /// Overview stat labels, all written in BuildProfile.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI    winsRanked, winsUnranked, timePlayed,
                       killsTotal, killsAverage,
                       berriesTotal, berriesAverage,
                       lossesRanked, lossesUnranked, blackTeam,
                       deathsTotal, deathsAverage,
                       snailTotal, snailAverage;
    [SerializeField]
    DropShadowText playerName = default, leagueXP = default;
    [SerializeField]
    TextMeshProUGUI rankCurrentStatsText = default;
    [SerializeField]
    Image   playerImage = default, rankCurrentNameImage = default, rankCurrentStatsImage = default;
    [SerializeField]
    Image   queenTime = default, workerTime = default, soldierTime = default, xpProgressImage = default;
    [SerializeField]
    TextMeshProUGUI queenHours = default, workerHours = default, soldierHours = default;
    [SerializeField]
    private CancelContainer cancelContainer = default;
    InputManager inputManager;
    AvatarManager avatarManager;

    [SerializeField]
    Image navImageLeft = default, navImageRight = default, navInputImageLeft = default, navInputImageRight = default;

    /// <summary>
    /// Indexed by Tab value in SetTabActive, so it needs at least Tab.End entries.
    /// </summary>
    public DropShadowText[] tabText = default;
    public Color activeTabFontColor, inactiveTabFontColor;

    [SerializeField]
    LeaderboardData leaderboardDataPrefab = default;
    /// <summary>
    /// Pool of row instances created once in BuildProfile and reused by every board. Rows are
    /// hidden before a load and switched on one by one as response entries fill them from index 0.
    /// </summary>
    LeaderboardData[] leaderboardDatas;
    /// <summary>
    /// Set only inside success callbacks, so a failed load leaves the old value and the same type
    /// can be requested again.
    /// </summary>
    LeaderboardTypes currentLeaderboardType = LeaderboardTypes.None;
    /// <summary>
    /// Starts at -1 so that the first ToggleLeaderboardRanks call differs for any league index.
    /// </summary>
    int _currentLeague = -1;
    [SerializeField]
    TextMeshProUGUI leaderboardTitle = default, leaderboardDialog = default;
    [SerializeField]
    GameObject leaderboardParent = default, rankContainer = default, xpContainer = default, placementContainer = default;
    [SerializeField]
    ToggleGroup navToggleGroup = default, rankToggleGroup = default;
    [SerializeField]
    Toggle[] navToggles = default, rankToggles = default;
    [SerializeField]
    Toggle defaultNavToggle = default, defaultRankToggle = default;
    [SerializeField]
    ScrollRect scrollRect = default;
    [SerializeField]
    RectTransform contentPanel = default;
    [SerializeField]
    Scrollbar scrollbar = default;
    [SerializeField]
    CanvasGroup leaderboardCanvasGroup = default, overviewCanvasGroup = default;
    [SerializeField]
    DropShadowText placementMatchesPlayedText = default, placementMatchesNeededText = default;

    /// <summary>
    /// maxResults matches the 100 rows in leaderboardDatas. timeoutMS is passed to every Send.
    /// surroundingCount is the entry count for the around-me request.
    /// </summary>
    int maxResults = 100, timeoutMS = 5000, surroundingCount = 49;

    /// <summary>
    /// Latch that lets Back pop the screen only once. Start clears it.
    /// </summary>
    private bool backClicked = false;
    /// <summary>
    /// Tracks whether the cancel container's Intro animation has played, so it is not replayed
    /// until Outro clears the flag.
    /// </summary>
    private bool cancelIntroed = false;

    /// <summary>
    /// Builds a new request on each call with the shared entry count and the global board code.
    /// Callers that need a league board override the short code afterwards.
    /// </summary>
    private GameSparks.Api.Requests.LeaderboardDataRequest BaseRequest()
    {
        return new GameSparks.Api.Requests.LeaderboardDataRequest()
                .SetEntryCount(maxResults)
                .SetDontErrorOnNotSocial(true)
                .SetIncludeFirst(maxResults)
                .SetLeaderboardShortCode(LeaderBoardUtility.GLOBAL_LEADERBOARD_CODE);
    }

    /// <summary>
    /// Optional. CheckHasImage does nothing when it is unassigned.
    /// </summary>
    [SerializeField] Animator hexAnimator;

    /// <summary>
    /// Button of the local player's row after a FindMe load. SetLeaderboardNavigation uses it as
    /// the down target from the nav toggles.
    /// </summary>
    Selectable findMeTarget;

    /// <summary>
    /// Field keys and board codes. SetLeaderboardData reads the same keys as literal strings, so a
    /// change here must also be made there.
    /// </summary>
    public static class LeaderBoardUtility
    {
        public const string GLOBAL_LEADERBOARD_CODE = "GLB";
        public const string MOST_PLAYED = "MostPlayed";
        public const string LEAGUE = "League";
        public const string RANK = "CurrentScore";
        public const string WINS = "Wins";
        public const string LOSSES = "Loses";
        public const string USER_NAME = "userName";

        /// <summary>
        /// Combined with a league's int value, e.g. a league whose int value is 3 gives
        /// "LLB.League.3".
        /// </summary>
        const string LEAGUE_LEADERBOARD_FORMAT = "LLB.League.{0}";

        public static string LeageLeaderBoardCode(League.Type league)
        {
            return string.Format(LEAGUE_LEADERBOARD_FORMAT, (int)league);
        }
    }

    /// <summary>
    /// Read-only access to _animator, which HandleInput checks for transitions and the current
    /// state.
    /// </summary>
    public Animator animator
    {
        get { return this._animator; }
    }

    /// <summary>
    /// Services are captured before BuildProfile because BuildProfile uses avatarManager. Main menu
    /// interaction is turned off here and switched back on in OnDestroy. base.Start runs at the end
    /// of BuildProfile, not here.
    /// </summary>
    protected override void Start()
    {
        GameManager GM = GameManager.GMInstance;
        this.platformClient = GM.platformClient;
        this.inputManager = GM.inputManager;
        this.avatarManager = new AvatarManager(GM.avatarCache);
        this.cancelContainer.Init();
        backClicked = false;
        cancelIntroed = false;
        UIManager.Instance.ToggleMainMenuInteractable(false);

        // With no friends, the Friends toggle at index 0 is hidden and the second toggle becomes
        // the default used when the Leaderboards tab opens.
        if (this.platformClient.GetFriends().Count <= 0)
        {
            this.navToggles[0].gameObject.SetActive(false);
            this.defaultNavToggle = this.navToggles[1];
        }

        // Primary navigation is hidden when this screen is stacked deeper than two, an overlay is
        // enabled, or the screen was opened from the friends list. Hiding it turns off tab
        // switching in HandleInput.
        if (UIManager.Instance.UIScreenStack.Count > 2 || UIManager.Instance.overlayUI.animator.GetBool("Enabled") || uiManager.fromFriendsList )
        {
            primaryNavigationContainer.SetActive(false);
        }

        // Sets the hex animator from the current sprite before the avatar arrives. The same method
        // is the avatar callback below.
        CheckHasImage();

        BuildProfile(this.profile);
    }

    /// <summary>
    /// Fills every overview field from the given profile, then prepares the leaderboard rows and
    /// navigation and opens Overview.
    /// </summary>
    private void BuildProfile(GameLogic.Profile profile)
    {
        string liquidHandle = profile.liquidId;
        // The liquidId is preferred whenever it is non-empty, with displayName as fallback.
        string playerDisplayName = string.IsNullOrEmpty(liquidHandle) ? profile.displayName : liquidHandle;
        this.playerName.SetText(playerDisplayName);

        // The avatar loads into playerImage, and CheckHasImage is passed as the completion
        // callback so that the hex animator updates once a sprite exists.
        avatarManager.GetAvatar(profile, 0, 0, this.playerImage, false, new Action(CheckHasImage));

        // Float sum of ranked and unranked wins and losses, so the averages divide in floating
        // point. E.g. 6+4 ranked and 7+3 unranked give 20 games, and 50 kills show as "2.50".
        float totalGames = profile.rankedRecord.win + profile.rankedRecord.loss + profile.unrankedRecord.win + profile.unrankedRecord.loss;
        // Sum of the three role minutes in hours, e.g. 90+30+60 minutes gives 3, shown as "3.00
        // Hours".
        float totalHours = (profile.stats.runnerMinutes + profile.stats.warriorMinutes + profile.stats.queenMinutes)/60f;

        // Ranked leagues show the league icon, rank, rating and promotion bar. Placement shows the
        // placement counter instead.
        if (profile.currentLeague != League.Type.Placement)
        {
            this.rankCurrentNameImage.sprite = BradeVik.KillerQueenX.Utility.LeagueSpriteUtility.GetSmallSpriteForLeague(profile.currentLeague);
            // The icon is hidden when the league has no small sprite. The stats image then gets
            // the same null sprite.
            this.rankCurrentNameImage.gameObject.SetActive(this.rankCurrentNameImage.sprite != null);

            this.rankCurrentStatsImage.sprite = this.rankCurrentNameImage.sprite;

            this.rankCurrentStatsText.text = profile.rankInLeague.ToString();

            this.leagueXP.SetText(profile.rankedRankingData.roundedRating.ToString());

            // Image.fillAmount clamps to 0..1.
            this.xpProgressImage.fillAmount = profile.promotionPercentComplete;

            placementContainer.SetActive(false);
        }
        else
        {
            // Placement has no league icon, rank or XP, so those containers are hidden and the
            // placement counter is shown.
            this.rankCurrentNameImage.gameObject.SetActive(false);

            rankContainer.SetActive(false);

            xpContainer.SetActive(false);

            placementContainer.SetActive(true);
            // Placement progress counts ranked games only, e.g. 2 wins and 1 loss show "3" against
            // the required-matches string.
            int placementMatchesPlayed = profile.rankedRecord.win + profile.rankedRecord.loss;
            this.placementMatchesPlayedText.SetText(placementMatchesPlayed.ToString());
            this.placementMatchesNeededText.SetText(profile.requiredPlacementMatchesString);

            // The last nav toggle is hidden while the profile is in placement.
            navToggles[navToggles.Length-1].gameObject.SetActive(false);
        }

        this.winsRanked.text = profile.rankedRecord.win.ToString();
        this.winsUnranked.text = profile.unrankedRecord.win.ToString();
        this.timePlayed.text = totalHours.ToString("F2") + " Hours";

        this.killsTotal.text = profile.stats.kills.ToString();
        this.killsAverage.text = CalculateAveragePerGame(profile.stats.kills, totalGames);

        this.berriesTotal.text = profile.stats.berries.ToString();
        this.berriesAverage.text = CalculateAveragePerGame(profile.stats.berries, totalGames);

        this.lossesRanked.text = profile.rankedRecord.loss.ToString();
        this.lossesUnranked.text = profile.unrankedRecord.loss.ToString();

        this.deathsTotal.text = profile.stats.deaths.ToString();
        this.deathsAverage.text = CalculateAveragePerGame(profile.stats.deaths, totalGames);

        this.snailTotal.text = profile.stats.snailDistance.ToString();
        this.snailAverage.text = CalculateAveragePerGame(profile.stats.snailDistance, totalGames);

        // Each bar is that role's share of total hours, e.g. 60 queen minutes out of 3 hours gives
        // 1/3. Each label shows the role's own hours.
        queenTime.fillAmount = (profile.stats.queenMinutes/60f)/totalHours;
        queenHours.text = (profile.stats.queenMinutes/60f).ToString("F2") + " Hours";
        workerTime.fillAmount = (profile.stats.runnerMinutes/60f)/totalHours;
        workerHours.text = (profile.stats.runnerMinutes/60f).ToString("F2") + " Hours";
        soldierTime.fillAmount = (profile.stats.warriorMinutes/60f)/totalHours;
        soldierHours.text = (profile.stats.warriorMinutes/60f).ToString("F2") + " Hours";

        // 100 rows, matching maxResults. Every response fills them from index 0, and rows past the
        // entry count stay hidden once a load has hidden them.
        this.leaderboardDatas = new LeaderboardData[100];
        for (int i = 0; i < this.leaderboardDatas.Length; i++)
        {
            LeaderboardData leaderboardData = GameObject.Instantiate(leaderboardDataPrefab, leaderboardParent.transform);
            this.leaderboardDatas[i] = leaderboardData;
        }


        // Gives the nav toggles and rows explicit navigation before any board has loaded.
        this.SetLeaderboardNavigation();

        // Goes through the auth check, so an unauthenticated player gets the login prompt here
        // instead of the Overview state.
        SetTabActive(Tab.Overview);

        // Base start-up runs only after the profile and rows exist.
        base.Start();

    }

    /// <summary>
    /// Returns the ratio with two decimals. A zero or negative denominator gives "0.00" instead of
    /// dividing.
    /// </summary>
    string CalculateAveragePerGame(float numerator, float denominator)
    {
        float answer;
        if (denominator > 0)
            answer = numerator / denominator;
        else answer = 0;

        return answer.ToString("F2");
    }

    /// <summary>
    /// Does nothing while the UI can't be used. Otherwise cancel icons and tab arrows follow the
    /// last active controller type, then each active player's input is read.
    /// </summary>
    public override void HandleInput()
    {
        if (!UIManager.Instance.CanInteract)
        {
            return;
        }
        this.cancelContainer.ToggleInputType(ReInput.controllers.GetLastActiveControllerType());

        ToggleTabs(ReInput.controllers.GetLastActiveControllerType());

        foreach (var playerMap in GameManager.GMInstance.inputManager.ActivePlayers())
        {
            cancelContainer.ToggleHeld(inputManager.GetButton(playerMap, RewiredConsts.Action.UICANCEL));
            // Cancel goes back only when this screen is on top, layer 0 is not in a transition and
            // its state is not "Reenable".
            if (inputManager.GetButtonDown(playerMap, RewiredConsts.Action.UICANCEL) && this.uiManager.IsTopScreen(this) && !animator.IsInTransition(0))
            {
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Reenable"))
                {
                    this.Back();
                }
            }

            // League stepping is offered only on the League board while a leaderboard row is
            // selected, as leaderboardDataSelected records.
            if (activeTab == Tab.Leaderboards && currentLeaderboardType == LeaderboardTypes.League && leaderboardDataSelected)
            {
                if (inputManager.GetNegativeButtonDown(playerMap, RewiredConsts.Action.UIHORIZONTAL))
                {
                    // Arms the rank gate so that the following ToggleLeaderboardRanks call is
                    // allowed to load.
                    UpdateLeaderboardRank(true);
                    // A negative press steps one league down and a positive press one league up.
                    // The up step is refused at Placement. The result is clamped to the range of
                    // League.Type values before it is used to index rankToggles.
                    ToggleLeaderboardRanks(Mathf.Clamp(0, (int)currentLeagueType - 1, Enum.GetValues(typeof(League.Type)).Length));
                }
                else if (inputManager.GetButtonDown(playerMap, RewiredConsts.Action.UIHORIZONTAL) && currentLeagueType != League.Type.Placement)
                {
                    // Same arming as the negative branch before stepping up.
                    UpdateLeaderboardRank(true);
                    ToggleLeaderboardRanks(Mathf.Clamp(0, (int)currentLeagueType + 1, Enum.GetValues(typeof(League.Type)).Length));
                }
            }

            // Tab switching works only while primary navigation is visible, as Start decides.
            if (primaryNavigationContainer.gameObject.activeSelf)
            {
                int newActiveTab = -1;
                int offset = 1;
                // UINAVIGATIONFORWARD moves one tab right and UINAVIGATIONBACK one tab left. If both
                // are pressed in the same frame, UINAVIGATIONBACK wins because it is checked last.
                if (inputManager.GetButtonDown(playerMap, RewiredConsts.Action.UINAVIGATIONFORWARD))
                    newActiveTab = (int)this.activeTab + offset;
                if (inputManager.GetButtonDown(playerMap, RewiredConsts.Action.UINAVIGATIONBACK))
                    newActiveTab = (int)this.activeTab - offset;
                // Only indices 0 and 1 (Overview and Leaderboards) are accepted. E.g. back from
                // Overview gives -1 and is ignored.
                if (newActiveTab >= 0 && newActiveTab < 2)
                    this.SetTabActive(newActiveTab);
            }
        }
    }

    /// <summary>
    /// Plays the escape sound and pops the screen once. Later calls do nothing until Start clears
    /// the latch.
    /// </summary>
    public void Back()
    {
        if (!backClicked) //Do not use animator.GetBool("Disabling") use a local variable. There is annoying async issue if its not local.
        {
            backClicked = true;
            SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.simpleNotifyEscape));
            this.Pop();
        }
    }

    /// <summary>
    /// Used for both success and failure of the login flow. It closes the prompt and retries
    /// SetTabActive, which checks auth again and shows the not-logged-in prompt if login did not
    /// succeed.
    /// </summary>
    private void OnCompleteLoginFlow(int intActiveTab)
    {
        uiManager.CloseOverlay(false);
        this.SetTabActive(intActiveTab);
    }

    /// <summary>
    /// Shows a button-less "Logging in" prompt and runs the login coroutine on GameManager, so the
    /// coroutine's lifetime is tied to that object rather than to this screen.
    /// </summary>
    private void TryLogin(int intActiveTab)
    {
        GenericPopupPrompt popupPrompt = uiManager.ShowOverlay("GenericPrompt").GetComponent<GenericPopupPrompt>();
        popupPrompt.Init();
        popupPrompt.SetupPrompt("Logging in", "Attempting to sign in", null, null, null, null);
        GameManager.GMInstance.StartCoroutine(GameManager.GMInstance.platformClient.DoLoginFlow(false, () => { OnCompleteLoginFlow(intActiveTab); }, () => { OnCompleteLoginFlow(intActiveTab); }, true));
    }
    
    /// <summary>
    /// Switches the visible tab if the player is authenticated. Otherwise it offers a login that
    /// retries this same tab afterwards.
    /// </summary>
    public void SetTabActive(int intActiveTab)
    {
        //Ensure that we cannot open profile unless we are authed. 
        if (GameManager.GMInstance.platformClient.authStatus != AuthStatus.Authed)
        {
            // The prompt's OK starts TryLogin for the requested tab. Cancel does nothing and
            // leaves the current tab as it is.
            GenericPopupPrompt popupPrompt = uiManager.ShowOverlay("GenericPrompt").GetComponent<GenericPopupPrompt>();
            popupPrompt.Init();
            popupPrompt.SetupPrompt("Error: Not Logged In", "You must log in to complete this action. Would you like to try logging in?", "OK",
                () => { this.TryLogin(intActiveTab); },
                "Cancel",
                    () => { });
            return;
        }

        //Required for navigation to not select the overview or leaderboardbutton
        EventSystem.current.SetSelectedGameObject(null);

        // The outgoing tab stops taking input and raycasts before activeTab changes.
        switch (this.activeTab)
        {
            case Tab.Overview:
            {
                overviewCanvasGroup.interactable = false;
                overviewCanvasGroup.blocksRaycasts = false;
                break;
            }
            case Tab.Leaderboards:
            {
                leaderboardCanvasGroup.interactable = false;
                leaderboardCanvasGroup.blocksRaycasts = false;
                break;
            }
        }

        this.activeTab = (Tab)intActiveTab;

        // Colours each tab label by comparing its index with the new tab.
        for (int i = 0; i < (int)Tab.End; i++)
        {
            if (i == (int)this.activeTab)
                this.tabText[i].SetTopColor(activeTabFontColor);
            else
                this.tabText[i].SetTopColor(inactiveTabFontColor);
        }
        // The animator moves to the page given by the tab's int value.
        this._animator.SetInteger("GoToPage", intActiveTab);

        switch (this.activeTab)
        {
            // Leaving for Overview clears all toggle and row highlights. It also resets the board
            // type to None, so that the next Leaderboards visit loads again, since
            // ToggleLeaderboardTypes loads only when the type changes.
            case Tab.Overview:
            {
                overviewCanvasGroup.interactable = true;
                overviewCanvasGroup.blocksRaycasts = true;
                navToggleGroup.SetAllTogglesOff();
                rankToggleGroup.SetAllTogglesOff();
                for (int i = 0; i < leaderboardDatas.Length; i++)
                {
                    leaderboardDatas[i].OnDeselect(null);
                    leaderboardDatas[i].GetComponent<ButtonUI>().OnDeselect(null);
                }
                for (int i = 0; i < navToggles.Length; i++)
                {
                    navToggles[i].GetComponent<ButtonUI>().OnDeselect(null);
                }
                for (int i = 0; i < rankToggles.Length; i++)
                {
                    rankToggles[i].GetComponent<ButtonUI>().OnDeselect(null);
                }

                currentLeaderboardType = LeaderboardTypes.None;
                _currentSelectedLeaderboard = null;
                break;
            }
            case Tab.Leaderboards:
            {
                // The type gate is armed before the default toggle is switched on and selected.
                UpdateLeaderboardType(true);
                leaderboardCanvasGroup.interactable = true;
                leaderboardCanvasGroup.blocksRaycasts = true;

                defaultNavToggle.isOn = true;
                defaultNavToggle.Select();
                defaultNavToggle.GetComponent<ButtonUI>().OnSelect(null);
                EventSystem.current.SetSelectedGameObject(defaultNavToggle.gameObject);

                break;
            }
        }
    }

    /// <summary>
    /// Tab-typed overload used inside this class.
    /// </summary>
    private void SetTabActive(Tab intActiveTab)
    {
        this.SetTabActive((int)intActiveTab);
    }

    /// <summary>
    /// With a joystick, a lost selection is restored to the last selected row or the default nav
    /// toggle, and the arrow images show, with the right one mirrored by a -1 x scale. Other
    /// controllers collapse the arrows to zero scale.
    /// </summary>
    private void ToggleTabs(ControllerType type)
    {
        if (type == ControllerType.Joystick)
        {
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                if (_currentSelectedLeaderboard != null)
                {
                    EventSystem.current.SetSelectedGameObject(_currentSelectedLeaderboard.gameObject);
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(defaultNavToggle.gameObject);
                }
            }

            this.navImageLeft.transform.localScale = Vector3.one;
            this.navImageRight.transform.localScale = new Vector3(-1, 1, 1);
            this.navInputImageLeft.gameObject.SetActive(false);
            this.navInputImageRight.gameObject.SetActive(false);
        }
        else
        {
            this.navImageLeft.transform.localScale = Vector3.zero;
            this.navImageRight.transform.localScale = Vector3.zero;
        }
    }

    /// <summary>
    /// Arms or disarms ToggleLeaderboardTypes.
    /// </summary>
    public void UpdateLeaderboardType(bool shouldUpdateType)
    {
        this.shouldUpdateType = shouldUpdateType;
    }

    /// <summary>
    /// Loads a board only when the gate is armed and the requested type differs from the loaded
    /// one. The title, dialog and rank nav are set at once, and rows are filled when the response
    /// arrives.
    /// </summary>
    public void ToggleLeaderboardTypes(int leaderboardType)
    {
        if ((int)this.currentLeaderboardType != leaderboardType && shouldUpdateType)
        {
            // Old rows are hidden so that a shorter result or a failed load shows no stale
            // entries.
            for (int i = 0; i < leaderboardDatas.Length; i++)
            {
                leaderboardDatas[i].gameObject.SetActive(false);
            }

            bool showRank = false;
            this.leaderboardDialog.gameObject.SetActive(true);
            this.leaderboardDialog.text = "Loading...";
            switch ((LeaderboardTypes)leaderboardType)
            {
                case LeaderboardTypes.Friends:
                {
                    this.leaderboardTitle.text = "Friends";
                    // Friends board: a social request limited to the ids of the platform friends
                    // list.
                    List<GameLogic.Profile> friends = this.platformClient.GetFriends();
                    List<string> ids = new List<string>();
                    for (var i = 0; i < friends.Count; i++)
                    {
                        ids.Add(friends[i].playerId);
                    }
                    this.BaseRequest()
                        .SetSocial(true)
                        .SetFriendIds(ids)
                        .Send((success) =>
                        {
                            this.leaderboardDialog.gameObject.SetActive(false);
                            int arrayIndex = 0;
                            // Entries fill rows in response order, starting at row 0.
                            foreach (LeaderboardDataResponse._LeaderboardData data in success.Data)
                            {

                                this.SetLeaderboardData(this.leaderboardDatas[arrayIndex], data);
                                arrayIndex++;
                            }

                            currentLeaderboardType = (LeaderboardTypes)leaderboardType;
                            SetLeaderboardNavigation();
                        },
                        (error) =>
                        {
                            this.leaderboardDialog.text = "Leaderboard Not Available";
                            Debug.Log("---- ERROR LEADERBOARD: GLB");
                        }, timeoutMS);
                    break;
                }
                case LeaderboardTypes.League:
                {
                    // League board for currentLeagueType, with the short code taken from the
                    // league's int value.
                    this.leaderboardTitle.text = $"League: {this.currentLeagueType.ToString()}";
                    string shortCode = LeaderBoardUtility.LeageLeaderBoardCode(currentLeagueType);
                    this.BaseRequest()
                        .SetLeaderboardShortCode(shortCode)
                        .Send((success) =>
                        {
                            this.leaderboardDialog.gameObject.SetActive(false);
                            int arrayIndex = 0;
                            foreach (LeaderboardDataResponse._LeaderboardData data in success.Data)
                            {

                                this.SetLeaderboardData(this.leaderboardDatas[arrayIndex], data);
                                arrayIndex++;
                            }

                            currentLeaderboardType = (LeaderboardTypes)leaderboardType;
                            // After a default league load the current league is set to Placement,
                            // whatever league was requested from currentLeagueType. The next
                            // shoulder press steps from that value.
                            currentLeagueType = League.Type.Placement;
                            SetLeaderboardNavigation();
                        },
                        (error) =>
                        {
                            this.leaderboardDialog.text = "Leaderboard Not Available";
                            Debug.Log($"---- ERROR LEADERBOARD: {shortCode} - {error.JSONString}");
                        }, timeoutMS);

                    // Set before the response arrives, so the rank toggles show even when the load
                    // then fails.
                    showRank = true;

                    break;

                }
                // Global board with the base settings. The title is set after Send, but before any
                // response can be handled.
                case LeaderboardTypes.Top100:
                {
                    this.BaseRequest()
                    .Send((success) =>
                    {
                        this.leaderboardDialog.gameObject.SetActive(false);
                        int arrayIndex = 0;
                        foreach (LeaderboardDataResponse._LeaderboardData data in success.Data)
                        {

                            this.SetLeaderboardData(this.leaderboardDatas[arrayIndex], data);
                            arrayIndex++;
                        }

                        currentLeaderboardType = (LeaderboardTypes)leaderboardType;
                        SetLeaderboardNavigation();
                    },
                    (error) =>
                    {
                        this.leaderboardDialog.text = "Leaderboard Not Available";
                        Debug.Log($"---- ERROR LEADERBOARD: GLB");
                    }, timeoutMS);
                    this.leaderboardTitle.text = "Top 100";
                    break;
                }
                case LeaderboardTypes.FindMe:
                {
                    this.leaderboardTitle.text = "Find Me";
                    // Requests the board of the profile's own league, centred on the player with
                    // surroundingCount entries.
                    League.Type requestLeague = profile.currentLeague;
                    string shortCode = LeaderBoardUtility.LeageLeaderBoardCode(requestLeague);
                    new AroundMeLeaderboardRequest()
                        .SetEntryCount(surroundingCount)
                        .SetDontErrorOnNotSocial(true)
                        .SetLeaderboardShortCode(shortCode)
                        .Send((success) =>
                        {
                            this.leaderboardDialog.gameObject.SetActive(false);
                            int arrayIndex = 0;

                            // needed for navigation since the no longer has a parent
                            findMeTarget = null;

                            foreach (AroundMeLeaderboardResponse._LeaderboardData data in success.Data)
                            {
                                this.SetLeaderboardData(this.leaderboardDatas[arrayIndex], data);

                                // The local player's row is found by matching the account id
                                // against each entry's UserId.
                                if (GameManager.GMInstance.platformClient.GetAccount().playerId == data.UserId)
                                {
                                    findMeTarget = this.leaderboardDatas[arrayIndex].button;
                                    Debug.Log($"----- i:{arrayIndex} : {leaderboardDatas[arrayIndex].playerNameString} - RankInLeague: {profile.rankInLeague}");
                                }

                                arrayIndex++;
                            }

                            // Layout is rebuilt first so that the row transforms hold their final
                            // positions before they are measured.
                            Canvas.ForceUpdateCanvases();

                            if (findMeTarget != null)
                            {
                                // Vertical offset between the content panel and the target row in
                                // scroll rect space. E.g. content at y 0 and the row at -400 give
                                // 400, and setting the content's anchored y to that scrolls the
                                // row into place.
                                Vector2 pos = (Vector2)scrollRect.transform.InverseTransformPoint(contentPanel.position)
                                               - (Vector2)scrollRect.transform.InverseTransformPoint(findMeTarget.transform.position);

                                contentPanel.anchoredPosition = new Vector2(contentPanel.anchoredPosition.x, pos.y);
                            }

                            currentLeaderboardType = (LeaderboardTypes)leaderboardType;
                            SetLeaderboardNavigation();
                        },
                        (error) =>
                        {
                            this.leaderboardDialog.text = "Leaderboard Not Available";
                            Debug.Log($"---- ERROR ARROUND ME FOR LEAGUE: {requestLeague} - error response: {error.JSONString}");
                        }, timeoutMS);
                    break;
                }
            }

            // The rank toggle group shows, with its default toggle on, only for the League board.
            this._animator.SetBool("RankNavEnabled", showRank);
            if (showRank)
            {
                this.rankToggleGroup.gameObject.SetActive(true);
                defaultRankToggle.isOn = true;
            }
        }
    }

    /// <summary>
    /// Gate for the int overload of ToggleLeaderboardRanks, armed by UpdateLeaderboardRank.
    /// </summary>
    bool _shouldUpdateRank = false;
    public void UpdateLeaderboardRank(bool shouldUpdate)
    {
        this._shouldUpdateRank = shouldUpdate;
    }

    /// <summary>
    /// Loads the board for a league index once per change, then switches on rankToggles at that
    /// index, so the rank toggles must be ordered by League.Type value.
    /// </summary>
    public void ToggleLeaderboardRanks(int leagueType)
    {
        if (this._shouldUpdateRank && this._currentLeague != leagueType)
        {
            this._currentLeague = leagueType;
            this.ToggleLeaderboardRanks((League.Type)leagueType);
            rankToggles[leagueType].isOn = true;
        }
    }

    /// <summary>
    /// Loads one league's board. On success it refills rows and records the league. On failure it
    /// clears row selection, rebuilds navigation and selects the current board's nav toggle, then
    /// records the requested league anyway, so stepping continues from it.
    /// </summary>
    private void ToggleLeaderboardRanks(League.Type leagueType)
    {
        this.leaderboardDialog.gameObject.SetActive(true);
        this.leaderboardDialog.text = "Loading...";
        for (int i = 0; i < leaderboardDatas.Length; i++)
        {
            leaderboardDatas[i].gameObject.SetActive(false);
        }

        string shortCode = LeaderBoardUtility.LeageLeaderBoardCode(leagueType);
        this.leaderboardTitle.text = $"League: {leagueType.ToString()}";
        this.BaseRequest()
                    .SetLeaderboardShortCode(shortCode)
                    .Send((success) =>
                    {
                        this.leaderboardDialog.gameObject.SetActive(false);
                        int arrayIndex = 0;
                        foreach (LeaderboardDataResponse._LeaderboardData data in success.Data)
                        {

                            this.SetLeaderboardData(this.leaderboardDatas[arrayIndex], data);
                            arrayIndex++;
                        }

                        currentLeagueType = leagueType;
                        SetLeaderboardNavigation();
                    },
                    (error) =>
                    {
                        this.leaderboardDialog.text = "Leaderboard Not Available";
                        Debug.Log($"---- ERROR LEADERBOARD: " + leagueType);
                        ToggleLeaderboardsDataSelected(false, null);
                        SetLeaderboardNavigation();
                        EventSystem.current.SetSelectedGameObject(navToggles[(int)currentLeaderboardType].gameObject);
                        currentLeagueType = leagueType;
                    }, timeoutMS);
    }

    /// <summary>
    /// Copies one entry into a row. A missing number field becomes an empty string through the
    /// nullable ToString, e.g. rank 7 shows "7.". The League field must be present, because its
    /// Value is read.
    /// </summary>
    private void SetLeaderboardData(LeaderboardData leaderboardData, LeaderboardDataResponse._LeaderboardData data)
    {
        long? rank = data.Rank;
        long? score = data.GetNumberValue("CurrentScore");
        string displayName = data.GetStringValue("userName");
        string mostPlayed = data.GetStringValue("MostPlayed");
        long? wins = data.GetNumberValue("Wins");
        long? loses = data.GetNumberValue("Loses");
        long? league = data.GetNumberValue("League");

        leaderboardData.gameObject.SetActive(true);
        leaderboardData.SetData(this, rank.ToString() + ".", score.ToString(), displayName, mostPlayed, wins.ToString(), loses.ToString(), (int)league.Value, data.UserId);
    }

    /// <summary>
    /// Same mapping for around-me entries, which have their own type.
    /// </summary>
    private void SetLeaderboardData(LeaderboardData leaderboardData, AroundMeLeaderboardResponse._LeaderboardData data)
    {
        long? rank = data.Rank;
        long? score = data.GetNumberValue("CurrentScore");
        string displayName = data.GetStringValue("userName");
        string mostPlayed = data.GetStringValue("MostPlayed");
        long? wins = data.GetNumberValue("Wins");
        long? loses = data.GetNumberValue("Loses");
        long? league = data.GetNumberValue("League");

        leaderboardData.gameObject.SetActive(true);
        leaderboardData.SetData(
            this,
            rank.ToString() + ".",
            score.ToString(),
            displayName,
            mostPlayed,
            wins.ToString(),
            loses.ToString(),
            (int)league.Value,
            data.UserId);
    }

    /// <summary>
    /// Rebuilds explicit navigation. Each nav toggle keeps its up, left and right links, and its
    /// down link goes to the FindMe row, else the first active row, else the first rank toggle on
    /// the League board.
    /// </summary>
    private void SetLeaderboardNavigation()
    {
        int totalScoresActive = 0;

        for (int i = 0; i < navToggles.Length; i++)
        {
            var scoresNav = new Navigation();
            scoresNav.mode = Navigation.Mode.Explicit;

            scoresNav.selectOnUp = navToggles[i].navigation.selectOnUp;
            scoresNav.selectOnLeft = navToggles[i].navigation.selectOnLeft;
            scoresNav.selectOnRight = navToggles[i].navigation.selectOnRight;
            if (currentLeaderboardType == LeaderboardTypes.FindMe &&
                findMeTarget != null)
            {
                scoresNav.selectOnDown = findMeTarget;
            }
            else if (leaderboardDatas[0].gameObject.activeSelf)
            {
                scoresNav.selectOnDown = leaderboardDatas[0].button;
            }
            else if (currentLeaderboardType == LeaderboardTypes.League)
            {
                scoresNav.selectOnDown = rankToggles[0];
            }

            navToggles[i].navigation = scoresNav;
        }

        // Active rows link up to the previous row, or from the first row to the loaded type's nav
        // toggle, and down to the next row. Row 99 links down to the default rank toggle, and all
        // rank toggles then link up to it.
        for (int i = 0; i < leaderboardDatas.Length; i++)
        {
            if (leaderboardDatas[i].gameObject.activeSelf)
            {
                leaderboardDatas[i].transform.GetComponent<ButtonUI>().OnDeselect(null);
                Navigation scoresNav = new Navigation();
                scoresNav.mode = Navigation.Mode.Explicit;
                if (totalScoresActive == 0)
                {
                    scoresNav.selectOnUp = currentLeaderboardType != LeaderboardTypes.None ? navToggles[(int)currentLeaderboardType] : defaultNavToggle;
                }
                else
                {
                    scoresNav.selectOnUp = leaderboardDatas[i - 1].button;
                }
                if (i < leaderboardDatas.Length - 1)
                {
                    scoresNav.selectOnDown = leaderboardDatas[i + 1].button;
                }
                else
                {
                    scoresNav.selectOnDown = defaultRankToggle;

                    for (int j = 0; j < rankToggles.Length; j++)
                    {
                        Navigation rankTogglesNav = new Navigation();
                        rankTogglesNav.mode = Navigation.Mode.Explicit;
                        rankTogglesNav.selectOnDown = rankToggles[j].navigation.selectOnDown;
                        rankTogglesNav.selectOnLeft = rankToggles[j].navigation.selectOnLeft;
                        rankTogglesNav.selectOnRight = rankToggles[j].navigation.selectOnRight;
                        rankTogglesNav.selectOnUp = leaderboardDatas[i].button;
                        
                        rankToggles[j].navigation = rankTogglesNav;
                    }

                }

                // Rows get a right link to the scrollbar except on a League board whose league is
                // not Placement.
                if (currentLeaderboardType != LeaderboardTypes.League ||
                   (currentLeaderboardType == LeaderboardTypes.League && currentLeagueType == League.Type.Placement))
                {
                    scoresNav.selectOnRight = scrollbar;
                }

                leaderboardDatas[i].button.navigation = scoresNav;
                totalScoresActive++;
            }
        }

        // One scrollbar step per active row, e.g. 37 entries give 37 steps.
        scrollbar.numberOfSteps = totalScoresActive;

        // With data, the first row is selected only if a row was selected before. Without data,
        // row selection is cleared, the rank toggles link up to the current board's nav toggle,
        // and that toggle is selected.
        if (leaderboardDatas[0].gameObject.activeSelf)
        {
            Debug.Log("leaderboard selected");
            if (leaderboardDataSelected)
            {
                EventSystem.current.SetSelectedGameObject(leaderboardDatas[0].gameObject);
                leaderboardDatas[0].transform.GetComponent<ButtonUI>().OnSelect(null);
            }
        }
        else
        {
            ToggleLeaderboardsDataSelected(false, null);
            for (int j = 0; j < rankToggles.Length; j++)
            {
                Navigation rankTogglesNav = new Navigation();
                rankTogglesNav.mode = Navigation.Mode.Explicit;
                rankTogglesNav.selectOnDown = rankToggles[j].navigation.selectOnDown;
                rankTogglesNav.selectOnLeft = rankToggles[j].navigation.selectOnLeft;
                rankTogglesNav.selectOnRight = rankToggles[j].navigation.selectOnRight;
                rankTogglesNav.selectOnUp = navToggles[(int)currentLeaderboardType];

                rankToggles[j].navigation = rankTogglesNav;
            }
            EventSystem.current.SetSelectedGameObject(navToggles[(int)currentLeaderboardType].gameObject);
        }
    }

    /// <summary>
    /// Set through ToggleLeaderboardsDataSelected. It gates league stepping in HandleInput and the
    /// reselection in SetLeaderboardNavigation.
    /// </summary>
    bool leaderboardDataSelected = false;
    Selectable _currentSelectedLeaderboard = null;
    public void ToggleLeaderboardsDataSelected(bool selected, Selectable selectable)
    {
        this._currentSelectedLeaderboard = selectable;
        this.leaderboardDataSelected = selected;
    }

    /// <summary>
    /// Restores selection to the remembered row, or else to the default nav toggle.
    /// </summary>
    public void ReselectLeaderboard()
    {
        if (_currentSelectedLeaderboard != null)
        {
            EventSystem.current.SetSelectedGameObject(_currentSelectedLeaderboard.gameObject);
            return;
        }
        EventSystem.current.SetSelectedGameObject(defaultNavToggle.gameObject);
    }

    /// <summary>
    /// Plays Intro once. Repeat calls do nothing until OutroCancelContainer clears the flag.
    /// </summary>
    public void IntroCancelContainer()
    {
        if(!cancelIntroed)
        {
            cancelContainer.PlayAnim("Intro");
            cancelIntroed = true;
        }
    }

    public void OutroCancelContainer()
    {
        cancelIntroed = false;
        cancelContainer.PlayAnim("Outro");
    }

    /// <summary>
    /// Tells the hex animator whether the player image has a sprite.
    /// </summary>
    public void CheckHasImage()
    {
        if(hexAnimator != null)
        {
            hexAnimator.SetBool("HasProfile", playerImage.sprite != null);
        }
    }

    /// <summary>
    /// Undoes Start's main menu lock, but only when the UI manager still exists and is on the main
    /// menu.
    /// </summary>
    private void OnDestroy()
    {
        UIManager UI = UIManager.Instance;
        if (UI != null && UI.OnMainMenu)
        {
            UI.ToggleMainMenuInteractable(true);
        }
    }
}
