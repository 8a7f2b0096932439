/*
 * Extends AnimationBase to draw a runner. Each frame it updates the body animation and picks the
 * sorting layer and order from what the runner is doing. It also drives the berry-offering child
 * animator and, when PlayerVisuals needs one, a bot helmet whose controller depends on team and on
 * whether a berry is held. The victory-pose methods set a flag that freezes the sorting rules, so
 * a pose's own order, such as the snail pose's 1000, is not overwritten by Update.
 */
using UnityEngine;
using GameLogic.Animation;


public class RunnerVisuals : AnimationBase {
    public RuntimeAnimatorController goldBotHelmetAnimatorController;
    public RuntimeAnimatorController blueBotHelmetAnimatorController;
    public RuntimeAnimatorController goldBotHelmetBerryAnimatorController;
    public RuntimeAnimatorController blueBotHelmetBerryAnimatorController;

    private PlayerVisuals playerVisuals;

    private int defaultSortingLayer;

    private int gateCloseSortOrder;
    private int gateCloseSortLayerID;

    private int snailSortLayerID;


    /// <summary>
    /// Order used on the Snail layer while riding, paired with snailSortLayerID.
    /// </summary>
    private int snailSortOrder = 4;
    
    private GameLogic.Entity entity
    {
        get
        {
            return this.entityState.entityStateForVisuals;
        }
    }

    private Animator berryOfferingAnimator;
    private SpriteRenderer berryOfferingSpriteRenderer;

    private bool inVictoryAnimation;

    public void Awake() {
        this.config = RunnerAnimator.configMap;
        
        base.Awake();

        this.playerVisuals = this.GetComponent<PlayerVisuals>();

        this.gateCloseSortLayerID = SortingLayer.NameToID("MidBackground");
        // Gate-close order 2 on the MidBackground layer, used while the runner is occupied.
        this.gateCloseSortOrder = 2;
        this.defaultSortingLayer = SortingLayer.NameToID("Default");

        this.snailSortLayerID = SortingLayer.NameToID("Snail");

        Transform berriOfferingTransform = this.transform.Find("Berry");
        this.berryOfferingAnimator = berriOfferingTransform.GetComponent<Animator>();
        this.berryOfferingSpriteRenderer = berriOfferingTransform.GetComponent<SpriteRenderer>();
    }

    public void EnterSnailVictoryPose() {
        // Poses are skipped when a bot helmet is needed, which leaves inVictoryAnimation false and
        // the normal sorting in effect.
        if (!this.playerVisuals.NeedsBotHelmet()) {
            inVictoryAnimation = true;
            this.spriteRenderer.sortingOrder = 1000;
            VictoryPose.TriggerAnimation(this.animator, "VictorySnail");

        }
    }

    public void EnterEconVictoryPose() {
        if (!this.playerVisuals.NeedsBotHelmet()) {
            inVictoryAnimation = true;
            VictoryPose.TriggerAnimation(this.animator, "VictoryEcon");

        }
    }

  // Update is called once per frame
  public void Update() {
    if (this.entity != null) {
      Data bodyAnimationData = this.entity.animationData[0];

      this.UpdateAnimationState(entity, true);
        States animationStates = GameLogic.Game.animationStates;

        // Sorting precedence: riding a snail first, then the deposit or exitBerry animation, then
        // being occupied, and otherwise the PlayerVisuals default.
        if (!inVictoryAnimation)
        {

            if (entity.isRidingSnail)
            {
                this.spriteRenderer.sortingLayerID = snailSortLayerID;
                this.spriteRenderer.sortingOrder = snailSortOrder;
            }
            else
            {
                if (bodyAnimationData.animationState == animationStates.deposit || bodyAnimationData.animationState == animationStates.exitBerry)
                {
                    // Only the order is reset here; the layer keeps whatever value it last had.
                    this.spriteRenderer.sortingOrder = 0;
                }
                else if (entity.isOccupied)
                {
                    this.spriteRenderer.sortingLayerID = gateCloseSortLayerID;
                    this.spriteRenderer.sortingOrder = gateCloseSortOrder;

                    // The helmet follows the body behind the gate; the other branches leave the
                    // helmet's sorting untouched.
                    this.playerVisuals.botHelmetSpriteRenderer.sortingLayerID = gateCloseSortLayerID;
                    this.playerVisuals.botHelmetSpriteRenderer.sortingOrder = gateCloseSortOrder;
                }
                else
                {
                    this.spriteRenderer.sortingOrder = this.playerVisuals.defaultSortOrder;
                    this.spriteRenderer.sortingLayerID = defaultSortingLayer;
                }
            }
        }

        Data berryOfferingAnimationData = this.entity.animationData[1];
      // The berry offering always uses the fixed BerryOffering type instead of a tracked previous
      // type.
      ServerAnimator.Update(this.berryOfferingAnimator, berryOfferingAnimationData, RunnerAnimator.berryOfferingConfigMap, AnimatorType.BerryOffering, this.berryOfferingSpriteRenderer, this.entity.facingRight, true);

      if (this.playerVisuals.NeedsBotHelmet()) {
        if (this.entity.teamColor == GameLogic.Team.Red) {
          this.playerVisuals.botHelmetAnimator.runtimeAnimatorController = this.entity.isHoldingBerry ? this.goldBotHelmetBerryAnimatorController : this.goldBotHelmetAnimatorController;
        } else {
          this.playerVisuals.botHelmetAnimator.runtimeAnimatorController = this.entity.isHoldingBerry ? this.blueBotHelmetBerryAnimatorController : this.blueBotHelmetAnimatorController;
        }
        if (bodyAnimationData.animationState == animationStates.offerBerry) {
          // Plays offerBerry from time 0 only if the helmet is not already in it, so the animation
          // is not restarted every frame while the body stays in that state.
          if (this.playerVisuals.botHelmetAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != animationStates.offerBerry) {
            this.playerVisuals.botHelmetAnimator.Play(animationStates.offerBerry, 0, 0.0f);
          }         
        } else {
          // Outside offerBerry the helmet follows the body through the runner config map.
          this.playerVisuals.UpdateBotHelmet(bodyAnimationData, this.config);
        }
      } else {
        this.playerVisuals.botHelmetAnimator.gameObject.SetActive(false);
      }
    }
  }
}
