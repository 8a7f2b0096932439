/*
 * Builds a States record holding the hash of every listed animator state's full path and
 * serializes it as AnimationStates.json under the serializer output path. The single Export method
 * does both steps in order and keeps no state between calls.
 */
using GameLogic.Animation;
using UnityEngine;

public class AnimatorStatesHelper
{
    /// <summary>
    /// Run after any state name below changes so the JSON matches the controllers again.
    /// </summary>
    public static void Export()
    {
        // Each name carries the "Base Layer." prefix, making it a full-path hash of the kind
        // Animator.Play accepts and fullPathHash reports. StringToHash is deterministic, so the
        // exported numbers stay valid while names match. A state renamed or moved to another layer
        // in a controller must be changed here too, or its hash will match nothing.
        States states = new States
        {
            alert = Animator.StringToHash("Base Layer.Alert"),
            anger = Animator.StringToHash("Base Layer.Anger"),
            attack = Animator.StringToHash("Base Layer.Attack"),
            breaking = Animator.StringToHash("Base Layer.Breaking"),
            broken = Animator.StringToHash("Base Layer.Broken"),
            burst = Animator.StringToHash("Base Layer.Burst"),
            closed = Animator.StringToHash("Base Layer.Closed"),
            confirmed = Animator.StringToHash("Base Layer.Confirmed"),
            confused = Animator.StringToHash("Base Layer.Confused"),
            dash = Animator.StringToHash("Base Layer.Dash"),
            deposit = Animator.StringToHash("Base Layer.Deposit"),
            dive = Animator.StringToHash("Base Layer.Dive"),
            eat = Animator.StringToHash("Base Layer.Eat"),
            eatSpeed = Animator.StringToHash("Base Layer.Eat Speed"),
            empty = Animator.StringToHash("Base Layer.Empty"),
            exitBerry = Animator.StringToHash("Base Layer.ExitBerry"),
            exitJump = Animator.StringToHash("Base Layer.ExitJump"),
            fiveBerries = Animator.StringToHash("Base Layer.FiveBerries"),
            fall = Animator.StringToHash("Base Layer.Fall"),
            fallLong = Animator.StringToHash("Base Layer.Fall Long"),
            flap = Animator.StringToHash("Base Layer.Flap"),
            flyDirectional =  Animator.StringToHash("Base Layer.Fly (Directional)"),
            flyIdle =  Animator.StringToHash("Base Layer.Fly (Idle)"),
            fourBerries = Animator.StringToHash("Base Layer.FourBerries"),
            idle = Animator.StringToHash("Base Layer.Idle"),
            initial =  Animator.StringToHash("Base Layer.Initial"),
            jump = Animator.StringToHash("Base Layer.Jump"),
            land = Animator.StringToHash("Base Layer.Land"),
            large = Animator.StringToHash("Base Layer.Large"),
            look = Animator.StringToHash("Base Layer.Look"),
            love = Animator.StringToHash("Base Layer.Love"),
            move = Animator.StringToHash("Base Layer.Move"),
            none = Animator.StringToHash("Base Layer.None"),
            offerBerry = Animator.StringToHash("Base Layer.OfferBerry"),
            oneBerry = Animator.StringToHash("Base Layer.OneBerry"),
            opening = Animator.StringToHash("Base Layer.Opening"),
            rideSnail = Animator.StringToHash("Base Layer.RideSnail"),
            run = Animator.StringToHash("Base Layer.Run"),
            selected = Animator.StringToHash("Base Layer.Selected"),
            sixBerries = Animator.StringToHash("Base Layer.SixBerries"),
            small = Animator.StringToHash("Base Layer.Small"),
            spawning = Animator.StringToHash("Base Layer.Spawning"),
            spawnStart = Animator.StringToHash("Base Layer.SpawnStart"),
            spawnEnd = Animator.StringToHash("Base Layer.SpawnEnd"),
            taunt = Animator.StringToHash("Base Layer.Taunt"),
            threeBerries = Animator.StringToHash("Base Layer.ThreeBerries"),
            twoBerries = Animator.StringToHash("Base Layer.TwoBerries"),
            unselected = Animator.StringToHash("Base Layer.Unselected"),
        };

        // The path is joined by plain concatenation, so jsonOutputPath must already end with a
        // separator.
        States.Serialize(states, SerializerUtility.jsonOutputPath + "AnimationStates.json");
    }
}
