/*
 * Animates a queen's spawn egg. Awake sets the animation config, runs the base setup and loads a
 * colour palette from a texture. Each Update tints the sprite by the entity's team and moves it to
 * the Foreground sorting layer once the burst animation state is reached.
 */
using GameLogic;
using GameLogic.Animation;
using GameLogic.ServerCommands;
using UnityEngine;

public class QueenSpawn : AnimationBase
{
  private int burstSortingLayerId;
  private ColorPalette colorPalette;

  private void Awake()
  {
    // The config is assigned before base.Awake runs, so that call already sees it.
    config = QueenSpawnAnimator.configMap;
    base.Awake();

    burstSortingLayerId = SortingLayer.NameToID("Foreground");

    Texture2D colorTable = GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("egg spawn colors bit");
    colorPalette = new ColorPalette(colorTable);
  }

  private void Update()
  {
    base.Update();

    Entity entity = entityState.entityStateForVisuals;
    if (entity != null)
    {
      Team team = entityState.game.GetEntityTeam(entity);
      // Black-team eggs cycle through palette colours every frame; red-team eggs use palette 1 and
      // all others palette 0.
      if (team.blackTeam)
      {
        colorPalette.CycleColors(spriteRenderer, 2, 12, 3);
      }
      else if (team.color == Team.Red)
      {
        colorPalette.SetColorPalette(spriteRenderer, 1);
      }
      else
      {
        colorPalette.SetColorPalette(spriteRenderer, 0);
      }

      // The sorting layer is changed only here and is never set back in this class, so the egg
      // stays in Foreground after bursting.
      if (entity.animationData[0].animationState == Game.animationStates.burst)
      {
        spriteRenderer.sortingLayerID = burstSortingLayerId;
      }
    }
  }
}
