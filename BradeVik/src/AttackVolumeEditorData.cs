/*
 * Editor-side view of one collider, hit or hurt volume, shown as a sprite whose transform and data
 * fields stay in step. Setup copies a hit or hurt box entry into the fields and the transform.
 * While editable, Update reads position and scale back into offset, radius and dim; while locked,
 * it drives the transform from those fields instead. Colors mark the volume kind, and the
 * GameObject name is rebuilt from kind and shape.
 */
using BradeVik.KillerQueenX.Extensions;
using GameLogic;
using UnityEngine;

public class AttackVolumeEditorData : MonoBehaviour
{
    public enum AttackVolumeType
    {
        Collider,
        HitBox,
        HurtBox
    }

    /// <summary>
    /// Backing field; set it through attackVolumeType so the object name is refreshed.
    /// </summary>
    public AttackVolumeType _attackVolumeType;
    public GameLogic.Entity.ColliderVolumeType colliderVolumeType;
    public GameLogic.AttackSystem.HitBoxType type;
    public bool glanceOnly;
    public Vector2 offset;
    public Vector2 dim;
    public float radius;
    public bool editable;

    private Sprite boxSprite;

    private Sprite circleSprite;
    private SpriteRenderer spriteRenderer;
    private AttackSystem.HitBoxEntry hitBoxEntry;

    static Color ColliderColor = new Color32(127, 127, 127, 174);
    /// <summary>
    /// Shares HitBoxColor's RGB but with alpha 74 instead of 174, so locked hit and hurt volumes
    /// look faded.
    /// </summary>
    static Color DisabledColor = new Color32(230, 255, 0, 74);
    static Color HitBoxColor = new Color32(230, 255, 0, 174);
    static Color HurtBoxColor = new Color32(255, 0, 0, 174);
    static Color GlanceBoxColor = new Color32(0, 0, 255, 174);


    public AttackVolumeType attackVolumeType
    {
        get { return _attackVolumeType; }
        set
        {
            _attackVolumeType = value;
            UpdateObjectName();
        }
    }


    private void Awake()
    {
        var assetSystem = GameManager.GMInstance.assetSystem;
        boxSprite = assetSystem.LoadAsset<Sprite>("DebugTexture");
        circleSprite = assetSystem.LoadAsset<Sprite>("UnitCircle");
        // Setup uses spriteRenderer, so it must run after Awake, and the object needs a
        // SpriteRenderer of its own.
        spriteRenderer = this.GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        if (this.editable)
        {
            // Editable mode: the transform is the source of truth and the data fields follow it.
            this.offset = transform.localPosition;
            switch (this.attackVolumeType)
            {
                case AttackVolumeType.Collider:
                    spriteRenderer.color = ColliderColor;
                    break;
                case AttackVolumeType.HitBox:
                    spriteRenderer.color = HitBoxColor;
                    break;
                case AttackVolumeType.HurtBox:
                    if (this.glanceOnly)
                        spriteRenderer.color = GlanceBoxColor;
                    else
                    {
                        spriteRenderer.color = HurtBoxColor;
                    }
                    break;
            }

            if (this.colliderVolumeType == GameLogic.Entity.ColliderVolumeType.Circle)
            {
                Vector3 localScale = this.transform.localScale;
                // Circles are forced uniform by copying x scale into y; x then becomes the radius
                // and dim is zeroed so only one size field is set.
                localScale.y = localScale.x;
                this.transform.localScale = localScale;
                spriteRenderer.sprite = circleSprite;
                this.radius = this.transform.localScale.x;
                this.dim = Vector2.zero;
            }

            if (this.colliderVolumeType == GameLogic.Entity.ColliderVolumeType.Box)
            {
                spriteRenderer.sprite = boxSprite;
                // Box dim is the x and y of scale, and radius is zeroed. A shape other than Circle
                // or Box leaves both fields and the sprite unchanged.
                this.dim = this.transform.localScale;
                this.radius = 0.0f;
            }
        }
        else
        {
            // Locked mode: the data fields drive the transform, undoing any drag made in the
            // scene.
            this.transform.localPosition = this.offset;

            switch (this.attackVolumeType)
            {
                case AttackVolumeType.Collider:
                    spriteRenderer.color = ColliderColor;
                    break;
                // Hit and hurt volumes both take DisabledColor here; only colliders keep their
                // normal color.
                default:
                    spriteRenderer.color = DisabledColor;
                    break;
            }

            if (this.colliderVolumeType == GameLogic.Entity.ColliderVolumeType.Circle)
            {
                this.transform.localScale = new Vector3(this.radius, this.radius, 1.0f);
                spriteRenderer.sprite = circleSprite;
            }

            if (this.colliderVolumeType == GameLogic.Entity.ColliderVolumeType.Box)
            {
                this.transform.localScale = new Vector3(this.dim.x, this.dim.y, 1.0f);
                spriteRenderer.sprite = boxSprite;
            }
        }
    }

