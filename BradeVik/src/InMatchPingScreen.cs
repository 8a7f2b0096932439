/*
 * Drives an in-match scoreboard with one row per non-spectator player, showing a sprite, a name
 * and a colour-coded ping, plus each team's match score and the elapsed game time. InitScreen must
 * run first: it fills the rows in player order, builds the actor-number lookup that UpdatePing
 * reads, and hides the rows left over. UpdateMenu then refreshes the score and the time on every
 * call, but refreshes pings only about once per second, timed by pingTimer. Team.Red uses the gold
 * rows, sprites and colours, and every other team uses the blue ones.
 */
using UnityEngine;
using UnityEngine.UI;
using BradeVik.KillerQueenX;
using GameLogic;

using System;
using System.Collections.Generic;

using TMPro;

using ColorUtility = BradeVik.KillerQueenX.ColorUtility;

public class InMatchPingScreen : MonoBehaviour
{
    /// <summary>
    /// It is a struct, so a copy taken from an array or from the lookup is independent; any change
    /// to a copy must be written back to be kept.
    /// </summary>
    [Serializable]
    public struct ActorInformation
    {
        public GameObject row;
        public GameObject highlight;
        public TextMeshProUGUI pingText;
        public Image pingImage;
        public TextMeshProUGUI playerText;
        public Image playerImage;

        /// <summary>
        /// The last raw ping recorded for this row. A value of 0 means no sample yet, and
        /// UpdatePing then shows the raw value instead of an average.
        /// </summary>
        public int ping;
    }

    public ActorInformation[] goldRows;
    public ActorInformation[] blueRows;

    public Sprite greenPing;
    public Sprite yellowPing;
    public Sprite redPing;

    /// <summary>
    /// It holds only the actors that were given a row in InitScreen, and UpdatePing skips every
    /// other actor.
    /// </summary>
    private Dictionary<int, ActorInformation> actorRowLookup;

    public Sprite[] goldScoreSprites;
    public Sprite[] blueScoreSprites;

    public Image goldScoreImage;
    public Image blueScoreImage;

    public TextMeshProUGUI gameTimeText;

    /// <summary>
    /// Anchored Y positions: queen sprites sit lower than runner sprites.
    /// </summary>
    private float queenSpriteYPosition = -11.9f;
    private float runnerSpriteYPosition = -4.0f;

    public Sprite goldQueenSprite;
    public Sprite goldBandolierSprite;
    public Sprite goldStripesSprite;
    public Sprite goldCheckersSprite;
    public Sprite goldSkullSprite;
    public Sprite blueQueenSprite;
    public Sprite blueBandolierSprite;
    public Sprite blueStripesSprite;
    public Sprite blueCheckersSprite;
    public Sprite blueSkullSprite;

    const float PingUpdateInterval = 1.0f;
    private float pingTimer;

    public void InitScreen(GameState currentGameState, float gameStartTime)
    {
        int goldRowIndex = 0;
        int blueRowIndex = 0;
        this.actorRowLookup = new Dictionary<int, ActorInformation>();

        // A team's row index advances only when a row is used, so rows fill from 0 without gaps
        // and the loops below hide everything from that index onward.
        for (int i = 0; i < currentGameState.playerCount; i++)
        {
            Player player = currentGameState.players[i];

            if (player.isSpectator)
                continue;

            Actor actor = currentGameState.GetActor(player.actorNr);
            ActorInformation actorInfo;

            // Every team other than Team.Red is placed in the blue rows.
            if (player.team == Team.Red)
            {
                actorInfo = goldRows[goldRowIndex];
            }
            else
            {
                actorInfo = blueRows[blueRowIndex];
            }

            actorInfo.row.SetActive(true);
            actorRowLookup[actor.actorNr] = actorInfo;
            UpdatePlayerSprite(currentGameState, player, actorInfo);
            UpdateHighlight(player, actorInfo);
            // The lookup entry was added just above, so this first ping call finds its row.
            UpdatePing(actor);

            if (player.team == Team.Red)
            {
                goldRowIndex++;
            }
            else
            {
                blueRowIndex++;
            }
        }

        for (int i = goldRowIndex; i < goldRows.Length; i++)
        {
            goldRows[i].row.SetActive(false);
        }

        for (int i = blueRowIndex; i < blueRows.Length; i++)
        {
            blueRows[i].row.SetActive(false);
        }

        this.UpdateScore(currentGameState, Team.Red);
        this.UpdateScore(currentGameState, Team.Blue);
        this.UpdateTime(currentGameState, gameStartTime);
    }

