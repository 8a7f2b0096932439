/*
 * Drives the custom match skin selection screen with one SkinSelectionController per team, created
 * in Awake for Blue and Red with the team layout containers and shared queen and runner templates.
 * UpdateState and ProcessLocalCommand forward the same game state and local commands to both
 * controllers, and UpdateState also writes the start countdown to the timer. PlayIntros is a
 * coroutine that waits for the controllers before starting their intro animations, and PlayOutros
 * starts the outro animations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CustomMatchSkinSelectUI : MonoBehaviour
{
   [SerializeField] private HorizontalLayoutGroup blueTeamContainer;
   [SerializeField] private HorizontalLayoutGroup goldTeamContainer;
   [SerializeField] private GameObject spotlightSelect;
   [SerializeField] private SkinSelectCharacterElement queenPlayerGameObject;
   [SerializeField] private SkinSelectCharacterElement runnerPlayerGameObject;
   [SerializeField] private DropShadowText timer;

   #region Fields
    /// <summary>
    /// Nested Player snapshots, separate from the game logic player type.
    /// </summary>
    private List<Player> players = new List<Player>();

    private SkinSelectionController blueSkinSelection;
    private SkinSelectionController goldSkinSelection;
    #endregion

    #region Private Methods

    private void Awake()
    {
        spotlightSelect.gameObject.SetActive(false);
        // Both controllers share the queen and runner templates and differ in colour, container
        // and the final flag.
        blueSkinSelection = new SkinSelectionController(MatchManager.Instance, GameLogic.Team.Color.Blue, blueTeamContainer, queenPlayerGameObject, runnerPlayerGameObject, false);
        goldSkinSelection = new SkinSelectionController(MatchManager.Instance, GameLogic.Team.Color.Red, goldTeamContainer, queenPlayerGameObject, runnerPlayerGameObject, true);
    }

    public void UpdateState(GameManager gameManager, MatchManager matchManager, GameLogic.GameState gameState, AvatarManager avatarManager)
    {
        // Both controllers are created together in Awake, so checking one covers both.
        if (blueSkinSelection != null)
        {
            blueSkinSelection.Update(gameManager, matchManager, gameState, avatarManager);
            goldSkinSelection.Update(gameManager, matchManager, gameState, avatarManager);
            // The countdown is shown as its plain ToString value.
            timer.SetText(gameState.startGameCountdown.ToString());
        }

    }

    public void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID)
    {

        if (blueSkinSelection != null)
        {
            blueSkinSelection.ProcessLocalCommand(matchManager, localCommand, actorNr, inputID);
            goldSkinSelection.ProcessLocalCommand(matchManager, localCommand, actorNr, inputID);
        }
    }

    /// <summary>
    /// Yields one frame at a time; each wait ends as soon as either controller meets its condition,
    /// then both intros start.
    /// </summary>
    public IEnumerator PlayIntros()
    {
        // wait until skin selection UI is initialized
        
        while (blueSkinSelection == null && goldSkinSelection == null)
        {
            yield return null;   
        }
        while (!blueSkinSelection.initialized && !goldSkinSelection.initialized) // keep looping until the skin select is initialized
        {
            yield return null;
        }
        blueSkinSelection.IntroSkinSelectPlayerAnimators();
        goldSkinSelection.IntroSkinSelectPlayerAnimators();
    }

    /// <summary>
    /// No null check, so this is meant to be called after Awake has created both controllers.
    /// </summary>
    public void PlayOutros()
    {
        blueSkinSelection.OutroSkinSelectPlayerAnimators();
        goldSkinSelection.OutroSkinSelectPlayerAnimators();
    }

    #endregion

    #region Private Classes
    /// <summary>
    /// Copies id, team and whether the entity type is Queen from a game logic player.
    /// </summary>
    public class Player
    {
        public GameLogic.Player.ID playerId;
        public GameLogic.Team.Color team;
        public bool isQueen;

        public Player( GameLogic.Player player )
        {
            playerId = player.id;
            team = player.team;
            isQueen  = player.type == GameLogic.Entity.EntityType.Queen;
        }
    }
    #endregion
}
