/*
 * Shows the selected level's name and image, refreshing only when game.gameState.selectedLevelId
 * changes; lastLevelId starts at -1 so the first Update applies it. An unknown id falls back to
 * the first configured level's image and keeps the old name.
 */
using UnityEngine;
using Rewired;
using TMPro;

public class SelectedLevel : MonoBehaviour
{
	public GameLogic.Game game;

	public SpriteRenderer spriteRenderer;
	int lastLevelId;
	TextMeshPro levelName;

	private void Awake()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
		levelName = GameObject.Find("LevelName").GetComponent<TextMeshPro>();
		lastLevelId = -1;
	}

	private void Update()
	{
		CheckForSelectedLevelChange();
	}

	void CheckForSelectedLevelChange()
	{
		if (lastLevelId == game.gameState.selectedLevelId)
			return;

		lastLevelId = game.gameState.selectedLevelId;

		var level = GameLogic.Level.GetLevelById(lastLevelId);

		if (level != null)
	    {
			levelName.text = level.name;
			spriteRenderer.sprite = Resources.Load<Sprite>(level.levelImageName);
	    }else
	    {
			spriteRenderer.sprite = Resources.Load<Sprite>(GameLogic.Game.gameConfiguration.levels[0].levelImageName);
		}

		transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		transform.position = new Vector3(0f, 0f, 0f);

		// stretch to fill the screen
		float width = spriteRenderer.sprite.bounds.size.x;
		float heigth = spriteRenderer.sprite.bounds.size.y;

		float worldScreenHeight = Camera.main.orthographicSize * 2.0f;
		// For example, orthographic size 5 gives a height of 10; on 1920x1080 the width is about
		// 17.78, so a 20x10 sprite scales to about 0.89 by 1.
		float worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;

		transform.localScale = new Vector3(worldScreenWidth / width, worldScreenHeight / heigth, 1);
	}
}