    public void Setup(GameLogic.AttackSystem.HitBoxEntry hitBoxEntry, bool editable)
    {
        // Setting the property renames the object now, but the shape is set further down, so
        // UpdateObjectName runs again at the end.
        this.attackVolumeType = AttackVolumeType.HitBox;
        this.editable = editable;

        this.transform.localPosition = hitBoxEntry.offset.ToUnityV2();
        this.offset = hitBoxEntry.offset.ToUnityV2();
        this.type = hitBoxEntry.type;
        // A zero radius marks a box entry; any other radius makes a circle and dim is ignored.
        if (hitBoxEntry.radius == 0.0f)
        {
            this.colliderVolumeType = GameLogic.Entity.ColliderVolumeType.Box;
            this.dim = hitBoxEntry.dim.ToUnityV2();
            spriteRenderer.sprite = boxSprite;
            this.transform.localScale = new Vector3(hitBoxEntry.dim.x, hitBoxEntry.dim.y, 1.0f);
        }
        else
        {
            this.colliderVolumeType = GameLogic.Entity.ColliderVolumeType.Circle;
            this.radius = hitBoxEntry.radius;
            spriteRenderer.sprite = circleSprite;
            this.transform.localScale = new Vector3(hitBoxEntry.radius, hitBoxEntry.radius, 1.0f);
        }

        UpdateObjectName();
    }

    public void Setup(GameLogic.AttackSystem.HurtBoxEntry hurtBoxEntry, bool editable)
    {
        this.editable = editable;
        this.attackVolumeType = AttackVolumeType.HurtBox;
        // glanceOnly is set after the property setter has already renamed the object, which is
        // another reason for the final rename.
        this.glanceOnly = hurtBoxEntry.glanceOnly;
        this.transform.localPosition = hurtBoxEntry.offset.ToUnityV2();
        this.offset = hurtBoxEntry.offset.ToUnityV2();
        if (hurtBoxEntry.radius == 0.0f)
        {
            this.colliderVolumeType = GameLogic.Entity.ColliderVolumeType.Box;
            this.dim = hurtBoxEntry.dim.ToUnityV2();
            spriteRenderer.sprite = boxSprite;
            this.transform.localScale = new Vector3(hurtBoxEntry.dim.x, hurtBoxEntry.dim.y, 1.0f);
        }
        else
        {
            this.colliderVolumeType = GameLogic.Entity.ColliderVolumeType.Circle;
            this.radius = hurtBoxEntry.radius;
            spriteRenderer.sprite = circleSprite;
            this.transform.localScale = new Vector3(hurtBoxEntry.radius, hurtBoxEntry.radius, 1.0f);
        }

        UpdateObjectName();
    }

    public void UpdateObjectName()
    {
        // For example, a glance-only hurt volume with a circle shape becomes "GlanceBox Circle"; a
        // shape other than Circle or Box leaves a trailing space, as in "HitBox ".
        string name = "";

        switch (this.attackVolumeType)
        {
            case AttackVolumeType.HitBox:
                name = "HitBox";
                break;
            case AttackVolumeType.HurtBox:
                if (this.glanceOnly)
                    name = "GlanceBox";
                else
                    name = "HurtBox";
                break;
            case AttackVolumeType.Collider:
                name = "Collider";
                break;
        }

        name += " ";

        switch (this.colliderVolumeType)
        {
            case GameLogic.Entity.ColliderVolumeType.Circle:
                name += "Circle";
                break;
            case GameLogic.Entity.ColliderVolumeType.Box:
                name += "Box";
                break;
        }

        this.gameObject.name = name;
    }
}
