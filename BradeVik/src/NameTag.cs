using BradeVik.KillerQueenX.Utility;
using GameLogic;
using UnityEngine;

/// <summary>
/// The name shown over a player, with a league icon beside it (a bot icon for bots).
/// </summary>
public class NameTag : MonoBehaviour
{
    [SerializeField]
    private DropShadowText nameText;
    [SerializeField]
    private Sprite botIcon;

    public SpriteRenderer leagueIconSpriteRenderer;

    public void SetText(string text)
    {
        nameText.SetText(text);
    }

    public void SetTopColor(Color color)
    {
        nameText.SetTopColor(color);
    }

    public void SetBotIcon()
    {
        leagueIconSpriteRenderer.sprite = botIcon;
    }

    public void SetIconForLeague(League.Type league)
    {
        leagueIconSpriteRenderer.sprite = LeagueSpriteUtility.GetSmallSpriteForLeague(league);
    }
}
