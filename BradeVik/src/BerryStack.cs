/*
 * Berry stack animation that installs BerryStackAnimator's config map before base Awake runs.
 */
using UnityEngine;

using GameLogic.Animation;


public class BerryStack : AnimationBase
{
	void Awake()
	{
		config = BerryStackAnimator.configMap;
        base.Awake();
	}
}
