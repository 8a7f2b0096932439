/*
 * Drives one player's slot on the skin selection screen. Init runs once per slot. It decides
 * whether to hide the name, hooks up a local player's controller and shows a bot or profile
 * avatar. It then loads the team-colored and grey skin sprites, applies skin and team colors and
 * starts the skin animation at a random phase. After that, UpdateSelection is called with each new
 * game state to re-apply the skin, league icon, controller icon and ready animation. Update
 * retries the avatar until it loads and holds the selected pose once a scene load begins.
 * ClickLeft and ClickRight send skin-cycling commands through MatchManager's game mode.
 */
using GameLogic;
using GameLogic.Utility;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkinSelectCharacterElement : MonoBehaviour {
    public DropShadowText nameText;
    public Image sprite;
    public Image pillar;
    public Image spotlight;
    public Image playerImage;
    public Image botBG;
    public Image leagueImage;
    public ControllerUI controller;
    public GameObject arrowsContainer;
    public Sprite blueRunnerPillarSprite;
    public Sprite goldRunnerPillarSprite;
    public Sprite blueQueenPillarSprite;
    public Sprite goldQueenPillarSprite;
    public Sprite blueArrow;
    public Sprite goldArrow;
    public Sprite blueSpotlight;
    public Sprite goldSpotlight;

    /// <summary>
    /// Holds the ready state that PlayReadyAnim last applied, so its sound branches run only when
    /// ready actually changes.
    /// </summary>
    private bool isSelected;

    private bool localPlayer;

    /// <summary>
    /// Together with playedUnreadySound, this is set once and never reset in this class, so each
    /// sound plays at most once in the element's lifetime.
    /// </summary>
    private bool playedReadySound;

    private bool playedUnreadySound;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Animator skinAnimator;

    [SerializeField]
    private Animator hexAnimator;

    [SerializeField]
    private VerticalLayoutGroup playerInfo;

    /// <summary>
    /// SetSkin indexes these arrays by the player's entitySkin value: gold for a Red team, blue for
    /// any other team.
    /// </summary>
    [SerializeField]
    private RuntimeAnimatorController[] blueControllers;

    [SerializeField]
    private RuntimeAnimatorController[] goldControllers;

    [SerializeField]
    private RuntimeAnimatorController[] blackControllers;

    /// <summary>
    /// LoadSkinSprites fills this array and unavailableSkins with the same layout: index 0 is
    /// Queen, 1 Stripe, 2 Skulls, 3 Bando and 4 Checker.
    /// </summary>
    private Sprite[] availableSkins;

    private Sprite[] unavailableSkins;

    [SerializeField]
    private Sprite botImage;

    /// <summary>
    /// Stays false until a bot image is set or the avatar callback fires; while it is false and no
    /// scene is loading, Update calls LoadProfileAvatar every frame.
    /// </summary>
    private bool avatarLoaded;

    private GameManager gameManager;

    private AvatarManager avatarManager;

    private Team.Color teamColor;

    private bool animPlayed;

    /// <summary>
    /// Summed in CheckLastInput once per UpdateSelection call, and reset whenever the player is
    /// ready or the 10-second idle trigger fires.
    /// </summary>
    private float timeSincelastInput;

    private Rewired.Player inputPlayer;

    private GameLogic.Player _player;
    public GameLogic.Player player { get { return _player; } }

    /// <summary>
    /// Bot background colors, indexed by player.playerIndex in Init, so they cover indices 0
    /// through 7.
    /// </summary>
    private Color32[] botColors = new Color32[] {
        new Color32(0, 0, 0, 255), //"Black"
        new Color32(161, 66, 240, 255), //"Purple"
        new Color32(10, 115, 1, 255), //"Green"
        new Color32(77, 106, 234, 255), //"Blue"
        new Color32(26, 51, 175, 255), //"Navy"
        new Color32(184, 77, 32, 255), //"Orange"
        new Color32(164, 42, 46, 255), //"Red"
        new Color32(101, 27, 8, 255) //"BrownI"
    };

    [SerializeField]
    private Sprite botSprite;

    private int entitySkin;

    private bool hidePlayerName;

    private bool isLobbyMatch;

    /// <summary>
    /// Sets teamColor and _player before anything else, because the later steps LoadSkinSprites,
    /// SetSkin, SetColor and ScaleUp read them.
    /// </summary>
    public void Init(GameState gameState, GameLogic.Player player, bool isLocalPlayer, AvatarManager avatarManager) {
        gameManager = GameManager.GMInstance;
        this.avatarManager = avatarManager;
        teamColor = player.team;
        _player = player;

        avatarLoaded = false;
        localPlayer = isLocalPlayer;
        isSelected = false;

        isLobbyMatch = gameState.IsLobbyMatch();

        MatchClient mc = GameManager.GMInstance.currentClient;
        // This client's own player (its actorNr, input 0), which is used to tell whether the slot
        // shown here belongs to the opposing team.
        GameLogic.Player myPlayerData = gameState.GetPlayer(mc.actorNr, 0);

        // hidePlayerName stays false when there is no client state. Tutorial and local
        // matches always show names.
        if (mc.clientState != null) {
            // Outside tutorial and local matches, the name is hidden only when this client's
            // player is known, is on another team and has name tags set to StreamerMode. For
            // example, a blue viewer in StreamerMode sees a red slot without a name, while their
            // own teammates' names stay visible.
            if (gameState.matchType == MatchType.Tutorial || gameState.matchType == MatchType.Local)
                hidePlayerName = false;
            else
                hidePlayerName = myPlayerData != null && myPlayerData.team != player.team && mc.clientState.nameTagsPreference == Options.PlayerNameStates.StreamerMode;
        }

        if (isLocalPlayer) {
            // Keeps the Rewired player so UpdateSelection can later ask for its last active
            // controller to show or hide the controller icon.
            InputManager.PlayerMap map = GameManager.GMInstance.inputManager.PlayerByInputId(player.inputID);
            this.inputPlayer = map.player;
            this.controller.GetComponent<ControllerUI>().SetPlayer(map.rewiredPlayerId);
        } else {
            controller.gameObject.SetActive(false);
        }

        // Bots get a fixed image and a per-index color and are marked as loaded, so Update never
        // asks for a profile avatar for them.
        if (player.aiControlled) {
            this.playerImage.sprite = this.botImage;
            this.botBG.color = this.botColors[player.playerIndex];
            this.avatarLoaded = true;
            this.hexAnimator.SetBool("HasProfile", true);
        } else if (this.playerImage != null && this.playerImage.sprite != null) {
            LoadProfileAvatar();
        }

        if (!hidePlayerName) {
            nameText.SetText(player.displayNickname);
        } else {
            nameText.gameObject.SetActive(false);
        }
            

        SetActiveState(player, isLocalPlayer);

        LoadSkinSprites();
        SetSkin(gameState, player);
        SetColor(player);

        // Replays the current layer-0 state from a random normalized time between 0 and 1, so the
        // slots don't idle in lockstep.
        var animStateInfo = skinAnimator.GetCurrentAnimatorStateInfo(0);
        skinAnimator.Play(animStateInfo.fullPathHash, -1, UnityEngine.Random.Range(0f, 1f));

        UpdateLeagueIcon(gameState, player);

        this.animPlayed = false;
    }

    /// <summary>
    /// Calls CheckHasImage right away to reflect the sprite already present, then again from the
    /// callback once GetAvatar finishes; that callback is also what stops Update's retries.
    /// </summary>
    private void LoadProfileAvatar()
    {
        GameLogic.Profile playerProfile = gameManager.profileCache.GetProfileFromCache(player.externalPlayerId);
        CheckHasImage();
        avatarManager.GetAvatar(playerProfile, player.playerIndex, player.inputID, playerImage, !isLobbyMatch, ()=> {
            this.avatarLoaded = true;
            CheckHasImage();
        });
    }

    /// <summary>
    /// In lobby matches the icon reference is simply dropped and nothing else runs.
    /// </summary>
    void UpdateLeagueIcon(GameState gameState, GameLogic.Player player) {
        if (gameState.IsLobbyMatch()) {
            leagueImage = null;
            return;
        }

        if (player.aiControlled) {
            leagueImage.sprite = botSprite;
        } else if (leagueImage.sprite == null && player.externalPlayerId != null) {
            GameLogic.Profile playerProfile = GameManager.GMInstance.profileCache.GetProfileFromCache(player.externalPlayerId);
            if (playerProfile != null) { 
                leagueImage.sprite = LeagueSpriteUtility.GetSmallSpriteForLeague(playerProfile.currentLeague);
                this.leagueImage.gameObject.SetActive(leagueImage.sprite != null && !hidePlayerName);
            }
            
        }
    }

    /// <summary>
    /// Enlarges the pillar to 1.4 and pushes the info block down by 150 of top padding, with
    /// spacing of 30 for a queen and 200 for anyone else.
    /// </summary>
    public void ScaleUp() {
        this.pillar.transform.localScale = new Vector3(1.4f, 1.4f);
        this.playerInfo.padding = new RectOffset(0, 0, 150, 0);
        this.playerInfo.spacing = this._player.IsQueen ? 30 : 200;
    }

    public void UpdateSelection(GameState gameState, GameLogic.Player player) {
        SetSkin(gameState, player);
        // Ready counts as input, so the idle timer only builds up while the player is not ready.
        CheckLastInput(player.ready);
        UpdateLeagueIcon(gameState, player);

        if (inputPlayer != null) { 
            SetControllerActive(inputPlayer.controllers.GetLastActiveController());
        }

        // Bots skip the ready animation here, although Update still forces the selected pose for
        // them while a scene loads.
        if (!player.aiControlled) {
            PlayReadyAnim(player.ready);
        }

    }

    /// <summary>
    /// Sounds fire only on a change of state. Readying plays the queen or warrior cue for humans;
    /// unreadying plays the escape cue only for a local human. Both animators' Selected flags are
    /// written on every call.
    /// </summary>
    void PlayReadyAnim(bool ready) {
        if (ready && !isSelected) {
            if (!player.aiControlled && !playedReadySound) { 
                if (player.IsQueen) {
                    SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.readyQueen));
                } else {
                    SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.readyWarrior));
                }
                playedReadySound = true;
            }
            isSelected = true;
        } else if (!ready && isSelected) {
            if (!player.aiControlled && localPlayer && !playedUnreadySound) {
                SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.simpleNotifyEscape));
                playedUnreadySound = true;
            }
            isSelected = false;
        }

        animPlayed = true;
        animator.SetBool("Selected", ready);

        // The skin animator follows Selected only after layer 0 of the main animator has left its
        // Intro clip, so the skin pose isn't changed during the intro; this read needs a clip
        // playing on that layer.
        if (animator.GetCurrentAnimatorClipInfo(0)[0].clip.name != "Intro")
            skinAnimator.SetBool("Selected", ready);
    }

    public void ClickLeft()
    {
        // The actor number and input ID tell the game mode which player cycles left; ClickRight
        // sends SelectRight the same way.
        MatchManager.Instance.matchGameMode.ProcessLocalCommand(MatchManager.Instance, MatchManager.LocalCommand.SelectLeft, player.actorNr, player.inputID);
    }

    public void ClickRight()
    {
        MatchManager.Instance.matchGameMode.ProcessLocalCommand(MatchManager.Instance, MatchManager.LocalCommand.SelectRight, player.actorNr, player.inputID);
    }
    void SetActiveState(GameLogic.Player player, bool isLocalPlayer) {
        if (isLocalPlayer) {
            // Skin arrows appear only for local non-queen players, and remote slots never show
            // them.
            this.arrowsContainer.gameObject.SetActive(!player.IsQueen);
        } else {
            this.arrowsContainer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Keyboard or mouse hides the controller icon and a joystick shows it; a null controller or
    /// any other type leaves the icon unchanged.
    /// </summary>
    void SetControllerActive(Rewired.Controller rewiredController) {
        if (rewiredController != null) {
            switch (rewiredController.type) {
                case ControllerType.Keyboard:
                case ControllerType.Mouse:
                    controller.gameObject.SetActive(false);
                    break;
                case ControllerType.Joystick:
                    controller.gameObject.SetActive(true);
                    break;
            }
        }
    }

    /// <summary>
    /// A Red team uses the gold pillar, arrow and spotlight art, and any other team uses blue. The
    /// arrows are found by the child names "RightArrow" and "LeftArrow" under arrowsContainer, so
    /// renaming those children breaks this.
    /// </summary>
    void SetColor(GameLogic.Player player) {
        Sprite pillarSprite;
        Sprite arrowSprite;
        Sprite selectSprite;

        // Update pillar, and arrow sprites
        if (this.teamColor == Team.Red) {
            if (player.IsQueen) {
                pillarSprite = goldQueenPillarSprite;
            } else {
                pillarSprite = goldRunnerPillarSprite;
            }
            arrowSprite = goldArrow;
            selectSprite = goldSpotlight;
        } else {
            if (player.IsQueen) {
                pillarSprite = blueQueenPillarSprite;
            } else {
                pillarSprite = blueRunnerPillarSprite;
            }
            arrowSprite = blueArrow;
            selectSprite = blueSpotlight;
        }
        this.pillar.sprite = pillarSprite;
        this.spotlight.sprite = selectSprite;

        (arrowsContainer.transform.Find("RightArrow")).GetComponent<Image>().sprite = arrowSprite;
        (arrowsContainer.transform.Find("LeftArrow")).GetComponent<Image>().sprite = arrowSprite;
    }

    void LoadSkinSprites() {
        // This local variable hides the teamColor field. For a Red team the first sprite name
        // becomes CharacterSelect_Gold_Queen_Enlarged, loaded from
        // Assets/Sprites/UI/PlayerSprites/CharacterSelect_Gold_Queen_Enlarged.png.
        string teamColor = this.teamColor == Team.Red ? "Gold" : "Blue";

        // Available
        availableSkins = new Sprite[5];

        string spriteName = "CharacterSelect_" + teamColor + "_Queen_Enlarged";
        availableSkins[0] = gameManager.assetSystem.LoadAsset<Sprite>(spriteName, "Assets/Sprites/UI/PlayerSprites/" + spriteName + ".png");
        spriteName = "CharacterSelect_" + teamColor + "_Bando_Enlarged";
        availableSkins[3] = gameManager.assetSystem.LoadAsset<Sprite>(spriteName, "Assets/Sprites/UI/PlayerSprites/" + spriteName + ".png");
        spriteName = "CharacterSelect_" + teamColor + "_Skulls_Enlarged";
        availableSkins[2] = gameManager.assetSystem.LoadAsset<Sprite>(spriteName, "Assets/Sprites/UI/PlayerSprites/" + spriteName + ".png");
        spriteName = "CharacterSelect_" + teamColor + "_Stripe_Enlarged";
        availableSkins[1] = gameManager.assetSystem.LoadAsset<Sprite>(spriteName, "Assets/Sprites/UI/PlayerSprites/" + spriteName + ".png");
        spriteName = "CharacterSelect_" + teamColor + "_Checker_Enlarged";
        availableSkins[4] = gameManager.assetSystem.LoadAsset<Sprite>(spriteName, "Assets/Sprites/UI/PlayerSprites/" + spriteName + ".png");


        //Unavailable
        unavailableSkins = new Sprite[5];
        // The same string is reused to load the grey set into matching indices.
        teamColor = "Grey";

        spriteName = "CharacterSelect_" + teamColor + "_Queen_Enlarged";
        unavailableSkins[0] = gameManager.assetSystem.LoadAsset<Sprite>(spriteName, "Assets/Sprites/UI/PlayerSprites/" + spriteName + ".png");
        spriteName = "CharacterSelect_" + teamColor + "_Bando_Enlarged";
        unavailableSkins[3] = gameManager.assetSystem.LoadAsset<Sprite>(spriteName, "Assets/Sprites/UI/PlayerSprites/" + spriteName + ".png");
        spriteName = "CharacterSelect_" + teamColor + "_Skulls_Enlarged";
        unavailableSkins[2] = gameManager.assetSystem.LoadAsset<Sprite>(spriteName, "Assets/Sprites/UI/PlayerSprites/" + spriteName + ".png");
        spriteName = "CharacterSelect_" + teamColor + "_Stripe_Enlarged";
        unavailableSkins[1] = gameManager.assetSystem.LoadAsset<Sprite>(spriteName, "Assets/Sprites/UI/PlayerSprites/" + spriteName + ".png");
        spriteName = "CharacterSelect_" + teamColor + "_Checker_Enlarged";
        unavailableSkins[4] = gameManager.assetSystem.LoadAsset<Sprite>(spriteName, "Assets/Sprites/UI/PlayerSprites/" + spriteName + ".png");
    }

    void SetSkin(GameState gameState, GameLogic.Player player) {
        // If the game state reports that the skin is unavailable, the previous animator controller
        // is kept. Otherwise the skin's numeric value picks the team's controller.
        if (gameState.SkinAvailableForPlayer(player, player.entitySkin)) {
            var controllers = this.teamColor == Team.Red ? goldControllers : blueControllers;
            skinAnimator.runtimeAnimatorController = controllers[(int)player.entitySkin];
        }
    }

    void Update() {
        // Once scene loading begins, the selected pose is forced every frame whatever the ready
        // state; before that, this frame only retries the avatar.
        if (GameManager.GMInstance.loadingScene) {
            PlayReadyAnim(true);
        } else {
            if (!avatarLoaded) {
                LoadProfileAvatar();
            }
        }
    }

    /// <summary>
    /// Adds only the current frame's unscaled delta once per call. The counter therefore measures
    /// frame time summed over calls, not wall time. Once it exceeds 10 it fires Idle and starts
    /// again from 0. Because a true input resets it before the check, Idle never fires while the
    /// player is ready.
    /// </summary>
    public void CheckLastInput(bool input) {
        if (input) {
            timeSincelastInput = 0;
        }

        if (timeSincelastInput > 10f) {
            timeSincelastInput = 0;
            animator.SetTrigger("Idle");
        } else {
            timeSincelastInput += Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// HasProfile is true whenever playerImage holds any sprite; the call is skipped when no hex
    /// animator is assigned.
    /// </summary>
    public void CheckHasImage() {
        if(hexAnimator != null)
            hexAnimator.SetBool("HasProfile", this.playerImage.sprite != null);
    }
}
