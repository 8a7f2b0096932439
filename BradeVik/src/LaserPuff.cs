/*
 * Shows a short-lived team-coloured puff whose palette index steps up as percentIntoCooldown
 * rises. Both palettes are loaded once into static fields that every instance shares.
 */
using UnityEngine;

public class LaserPuff : MonoBehaviour
{
	public static ColorPalette goldColorPalette;
	public static ColorPalette blueColorPalette;

	public GameLogic.Team.Color teamColor;
	public float percentIntoCooldown;
	public int sortOrder;

	private SpriteRenderer spriteRenderer;
	private ColorPalette colorPalette;

	void Start()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();

		spriteRenderer.color = Color.white;
		spriteRenderer.sortingOrder = sortOrder;
		// Schedules the puff's own GameObject to be destroyed after a two-second delay.
		CoroutineUtility.Chain(this,
			CoroutineUtility.DelayForSeconds(2, () => { Destroy(gameObject); })
		);

		LoadColorPalettes();
	}

	private void LoadColorPalettes()
	{
		// Only the first puff loads the textures; later puffs reuse the static palettes.
		if (goldColorPalette == null && blueColorPalette == null)
		{
			blueColorPalette = new ColorPalette(
				GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>(
					"blue morningstar shader", "Assets/Sprites/Attacks/MorningStar/blue morningstar shader.bmp"));
			goldColorPalette =
				new ColorPalette(
					GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>(
						"gold morningstar shader", "Assets/Sprites/Attacks/MorningStar/gold morningstar shader.bmp"));
		}

		// Any team other than Blue gets the gold palette.
		if (teamColor == GameLogic.Team.Blue)
		{
			colorPalette = blueColorPalette;
		}
		else
		{
			colorPalette = goldColorPalette;
		}
	}

	// Update is called once per frame
	void Update()
	{
		// The thresholds are inclusive: 0.5 gives index 1, 0.6 gives index 2 and 0.8 gives index
		// 3.
		if (percentIntoCooldown <= 0.5f)
		{
			colorPalette.SetColorPalette(spriteRenderer, 1);
		}
		else if (percentIntoCooldown <= 0.75f)
		{
			colorPalette.SetColorPalette(spriteRenderer, 2);
		}
		else
		{
			colorPalette.SetColorPalette(spriteRenderer, 3);
		}
	}
}
