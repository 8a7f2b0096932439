/*
 * Drives a queen's on-screen look each frame from the entity snapshot held by EntityState. It
 * updates the body and wings animators through ServerAnimator, plays a team-coloured particle
 * effect while diving or dashing, shows the bot helmet through PlayerVisuals, and shakes the
 * camera on death. Awake gathers components from this object and its Wings child, builds the two
 * code-made gradients and runs Update once. Start then looks up the CameraController, so a shake
 * can only happen after Start has found one. Several fields keep the previous frame's values
 * (animator types, diving flag, death flag), so effects fire on changes rather than every frame.
 */
using UnityEngine;
using GameLogic.Animation;
using UnityEngine.U2D;

public class QueenVisuals : MonoBehaviour {
    private Animator animator;
    private Animator wingsAnimator;
	private SpriteRenderer spriteRenderer;
	private SpriteRenderer wingsSpriteRenderer;

  /// <summary>
  /// Particle system on this same object; it is started on entering a dive or dash and stopped when
  /// that ends.
  /// </summary>
  private ParticleSystem particalSystem;
  private CameraController cameraController;
  private EntityState entityState;
  /// <summary>
  /// Animator type from the previous Update, passed to ServerAnimator.Update before being
  /// overwritten with the current frame's type.
  /// </summary>
  private AnimatorType lastBodyAnimatorType;
  private AnimatorType lastWingsAnimatorType;
  /// <summary>
  /// True from the frame the particles start until they are stopped; this keeps the dive/dash
  /// branch from recolouring and restarting the particles on every frame of a dive.
  /// </summary>
  private bool isDiving;

  private Gradient blueGradient;
  private Gradient goldGradient;
  /// <summary>
  /// Public and assigned outside this class, unlike the blue and gold gradients, which Awake builds
  /// in code.
  /// </summary>
  public Gradient blackGradient;

  public RuntimeAnimatorController goldBotHelmetAnimatorController;
  public RuntimeAnimatorController blueBotHelmetAnimatorController;

  public PlayerVisuals playerVisuals;

  /// <summary>
  /// Three-state death flag: -1 before any entity has been seen, then 0 or 1 for entity.died on the
  /// last frame. The shake needs 0 first, so an entity already dead on the first observed frame (-1
  /// straight to dead) never shakes the camera.
  /// </summary>
  private int didDie = -1;

  public void Awake() {
    this.animator = this.GetComponent<Animator>();

    blueGradient = BlueGradient();
    goldGradient = GoldGradient();

    Transform wingsTransform = this.transform.Find("Wings");
    // The wings animator and wings renderer both come from the Wings child or its descendants, so
    // the object needs a child named Wings.
    this.wingsAnimator = wingsTransform.GetComponentInChildren<Animator>();

    this.particalSystem = this.GetComponent<ParticleSystem>();
    this.spriteRenderer = this.gameObject.GetComponent<SpriteRenderer>();
    this.wingsSpriteRenderer = wingsTransform.GetComponentInChildren<SpriteRenderer>();
    this.entityState = this.GetComponent<EntityState>();
    this.lastBodyAnimatorType = 0;
    this.lastWingsAnimatorType = 0;

    ServerAnimator.Awake(this.animator);
    ServerAnimator.Awake(this.wingsAnimator);
    // Runs one Update right away so the first frame reflects the current entity state; if
    // EntityState has no entity yet nothing happens, and cameraController is still null here
    // because Start has not run.
    this.Update();
  }

    public void Start()
    {
        // The camera controller is optional; when it is absent, cameraController stays null and
        // the death shake is skipped.
        if (GameObject.Find("CameraController") != null)
        {
            cameraController = GameObject.Find("CameraController").GetComponent<CameraController>();
        }
    }

