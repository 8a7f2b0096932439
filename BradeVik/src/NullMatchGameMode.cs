/*
 * Implements the match mode interface with no behaviour: every method is empty except
 * GetControllerScheme, which always returns the Game scheme.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NullMatchGameMode : IMatchGameMode
{
	public void Start(MatchManager matchManager) { }

	public ControllerScheme GetControllerScheme()
	{
		return ControllerScheme.Game;
	}

	public void OnDestroy() { }

	public void ReceiveGameState(GameManager gameManager, MatchManager matchManager, GameLogic.GameState previousGameState, GameLogic.GameState currentGameState) { }

	public void Update(float dT) { }

	public void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID) { }

}
