/*
 * Component whose Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.Networking;
using ugui = UnityEngine.UI;

public class DevConUGUIView : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
	}
}
