/*
 * An ISnapshot view whose Intro loads a hex victory sprite chosen by the winning team, puts it on
 * both overlay images and fires the animator's Intro trigger; Outro does nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DefaultSnapshot : MonoBehaviour, ISnapshot
{
    [SerializeField]
    Image hexOverlay;

    [SerializeField]
    Image hexOverlayGeometry;

    [SerializeField]
    Animator animator;

    void Awake()
    {
    }

    public void Intro(GameLogic.GameState.EndGameSnapshot snapshot, GameLogic.Team winningTeam)
    {
        Sprite assetsprite = null;
        // blackTeam is tested before color, so a black team gets the blue sprite whatever its
        // color; only a Red team gets the gold sprite, and every other color falls back to blue.
        if(winningTeam.blackTeam)
            assetsprite = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("Hex_BlueTeam_MatchVictoryBase", "Assets/Sprites/UI/MatchScore/Hex_BlueTeam_MatchVictoryBase.png");
        else if (winningTeam.color == GameLogic.Team.Color.Red)
            assetsprite = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("Hex_GoldTeam_MatchVictoryBase", "Assets/Sprites/UI/MatchScore/Hex_GoldTeam_MatchVictoryBase.png");
        else
            assetsprite = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("Hex_BlueTeam_MatchVictoryBase", "Assets/Sprites/UI/MatchScore/Hex_BlueTeam_MatchVictoryBase.png");

        // Both layers get the same sprite, so the base image and its geometry always match.
        hexOverlay.sprite = assetsprite;
        hexOverlayGeometry.sprite = assetsprite;

        animator.SetTrigger("Intro");
    }

    public void Outro()
    {
        //Do Nothing
    }
}
