/*
 * Highlight shows OVRSprite on this object's Image via overrideSprite, keeping the base sprite.
 */
using UnityEngine;
using UnityEngine.UI;
public class UIController : MonoBehaviour {
    public Sprite OVRSprite;


	// Use this for initialization
	void Start () {
		
	}
    public void Highlight()
    {
        GetComponent<Image>().overrideSprite = OVRSprite;
    }
}