    public void UpdateMenu(GameState currentGameState, float gameStartTime)
    {
        this.UpdateScore(currentGameState, Team.Red);
        this.UpdateScore(currentGameState, Team.Blue);
        this.UpdateTime(currentGameState, gameStartTime);

        pingTimer += Time.deltaTime;

        // The timer resets to 0 instead of subtracting the interval, so the overshoot is dropped;
        // a frame that brings it to 1.02 triggers an update and restarts the count at 0.
        if (pingTimer >= PingUpdateInterval)
        {
            pingTimer = 0f;
            UpdatePings(currentGameState);
        }
    }

    public void UpdateTime(GameState currentGameState, float gameStartTime)
    {
        // A start time of -1 means the game has no start time yet, so the clock is hidden.
        if (gameStartTime == -1)
        {
            this.gameTimeText.gameObject.SetActive(false);
            return;
        }

        this.gameTimeText.gameObject.SetActive(true);

        // Only the Minutes and Seconds components are shown; 75.4 s displays as 1:15, and past an
        // hour the hour is dropped, so 3661 s displays as 1:01.
        TimeSpan span = TimeSpan.FromSeconds(currentGameState.serverTime - gameStartTime);
        var minutes = span.Minutes;
        var seconds = span.Seconds;
        string timeText = null;
        if (minutes < 1)
        {
            timeText = "0:" + seconds.ToString("D2");
        }
        else
        {
            timeText = minutes + ":" + seconds.ToString("D2");
        }

        this.gameTimeText.text = timeText;
    }

    private void UpdateScore(GameState currentGameState, Team.Color team)
    {
        Sprite[] scoreSprites;
        Image scoreImage;
        int score;
        if (team == Team.Red)
        {
            scoreSprites = this.goldScoreSprites;
            scoreImage = this.goldScoreImage;
            score = currentGameState.teams[Team.Red.Index()].matchPoints;
        }
        else
        {
            scoreSprites = this.blueScoreSprites;
            scoreImage = this.blueScoreImage;
            score = currentGameState.teams[Team.Blue.Index()].matchPoints;
        }

        // The score is used directly as an index, so the sprite for n points must be at element n;
        // 2 points shows element 2.
        scoreImage.sprite = scoreSprites[score];
        scoreImage.gameObject.SetActive(true);
    }

    private void UpdateHighlight(Player player, ActorInformation actorInfo)
    {
        // Highlight local player
        bool active = player.actorNr == GameManager.GMInstance.currentClient.actorNr;
        // The same flag makes UpdatePlayerName draw this name in black.
        actorInfo.highlight.SetActive(active);
        UpdatePlayerName(player, actorInfo, active);
    }

    public void UpdatePings(GameState currentGameState)
    {
        // All actors are passed on, and those without a row are ignored inside UpdatePing.
        for (int i = 0; i < currentGameState.actorCount; i++)
        {
            Actor actor = currentGameState.actors[i];
            UpdatePing(actor);
        }
    }

