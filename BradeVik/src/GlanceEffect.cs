using UnityEngine;

public class GlanceEffect : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{
		// The effect object destroys itself three seconds after Start.
		CoroutineUtility.Chain(this, CoroutineUtility.DelayForSeconds(3, ()=>{Destroy(gameObject);})); 
	}

	// Update is called once per frame
	void Update()
	{
		
	}
}
