using TMPro;
using UnityEngine;

/// <summary>
/// A text drawn twice: the top text over a shadow copy. Setting the text sets both; the two keep
/// their own colours.
/// </summary>
public class DropShadowText : MonoBehaviour
{
    public TextMeshProUGUI top;
    public TextMeshProUGUI shadow;

    public void SetText(string text)
    {
        top.SetText(text);
        shadow.SetText(text);
    }

    public string GetText()
    {
        return top.text;
    }

    public void SetTopColor(Color color)
    {
        top.color = color;
    }

    public void SetShadowColor(Color color)
    {
        shadow.color = color;
    }
}