    private void UpdatePing(Actor actor)
    {
        if (actorRowLookup.ContainsKey(actor.actorNr))
        {
            Color innerColor;
            Color outerColor;
            Sprite pingSprite;

            ActorInformation actorInfo = actorRowLookup[actor.actorNr];

            // The colour bands come from the new raw ping, not from the displayed average: above
            // 90 is red, 61 to 90 is yellow (90 itself is yellow), and 60 or less is green.
            if (actor.ping > 90)
            {
                innerColor = ColorUtility.pingRedInner;
                outerColor = ColorUtility.pingRedOutter;
                pingSprite = redPing;
            }
            else if (actor.ping > 60)
            {
                innerColor = ColorUtility.pingYellowInner;
                outerColor = ColorUtility.pingYellowOutter;
                pingSprite = yellowPing;
            }
            else
            {
                innerColor = ColorUtility.pingGreenInner;
                outerColor = ColorUtility.pingGreenOutter;
                pingSprite = greenPing;
            }
            
            // Avoid flicker
            int pingAverage;

            if (actorInfo.ping > 0)
            {
                // The display is the mean of this sample and the previous one, summed as long
                // before dividing. Math.Round rounds halves to even, so 80 and 95 give 87.5, which
                // shows as 88, and 81 and 96 give 88.5, which also shows as 88.
                pingAverage = (int)Math.Round(((long)actor.ping + actorInfo.ping) / 2.0);
            }
            else
            {
                pingAverage = (int)actor.ping;
            }

            // The raw sample is stored, not the average, so each displayed value blends only two
            // consecutive samples.
            actorInfo.ping = (int)actor.ping;
            // The change is made on a struct copy, so it must be put back into the lookup or the
            // next call would still see the old ping.
            actorRowLookup[actor.actorNr] = actorInfo;
            actorInfo.pingText.text = pingAverage.ToString();
            actorInfo.pingText.color = innerColor;
            actorInfo.pingText.outlineColor = outerColor;
            actorInfo.pingImage.sprite = pingSprite;
        }
    }

    private void UpdatePlayerName(Player player, ActorInformation actorInfo, bool active)
    {
        TextMeshProUGUI playerText = actorInfo.playerText;
        playerText.text = player.displayNickname;

        // Black out text for highlighted player.
        if (active)
        {
            playerText.color = Color.black;
        }
        else
        {
            // A name that is not highlighted takes its team's colour.
            playerText.color = player.team == Team.Red ? ColorUtility.gold : ColorUtility.blue;
        }
    }

    private void UpdatePlayerSprite(GameState currentGameState, Player player, ActorInformation actorInfo)
    {
        Image playerImage = actorInfo.playerImage;
        playerImage.sprite = GetPlayerSprite(currentGameState, player);

        // Adjust position for queen
        if (player.IsQueen)
        {
            // Only Y changes, and the X set in the layout is kept.
            playerImage.rectTransform.anchoredPosition = new Vector2(playerImage.rectTransform.anchoredPosition.x, queenSpriteYPosition);
        }
        else
        {
            playerImage.rectTransform.anchoredPosition = new Vector2(playerImage.rectTransform.anchoredPosition.x, runnerSpriteYPosition);
        }
    }

    /// <summary>
    /// A queen returns her team's queen sprite at once, whatever her skin; any other player is
    /// matched on one of four skins.
    /// </summary>
    private Sprite GetPlayerSprite(GameState currentGameState, Player player)
    {
        Sprite playerSprite = null;

        AssetSystem assetSystem = GameManager.GMInstance.assetSystem;
        if (player.team == Team.Red)
        {
            if (player.IsQueen)
            {
                playerSprite = this.goldQueenSprite;
                return playerSprite;
            }

            // A skin outside these four cases leaves the sprite null.
            switch (player.entitySkin)
            {
                case Entity.EntitySkin.Bandolier:
                    playerSprite = this.goldBandolierSprite;
                    break;
                case Entity.EntitySkin.Checkers:
                    playerSprite = this.goldCheckersSprite;
                    break;
                case Entity.EntitySkin.Skull:
                    playerSprite = this.goldSkullSprite;
                    break;
                case Entity.EntitySkin.Stripes:
                    playerSprite = this.goldStripesSprite;
                    break;
            }
        }
        else // Blue Team
        {
            if (player.IsQueen)
            {
                playerSprite = this.blueQueenSprite;
                return playerSprite;
            }

            switch (player.entitySkin)
            {
                case Entity.EntitySkin.Bandolier:
                    playerSprite = this.blueBandolierSprite;
                    break;
                case Entity.EntitySkin.Checkers:
                    playerSprite = this.blueCheckersSprite;
                    break;
                case Entity.EntitySkin.Skull:
                    playerSprite = this.blueSkullSprite;
                    break;
                case Entity.EntitySkin.Stripes:
                    playerSprite = this.blueStripesSprite;
                    break;
            }
        }

        return playerSprite;
    }
}
