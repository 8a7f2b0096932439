/*
 * Fills a panel with three win-condition slots. SetVictoryConditions sets the title, then turns on
 * slots according to how many conditions there are. Each visible slot gets a sprite and a label
 * chosen from its condition. One condition uses the middle slot, two use middle and right, and
 * three fill left to right in list order.
 */
using System;
using System.Collections.Generic;
using GameLogic;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial_VictoryConditions : MonoBehaviour
{
    [SerializeField]
    private Image leftImage, middleImage, rightImage;
    [SerializeField]
    private DropShadowText title, leftText, middleText, rightText;
    [SerializeField]
    private GameObject leftVictory, middleVictory, rightVictory;
    [SerializeField]
    private Sprite militarySprite, economicSprite, snailSprite;

    /// <summary>
    /// For example, [Military, Snail] hides the left slot, puts Military in the middle and Snail on
    /// the right. The title is set before the count is checked, and the list must not be null.
    /// </summary>
    public void SetVictoryConditions(List<GameState.WinCondition> winConditions, string titleContent)
    {
        title.SetText(titleContent);
        switch (winConditions.Count)
        {
            case 1:
                leftVictory.SetActive(false);
                middleVictory.SetActive(true);
                rightVictory.SetActive(false);

                SetSprite(middleImage, winConditions[0]);
                SetText(middleText, winConditions[0]);
                break;
            case 2:
                leftVictory.SetActive(false);
                middleVictory.SetActive(true);
                rightVictory.SetActive(true);

                SetSprite(middleImage, winConditions[0]);
                SetText(middleText, winConditions[0]);

                SetSprite(rightImage, winConditions[1]);
                SetText(rightText, winConditions[1]);
                break;
            case 3:
                leftVictory.SetActive(true);
                middleVictory.SetActive(true);
                rightVictory.SetActive(true);

                SetSprite(leftImage, winConditions[0]);
                SetText(leftText, winConditions[0]);

                SetSprite(middleImage, winConditions[1]);
                SetText(middleText, winConditions[1]);

                SetSprite(rightImage, winConditions[2]);
                SetText(rightText, winConditions[2]);
                break;
            // A count of zero or more than three ends here: the title has already changed, but the
            // slots keep their earlier visibility, sprites and texts.
            default:
                Debug.LogWarning("Win Condition Value is " + winConditions.Count);
                break;
        }


    }

    /// <summary>
    /// A condition outside the three handled values leaves the image's previous sprite in place.
    /// </summary>
    void SetSprite(Image image, GameState.WinCondition winCondition)
    {
        switch (winCondition)
        {
            case GameState.WinCondition.Military:
                image.sprite = militarySprite;
                break;
            case GameState.WinCondition.Economy:
                image.sprite = economicSprite;
                break;

            case GameState.WinCondition.Snail:
                image.sprite = snailSprite;
                break;
        }
    }

    /// <summary>
    /// Labels are fixed English strings; as with SetSprite, an unhandled condition keeps the old
    /// text.
    /// </summary>
    void SetText(DropShadowText text, GameState.WinCondition winCondition)
    {
        switch (winCondition)
        {
            case GameState.WinCondition.Military:
                text.SetText("Military");
                break;
            case GameState.WinCondition.Economy:
                text.SetText("Economic");
                break;

            case GameState.WinCondition.Snail:
                text.SetText("Snail");
                break;
        }
    }
}
