/*
 * When map is "TallyFields", Start bobs the object forever: getFloatParams picks a random
 * amplitude and speed from ranges set by tallySet, and AnimateTally turns them into an endless
 * DOTween yoyo on local Y.
 */
using UnityEngine;
using DG.Tweening;
using Rewired;



public class BGElements : MonoBehaviour
{

    Shader huts;

    public string map;
    public int tallySet;



    public void Start()
    {
        if (this.map == "TallyFields")
        {
            this.AnimateTally();

        }

    }
    TallyFloat getFloatParams()
    {
        TallyFloat floats;

        // Any tallySet other than 0, 1 or 2 uses the same ranges as 2.
        switch (tallySet)
        {
            case 0:
                floats.amplitude = Random.Range(0.2f, 0.3f);
                floats.speed = Random.Range(0.2f, 0.4f);
                return floats;

            case 1:
                floats.amplitude = Random.Range(0.2f, 0.3f);
                floats.speed = Random.Range(0.1f, 0.2f);
                return floats;

            case 2:
                floats.amplitude = Random.Range(0.05f, 0.1f);
                floats.speed = Random.Range(0.1f, 0.2f);
                return floats;


            default:
                floats.amplitude = Random.Range(0.05f, 0.1f);
                floats.speed = Random.Range(0.1f, 0.2f);
                return floats;

        }



    }

    public void AnimateTally()
    {

        TallyFloat floats = getFloatParams();

        this.transform.localPosition -= new Vector3(0, floats.amplitude * 10);

        // Speed-based, so the second argument is units per second: amplitude 0.25 and speed 0.3
        // give a 50-unit relative rise at 3 units/s, then back.
        var tween = transform.DOLocalMoveY(floats.amplitude * 100 * 2, floats.speed * 10, false).SetSpeedBased().SetRelative(true).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        // Runs on scaled time, so it halts while Time.timeScale is 0.
        tween.SetUpdate(false);
        tween.Play();
    }
}
