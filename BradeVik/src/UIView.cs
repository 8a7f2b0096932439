/*
 * Forms the base for screens that UIManager shows and dismisses, handling their intro and outro,
 * initial controller focus and controller panel visibility. When an Animator is present, PlayIntro
 * and PlayOutro fire a trigger and then wait frame by frame until SetIntroComplete or
 * SetOutroComplete raises the matching flag. Without one, they slide the RectTransform by its own
 * width with a 0.3 second DOTween. Init must run first, since it resets those flags and sets
 * uiManager, which the controller panel helpers need.
 */
using System.Collections;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

// please use in conjunction with UIManger
public class UIView : MonoBehaviour
{
    public bool hidesControllerPanel;
    public bool hidesPartyControls;

    [HideInInspector]
    public UIManager uiManager;

    private bool introComplete;
    private bool outroComplete;
    /// <summary>
    /// Makes the tag search run only once; later UpdateUI calls just select again what was found.
    /// </summary>
    private bool triedFindFirstSelectable;

    [SerializeField] protected Animator _animator;
    private Selectable firstSelectable;

    public virtual void Init()
    {
        uiManager = UIManager.Instance;
        _animator = GetComponent<Animator>();
        outroComplete = false;
        introComplete = false;
        triedFindFirstSelectable = false;
    }

    protected virtual void Start()
    {
        UpdateUI();
    }

    public virtual bool CanBeClosedByCancel()
    {
        return true;
    }

    public virtual void HandleInput() { }

    public virtual void UpdateUI()
    {
        // Focus is handled only while at least one controller is connected; the first such call
        // searches, and later ones select again.
        if(!triedFindFirstSelectable && GameManager.GMInstance.inputManager.ControllersConnected() > 0) 
        {
            FindFirstSelectable();
        }
        else if (firstSelectable != null && GameManager.GMInstance.inputManager.ControllersConnected() > 0)
        {
            SelectFirstSelectable();
        }
    }

    public virtual void WillDismiss()
    {
    }

    public void FindFirstSelectable()
    {
        GameObjectUtil.ChildHandler findFirstSelectable;
        findFirstSelectable = (go) =>
        {                
            // Every child with the tag overwrites firstSelectable, so if several are tagged, the
            // last one visited wins.
            if (go.tag == "FirstSelectable")
            {
                Selectable s = go.GetComponent<Selectable>();
                firstSelectable = s;
            }
        };
        GameObjectUtil.IterateChildren(gameObject, findFirstSelectable, true);
        if (firstSelectable != null){ SelectFirstSelectable(); }
        // Set even when nothing was found, so a view without a tagged child is not searched again
        // each time.
        triedFindFirstSelectable = true;
    }


    public void SelectFirstSelectable()
    {
        // Requires firstSelectable to be non-null; both callers check this first.
        firstSelectable.Select();
        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(firstSelectable.gameObject);
    }

    public void DisableControllerPanel()
    {
        if (uiManager != null)
        {
            uiManager.ShowControllerPanel(false);
            uiManager.controllerPanel.ShowPartyControls(false);
        }
    }

    public void UpdateControllerPanel()
    {
        if (uiManager != null)
        {
            uiManager.ShowControllerPanel(!hidesControllerPanel);
            uiManager.controllerPanel.ShowPartyControls(!hidesPartyControls);
        }
    }

    public void tweenMenuLeft(Action onComplete = null)
    {
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        // The y value is kept, so for example x 0 with width 400 tweens to x -400.
        Vector2 finalPosition = new Vector2(rt.anchoredPosition.x - rt.rect.width, rt.anchoredPosition.y);
        DOTween.To(() => rt.anchoredPosition, x => rt.anchoredPosition = x, finalPosition, 0.3f).OnComplete(
            () =>
            {
                if (onComplete != null) { onComplete(); };
            }
        ).Play();
    }

    public void tweenMenuRight(Action onComplete = null)
    {
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        Vector2 finalPosition = new Vector2(rt.anchoredPosition.x + rt.rect.width, rt.anchoredPosition.y);
        DOTween.To(() => rt.anchoredPosition, x => rt.anchoredPosition = x, finalPosition, 0.3f).OnComplete(
            () =>
            {
                if (onComplete != null) { onComplete(); };
            }
        ).Play();
    }

    public IEnumerator PlayOutro(Action onComplete = null)
    {
        if (_animator != null)
        {
            // Setting introComplete also ends any PlayIntro loop still waiting, so an outro cuts
            // off an unfinished intro.
            introComplete = true;
            outroComplete = false;

            _animator.SetTrigger("Outro");

            // Polls once per frame until SetOutroComplete is called, and only then runs the
            // callback.
            while (!outroComplete)
            {
                yield return null;
            }

            TweenCompletion(onComplete);
        }
        else
        {
            // Without an animator the view is slid one width to the left of the anchor over
            // 0.3 seconds.
            RectTransform rt = this.GetComponent<RectTransform>();
            // The target x here is an absolute -width rather than an offset from the current x;
            // the callback runs when the tween ends, while the coroutine itself finishes a frame
            // later.
            Vector2 finalPosition = new Vector2(- rt.rect.width, rt.anchoredPosition.y);
            DOTween.To(() => rt.anchoredPosition, x => rt.anchoredPosition = x, finalPosition, 0.3f).OnComplete(
                () => TweenCompletion(onComplete)
            ).Play();
        }
        yield return null;
    }

    public void AnimateOutro()
    {
        // Fires the trigger without resetting or waiting on outroComplete.
        _animator.SetTrigger("Outro");
    }

    public IEnumerator PlayIntro(Action onComplete = null)
    {
        if (_animator != null)
        {
            // Mirrors PlayOutro: outroComplete is raised so a pending outro wait ends, and the
            // intro waits for SetIntroComplete.
            outroComplete = true;
            introComplete = false;

            _animator.SetTrigger("Intro");

            while (!introComplete)
            {
                yield return null;
            }

            TweenCompletion(onComplete);
        }
        else
        {
            RectTransform rt = this.GetComponent<RectTransform>();
            // Worked example: with width 400 the view is placed at x -400, then tweenMenuRight
            // slides it back to x 0.
            Vector2 finalPosition = new Vector2(- rt.rect.width, rt.anchoredPosition.y);
            rt.anchoredPosition = finalPosition;
            tweenMenuRight(onComplete);
        }
        yield return null;
    }

    public void MoveMenuLeft()
    {
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        Vector2 finalPosition = new Vector2(rt.anchoredPosition.x - rt.rect.width, rt.anchoredPosition.y);
        rt.anchoredPosition = finalPosition;
    }

    public void MoveMenuRight()
    {
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        Vector2 finalPosition = new Vector2(rt.anchoredPosition.x + rt.rect.width, rt.anchoredPosition.y);
        rt.anchoredPosition = finalPosition;
    }

    public void MoveGuiPanel(Vector2 position)
    {
        gameObject.GetComponent<RectTransform>().anchoredPosition = position;
    }

    public void Pop()
    {
        // Gives subclasses a chance to act before UIManager removes the view.
        WillDismiss();
        uiManager.Pop();
    }

    private void TweenCompletion(Action onComplete)
    {
        if (onComplete != null)
        {
            onComplete();
        }
    }

    public void SetOutroComplete()
    {
        outroComplete = true;
    }

    public void SetIntroComplete()
    {
        introComplete = true;
    }
}
