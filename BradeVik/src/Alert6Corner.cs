/*
 * Mirrors the alert's authored local x offset every frame so it sits on the side the entity faces.
 */
using UnityEngine;

public class Alert6Corner : Alert
{
	float alertOffsetX;

	protected override void Awake()
	{
		base.Awake();

		// Captures the authored x before any mirroring; e.g. 0.5 stays 0.5 facing right and
		// becomes -0.5 facing left.
		alertOffsetX = transform.localPosition.x;
	}

	private void Update()
	{
		var entity = entityState.entityStateForVisuals;

		if (entity != null)
		{
			var pos = this.transform.localPosition;
			if (entity.facingRight) 
			{
				pos.x = alertOffsetX;
			} 
			else 
			{
				pos.x = -alertOffsetX;
			}
			this.transform.localPosition = pos;
		}
	}
}
