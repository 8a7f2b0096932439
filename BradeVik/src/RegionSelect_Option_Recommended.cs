/*
 * Handles the Recommended row. It greys the label and hides the checkmark when off, and always
 * passes the new value to the region picker, which clears every specific region when Recommended
 * turns on.
 */
using GameLogic.Utility;
using BradeVik.KillerQueenX.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RegionSelect_Option_Recommended : MonoBehaviour
{
    [SerializeField]
    Color disabledColor;
    [SerializeField]
    TextMeshProUGUI region;
    [SerializeField]
    GameObject checkbox;
    [SerializeField]
    Toggle _toggle;
    [SerializeField]
    RegionSelect_MainMenu _regionSelect;
    public Toggle toggle { get { return _toggle; } }

    public void ToggleRecommended(bool val)
    {
        region.color = val ? Color.white : disabledColor;
        checkbox.SetActive(val);
        _regionSelect.RecommendedClicked(val);
    }
}
