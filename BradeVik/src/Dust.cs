/*
 * Drives a dust puff sprite from its entity's animation data and recolors it with a palette read
 * from a texture. On the first Update that finds an entity it picks the animator controller once:
 * the Queen's Keep override controller when the level's gate shader index equals
 * QueensKeepShaderIndex, otherwise the controller for the entity's animator type. Each frame after
 * that it updates the animation state and sets the palette row given by that same shader index.
 */
using GameLogic;
using GameLogic.Animation;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Extensions;
using UnityEngine;

public class Dust : AnimationBase
{
    /// <summary>
    /// Gate shader index that selects the override dust controller and limits when the palette is
    /// applied.
    /// </summary>
    private int QueensKeepShaderIndex = 3;
    private ColorPalette colorPalette;
    
    private void Awake()
    {
        // config is assigned before base.Awake runs.
        config = DustAnimator.configMap;
        var texture = GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("dust puff shaders", "Assets/Sprites/Dust/dust puff shaders.bmp");
        colorPalette = new ColorPalette(texture);
        base.Awake();
    }
    
    private void Update()
    {
        var currEntity = entityState.entityStateForVisuals;
        if (currEntity != null)
        {
            var shaderIndex = LevelShaderIndex();
            
            // lastAnimatorType doubles as a first-frame marker, so the controller is only chosen
            // while it is still None.
            if (lastAnimatorType == AnimatorType.None)
            {
                lastAnimatorType = currEntity.animationData[0].animatorType;
                
                if (shaderIndex == QueensKeepShaderIndex)
                {
                    animator.runtimeAnimatorController = GameManager.GMInstance.assetSystem.LoadAsset<RuntimeAnimatorController>("QueenKeepDustOverrideController", "Assets/Animations/Dust/QueenKeepDustOverrideController.overrideController");
                }
                else
                {
                    animator.runtimeAnimatorController = ServerAnimator.AnimatorControllerForAnimatorType(lastAnimatorType);
                }
            }
            
            UpdateAnimationState(currEntity, false);
            
            // On the QueensKeepShaderIndex level the palette is applied only while the animation
            // state is small; on any other level it is applied every frame.
            if (currEntity.animationData[0].animationState == Game.animationStates.small || shaderIndex != QueensKeepShaderIndex)
            {
                colorPalette.SetColorPalette(spriteRenderer, shaderIndex);
            }
        }
    }

    /// <summary>
    /// Reads through MatchManager.Instance, so a current client with game logic must exist whenever
    /// Update runs.
    /// </summary>
    private int LevelShaderIndex()
    {
        return MatchManager.Instance.currentClient.gameLogic.gameState.level.gateShaderIndex;
    }
}
