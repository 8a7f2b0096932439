/*
 * Shakes foliage when a dashing entity passes through it. While an object with an EntityState is
 * inside this trigger and its visual state reports a dash, a DOTween sequence drives blowForce out
 * to a signed push, then to a small opposite rebound, then back to zero. Each physics step writes
 * (blowForce * windMultiplier, elapsed time) to the _FoliageShake vector of every material on this
 * renderer.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class FoliageWaverPlayerMovement : MonoBehaviour {
    [Header("Wave Properties")]
    [MinMaxRange(0,1)]
    public Vector2 waveDissipation = new Vector2(0.54f, 0.57f);
    public float windMultiplier = 1f;
    public float dashForce = 1.2f;

    private float waveSkew;

    private Material[] materials;
    private float time;
    private int foliageShakeProp;
    public float blowForce;

    private DG.Tweening.Sequence blowSequence;

    void Start() {
        foliageShakeProp = Shader.PropertyToID("_FoliageShake");
        // Renderer.materials gives this renderer its own material instances, so the shake vector
        // written in FixedUpdate moves only this object's foliage.
        materials = GetComponent<Renderer>().materials;
        blowSequence = DG.Tweening.DOTween.Sequence();
    }

    private void OnTriggerStay2D(Collider2D other) {
        var es = other.GetComponent<EntityState>();
        if(es != null) {
            var e = es.entityStateForVisuals;
            if(e.isDashing) {
                // The push only takes the sign of the horizontal velocity: with dP.x = -3 and
                // dashForce 1.2, force is -1.2.
                var force = Mathf.Sign(e.dP.x) * dashForce;
                // The running sequence is killed without completing before a new one is built, so
                // only one tween writes blowForce. A dash that stays in the trigger restarts the
                // push every physics step.
                blowSequence.Kill(false);
                blowSequence = DG.Tweening.DOTween.Sequence();
                blowSequence.Insert(0, DG.Tweening.DOTween.To(() => blowForce, x => blowForce = x, force, .15f).SetEase(DG.Tweening.Ease.Linear));
                // This target is worked out from blowForce as it stands when the sequence is
                // built, not from force.
                blowSequence.Insert(0.3f, DG.Tweening.DOTween.To(() => blowForce, x => blowForce = x, -blowForce * 0.025f, 0.5f));
                blowSequence.Insert(0.8f, DG.Tweening.DOTween.To(() => blowForce, x => blowForce = x, 0, 0.5f));
                blowSequence.Play();
            }
        }
    }

    void FixedUpdate() {
        time += Time.fixedDeltaTime;
        waveSkew = blowForce * windMultiplier;
        // x carries the skew and y the accumulated fixed-step time.
        var vec = new Vector2(waveSkew, time);
        foreach(var mat in materials) {
            mat.SetVector(foliageShakeProp, vec);
        }
    }
}
