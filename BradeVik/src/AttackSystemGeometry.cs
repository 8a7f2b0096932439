/*
 * Awake loads the gameplay bundle synchronously as the main bundle, and each frame pins this
 * object at (0, 0, 1) with unit scale.
 */
using UnityEngine;

public class AttackSystemGeometry : MonoBehaviour
{
    void Awake()
    {
        GameManager.GMInstance.assetSystem.DEBUGLoadMainBundle(AssetSystem.bundleGameplayName);
    }
    
    // Update is called once per frame
    private void Update()
    {
        transform.position = new Vector3(0f, 0f, 1f);
        transform.localScale = new Vector3(1f, 1f, 1f);
    }
}
