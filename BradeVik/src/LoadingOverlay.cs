/*
 * Builds the loading screen from static fields that other code sets before the scene loads. When
 * showLoadingImageOverlay is false, Awake shows a plain tinted background. Otherwise it shows the
 * next-level hex sprite for currentGameInMatch, and if there is none, the colored background image
 * of the level id in loadingImageOverlay. fromTutorial picks blue tints over purple or gold and is
 * cleared at the end of every Awake. Update fires the Outro trigger once GameManager allows it.
 */
using UnityEngine;
using UnityEngine.UI;
using GameLogic;
using DG.Tweening;
using BradeVik.KillerQueenX;
using ColorUtility = BradeVik.KillerQueenX.ColorUtility;

public class LoadingOverlay : MonoBehaviour
{
	[SerializeField] private Image postMatchOverlay;
	[SerializeField] private Image nextLevelBG;
	[SerializeField] private Animator animator;
	[SerializeField] private GameObject localPlayText;
	private bool outroed = false;

	public static bool showLoadingImageOverlay = false;
	public static bool fromTutorial = false;
	public static int currentGameInMatch = 0;
	/// <summary>
	/// Sentinel for no chosen level. ClearLoadingImageOverlay writes it back, and
	/// ValidLoadingImageOverlay compares against it.
	/// </summary>
	private static int InvalidLoadingImageOverlay = -1;
	public static int loadingImageOverlay = InvalidLoadingImageOverlay;

	public static bool ValidLoadingImageOverlay()
	{
		return loadingImageOverlay != InvalidLoadingImageOverlay;
	}

	public static void ClearLoadingImageOverlay()
	{
		loadingImageOverlay = InvalidLoadingImageOverlay;
	}

	public static Sprite GetUncoloredLoadingImageOverlay(int levelId, out Level level)
	{
		level = Level.GetLevelById(levelId);
		return LevelUtility.LoadLevelSprite(level.levelImageName);
	}

	public static Sprite GetNextLevelHexSprite()
	{
		Sprite sprite = null;
		Sprite[] nextLevelSprites = GameManager.GMInstance.nextLevelSprites;
		// An out-of-range index yields null, for example index 5 with three sprites. Awake takes
		// null as no hex and falls back to the level image.
		if (currentGameInMatch >= 0 && currentGameInMatch < nextLevelSprites.Length)
		{
			sprite = nextLevelSprites[currentGameInMatch];
		}
		return sprite;
	}

	public static Sprite GetLoadingImageOverlay(out BackgroundColorData colorData)
	{
		Level level = Level.GetLevelById(loadingImageOverlay);
		if (level == null)
		{
			// If the stored id finds no level, id 2 is used instead so a background can still be
			// built.
			level = Level.GetLevelById(2);
		}
		return LevelUtility.GetColoredBackgroundImage(fromTutorial ? LevelUtility.Color.Blue : LevelUtility.Color.Gold, level, out colorData);
	}

	public void Awake()
	{
		outroed = false;
		if (GameManager.GMInstance.currentClient != null)
		{
			localPlayText.SetActive(GameManager.GMInstance.currentClient.gameLogic.gameState.matchType == MatchType.Local);
		}
		if (!showLoadingImageOverlay)
		{
			postMatchOverlay.gameObject.SetActive(false);
			nextLevelBG.gameObject.SetActive(true);
			(fromTutorial ? ColorUtility.pod.Blue : ColorUtility.pod.Purple).PushValues(nextLevelBG);
		}
		else
		{
			Sprite nextLevelHexSprite = GetNextLevelHexSprite();
			if (nextLevelHexSprite == null)
			{
				postMatchOverlay.gameObject.SetActive(false);
				nextLevelBG.gameObject.SetActive(true);
				BackgroundColorData colorData;
				Sprite loadingImageOverlay = GetLoadingImageOverlay(out colorData);
				if (loadingImageOverlay != null)
				{
					nextLevelBG.sprite = loadingImageOverlay;
					nextLevelBG.color = Color.white;
					colorData.PushValues(nextLevelBG);
				}
				else
				{
					nextLevelBG.sprite = null;
					nextLevelBG.color = Color.black;
				}
			}
			else
			{
				postMatchOverlay.gameObject.SetActive(true);
				nextLevelBG.gameObject.SetActive(false);
				postMatchOverlay.sprite = nextLevelHexSprite;
			}
		}
		// Cleared here so the next load uses non-tutorial colors unless the flag is set again.
		fromTutorial = false;
	}

	private void Update()
	{
		if (GameManager.GMInstance.loadingSceneCanOutro && !outroed)
		{
			// Set before the trigger so Outro fires only once per instance, even while the
			// GameManager flag stays true.
			outroed = true;
			animator.SetTrigger("Outro");
		}
	}
}
