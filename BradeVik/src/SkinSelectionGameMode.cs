/*
 * Runs the skin-selection stage of a match. It puts input in the UI controller scheme and forwards
 * local commands and game-state updates to a SkinSelectUI found in the scene. On each new state it
 * also takes the loading overlay image from the first map in the map pool. Start must run before
 * the other calls, because it fills the manager fields they use.
 */
using UnityEngine;
using GameLogic;
using BradeVik.KillerQueenX.Extensions;
using UnityEngine.Assertions;

public class SkinSelectionGameMode : IMatchGameMode
{
    private GameManager gameManager;
    private AvatarManager avatarManager;
    private SkinSelectUI skinSelectUI;

    void DEBUGSetup(MatchManager matchManager) {
        gameManager.SetClient(1);
        gameManager.SetClient(2);
        gameManager.SetClient(3);
        gameManager.SetClient(4);

        gameManager.SetClient(5);
        gameManager.SetClient(6);
        gameManager.SetClient(7);
        gameManager.SetClient(2);
    }

    public void Start(MatchManager matchManager)
    {
        gameManager = GameManager.GMInstance;
        // Built once in Start from the GameManager's avatar cache, then passed to the UI with
        // every state; a ReceiveGameState before Start would pass null.
        avatarManager = new AvatarManager(gameManager.avatarCache);
        // The scene object named "SkinSelection" carries SkinSelectUI; without it nothing is shown.
        skinSelectUI = GameObject.Find("SkinSelection")?.GetComponent<SkinSelectUI>();
    }

    public ControllerScheme GetControllerScheme()
    {
        // Skin selection runs under the UI controller scheme.
        return ControllerScheme.UI;
    }

    public void Update(float dT) {

    }

    public void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID) {
        // If the scene object was not found, commands are dropped without effect.
        skinSelectUI?.ProcessLocalCommand(matchManager, localCommand, actorNr, inputID);
    }

    public void ReceiveGameState(GameManager gameManager, MatchManager matchManager, GameState currentGameState, GameState newGameState) {
        // Reads mapPool[0], so an empty map pool throws here before the UI gets the state.
        LoadingOverlay.loadingImageOverlay = newGameState.mapPool[0];
        skinSelectUI?.ReceiveGameState(gameManager, matchManager, newGameState, avatarManager);
    }

    public void OnDestroy() {
        
    }

}
