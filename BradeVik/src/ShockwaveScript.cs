using UnityEngine;

public class ShockwaveScript : MonoBehaviour
{
    bool play = true;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Grows by one unit per frame up to a scale of 12, then collapses to 0.01 and stays there.
        if (transform.localScale.x < 12 && play)
        {
            transform.localScale += new Vector3(1, 1, 1);
        } else
        {
            transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            play = false;
        }
    }
}
