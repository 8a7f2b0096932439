/*
 * Drives the end-of-match results screen. Init caches the Animator and hides the screen. Populate
 * then reads the game state into fields: winner, win condition, points, black-team score art,
 * tinted background, score pips, texts and snapshot kind. Show activates the screen, plays Intro
 * and builds the snapshot, so Init must come first and Populate before Show. CaptureImage grabs
 * the rendered frame for GameManager and plays Outro only in Trios. CheckToEnd is polled to report
 * the moment the fade begins.
 */
using UnityEngine;
using GameLogic;
using UnityEngine.UI;
using System;
using BradeVik.KillerQueenX;
using GameLogic.Utility;
using ColorUtility = BradeVik.KillerQueenX.ColorUtility;

public class MatchScoreUI : MonoBehaviour
{
	/// <summary>
	/// One prefab for each special end-game snapshot. LoadSnapshot picks among them, and
	/// FamilyReunion and FamilyPortrait share familyPortrait.
	/// </summary>
	[Serializable]
	public class SnapshotPrefabs
    {
		public GameObject defaultHex;
        public GameObject thatsAmore;
        public GameObject familyPortrait;
        public GameObject nonStopSnail;
        public GameObject hesOnFire;
        public GameObject headShot;
        public GameObject hatTrick;
    }

    #region Fields

    [SerializeField]
    private SnapshotPrefabs snapShotPrefabs = new SnapshotPrefabs();

    public GameObject mask;
    public Image screenshotForeground;

    [SerializeField]
    private DropShadowText victoryText;
    [SerializeField]
    private DropShadowText winnerText;
    [SerializeField]
    private Transform goldScore;
    [SerializeField]
    private Transform blueScore;
    [SerializeField]
    private GameObject hexContainer;

    private CanvasRenderer lastScoreCR;

    // Data
    private Team winningTeam;
    private GameState.WinCondition winCondition;
    private int goldTeamPoints;
    private int blueTeamPoints;
    /// <summary>
    /// Gold plus blue match points. It feeds the capture index in CaptureImageIEnumerator.
    /// </summary>
    private int totalPoints;

    // Utility
    private float timeLoaded;
    private float winnerTextSoundYTrigger;
    private bool playedWinnerTextSound;

    private GameState.EndGameSnapshot snapshot;
    private ISnapshot snapshotGO;

    // Components
    private Animator animator;
    [SerializeField]
    private Image background;
    [SerializeField]
    private DefaultSnapshot baseSnapshot;

    private bool playOutro;
    private AudioEvent victorySound;
    private bool fadingOut;

    #endregion

    #region Properties

    /// <summary>
    /// Team.Red is shown in gold; any other color is shown in blue.
    /// </summary>
    private Color mainColor
	{
		get
		{
			return winningTeam.color == Team.Red ? ColorUtility.gold : ColorUtility.blue;
		}
	}

	/// <summary>
	/// The black-team outline takes precedence over the team color.
	/// </summary>
	private Color outlineColor
	{
		get
		{
			if (winningTeam.blackTeam) return ColorUtility.blackTeamOutline;
			return winningTeam.color == Team.Red ? ColorUtility.goldOutline : ColorUtility.blueOutline;
		}
	}

	#endregion

	#region Public Methods

	public bool CheckToEnd()
	{
		bool didEnterFadeState = false;
		// Unscaled time keeps counting while Time.timeScale is 0. At 60 fps, the call around the
		// 240th frame reaches 4 seconds, sets fadingOut, plays the text-drop sound and returns
		// true. Every later call returns false.
		timeLoaded += Time.unscaledDeltaTime;
		if (!fadingOut && timeLoaded >= 4f)
		{
			fadingOut = true;
			didEnterFadeState = fadingOut;

			DropText();
		}
		return didEnterFadeState;
	}

