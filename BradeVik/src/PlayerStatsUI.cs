/*
 * Fills one player's panel on the post-match results screen and drives its later state changes.
 * Init copies identity, team and per-match stats out of a PlayerMatchStats, then picks the skin
 * animation, team colours, highlight and league or placement display. The four-argument overload
 * also stores ranking data, which BangUp later counts up on screen. MarkReady, Dance,
 * YieldToDropped, MarkDropped and MarkBackfilled are called later as players pick a rematch,
 * leave, or are replaced. A slot whose actorNr is 0 is treated as a bot or an empty seat by both
 * Init and the dropped coroutine.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BradeVik.KillerQueenX;
using TMPro;
using GameLogic;
using GameLogic.Stats;
using static GameLogic.Entity;
using BradeVik.KillerQueenX.Utility;
using ColorUtility = BradeVik.KillerQueenX.ColorUtility;

public class PlayerStatsUI : MonoBehaviour
{
    [HideInInspector]
    public int actorNr;
    [HideInInspector]
    public int inputID;
    [HideInInspector]
    public string playerId;

    public Image sprite;
    public Image highlight;
    public DropShadowText nameText;
    public DropShadowText placementMatchesPlayedText;
    public DropShadowText placementMatchesNeededText;
    public Image leagueSprite;
    public Image statBackground;

    public Image killsIcon;
    public DropShadowText killsText;
    [HideInInspector]
    public float killsCount = 0;

    public Image berriesIcon;
    public DropShadowText berriesText;
    [HideInInspector]
    public float berriesCount = 0;

    public Image deathsIcon;
    public DropShadowText deathsText;
    [HideInInspector]
    public float deathsCount = 0;

    public Image snailIcon;
    public DropShadowText snailText;
    [HideInInspector]
    public float snailCount = 0;

    public Image rankBG;
    public TextMeshProUGUI rankByTop;
    public DropShadowText rank;
    public DropShadowText rankBy;

    public Sprite blueStatBoxSprite;
    public Sprite goldStatBoxSprite;
    public Sprite greyStatBoxSprite;
    public Sprite greyDropStatBox;
    public Sprite goldRankWin;
    public Sprite goldRankLose;
    public Sprite blueRankWin;
    public Sprite blueRankLose;
    public Sprite goldHighlight;
    public Sprite blueHighlight;
    public Sprite readyHighlight;
    [SerializeField]
    private Sprite botSprite;

    [HideInInspector]
    public League.Type currentLeague = (League.Type)(-1);
    [HideInInspector]
    public Team.Color teamColor;

    [SerializeField]
    private Sprite shuffleSprite;
    [SerializeField]
    private Sprite rematchSprite;
    [SerializeField]
    private Color goldReplay;
    [SerializeField]
    private Color blueReplay;

    [SerializeField]
    private Image replay;


    public Animator animator;
    public Animator sheenAnimator;
    public Animator skinAnimator;

    [SerializeField]
    private RuntimeAnimatorController[] blueControllers;

    [SerializeField]
    private RuntimeAnimatorController[] goldControllers;

    [SerializeField]
    private RuntimeAnimatorController[] blackControllers;

    private bool IsQueen = false;
    private bool isBot = false;
    private bool hidePlayerName = false;

    private EntitySkin entitySkin;

    [SerializeField]
    private float yieldToSearching;

    private int ranking = 0;

    private Team.Color winningTeamColor;

    private bool isLocalPlayer = false;

    public bool dropped = false;
    public int rankingAdjustment = 0;

    /// <summary>
    /// Shared setup for both Init overloads. The fields assigned first (team, dropped, skin, queen
    /// flag) must be set before AssignSprite and AssignColors run, because both read them.
    /// </summary>
    private void CommonInit(GameState gameState, PlayerMatchStats stats, GameLogic.Profile profile, Team winningTeam)
    {
        actorNr = stats.actorNr;
        isBot = (stats.actorNr == 0);
        inputID = stats.inputID;
        playerId = stats.playerId;
        teamColor = stats.team;
        winningTeamColor = winningTeam.color;
        IsQueen = (stats.entityType == EntityType.Queen);
        entitySkin = stats.entitySkin;

        MatchClient mc = GameManager.GMInstance.currentClient;
        // The local client's own player is used only to compare teams for streamer mode, so
        // opponents' names are hidden but teammates' names are not.
        Player player = gameState.GetPlayer(mc.actorNr, 0);

        // With no clientState, hidePlayerName keeps its current value, which is false on a fresh
        // panel.
        if (mc.clientState != null)
        {
            if (gameState.matchType != MatchType.Tutorial && gameState.matchType != MatchType.Local)
            {
                hidePlayerName = (mc.clientState.nameTagsPreference == Options.PlayerNameStates.StreamerMode) && (teamColor != player.team);
            }
            else
            {
                hidePlayerName = false; // Never hide names during tutorial or local matches
            }
        }

        if (!hidePlayerName)
        {
            nameText.SetText(GameManager.GMInstance.stringSanitizer.SanitizeString(stats.nickname));
        }
        else
        {
            nameText.gameObject.SetActive(false);
            leagueSprite.gameObject.SetActive(false);
        }

        dropped = stats.dropped;

        skinAnimator.SetBool("Won", teamColor == winningTeamColor);

        AssignSprite(gameState);
        AssignColors();

        AssignStats(stats);
        HighlightCurrentActor(stats);
        UpdatePlacementValues(profile);
    }

    public void Init(GameState gameState, PlayerMatchStats stats, GameLogic.Profile profile, Team winningTeam, bool isRanked)
    {
        // Runs the shared setup and then hides the rank box completely.
        CommonInit(gameState, stats, profile, winningTeam);

        rankBG.gameObject.SetActive(false);

        if (isRanked)
        {
            // if player nickname is hidden, then hide just like above
            if (profile != null)
            {
                leagueSprite.sprite = LeagueSpriteUtility.GetSmallSpriteForLeague(profile.currentLeague);
            }
            // The badge shows only when a league sprite resolved and names are visible; if the
            // profile is null, a sprite assigned earlier is kept.
            leagueSprite.gameObject.SetActive(leagueSprite.sprite != null && !hidePlayerName);
        }
        else if (isBot)
        {
            // Only the sprite is swapped here. The badge's active state is left as CommonInit set
            // it.
            leagueSprite.sprite = botSprite;
        }
        else
        {
            leagueSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Overload that also shows the rating box; BangUp reads the ranking fields it stores.
    /// </summary>
    public void Init(GameState gameState, PlayerMatchStats stats, GameLogic.Profile profile, Team winningTeam)
    {
        CommonInit(gameState, stats, profile, winningTeam);

        if (profile != null)
        {
            leagueSprite.sprite = isBot ? botSprite : LeagueSpriteUtility.GetSmallSpriteForLeague(profile.currentLeague);
        }
        leagueSprite.gameObject.SetActive(leagueSprite.sprite != null && !hidePlayerName);

        Sprite rankSprite;
        // Team.Color.Red is drawn with the gold art, so a red player on the winning side gets
        // goldRankWin.
        if (stats.team.Equals(Team.Color.Blue))
        {
            rankSprite = winningTeam.color == Team.Color.Blue
                ? blueRankWin
                : blueRankLose;
        }
        else
        {
            rankSprite = winningTeam.color == Team.Color.Red
                ? goldRankWin
                : goldRankLose;
        }
        rankBG.sprite = rankSprite;

        if (profile == null)
        {
            rank.SetText("0");
            rankBy.SetText("0");
            return;
        }

        ranking = profile.rankedRankingData.roundedRating;
        rankingAdjustment = profile.rankingAdjustment;
        // Shows the rating from before this match. For example, roundedRating 1520 and adjustment
        // 20 show "1500" here and "+20" below, and BangUp then counts up to 1520. An adjustment of
        // -15 shows "-15" from the int's own sign; 0 shows "0" with no plus.
        rank.SetText((profile.rankedRankingData.roundedRating - profile.rankingAdjustment).ToString());
        rankBy.SetText((profile.rankingAdjustment > 0 ? "+" : "") + profile.rankingAdjustment);

        return;
    }

    private void UpdatePlacementValues(GameLogic.Profile profile)
    {
        if (profile == null)
        {
            return;
        }

        this.currentLeague = profile.currentLeague;

        // Players already placed in a league stop here, so the placement texts are filled in only
        // while the league is -1.
        if ((int)(profile.currentLeague) != -1)
        {
            return;
        }

        placementMatchesNeededText.SetText(profile.requiredPlacementMatchesString);

        // Placement progress counts wins plus losses; draws, if any, are not included.
        int matchesPlayed = profile.rankedRecord.win + profile.rankedRecord.loss;
        placementMatchesPlayedText.SetText(matchesPlayed.ToString());
    }

    public void MarkReady(bool wantsRematch)
    {
        // This is a gross hack but certainly works -- will only fail in corner cases
        animator.SetBool("IsPlayer", highlight.gameObject.activeSelf);
        highlight.sprite = readyHighlight;
        highlight.gameObject.SetActive(true);

        replay.sprite = wantsRematch ? rematchSprite : shuffleSprite;

        animator.SetTrigger("Select");

        // The sound plays only on the first ready and only for the local player. isLocalPlayer is
        // set only by MarkBackfilled in this class.
        if (skinAnimator.GetBool("Selected") == false)
        {
            if (isLocalPlayer)
            {
                SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.readyWarrior));
            }
        }

        skinAnimator.SetBool("Selected", true);
    }

    /// <summary>
    /// Counts the displayed rating from its pre-match value up or down to the new rating over half
    /// a second, rewriting the text on every tween update. Without the four-argument Init, ranking
    /// and adjustment are both 0 and the tween stays at 0.
    /// </summary>
    public void BangUp()
    {
        int startingVal = this.ranking - rankingAdjustment;
        int endingVal = this.ranking;

        DOTween
            .To(() => { return startingVal; }, (x) => { startingVal = x; }, endingVal, 0.5f)
            .OnUpdate(() => { BangUpText(startingVal); })
            .Play()
            ;

        // The sound is skipped when the rating did not change.
        if (rankingAdjustment != 0)
        {
            SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.pointsUp));
        }
    }

    public void Dance()
    {
        // Reapplies the win flag first so the dance trigger picks the winning or losing animation.
        skinAnimator.SetBool("Won", teamColor == winningTeamColor);
        skinAnimator.SetTrigger("Dance");

        SoundManager.DanceOn();
        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.danceQueen));
        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.danceWarrior));
    }

    void BangUpText(int val)
    {
        rank.SetText("" + val);
    }

    /// <summary>
    /// Takes over a dropped seat for a replacement player. The new actorNr also stops a pending
    /// YieldToDroppedEnumerator from greying out the seat.
    /// </summary>
    public void MarkBackfilled(Player player)
    {
        actorNr = player.actorNr;
        inputID = player.inputID;

        isLocalPlayer = (player.actorNr == GameManager.GMInstance.currentClient.actorNr);

        // The local player always sees their own name, even when streamer mode hid this seat's
        // original name.
        if (!hidePlayerName || isLocalPlayer)
        {
            nameText.SetText(player.displayNickname);
        }
        else
        {
            nameText.gameObject.SetActive(false);
        }

        var externalId = player.externalPlayerId;
        GameLogic.Profile profile = GameManager.GMInstance.profileCache.GetProfileFromCache(externalId);
        if (profile == null)
        {
            leagueSprite.gameObject.SetActive(false);
        }
        else
        {
            var sprite = LeagueSpriteUtility.GetSmallSpriteForLeague(profile.currentLeague);

            if (sprite == null)
            {
                leagueSprite.gameObject.SetActive(false);
            }
            else
            {
                // With hidden names, a found sprite is not applied, and the badge's current
                // visibility is left as it was.
                if (!hidePlayerName)
                {
                    leagueSprite.sprite = sprite;
                    leagueSprite.gameObject.SetActive(true);
                }
            }
        }

        // A replacement who is already ready is shown as ready at once. The rematch or shuffle
        // icon is hidden because that choice was never made in this panel.
        if (player.ready)
        {
            replay.gameObject.SetActive(false);
            MarkReady(false);
        }
    }

    /// <summary>
    /// Greys out the whole panel as an empty seat. The name is forced visible again so the
    /// searching message shows even if streamer mode had hidden it.
    /// </summary>
    public void MarkDropped()
    {
        nameText.gameObject.SetActive(true);
        nameText.SetText("Searching for new player");
        statBackground.sprite = greyStatBoxSprite;
        highlight.gameObject.SetActive(false);
        nameText.SetTopColor(ColorUtility.mutedTextColor);
        leagueSprite.gameObject.SetActive(false);
        killsText.SetTopColor(ColorUtility.mutedTextColor);
        berriesText.SetTopColor(ColorUtility.mutedTextColor);
        deathsText.SetTopColor(ColorUtility.mutedTextColor);
        snailText.SetTopColor(ColorUtility.mutedTextColor);

        killsIcon.color = ColorUtility.disabledStatIconColor;
        berriesIcon.color = ColorUtility.disabledStatIconColor;
        deathsIcon.color = ColorUtility.disabledStatIconColor;
        snailIcon.color = ColorUtility.disabledStatIconColor;

        AssignSprite("Grey");
    }

    /// <summary>
    /// Lets the character dance, then hands off to the timed check below.
    /// </summary>
    public void YieldToDropped()
    {
        skinAnimator.SetBool("Won", teamColor == winningTeamColor);
        skinAnimator.SetBool("Dancing", true);
        StartCoroutine(YieldToDroppedEnumerator());
    }

    /// <summary>
    /// Waits in real time, so a paused or scaled timeScale does not delay it. The slot turns grey
    /// only if no MarkBackfilled has given it a non-zero actorNr in the meantime.
    /// </summary>
    IEnumerator YieldToDroppedEnumerator()
    {
        yield return new WaitForSecondsRealtime(yieldToSearching);
        if (actorNr == 0)
        {
            skinAnimator.SetBool("Dancing", false);
            MarkDropped();
        }
    }

    void HighlightCurrentActor(PlayerMatchStats stats)
    {
        // Only the panel of the local client's own actor gets a team-coloured highlight; all other
        // panels hide it.
        bool inGame = (stats.actorNr == GameManager.GMInstance.currentClient.actorNr);
        if (inGame)
        {
            Sprite spriteToUse = teamColor == Team.Color.Red ? goldHighlight : blueHighlight;
            highlight.sprite = spriteToUse;
        }

        highlight.gameObject.SetActive(inGame);
    }

    void AssignStats(PlayerMatchStats stats)
    {
        // The float copies are kept next to the text so other code can read the numbers without
        // parsing the labels.
        berriesCount = stats.berries;
        deathsCount = stats.deaths;
        killsCount = stats.kills;
        snailCount = stats.snail;
        berriesText.SetText(stats.berries.ToString());
        deathsText.SetText(stats.deaths.ToString());
        killsText.SetText(stats.kills.ToString());
        snailText.SetText(stats.snail.ToString());
    }

    void AssignColors()
    {
        Sprite statBackgroundSprite;
        Color topTextColor = Color.white;
        Color statIconColor;

        // Dropped comes first, so a dropped player gets grey art whatever their team.
        if (dropped)
        {
            statBackgroundSprite = greyDropStatBox;
            topTextColor = new Color32(184, 186, 185, 255);
            statIconColor = topTextColor;
            replay.color = topTextColor;
        }
        else if (teamColor == Team.Color.Red)
        {
            statBackgroundSprite = goldStatBoxSprite;
            topTextColor = ColorUtility.goldTeamNicknameTopText;
            statIconColor = new Color32(110, 29, 9, 255);
            replay.color = goldReplay;
        }
        else
        {
            statBackgroundSprite = blueStatBoxSprite;
            topTextColor = ColorUtility.blueTeamNicknameTopText;
            statIconColor = new Color32(9, 20, 110, 255);
            replay.color = blueReplay;
        }

        statBackground.sprite = statBackgroundSprite;
        nameText.top.color = topTextColor;

        berriesIcon.color = statIconColor;
        deathsIcon.color = statIconColor;
        killsIcon.color = statIconColor;
        snailIcon.color = statIconColor;

        berriesText.top.color = topTextColor;
        deathsText.top.color = topTextColor;
        killsText.top.color = topTextColor;
        snailText.top.color = topTextColor;

        placementMatchesPlayedText.SetTopColor(topTextColor);
        rankByTop.color = topTextColor;
    }

    /// <summary>
    /// "Grey" swaps the animated skin for a static image, and any other value picks an animator
    /// controller. Callers pass "Grey", "Gold", "Black" or "Blue"; unknown values fall back to
    /// blue.
    /// </summary>
    void AssignSprite(string color)
    {
        if (color == "Grey")
        {
            // Disabling both the animator and its child "Sprite" image stops the animated
            // character from drawing over the static grey image.
            skinAnimator.enabled = false;
            skinAnimator.transform.Find("Sprite").GetComponent<Image>().enabled = false;
            // Builds an asset name from the skin. A queen always gets the queen suffix; a Skull
            // warrior gives "CharacterSelect_Grey_Skulls_Enlarged". A skin outside the four cases
            // gets no suffix and loads "CharacterSelect_Grey".
            string fileName = "CharacterSelect_" + color;
            if (IsQueen)
            {
                fileName += "_Queen_Enlarged";
            }
            else
            {
                switch (entitySkin)
                {
                    case EntitySkin.Stripes: fileName += "_Stripe_Enlarged"; break;
                    case EntitySkin.Skull: fileName += "_Skulls_Enlarged"; break;
                    case EntitySkin.Bandolier: fileName += "_Bando_Enlarged"; break;
                    case EntitySkin.Checkers: fileName += "_Checker_Enlarged"; break;
                }
            }
            var spritePath = "Assets/Sprites/UI/PlayerSprites/" + fileName + ".png";
            sprite.sprite = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>(fileName, spritePath);
            sprite.color = Color.white;
        }
        else
        {
            var controllers = color == "Gold" ? goldControllers : color == "Black" ? blackControllers : blueControllers;

            // Indexes the controller array by the skin's enum value, so each array must hold one
            // controller per skin in enum order. A "Black" color also reaches this branch and uses
            // the black controllers.
            skinAnimator.runtimeAnimatorController = controllers[(int)entitySkin];
            var currentState = skinAnimator.GetCurrentAnimatorStateInfo(0);

            // Restarts the current state at a random normalized time, so several panels with the
            // same controller do not animate in lockstep.
            skinAnimator.Play(currentState.fullPathHash, -1, Random.Range(0f, 1f));

            sprite.sprite = null;
            // The static image is cleared and made fully transparent so only the animated skin is
            // seen.
            sprite.color = new Color(1, 1, 1, 0);
        }
    }

    /// <summary>
    /// Picks the art colour from the player's team and drop state. A black team wins over dropped,
    /// so a dropped player on a black team keeps the animated black skin while AssignColors still
    /// greys the stat box.
    /// </summary>
    void AssignSprite(GameState gameState)
    {
        string color;
        var team = gameState.teams[teamColor.Index()];
        if (team.blackTeam)
        {
            color = "Black";
        }
        else if (dropped)
        {
            color = "Grey";
        }
        else
        {
            color = (teamColor == Team.Color.Red) ? "Gold" : "Blue";
        }

        AssignSprite(color);
    }
}
