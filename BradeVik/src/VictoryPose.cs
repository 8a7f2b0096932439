using UnityEngine;
using GameLogic;
using GameLogic.Utility;

public static class VictoryPose
{
    //Assumption: game is already over, we are just using it to reference the winner
    public static void TriggerVictoryPose(GameState currentGameState, MatchManager matchManager)
    {
        //Animation will be handled in visuals, access visuals, and run a function
        var winningId = currentGameState.matchState.endGameState.winningEntityId;
        // An unknown winner id plays nothing. Win conditions other than these two also play no
        // pose.
        if (matchManager.gameObjects.TryGetValue(winningId, out var winner))
        {
            if (currentGameState.matchState.endGameState.winCondition ==
                GameState.WinCondition.Economy)
            {
                winner.gameObject.GetComponent<RunnerVisuals>()?.EnterEconVictoryPose();
            }
            else if (currentGameState.matchState.endGameState.winCondition == GameState.WinCondition.Snail)
            {
                //Gate should win, get gate on the correct team
                matchManager.gameObjects[winningId].gameObject.GetComponent<RunnerVisuals>()?.EnterSnailVictoryPose();
                // Only a snail kill animates a gate, chosen by the winning team's color.
                for(int i = 0; i < matchManager.snailGates.Count; i++)
                {
                    var gate = matchManager.snailGates[i];
                    if (gate.teamColor == currentGameState.matchState.endGameState.team)
                    {
                        TriggerAnimation(gate.animator, "Victory");
                        return; // There should never be multiple snail gates with the same team color.
                    }
                }
            }
        }
    }

    public static void TriggerAnimation(Animator animator, string animationState)
    {
        // Unscaled time lets the animation run even when the time scale is zero.
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        animator.speed = 1.0f;
        // Playing layer 0 from normalized time 0 restarts the state even if it is already playing.
        animator.Play(animationState, 0, 0.0f);
    }
}
