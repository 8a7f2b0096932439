using UnityEngine;

public class CanvasGroupFader : MonoBehaviour
{
    private CanvasGroup canvasGroup;
    // Start is called before the first frame update
    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Valid only after Start has cached this object's CanvasGroup. Before that, canvasGroup is
    /// null.
    /// </summary>
    public void UpdateAlpha(float alpha)
    {
        canvasGroup.alpha = alpha;
    }
}
