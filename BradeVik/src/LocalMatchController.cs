/*
 * An empty MonoBehaviour with no fields or methods, so it adds no behaviour.
 */
using GameLogic;
using UnityEngine;

public class LocalMatchController : MonoBehaviour
{
	
}
