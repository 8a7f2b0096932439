/*
 * A leaderboard row that shows one player's rank, league, most-played role and win/loss counts,
 * and opens that player's profile when clicked. SetData fills every view field and subscribes the
 * click handler. Select and deselect events are forwarded to the stored Profile, and they do
 * nothing until SetData has stored one.
 */
using DG.Tweening;
using BradeVik.KillerQueenX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LeaderboardData : MonoBehaviour, ISelectHandler, IDeselectHandler {
    // fields

    // view
    [SerializeField] DropShadowText rankNum;
    [SerializeField] DropShadowText rankVal;
    [SerializeField] DropShadowText playerName;
    [SerializeField] DropShadowText mostPlayed;
    [SerializeField] DropShadowText wins;
    [SerializeField] DropShadowText losses;
    [SerializeField] Image league;
    [SerializeField] Image mostPlayedImage;
    [SerializeField] Sprite warriorSprite;
    [SerializeField] Sprite workerSprite;
    [SerializeField] Sprite queenSprite;
    [SerializeField] Sprite[] rankSprites;
    [SerializeField] Button _button;
    public Button button => _button;

    // modeldata
    string userId;
    public string playerNameString => playerName.GetText();
    Profile profile;

    // methods

    public void SetData(Profile profile, 
                        string rankNumString, 
                        string rankValString, 
                        string playerNameString, 
                        string mostPlayedString, 
                        string winsString, 
                        string lossesString, 
                        int leagueVal,
                        string userId) {
        this.profile = profile;  
        this.userId = userId;                  
        rankNum.SetText(rankNumString);
        rankVal.SetText(rankValString);
        // The name is sanitized before display, so playerNameString returns the sanitized text
        // rather than the raw argument.
        playerName.SetText(GameManager.GMInstance.stringSanitizer.SanitizeString(playerNameString));
        mostPlayed.SetText(mostPlayedString);
        wins.SetText(winsString);
        losses.SetText(lossesString);
        // leagueVal is used directly as an array index and must lie within 0 to rankSprites.Length
        // - 1.
        league.sprite = rankSprites[leagueVal];
        // Any string other than the three cases keeps the worker icon; note that "Soldier", not
        // "Warrior", selects the warrior sprite.
        Sprite mostPlayedSprite = workerSprite;
        switch (mostPlayedString) {
            case "Soldier":
                mostPlayedSprite = warriorSprite;
                break;
            case "Worker":
                mostPlayedSprite = workerSprite;
                break;
            case "Queen":
                mostPlayedSprite = queenSprite;
                break;
        }
        mostPlayedImage.sprite = mostPlayedSprite;
        // Needs a ButtonUI on the same GameObject and calls its deselect handler with no event
        // data.
        GetComponent<ButtonUI>().OnDeselect(null);
        // Each SetData call adds another listener, so a row filled twice runs ShowProfile twice
        // per click.
        button.onClick.AddListener(ShowProfile);
    }

    /// <summary>
    /// Uses the profile and userId stored by SetData.
    /// </summary>
    void ShowProfile() {
        profile.animator.SetBool("ToProfile", true);
        UIManager.Instance.ShowProfile(userId);
    }

    public void OnSelect(BaseEventData data) {
        // Guards against select events that arrive before SetData has run.
        if (profile != null) {
            profile.ToggleLeaderboardsDataSelected(true, button);
        }
    }

    public void OnDeselect(BaseEventData data) {
        if (profile != null) {
            profile.ToggleLeaderboardsDataSelected(false, button);
        }
    }

}