  public void Update() {
        GameLogic.Entity entity = this.entityState.entityStateForVisuals;
        if (entity != null) {
          // Keeps the wings one sorting step behind the body, following the body's order every
          // frame.
          wingsSpriteRenderer.sortingOrder = spriteRenderer.sortingOrder - 1;

          // Slot 0 of animationData drives the body and slot 1 the wings.
          Data bodyAnimationData = entity.animationData[0];
          bool diveOrDash = bodyAnimationData.animationState == GameLogic.Game.animationStates.dive || bodyAnimationData.animationState == GameLogic.Game.animationStates.dash;
          // Particles start only on the first frame of a dive or dash; while it continues,
          // isDiving is true and neither branch runs.
          if (diveOrDash && !isDiving) {
              ParticleSystem.MainModule main = particalSystem.main;
              ParticleSystem.TrailModule trail = particalSystem.trails;
              ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particalSystem.colorOverLifetime;
              GameLogic.Team team = this.entityState.game.GetEntityTeam(entity);
              // The black-team check comes first, so a black team uses blackGradient whatever its
              // colour; a team that is neither black, Blue nor Red keeps the previous particle
              // colours.
              if (team.blackTeam) {
                main.startColor = blackGradient;
                colorOverLifetime.color = blackGradient;
                trail.colorOverLifetime = blackGradient;
              }
              else if (team.color == GameLogic.Team.Blue) {
                main.startColor = blueGradient;
                colorOverLifetime.color = blueGradient;
                trail.colorOverLifetime = blueGradient;
              } else if (team.color == GameLogic.Team.Red) {
                main.startColor = goldGradient;
                colorOverLifetime.color = goldGradient;
                trail.colorOverLifetime = goldGradient;
              }

              isDiving = true;
              particalSystem.Play();
          } else if (!diveOrDash) {
            if (particalSystem.isPlaying)
            {
                particalSystem.Stop();
                isDiving = false;
            }
          }

          ServerAnimator.Update(animator, bodyAnimationData, QueenAnimator.bodyConfigMap, lastBodyAnimatorType, spriteRenderer, entity.facingRight, true);
          lastBodyAnimatorType = bodyAnimationData.animatorType; 

          Data wingsAnimationData = entity.animationData[1];
          ServerAnimator.Update(wingsAnimator, wingsAnimationData, QueenAnimator.wingsConfigMap, lastWingsAnimatorType, wingsSpriteRenderer, entity.facingRight, true);
          lastWingsAnimatorType = wingsAnimationData.animatorType;

          // Wings show only when the body is shown and the wings have an animation state other
          // than none.
          wingsSpriteRenderer.enabled = spriteRenderer.enabled && wingsAnimationData.animationState != GameLogic.Game.animationStates.none;

          if (playerVisuals.NeedsBotHelmet()) {
            // The Red team gets the gold helmet controller and any other team the blue one.
            playerVisuals.botHelmetAnimator.runtimeAnimatorController = entity.teamColor == GameLogic.Team.Red ? this.goldBotHelmetAnimatorController : this.blueBotHelmetAnimatorController;
            playerVisuals.UpdateBotHelmet(bodyAnimationData, QueenAnimator.bodyConfigMap);
          } else {
            playerVisuals.botHelmetAnimator.gameObject.SetActive(false);
          }

          // The shake fires only on the frame where died turns from false to true, when screen
          // shake is enabled in the configuration and a camera controller was found.
          if (didDie == 0 && entity.died && GameLogic.Game.gameConfiguration.screenShake.enabled && cameraController != null)
          {
              cameraController.CameraShake();
          }
          didDie = entity.died ? 1 : 0;
        }
  }

  /// <summary>
  /// Builds a seven-key colour gradient that is fully opaque throughout; its key positions (0,
  /// 0.16, 0.29, 0.65, 0.72, 0.82, 1) match GoldGradient's, so the two differ only in colour.
  /// </summary>
  private Gradient BlueGradient()
  {
      Gradient gradient = new Gradient();

      var colorKey = new GradientColorKey[7];
      colorKey[0] = new GradientColorKey(new Color(1, 0.98f, 0, 1), 0f);
      colorKey[1] = new GradientColorKey(Color.white, 0.16f);
      colorKey[2] = new GradientColorKey(new Color(1, 0.99f, 0, 1), 0.29f);
      colorKey[3] = new GradientColorKey(new Color(1, 0.7215f, 0, 1), 0.65f);
      colorKey[4] = new GradientColorKey(new Color(1, 0.3058f, 0, 1), 0.72f);
      colorKey[5] = new GradientColorKey(new Color(1, 0, 0.1647f, 1), 0.82f);
      colorKey[6] = new GradientColorKey(new Color(0.8274f, 0, 0.4705f, 1), 1f);
      var alphaKey = new GradientAlphaKey[2];
      alphaKey[0] = new GradientAlphaKey(1, 0);
      alphaKey[1] = new GradientAlphaKey(1, 1);
      gradient.SetKeys(colorKey, alphaKey);

      return gradient;
  }

  /// <summary>
  /// Same key layout as BlueGradient with different colours; the white key at 0.16 appears in both.
  /// </summary>
  private Gradient GoldGradient()
  {
      Gradient gradient = new Gradient();

      var colorKey = new GradientColorKey[7];
      colorKey[0] = new GradientColorKey(new Color(0.9176f, 1, 0.2588f, 1), 0f);
      colorKey[1] = new GradientColorKey(Color.white, 0.16f);
      colorKey[2] = new GradientColorKey(new Color(0.9176f, 1, 0.2588f, 1), 0.29f);
      colorKey[3] = new GradientColorKey(new Color(0.4313f, 1, 0.749f, 1), 0.65f);
      colorKey[4] = new GradientColorKey(new Color(0.1098f, 0.8705f, 0.7176f, 1), 0.72f);
      colorKey[5] = new GradientColorKey(new Color(0.1058f, 0.8352f, 0.2901f, 1), 0.82f);
      colorKey[6] = new GradientColorKey(new Color(0.0666f, 0.5176f, 0.5254f, 1), 1f);
      var alphaKey = new GradientAlphaKey[2];
      alphaKey[0] = new GradientAlphaKey(1, 0);
      alphaKey[1] = new GradientAlphaKey(1, 1);
      gradient.SetKeys(colorKey, alphaKey);

      return gradient;
  }
}
