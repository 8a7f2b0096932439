/*
 * Drives a cancel prompt that shows keyboard or controller art for the last active input. When
 * showHoldDialogue is set, a held press becomes hold-to-cancel: Init adds pointer down and up
 * listeners that set cancelHeld, and Update counts down three unscaled seconds while it is held
 * and raises OnCancelButtonHeld once per hold. ToggleHeld and PlayAnim drive the animators of
 * whichever input object is active.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.EventSystems;

public class CancelContainer : MonoBehaviour
{
    public delegate void CancelButtonHeld();

    /// <summary>
    /// Starts with an empty handler, so raising the event with no subscribers does not throw.
    /// </summary>
    public event CancelButtonHeld OnCancelButtonHeld = () => { };

    public GameObject keyboard;
    public GameObject controller;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private Animator _keyboardAnimator;
    [SerializeField]
    private Button button;
    [SerializeField]
    private ControllerUI controllerUI;
    [SerializeField]
    private DropShadowText keyboardHoldText;
    [SerializeField]
    private DropShadowText keyboardToCancelText;
    [SerializeField]
    private DropShadowText controllerHoldText;
    [SerializeField]
    private DropShadowText controllerToCancelText;
    [SerializeField]
    private bool showHoldDialogue = false;
    [SerializeField]
    private string toCancelText = "to cancel";
    private float holdTimer = 3f;
    private bool cancelHeld = false;
    /// <summary>
    /// Stops the event from firing on every frame after the timer passes zero; it is cleared only
    /// on release, so each press-and-hold raises the event once.
    /// </summary>
    private bool delegateSent = false;

    public void Init()
    {
        // Outside hold mode only the controller text stays visible, reading "Quit", and no pointer
        // listeners are added.
        if (!showHoldDialogue)
        {
            keyboardHoldText.gameObject.SetActive(false);
            keyboardToCancelText.gameObject.SetActive(false);
            controllerHoldText.gameObject.SetActive(false);
            controllerToCancelText.gameObject.SetActive(true);
            controllerToCancelText.SetText("Quit");
            return;
        }
        keyboardHoldText.gameObject.SetActive(true);
        keyboardToCancelText.gameObject.SetActive(true);
        controllerHoldText.gameObject.SetActive(true);
        controllerToCancelText.gameObject.SetActive(true);
        controllerToCancelText.SetText(toCancelText);
        // Each call adds another EventTrigger, so a second Init registers the down and up
        // listeners again.
        EventTrigger trigger = button.gameObject.AddComponent<EventTrigger>();

        // Create a new TriggerEvent
        EventTrigger.Entry pointerDownEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerDown
        };
        // Add a listener to the event
        pointerDownEntry.callback.AddListener((e) => PointerDown());

        // Create a new TriggerEvent
        EventTrigger.Entry pointerUpEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerUp
        };
        // Add a listener to the event
        pointerUpEntry.callback.AddListener((e) => PointerUp());

        // Add the event to the EventTrigger Component
        trigger.triggers.Add(pointerDownEntry);
        trigger.triggers.Add(pointerUpEntry);
    }

    public void ToggleInputType(ControllerType type)
    {
        switch (type)
        {
            case ControllerType.Keyboard:
            case ControllerType.Mouse:
                keyboard.SetActive(true);
                controller.SetActive(false);
                if (!showHoldDialogue)
                {
                    // Only outside hold mode; in hold mode Update overwrites this speed on every
                    // frame (0.7 while held, 1 when released).
                    _keyboardAnimator.speed = 10f;
                }
                break;
            default:
                keyboard.SetActive(false);
                controller.SetActive(true);
                break;
        }
    }

    private void Update()
    {
        if (showHoldDialogue)
        {
            if (cancelHeld)
            {
                _keyboardAnimator.speed = 0.7f;
                // Unscaled time keeps the countdown running while Time.timeScale is 0. At 60
                // frames per second about 0.0167 s comes off each frame, so the event fires after
                // roughly 180 frames of holding.
                holdTimer -= Time.unscaledDeltaTime;
                if (holdTimer <= 0 && !delegateSent)
                {
                    delegateSent = true;
                    OnCancelButtonHeld();
                }
            }
            else
            {
                holdTimer = 3f;
                delegateSent = false;
                _keyboardAnimator.speed = 1f;
            }
        }
    }

    public void EnableButton()
    {
        button.enabled = true;
    }

    public void DisableButton()
    {
        button.enabled = false;
    }

    public void ToggleHeld(bool held)
    {
        // The controller object is checked first; if neither object is active, nothing is
        // animated.
        if (controller.activeSelf)
        {
            _animator.SetBool("IsSwitch", controllerUI.isSwitch);
            _animator.SetBool("Held", held);
        }
        else if (keyboard.activeSelf)
        {
            _keyboardAnimator.SetBool("Held", held);
        }
    }

    private void PointerDown()
    {
        cancelHeld = true;
    }

    private void PointerUp()
    {
        cancelHeld = false;
    }

    public void PlayAnim(string anim)
    {
        // Updates which input object is shown from Rewired's last active controller type, then
        // sets the trigger on _animator.
        ToggleInputType(ReInput.controllers.GetLastActiveControllerType());
        _animator.SetTrigger(anim);
    }
}
