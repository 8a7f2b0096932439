/*
 * Drives a collapsible friends-list section header. ToggleBox syncs the toggle, recolors and
 * animates the arrow, records itself as last selected on the shared FriendsList and closes its
 * submenu, then shows or hides the content panel. On opening, each child carrying a FriendListCell
 * re-checks itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FriendsList_ToggleButton : MonoBehaviour
{
    [SerializeField] private string title;

    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private Image arrow;
    [SerializeField] private RectTransform content;

    [SerializeField] private Toggle _toggle;

    [SerializeField] private FriendsList friendsList;

    Sequence clickSequence;

    public Toggle toggle { get{ return _toggle; } }

    [SerializeField] bool openConditionally; //used to show tabs only to the users that have friends/friend invitations/social network friends

    public void ToggleBox(bool val)
    {
        _toggle.isOn = val;
        Vector3 rotation;
        Color c;

        // Expanded, the arrow has zero rotation and is white; collapsed, it turns -90 degrees on Z
        // and takes a tinted color.
        if (val)
        {
            rotation = Vector3.zero;
            c = Color.white;
        }
        else
        {                
            rotation = new Vector3(0, 0, -90);
            c = new Color(0.953f, 0.789f, 0.945f, 1);
        }

        arrow.color = c;
        
        if(clickSequence == null)
        {
            clickSequence = DOTween.Sequence();
        }

        // Killing without completing stops an in-flight animation where it is, so rapid re-clicks
        // start the new rotation from the current angle.
        clickSequence.Kill(false);

        clickSequence = DOTween.Sequence();
        // Rotation runs 0.5 s while the scale shrinks to half over 0 to 0.25 s and returns to 1
        // over 0.25 to 0.5 s.
        clickSequence.Insert(0, arrow.rectTransform.DORotate(rotation, 0.5f));
        clickSequence.Insert(0, arrow.rectTransform.DOScale(new Vector3(0.5f, 0.5f, 1f), 0.25f));
        clickSequence.Insert(0.25f, arrow.rectTransform.DOScale(1, 0.25f));
        clickSequence.Play();

        friendsList.SetLastSelected(toggle);
        friendsList.CloseSubmenu();

        if (val)
        {
            //only open if its conditional and the contents are greater than zero
            if(openConditionally)
            {
                // An empty conditional section stays hidden even when its toggle is on.
                if (content.childCount > 0)
                {
                    content.gameObject.SetActive(val);                    
                }
            }
            else
            {
                content.gameObject.SetActive(val);                
            }
            //check cells
            for (int i = 0; i < content.childCount; i++)
            {
                FriendListCell cell = content.GetChild(i).GetComponent<FriendListCell>();
                if (cell != null)
                {
                    cell.CheckCell();
                }
            }
        }
        else
        {
            content.gameObject.SetActive(val);
        }
    }

    public void SetTextValue(string val)
    {
        text.text = title + val;
    }
}