	private void DropText()
    {
		SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.endGameTextDrop));
    }

	public void Init()
	{
		timeLoaded = 0f;
		animator = GetComponent<Animator>();
		gameObject.SetActive(false);
	}

	public void Populate(GameState gameState)
	{
		// The winner is looked up through the index of its end-game team in gameState.teams.
		winningTeam = gameState.teams[gameState.matchState.endGameState.team.Index()];
		winCondition = gameState.matchState.endGameState.winCondition;
		goldTeamPoints = gameState.redTeam.matchPoints;
		blueTeamPoints = gameState.blueTeam.matchPoints;
		totalPoints = goldTeamPoints + blueTeamPoints;

		// For a black blue team, the normal blue pips are hidden and blueScore is rebound to the
		// BlackScore child. The later SetActive(true) and SetScore then act on the black pips, and
		// the base sprite is swapped to black.
		if (gameState.blueTeam.blackTeam)
		{
			blueScore.gameObject.SetActive(false);
			blueScore = transform.Find("Top/BlueScore/BlackScore");
			transform.Find("Top/BlueScore/Background").GetComponent<Image>().sprite = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("Score_Black_Base_NextLevel", "Assets/Sprites/UI/NextLevel/Score/Score_Black_Base_NextLevel.png");
		}

		Level level = Level.GetLevelById(GameManager.GMInstance.levelId);
		BackgroundColorData colorData = null;
		Sprite coloredBackgroundImage = LevelUtility.GetColoredBackgroundImage(winningTeam, level, out colorData);
		// A Unity object tests false when null. In that case the background keeps its current
		// sprite and tint.
		if (coloredBackgroundImage)
		{
			background.sprite = coloredBackgroundImage;
			colorData.PushValues(background);
		}

		blueScore.gameObject.SetActive(true);
		victoryText.SetText(VictoryText());

		// Trios hides both score rows and is the only mode in which the capture plays Outro.
		playOutro = (gameState.gameMode == GameState.GameMode.Trios);

		if (gameState.gameMode == GameState.GameMode.Trios)
		{
			goldScore.parent.gameObject.SetActive(false);
			blueScore.parent.gameObject.SetActive(false);
		}
		else
		{
			// Each call enables the first N pip images of one row, so a row needs at least as many
			// children as that team's points.
			SetScore(Team.Red);
			SetScore(Team.Blue);
		}
		SetWinnerText();

		snapshot = gameState.matchState.endGameState.endGameSnapshot;
	}

	public void Show()
	{
		gameObject.SetActive(true);
		animator.SetTrigger("Intro");
		LoadSnapshot();
		baseSnapshot.Intro(snapshot, winningTeam);
	}

	private void LoadSnapshot()
    {
		GameObject prefabToLoad = null;
		// None (the plain hex) reuses baseSnapshot and returns without instantiating. Every other snapshot
		// value needs a case, or prefabToLoad stays null at Instantiate.
		switch (snapshot)
		{
			case GameState.EndGameSnapshot.None:
				var special_hex = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_hex);
				SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_hex));
				// Only this branch clears FadeOut on the base snapshot's animator; the others
				// leave it as it is.
				baseSnapshot.GetComponent<Animator>().SetBool("FadeOut", false);

				// We use the animator earlier for the base snapshot.
				// If this is here, then we can return early.
				return;
			case GameState.EndGameSnapshot.ThatsAmore:
				prefabToLoad = snapShotPrefabs.thatsAmore;
				var special_amore = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_amore);
				SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_amore));
				break;
			case GameState.EndGameSnapshot.FamilyReunion:
			// Falls through, so both kinds load the familyPortrait prefab and the reunion sound.
			case GameState.EndGameSnapshot.FamilyPortrait:
				prefabToLoad = snapShotPrefabs.familyPortrait;
				var special_reunion = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_reunion);
				SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_reunion));
				break;
			case GameState.EndGameSnapshot.HesOnFire:
				prefabToLoad = snapShotPrefabs.hesOnFire;
				var special_onFire = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_onFire);
				SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_onFire));
				break;
			case GameState.EndGameSnapshot.NonStopSnail:
				prefabToLoad = snapShotPrefabs.nonStopSnail;
				var nonStopSnail = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_nonStopSnail);
				SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_nonStopSnail));
				break;
			case GameState.EndGameSnapshot.HatTrick:
				prefabToLoad = snapShotPrefabs.hatTrick;
				var special_hatTrick = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_hatTrick);
				SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_hatTrick));
				break;
			case GameState.EndGameSnapshot.HeadShot:
				prefabToLoad = snapShotPrefabs.headShot;
				var headShot = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_headShot);
				SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.roundOverSpecial_headShot));
				break;
		}
		// The prefab root must carry an ISnapshot component. It is parented under hexContainer and
		// gets the same Intro call as the base snapshot.
		snapshotGO = Instantiate(prefabToLoad, hexContainer.transform).GetComponent<ISnapshot>();
		snapshotGO.Intro(snapshot, winningTeam);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void CaptureImage()
	{
		StartCoroutine(CaptureImageIEnumerator());
	}

    #endregion

    #region Event Methods

    public System.Collections.IEnumerator CaptureImageIEnumerator()
	{
		// ReadPixels reads the current render target, so the wait lets the frame finish drawing
		// first.
		yield return new WaitForEndOfFrame();

		Camera cam = Camera.main;
		// Using pixelRect and the viewport origin in screen space limits the capture to the
		// camera's own area. For a full-screen 1920x1080 camera, the origin is (0,0) and the
		// texture is 1920x1080.
		Vector2 resolution = cam.pixelRect.size;
		Vector3 bottomLeftCorner = cam.ViewportToScreenPoint(Vector3.zero);

		Texture2D screenShotTexture = new Texture2D((int)resolution.x, (int)resolution.y, TextureFormat.RGB24, false);
		screenShotTexture.ReadPixels(new Rect(bottomLeftCorner.x, bottomLeftCorner.y, resolution.x, resolution.y), 0, 0);
		screenShotTexture.Apply();

		Sprite screenshotSprite = Sprite.Create(screenShotTexture, new Rect(0, 0, screenShotTexture.width, screenShotTexture.height), new Vector2(0.5f, 0.5f));
		screenshotForeground.sprite = screenshotSprite;
		// Passes totalPoints - 1, so gold 2 and blue 1 give 3 points and pass 2.
		GameManager.GMInstance.AddPostMatchCaptureToNextLevel(screenshotSprite, totalPoints - 1);

		if (playOutro)
		{
			animator.SetTrigger("Outro");
		}
	}

	public void FlashEnd()
    {
		SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.endGameShowScore));
    }

	#endregion

	#region Private Helpers

	private void SetScore(Team.Color team)
	{
		Transform scoreParent = (team == Team.Red ? goldScore : blueScore);
		int teamScore = team == Team.Red ? goldTeamPoints : blueTeamPoints;
		for (int i = 0; i < teamScore; i++)
		{
			scoreParent.GetChild(i).GetComponent<Image>().enabled = true;
		}
	}
    /// <summary>
    /// A black winner gets white top text with the black-team vertex gradient on the Top child.
    /// Other winners get a flat mainColor top. The shadow always uses outlineColor.
    /// </summary>
    private void SetWinnerText()
    {
		winnerText.SetText(WinnerText());
		if (winningTeam.blackTeam)
        {
			var headText = winnerText.transform.Find("Top").GetComponent<TMPro.TextMeshProUGUI>();
			headText.color = Color.white;
			headText.colorGradient = ColorUtility.blackTeamGradient;
			headText.enableVertexGradient = true;
		}
        else
        {
			winnerText.SetTopColor(mainColor);
		}
		winnerText.SetShadowColor(outlineColor);
	}

	public void PlayWinnerTextSFX()
    {
		SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.endGameTextLand));
	}

    #endregion

    #region Data Methods

    /// <summary>
    /// Any win condition other than these three yields an empty string.
    /// </summary>
    private string VictoryText()
	{
		switch (winCondition)
		{
			case GameState.WinCondition.Economy:
				return "Economic Victory";
			case GameState.WinCondition.Military:
				return "Military Victory";
			case GameState.WinCondition.Snail:
				return "Snail Victory";
			default:
				return "";
		}
	}

	private string WinnerText()
	{
		// Black is checked before color, matching outlineColor.
		if (winningTeam.blackTeam) return "Black wins";
		return winningTeam.color == Team.Red ? "Gold wins" : "Blue wins";
	}

	#endregion
}
