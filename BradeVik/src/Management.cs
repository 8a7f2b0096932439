/*
 * Keeps the first instance alive across scene loads and destroys the whole GameObject of any later
 * duplicate.
 */
using UnityEngine;

public class Management : MonoBehaviour
{
    static private Management _instance;
    static internal Management instance
    {
        get
        {
            return _instance;
        }
    }
    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(_instance);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
