/*
 * Runs one hex on a tutorial selection screen. One of three Set methods stores the owning
 * selection, the level and the number, and marks the hex as a level hex or an animation hex. It
 * then applies a locked, unlocked or completed look through SetState. StartLevel and non-mouse
 * OnSelect report the hex back to that selection, and the selection decides what to do with it.
 * Hit testing accepts a point only where it lands on an opaque pixel of the serialized sprite.
 */
using System;
using GameLogic;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Tutorial_Hex : MonoBehaviour, ISelectHandler, ICanvasRaycastFilter
{
    public enum TutorialStates
    {
        Locked,
        Unlocked,
        Completed
    }

    public enum HexTypes
    {
        Level,
        Anim
    }

    TutorialStates _tutorialState;
    HexTypes _hexType;

    public HexTypes hexType
    {
        get { return _hexType; }
    }
    [SerializeField] Animator _animator;

    public Animator animator
    {
        get { return _animator; }
    }

    public Sprite tutorialSprite 
    {
        get { return tutorialImage.sprite; }
    }
    public Button selectable
    {
        get { return button; } 
    }

	[SerializeField]
    TextMeshProUGUI timer;
    [SerializeField]
    Image overlay;
    [SerializeField]
    Image tutorialImage;
    [SerializeField]
    Image timerBG;
    [SerializeField]
    Image lockImage;
    [SerializeField]
    Button button;
    [SerializeField]
    Sprite _sprite;
    [SerializeField]
    private CanvasGroup timerCanvas;
    [SerializeField]
    private CanvasGroup timerBGCanvas;

    TutorialLevel _tutorialLevel;

    public TutorialLevel tutorialLevel
    {
        get { return _tutorialLevel;}
    }
    TutorialSelection _tutorialSelection;

    int _tutorialNum;
    public int tutorialNum
    {
        get { return _tutorialNum; }
    }
    /// <summary>
    /// Maps the flag to Unlocked or Locked; in both states the timer and its background stay
    /// inactive.
    /// </summary>
    public void SetHexStandard(TutorialSelection tutorialSelection, TutorialLevel tutorialLevel, bool unlocked, int num)
    {
        _hexType = HexTypes.Level;
        _tutorialSelection = tutorialSelection;
        _tutorialLevel = tutorialLevel;
        SetState(unlocked ? TutorialStates.Unlocked : TutorialStates.Locked);
        _tutorialNum = num;
    }

	/// <summary>
	/// The completed look shows the timer objects, and the time string is written into the timer
	/// exactly as it was passed.
	/// </summary>
	public void SetHexCompleted(TutorialSelection tutorialSelection, TutorialLevel tutorialLevel, string completedTime, int num)
    {
        _hexType = HexTypes.Level;
        _tutorialSelection = tutorialSelection;
        _tutorialLevel = tutorialLevel;
        SetState(TutorialStates.Completed);
        timer.text = completedTime;
        _tutorialNum = num;
    }

    /// <summary>
    /// Zeroes both timer canvas alphas after SetState; SetHexCompleted never restores them, so a
    /// hex that was first set up as an animation hex keeps an invisible timer.
    /// </summary>
    public void SetHexAnim(TutorialSelection tutorialSelection, TutorialLevel tutorialLevel, bool unlocked, int num)
    {
        _tutorialSelection = tutorialSelection;
        _tutorialLevel = tutorialLevel;
        _hexType = HexTypes.Anim;
        _tutorialNum = num;
        SetState(unlocked ? TutorialStates.Unlocked : TutorialStates.Locked);
		timerBGCanvas.alpha = 0;
        timerCanvas.alpha = 0;

    }

	public void SetSprite(Sprite sprite)
    {
        tutorialImage.sprite = sprite;
    }

    /// <summary>
    /// The overlay is always active and keeps its RGB: alpha is 0.7 when locked and 0.3 otherwise.
    /// The button is disabled only when locked, and a missing button is skipped.
    /// </summary>
    void SetState(TutorialStates state)
    {
        switch (state)
        {
            case TutorialStates.Locked:
                timerBG.gameObject.SetActive(false);
                timer.gameObject.SetActive(false);
                lockImage.gameObject.SetActive(true);
                overlay.gameObject.SetActive(true);
                overlay.color = new Color(overlay.color.r, overlay.color.g, overlay.color.b, .7f);
                if (button != null)
                    button.enabled = false;
                break;

            case TutorialStates.Unlocked:
                timerBG.gameObject.SetActive(false);
                timer.gameObject.SetActive(false);
                lockImage.gameObject.SetActive(false);
                overlay.gameObject.SetActive(true);
                overlay.color = new Color(overlay.color.r, overlay.color.g, overlay.color.b, .3f);
                if (button != null)
                    button.enabled = true;
                break;

            case TutorialStates.Completed:
                timerBG.gameObject.SetActive(true);
                timer.gameObject.SetActive(true);
                lockImage.gameObject.SetActive(false);
                overlay.gameObject.SetActive(true);
                overlay.color = new Color(overlay.color.r, overlay.color.g, overlay.color.b, .3f);
                if (button != null)
                    button.enabled = true;
                break;
        }

        _tutorialState = state;
    }

    public void StartLevel()
    {

        // A hex whose level isn't the selection's current tutorial is only made current;
        // activating it again, once it is current, hands it to OnLevelSelect.
        if (_tutorialSelection.currentTutorial != _tutorialLevel)
        {
            _tutorialSelection.SetCurrentTutorial(this,true);
        }
        else
        {
            _tutorialSelection.OnLevelSelect(this);
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // When the mouse was the last active controller, selection is ignored; other controllers
        // make this hex current. A hex with no selection set yet is skipped.
        var ty = ReInput.controllers.GetLastActiveControllerType();
        if (ty != ControllerType.Mouse && _tutorialSelection != null)
            _tutorialSelection.SetCurrentTutorial(this,true);
    }

    /// <summary>
    /// Maps a screen point to a texel of the sprite's texture and accepts the hit only if that
    /// texel's alpha is above zero.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        RectTransform rt = (RectTransform)transform;
        Vector2 localPos;

        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, sp, eventCamera, out localPos);
        // Shifts the point by the pivot so that (0,0) is the rect's bottom-left corner; for
        // example, pivot (0.5,0.5) on a 200x100 rect turns local (0,0) into (100,50).
        Vector3 pos = new Vector2(localPos.x + rt.pivot.x * rt.rect.width, localPos.y + rt.pivot.y * rt.rect.height);
        Rect spriteRect = _sprite.textureRect;
        Rect transformRect = rt.rect;
        int texX = 0;
        int texY = 0;
        // Scales into the sprite's texture rectangle; for example, spriteRect x=64 and width=128
        // with pos.x=100 in a 200-wide rect gives 64+128*100/200 = 128.
        texX = Mathf.FloorToInt(spriteRect.x + (spriteRect.width * pos.x / transformRect.width));
        texY = Mathf.FloorToInt(spriteRect.y + (spriteRect.height * pos.y / transformRect.height));
        try
        {
            return _sprite.texture.GetPixel(texX, texY).a > 0;
        }
        catch (UnityException)
        {
            // Reached when GetPixel throws because the texture can't be read. The component
            // destroys itself so the check isn't repeated, and this point counts as a miss.
            Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
            Destroy(this);
            return false;
        }
    }
}
