using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls the ScrollRect on this object so that an item of its content sits in the middle of the
/// view.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectEnsureVisible : MonoBehaviour
{
    [SerializeField]
    private float scrollTime = 0.3f;

    /// <summary>
    /// The running scroll; a new one replaces it, so it can be killed to stop the content where it
    /// stands.
    /// </summary>
    public Tween tweenHexes;

    /// <summary>
    /// snap jumps there at once; otherwise the content slides there over scrollTime.
    /// </summary>
    public void CenterOnItem(RectTransform item, bool snap = false)
    {
        RectTransform view = (RectTransform)transform;
        RectTransform content = GetComponent<ScrollRect>().content;

        // The item's place in the view is the content's place plus the item's place in the
        // content; the content moves by whatever keeps that place off the view's centre.
        Vector2 itemInView = (Vector2)content.localPosition + (Vector2)content.InverseTransformPoint(item.position);
        Vector2 end = content.anchoredPosition + (view.rect.center - itemInView);

        if (tweenHexes != null)
        {
            tweenHexes.Kill(false);
        }
        tweenHexes = DOTween.To(() => content.anchoredPosition, x => content.anchoredPosition = x, end, snap ? 0f : scrollTime);
    }
}
