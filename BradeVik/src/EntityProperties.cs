/*
 * Unity component holding a byte tag and a friction flag, with no behaviour.
 */
using UnityEngine;

public class EntityProperties : MonoBehaviour
{
    public byte tag;
    public bool hasFriction;
}
