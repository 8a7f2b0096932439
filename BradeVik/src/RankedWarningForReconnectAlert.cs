/*
 * Fills and shows a warning alert saying a team has fully disconnected and has 60 seconds to
 * return.
 */
using UnityEngine;

public class RankedWarningForReconnectAlert : MonoBehaviour
{
    [SerializeField]
    AlertUI alertUI;

    public void Show(GameLogic.Team.Color disconnectedTeam)
    {
        gameObject.SetActive(true);
        alertUI.Init();
        alertUI.type = AlertUI.Type.Warning;

        // Any team color other than Blue is named Gold.
        string disconnectedTeamName = disconnectedTeam == GameLogic.Team.Blue ? "Blue" : "Gold";
        string titleText = disconnectedTeamName + " team has completely disconnected";
        // The deadline in the top text is colored to match the title. The shadow layer gets the
        // same sentence without rich-text tags, so its single color stays uniform.
        string warningHeaderColor = ColorUtility.ToHtmlStringRGB(alertUI.titleText.top.color);
        string boldedBodyText = "They have <color=#" + warningHeaderColor + ">60 seconds</color> to return\nbefore forfeiting the match.";
        string boldedShadowText = "They have 60 seconds to return\nbefore forfeiting the match.";

        alertUI.titleText.SetText(titleText);
        alertUI.bodyText.top.text = boldedBodyText;
        alertUI.bodyText.shadow.text = boldedShadowText;
    }
}
