/*
 * Holds layout settings, a list of row strings and a spacing value.
 */
using System.Collections.Generic;
using UnityEngine.Serialization;
using UnityEngine;

public class BerryDepositLayout : MonoBehaviour
{
    public List<string> rows;

    public float spacing;
    
    void Start()
    {
    }
    
    void Update()
    {
    }
}
