/*
 * Makes the object trail a point fixed relative to its parent with a damped spring. Awake records
 * the starting local offset, OnEnable puts the simulation at rest on the target, and Update
 * advances it one step each frame.
 */
using UnityEngine;

public class HeldBerry : MonoBehaviour {

    public float stiffness;
    public float damping;

    private Vector2 position;
    private Vector2 velocity;
    private Vector2 acceleration;
    private Vector2 previousDelta;
    
    private Vector3 berryDeltaFromParent;

    public Vector2 GetTarget()
    {
        return this.transform.parent.position + berryDeltaFromParent;
    }

	void Awake() 
    {
        berryDeltaFromParent = this.transform.localPosition;
	}

    void OnEnable()
    {
        Initialize();
    }

    void Initialize() 
    {
        position = GetTarget();
        velocity = Vector2.zero;
        acceleration = Vector2.zero;
        previousDelta = Vector2.zero;
    }

    public void UpdatePosition() 
    {
        var target = GetTarget();
        var delta = target - position;

        // Beyond 10 units, for example after a teleport, it keeps last frame's offset from the new
        // target instead of springing across the gap.
        if (delta.magnitude > 10.0f)
        {
            position = target + previousDelta;
            delta = target - position;
        }

        acceleration += stiffness * delta - damping * velocity;
        velocity += acceleration * Time.deltaTime;

        if (velocity.sqrMagnitude < 1e-08f)
        {
            velocity = Vector2.zero;
        }

        position += velocity * Time.deltaTime;
        acceleration = Vector2.zero;

        previousDelta = position - target;
    }

    void Update() 
    {
        UpdatePosition();
        transform.position = position;
    }
}
