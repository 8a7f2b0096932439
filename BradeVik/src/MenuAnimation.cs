/*
 * Holds four berry and three hex objects. Start calls the move routine for four berries and two
 * hexes. reset puts a named object back at a random x on y 585 and calls its move routine again.
 * OnDestroy kills the DOTween tweens tied to this GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Video;

using GameLogic;

public class MenuAnimation : MonoBehaviour
{
    public GameObject berry_1;
    public GameObject berry_2;
    public GameObject berry_3;
    public GameObject berry_4;
    public GameObject hex_1;
    public GameObject hex_2;
    public GameObject hex_3;

    void Start()
    {
        moveBerry1();
        moveBerry2();
        moveBerry3();
        moveBerry4();
        moveHex1();
        moveHex2();
    }

    void OnDestroy()
    {
        // False kills the tweens without completing them, so none keep running on a destroyed
        // object.
        DOTween.Kill(gameObject, false);
    }

    /// <summary>
    /// Only berry1 to berry4 and hex1 are recognised; any other name, including hex2, just logs.
    /// berry1, berry2 and hex1 take x in -900 to 0, while berry3 and berry4 take x in -100 to 0.
    /// </summary>
    public void reset(string name)
    {
        switch (name)
        {
            case "berry1":
                berry_1.transform.localPosition = new Vector3(Random.Range(-900f, 0f), 585, 0);
                moveBerry1();
                break;
            case "berry2":
                berry_2.transform.localPosition = new Vector3(Random.Range(-900f, 0f), 585, 0);
                moveBerry2();
                break;
            case "berry3":
                berry_3.transform.localPosition = new Vector3(Random.Range(-100f, 0f), 585, 0);
                moveBerry3();
                break;
            case "berry4":
                berry_4.transform.localPosition = new Vector3(Random.Range(-100f, 0f), 585, 0);
                moveBerry4();
                break;
            case "hex1":
                hex_1.transform.localPosition = new Vector3(Random.Range(-900f, 0f), 585, 0);
                moveHex1();
                break;
            default:
                Debug.Log("3");
                break;
        }
    }

    void moveBerry1()
    {

    }

    void moveBerry2()
    {


    }

    void moveBerry3()
    {


    }

    void moveBerry4()
    {

    }

    void moveHex1()
    {

    }

    void moveHex2()
    {

    }
}
