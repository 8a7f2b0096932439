/*
 * Shows at most one of two overlays, pod or title, and None hides both. The coloured overload also
 * tints the pod overlay from the pod palette. Blue and Gold map directly, and every other colour
 * falls back to Purple.
 */
using BradeVik.KillerQueenX;
using UnityEngine;

using UnityEngine.UI;
using ColorUtility = BradeVik.KillerQueenX.ColorUtility;

public class UI_Overlay : MonoBehaviour
{
    public enum OverlayTypes
    {
		None,
        Pod,
        Title
    }

    [SerializeField]
    Animator _animator;

    public Animator animator
    {
        get { return _animator; }
    }
    [SerializeField]
    Image _podOverlay;
    [SerializeField]
    Image _titleOverlay;

    public void ShowOverlay(OverlayTypes type)
    {
        _podOverlay.gameObject.SetActive(type == OverlayTypes.Pod);
        _titleOverlay.gameObject.SetActive(type == OverlayTypes.Title);
    }
    public void ShowOverlay(OverlayTypes type, LevelUtility.Color color)
    {
        _podOverlay.gameObject.SetActive(type == OverlayTypes.Pod);
        _titleOverlay.gameObject.SetActive(type == OverlayTypes.Title);

        BackgroundColorData colorData = null;

        switch (color)
        {
            case LevelUtility.Color.Blue:
                colorData = ColorUtility.pod.Blue;
                break;

            default:
                colorData = ColorUtility.pod.Purple;
                break;

            case LevelUtility.Color.Gold:
                colorData = ColorUtility.pod.Gold;
                break;

        }

        // The pod overlay is tinted even when type isn't Pod, so it can be tinted while hidden.
        colorData.PushValues(_podOverlay);

    }
}
