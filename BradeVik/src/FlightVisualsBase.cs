/*
 * Caches the body and wing Animators and SpriteRenderers of a flying sprite and keeps the hashes
 * of their current animation states, plus the last horizontal velocity, for other code to read and
 * set. Awake needs a child transform named "Wings" with an Animator and a SpriteRenderer in its
 * hierarchy, since t is used without a check.
 */
using UnityEngine;

public class FlightVisualsBase : MonoBehaviour
{
    protected int _bodyAnimationState = 0;  // hash of current BODY animation state
    public int _wingAnimationState = 0; // hash of current WING animation state
    protected float _previousHorizontalVelocity;
    protected Animator _bodyAnimator;
    protected Animator _wingsAnimator;
    protected SpriteRenderer _spriteRenderer;
    protected SpriteRenderer _wingsSpriteRenderer;

    public int bodyAnimationState { get { return _bodyAnimationState; } set { _bodyAnimationState = value; } }
    public int wingAnimationState { get { return _wingAnimationState; } set { _wingAnimationState = value; } }
    public float previousHorizontalVelocity{ get { return _previousHorizontalVelocity; } set { _previousHorizontalVelocity = value; } }
    public Animator bodyAnimator { get { return _bodyAnimator;} }
    public Animator wingsAnimator { get { return _wingsAnimator; } }
    public SpriteRenderer spriteRenderer { get { return _spriteRenderer; } }
    public SpriteRenderer wingsSpriteRenderer { get { return _wingsSpriteRenderer; } }

    public void Awake()
    {
        _bodyAnimator = GetComponent<Animator>();
        var t = transform.Find("Wings");
        _wingsAnimator= t.GetComponentInChildren<Animator>();
        _wingsSpriteRenderer = t.GetComponentInChildren<SpriteRenderer>();

        _spriteRenderer = GetComponent<SpriteRenderer>();

        // Seeds both stored hashes with the layer 0 state each Animator is in when Awake runs.
        _bodyAnimationState = _bodyAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
        _wingAnimationState = _wingsAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
    }
}
