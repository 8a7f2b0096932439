/*
 * Unity component holding a single Entity.WarpDirection value set in the inspector.
 */
using UnityEngine;

public class WarpParameters : MonoBehaviour
{
    public GameLogic.Entity.WarpDirection warpDirection;
}
