/*
 * Keeps the vertical scrollbar's handle size at 0, starting it at the top, and resets and logs the
 * size on any frame it changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewUI : MonoBehaviour {

    public Scrollbar verticalScrollBar;
    void Awake()
    {
        verticalScrollBar.size = 0;    
        verticalScrollBar.value = 1;
    }

    private void Update()
    {
        if (verticalScrollBar.size != 0)
        {           
            Debug.Log("---- SB SIZE: " + verticalScrollBar.size);
            verticalScrollBar.size = 0;
        }
    }

}
