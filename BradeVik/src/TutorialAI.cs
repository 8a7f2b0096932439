/*
 * Unity component holding an ai flag and a tutorial AIObjective type.
 */
using GameLogic;
using UnityEngine;

public class TutorialAI : MonoBehaviour
{
    public bool ai;
    public GameLogic.Tutorial.AIObjective.Type objective;
}
