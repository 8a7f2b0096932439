/*
 * Looks up the parent EntityState on Awake and reads the entity's visual state through it to place
 * the sound. PlayAlert and PlayEmote turn a NonVerbalCommunication value into an animator state
 * and an audio event, and both end in Play, which restarts that state and plays the sound panned
 * by the entity's x position. The animator runs on unscaled time, so emotes keep their pace when
 * the game's time scale changes.
 */
using UnityEngine;

using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Extensions;
using GameLogic;

/// Handles emote playback end-to-end; from processing the user command type to
/// playing the emote animation and sound above a player's head.
public class Emote : MonoBehaviour
{
    EntityState entityState;

    public Entity entity { get{return entityState.entityStateForVisuals;} }

    public AudioEvent loveAudioEvent;
    public AudioEvent confusedAudioEvent;
    public AudioEvent angerAudioEvent;
    public AudioEvent tauntAudioEvent;

    public AudioEvent gatesAudioEvent;
    public AudioEvent goldBaseAudioEvent;
    public AudioEvent blueBaseAudioEvent;
    public AudioEvent snailAudioEvent;

    public SpriteRenderer spriteRenderer;

    public Animator animator;

    void Awake()
    {
        entityState = GetComponentInParent<EntityState>();
    }

    void Start() {
      animator.updateMode = AnimatorUpdateMode.UnscaledTime;
    }

    /// <summary>
    /// Reports only whether the sprite renderer is enabled; Play itself never changes it.
    /// </summary>
    public bool isPlayingEmote { get { return spriteRenderer.enabled; } }

    public void PlayAlert (NonVerbalCommunication comm) {

      var alert = (NonVerbalCommunication.Alert)comm.value;
      AudioEvent audioEvent = null;
      switch (alert) {
        case NonVerbalCommunication.Alert.Gate:
          audioEvent = gatesAudioEvent;
          break; 
        case NonVerbalCommunication.Alert.GoldBase:
          audioEvent = goldBaseAudioEvent;
          break; 
        case NonVerbalCommunication.Alert.BlueBase:
          audioEvent = blueBaseAudioEvent;
          break; 
        case NonVerbalCommunication.Alert.Snail:
          audioEvent = snailAudioEvent;
          break; 
        default:
          break;
      }
      // Every alert uses the one alert animation and only the sound differs; an unlisted alert
      // plays it with a null audio event.
      Play (Game.animationStates.alert, audioEvent);
    }

    public void PlayEmote(NonVerbalCommunication comm)
    {
      // An unlisted emote keeps state -1 and a null audio event, and Play is still called with
      // them.
      int animationState = -1;
      var nvc = (NonVerbalCommunication.Emote)comm.value;

      AudioEvent audioEvent = null;

      switch (nvc)
      {
        case NonVerbalCommunication.Emote.Anger: 
          animationState = Game.animationStates.anger;
          audioEvent = angerAudioEvent;
          break;
        case NonVerbalCommunication.Emote.Love:
          animationState = Game.animationStates.love;
          audioEvent = loveAudioEvent;
          break;
        case NonVerbalCommunication.Emote.Confused:
          animationState = Game.animationStates.confused;
          audioEvent = confusedAudioEvent;
          break;
        case NonVerbalCommunication.Emote.Taunt:
          animationState = Game.animationStates.taunt;
          audioEvent = tauntAudioEvent;
          break;
        default:
          break;
      }
      Play (animationState, audioEvent);
    }

    void Play(int animationState, AudioEvent audioEvent) {
      // Normalized time 0 on layer 0 restarts the state from its beginning even if it is already
      // playing.
      animator.Play (animationState, 0, 0f);
      // Pans by world x divided by 15; x = 7.5 gives 0.5.
      SoundManager.PlaySFX (audioEvent, entity.pos.ToUnityV2().x/15, MatchManager.EntityRelation.None, null);
    }
}
