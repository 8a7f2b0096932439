using UnityEngine;

/// <summary>
/// The pieces of a shield that has just broken, drawn in the owner's team colours; removes itself
/// after a second.
/// </summary>
public class BrokenShield : MonoBehaviour
{
    public GameLogic.Team.Color teamColor;

    void Start()
    {
        var palette = new ColorPalette(GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("shield shaders", "Assets/Sprites/Shield/shield shaders.bmp"));
        // Blue shields use the blue row of the palette; every other team the red one.
        ShieldColors shieldColor = teamColor == GameLogic.Team.Blue ? ShieldColors.Blue : ShieldColors.Red;
        palette.SetColorPalette(GetComponent<SpriteRenderer>(), (int)shieldColor);
        Destroy(gameObject, 1f);
    }
}
