/*
 * Caches the integer hashes of animator parameter names so callers can set parameters by id
 * instead of hashing strings on each call.
 */
using UnityEngine;

public class AnimatorParams
{
    /// <summary>
    /// Each field is computed once, when the class is first used. Each string must match the
    /// parameter name in the controller exactly, including case, or the id matches no parameter.
    /// The fields are static but not readonly, so any code can reassign them.
    /// </summary>
    public static int Attack = Animator.StringToHash("Attack");
    public static int BerryCount = Animator.StringToHash("BerryCount");
    public static int FlapDirectional = Animator.StringToHash("FlapDirectional");
    public static int HorizontalAirVelocity = Animator.StringToHash("HorizontalAirVelocity");
    public static int IsActivating = Animator.StringToHash("IsActivating");
    public static int IsDashing = Animator.StringToHash("IsDashing");
    public static int IsDiving = Animator.StringToHash("IsDiving");
    public static int IsFlapping = Animator.StringToHash("IsFlapping");
    public static int IsFlying = Animator.StringToHash("IsFlying");
    public static int IsGrounded = Animator.StringToHash("IsGrounded");
    public static int IsJumping = Animator.StringToHash("IsJumping");
    public static int IsRidingSnail = Animator.StringToHash("IsRidingSnail");
    public static int IsRunning = Animator.StringToHash("IsRunning");
    public static int IsSlowingToIdle = Animator.StringToHash("IsSlowingToIdle");
    public static int IsWarmingUp = Animator.StringToHash("IsWarmingUp");
    public static int Repulse = Animator.StringToHash("Repulse");
    public static int RepulsionTime = Animator.StringToHash("RepulsionTime");
    public static int RunMultiplier = Animator.StringToHash("RunMultiplier");
    public static int Spawning = Animator.StringToHash("Spawning");
    public static int Turn = Animator.StringToHash("Turn");
}
