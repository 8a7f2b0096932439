/*
 * Plays a laser muzzle flash animation and tints it by the entity's team each frame: the black
 * team cycles palette colors, Red uses palette row 1, and every other team uses row 0.
 */
using GameLogic;
using GameLogic.Animation;
using BradeVik.KillerQueenX;
using UnityEngine;

public class LaserMuzzleFlash : AnimationBase
{
    private ColorPalette colorPalette;
    
    private void Awake()
    {
        config = LaserMuzzleFlashAnimator.configMap;
        base.Awake();
        var texture = GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("muzzle-flash-palette");
        colorPalette = new ColorPalette(texture);
    }
    
    /// <summary>
    /// Hides the base Update with new and calls it first, so the animation is advanced before the
    /// palette is set.
    /// </summary>
    private new void Update()
    {
        base.Update();

        var entity = entityState.entityStateForVisuals;

        if (entity != null)
        {
            // red/gold
            var team = entityState.game.GetEntityTeam(entity);

            if (team.blackTeam)
            {
                // The black team is checked before color, so a black-team entity cycles colors
                // whatever its color is.
                colorPalette.CycleColors(spriteRenderer, 2, 12, 3f);
            }
            else if (team.color == Team.Red)
            {
                colorPalette.SetColorPalette(spriteRenderer, 1);
            }
            else
            {
                colorPalette.SetColorPalette(spriteRenderer, 0);
            }
        }
    }
}
