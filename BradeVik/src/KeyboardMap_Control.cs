/*
 * One keyboard binding row's key-cap image, action label and key label, filled by KeyboardMap.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class KeyboardMap_Control : MonoBehaviour
{
    [SerializeField] public Image button;
    [SerializeField] public DropShadowText actionText;
    [SerializeField] public TextMeshProUGUI inputText;
}
