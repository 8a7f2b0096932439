/*
 * Shows one player's name, rank and league badge in a spectate panel, and fills in the avatar once
 * that player's profile shows up in the profile cache. SetInfo stores the player id and avatar
 * manager and fills the labels; Update then polls the cache each frame and requests the avatar a
 * single time. CheckHasImage keeps the hex animator's "HasProfile" flag in step with whether
 * playerImage holds a sprite. When there is no league image or no league string, the panel uses
 * botSprite and a slot colour instead of a league badge.
 */
using GameLogic;
using BradeVik.KillerQueenX.Utility;
using UnityEngine;
using UnityEngine.UI;

public class Spectate_PlayerData : MonoBehaviour {

  [SerializeField] private Sprite botSprite;
  [SerializeField] private DropShadowText playerName;
  [SerializeField] private DropShadowText playerRank;
  [SerializeField] private Image league;
  [SerializeField] private CanvasGroup _canvasGroup;
  [SerializeField] private Image playerImage;
  [SerializeField] private Image bg;
  [SerializeField] private GameObject statContainer;
  [SerializeField] private GameObject placementContainer;
  [SerializeField] private Animator hexAnimator;
  public CanvasGroup canvasGroup { get { return _canvasGroup; } }
  private string playerId;
  private bool imageLoaded;
  private AvatarManager avatarManager;
  /// <summary>
  /// Indexed by slotNum in the league-less branch of SetInfo, so slotNum must be 0 to 7 there or
  /// the lookup throws.
  /// </summary>
  private Color32[] botColors = new Color32[] {
    new Color32(0, 0, 0, 255),
    new Color32 (161, 66, 240, 255),
	  new Color32 (10, 115, 1, 255),
	  new Color32 (77, 106, 234, 255),
	  new Color32 (26, 51, 175, 255),
	  new Color32 (184, 77, 32, 255),
	  new Color32 (164, 42, 46, 255),
	  new Color32 (101, 27, 8, 255)
  };

  void Update() {
    // Nothing is polled until SetInfo gives a non-empty playerId, and nothing more is polled once
    // an avatar request has gone out.
    if (string.IsNullOrEmpty(playerId) | imageLoaded) { return;  }

    var profile = GameManager.GMInstance.profileCache.GetProfileFromCache(playerId);

    if (profile!=null) {
      // Set before calling GetAvatar so the request is issued once, not on every later frame.
      imageLoaded = true;
      avatarManager.GetAvatar(profile, 0,0, playerImage, true, CheckHasImage);
    }
  }

  public void SetInfo(AvatarManager avatarManager, string playerId, string name, string rank, string leagueString, int slotNum) {
    // Reflects whatever sprite playerImage already holds before this call changes anything.
    hexAnimator.SetBool("HasProfile", playerImage.sprite!=null);
    this.avatarManager = avatarManager;
    this.playerId = playerId;

    // The name is URL-unescaped before sanitizing, so "%20" becomes a space first and the
    // sanitizer sees the decoded text.
    playerName.SetText(GameManager.GMInstance.stringSanitizer.SanitizeString(System.Uri.UnescapeDataString(name)));
    playerRank.SetText(rank);

    CheckHasImage();

    if (league!=null && !string.IsNullOrEmpty(leagueString)) {
      // leagueString must hold an integer; a non-numeric value makes int.Parse throw. Placement means
      // the player is still in placement.
      var leagueType = (League.Type)(int.Parse(leagueString));
      if (leagueType == League.Type.Placement) {
        placementContainer.SetActive(true);
        statContainer.SetActive(false);
      } else {
        placementContainer.SetActive(false);
        statContainer.SetActive(true);
        league.gameObject.SetActive(true);
        league.sprite = LeagueSpriteUtility.GetSmallSpriteForLeague(leagueType);
        // Hides the badge again if the utility has no small sprite for this league.
        league.gameObject.SetActive(league.sprite!=null);
      }
    } else {
      // playerId is still stored, so Update can later replace botSprite if a profile for that id
      // appears in the cache.
      if (league!=null) { league.gameObject.SetActive(false); }
      playerImage.sprite = botSprite;
      bg.color = botColors[slotNum];
      hexAnimator.SetBool("HasProfile", true);
    }
  }
  /// <summary>
  /// Also passed to GetAvatar in Update as its callback; it tolerates a missing hexAnimator.
  /// </summary>
  public void CheckHasImage() {
    if (hexAnimator!=null) {
      hexAnimator.SetBool("HasProfile", playerImage.sprite!=null);
    }
  }
}
