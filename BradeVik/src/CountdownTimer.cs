/*
 * Sets its MeshRenderer sorting order to 1 on Awake; Update does nothing.
 */
using UnityEngine;

public class CountdownTimer : MonoBehaviour
{
    MeshRenderer meshRenderer;

    void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.sortingOrder = 1;
    }

    void Update()
    {
    }
}
