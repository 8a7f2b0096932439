/*
 * Defines a match game mode that is started with a MatchManager, receives local commands and old
 * and new game states, advances with a time step, and picks the controller scheme.
 */
using GameLogic;
using UnityEngine;

public interface IMatchGameMode
{
    void Start(MatchManager matchManager);
    void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID);
    void ReceiveGameState(GameManager gameManager, MatchManager matchManager, GameState currentGameState, GameState newGameState);
    void Update(float dT);
    void OnDestroy();
    ControllerScheme GetControllerScheme();
}
