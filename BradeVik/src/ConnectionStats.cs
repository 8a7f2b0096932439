/*
 * Draws an IMGUI debug window with the server time, the last packet size and one line per player
 * giving actor number, input ID, nickname, queen tag and ping. OnGUI draws it only while show is
 * true and no scene is loading; the window body reads the current client's game state each frame
 * and lists teams Red, Blue, Spectator, then None, queens first within each.
 */
using UnityEngine;
using BradeVik.KillerQueenX;
using GameLogic;

public class ConnectionStats : MonoBehaviour
{
    public Rect windowRect = new Rect(0, 100, 420, 200);
    public int windowId = 102;

    bool show = false;

    GUIStyle       infoStyle = new GUIStyle();
    GUIStyle blueTeamStyle = new GUIStyle();
    GUIStyle goldTeamStyle = new GUIStyle();
    GUIStyle spectatorTeamStyle = new GUIStyle();

    void Start()
    {        
        infoStyle.normal.textColor = Color.white;
        
        blueTeamStyle.normal.textColor = Color.cyan;
        goldTeamStyle.normal.textColor = Color.yellow;
        spectatorTeamStyle.normal.textColor = Color.white;
    }
    void OnGUI()
    {
        if (show != true || GameManager.GMInstance.loadingScene == true)
            return;

        // The returned rect is stored back so a dragged window keeps its new position.
        windowRect = GUILayout.Window(windowId, windowRect, ConnectionStatsWindow, "Connection Stats");
    }

    void ConnectionStatsWindow(int windowId)
    {
        Game game = MatchManager.Instance.currentClient.gameLogic;
        GUILayout.Label(string.Format("Server time {0} Packet size: {1}", game.gameState.serverTime, game.gameState.lastPacketSize), infoStyle);

        GUILayout.Label("", infoStyle);

        PrintTeam(game, Team.Color.Red);
        PrintTeam(game, Team.Color.Blue);
        PrintTeam(game, Team.Color.Spectator);
        PrintTeam (game, Team.Color.None);
    }

    /// <summary>
    /// Two passes over all players: the team's queens first, then everyone else on it, each in
    /// player-array order.
    /// </summary>
    void PrintTeam(Game  game, Team.Color team)
    {
        for (int i = 0; i < game.gameState.playerCount; i++)
        {
            var player = game.gameState.players[i];
            if (player.team != team || player.type != Entity.EntityType.Queen)  continue;

            this.PrintPlayer(game, player);
        }

        for (int i = 0; i < game.gameState.playerCount; i++)
        {
            var player = game.gameState.players[i];
            if (player.team != team || player.type == Entity.EntityType.Queen) continue;

            this.PrintPlayer (game, player);
        }
    }


    void PrintPlayer(Game game, Player player)
    {
        Actor actor = game.gameState.GetActor(player.actorNr);
        var queenTag = player.type == Entity.EntityType.Queen ? " Q" : "";

        GUIStyle guiStyle;
        // Red players use the yellow gold style, Blue the cyan style, any other team white.
        switch (player.team)
        {
            case Team.Color.Red:
                guiStyle = goldTeamStyle;
                break;
            case Team.Color.Blue:
                guiStyle = blueTeamStyle;
                break;
            default:
                guiStyle = spectatorTeamStyle;
                break;
        }

        // Example line: "3,0 name Q: 45 ms" for actor 3, input 0, a queen with ping 45.
        GUILayout.Label(string.Format("{0},{1} {2}{3}: {4} ms", player.actorNr, player.inputID, player.displayNickname, queenTag, actor.ping), guiStyle);
    }
}
