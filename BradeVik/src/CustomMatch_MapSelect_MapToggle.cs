/*
 * Wraps one map entry in the custom match map picker: a Toggle for the on/off state, a label, an
 * image and an Animator whose "isOn" parameter shows the state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CustomMatch_MapSelect_MapToggle : MonoBehaviour
{

    [SerializeField] private Animator animator;
    [SerializeField] private TextMeshProUGUI mapName;
    [SerializeField] private Image mapImage;
    [SerializeField] private Toggle toggle;
    private int _mapID;

    public bool isOn { get { return toggle.isOn; } }
    public Selectable selectable { get { return toggle; } }
    public int mapID { get { return _mapID; } }

    public void SetMap(string name, Sprite sprite, int id, bool active)
    {
        // Setting Toggle.isOn fires its onValueChanged listeners.
        toggle.isOn = active;
        _mapID = id;
        mapName.text = name;
        mapImage.sprite = sprite;
    }

    public void SetToggle(bool val)
    {
        toggle.isOn = val;
    }

    /// <summary>
    /// The "isOn" parameter is only written while the animator is active and enabled;
    /// SetMapToggleAnims resyncs all toggles later.
    /// </summary>
    public void SetAnim(bool val)
    {
        if (animator.isActiveAndEnabled)
        {
            animator.SetBool("isOn", val);
        }
    }


}
