/*
 * Adds a hidden child sprite to an entity. While the debug setting alwaysShowCollisionBoxes is on,
 * it sizes and offsets that sprite each frame to the entity's collider from the visual state;
 * otherwise it hides it.
 */
using UnityEngine;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Extensions;

public class CollisionViz : MonoBehaviour
{
    private SpriteRenderer collisionBoxGameObject;

    private EntityState entityState;

    /// <summary>
    /// Builds a child sprite object with a WarpSplit component, parented and centred on this
    /// transform.
    /// </summary>
    SpriteRenderer CreateViz(string spriteName, int sortingOrder, Color color)
    {
        GameObject gameObject = new GameObject();
        SpriteRenderer renderer = gameObject.AddComponent<SpriteRenderer>();
        gameObject.AddComponent<WarpSplit>();
        Sprite s = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>(spriteName);
        renderer.sprite = s;
        renderer.sortingOrder = sortingOrder;
        renderer.color = color;
        gameObject.transform.parent = transform;
        gameObject.transform.localPosition = Vector3.zero;
        return renderer;
    }

    // Start is called before the first frame update
    void Start()
    {
        entityState = GetComponent<EntityState>();
        
        // Debug
        collisionBoxGameObject = CreateViz("DebugTexture", 101, Color.gray);
        // The sorting order 101 passed to CreateViz is replaced here with 9.
        collisionBoxGameObject.sortingOrder = 9;
        collisionBoxGameObject.enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        GameLogic.Entity e = entityState.entityStateForVisuals;
        
        if (GameLogic.Game.gameConfiguration.debugParams.alwaysShowCollisionBoxes)
        {
            // Size and offset are divided by this object's x scale because the child inherits that
            // scale; the x scale is used for both axes. Example: dim (2, 4) with x scale 2 gives
            // local scale (1, 2).
            collisionBoxGameObject.transform.localScale = (e.dim / transform.localScale.x).ToUnityV2();
            collisionBoxGameObject.transform.localPosition = (e.colliderOffset.ToUnityV2() / transform.localScale.x);
            collisionBoxGameObject.enabled = true;
            collisionBoxGameObject.gameObject.SetActive(true);
        }
        else
        {
            collisionBoxGameObject.enabled = false;
            collisionBoxGameObject.gameObject.SetActive(false);
        }
    }
}
