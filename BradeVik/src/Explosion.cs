/*
 * Moves the object to the entity that its EntityState exposes for visuals, every frame, and leaves
 * it in place while there is none.
 */
using UnityEngine;
using BradeVik.KillerQueenX.Extensions;

public class Explosion : MonoBehaviour
{
    private EntityState entityState;
    private void Awake()
    {
        entityState = GetComponent<EntityState>();
    }

    void Update()
    {
        GameLogic.Entity ent = entityState.entityStateForVisuals;
        if (ent != null)
		{
            transform.position = ent.pos.ToUnityV2();
		}
	}
}
