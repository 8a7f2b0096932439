using System;
using System.Collections;
using System.Net;
using BradeVik.KillerQueenX;
using UnityEngine;
using MatchType = GameLogic.MatchType;

namespace ClientStart
{
    // The player's pick in the main menu, for a start in the MainMenu scene. The menu's screens are prefabs that
    // do not ship, so no UIManager is up: once the menu has loaded (its sign-in over; a failed one leaves a
    // placeholder account) this sets up the menu's MatchFinder as UIManager.Initialize does and hands it what
    // the menu item does.
    //   --join ADDRESS:PORT  the developer console's JoinServer: that game server, with a connect token
    //   --find TYPE          Unranked (Quick Play), Ranked or Custom, through the web service (GameLogic.AWS.baseUrl)
    public class MainMenu : MonoBehaviour
    {
        string item, value;

        public static void Pick(string item, string value)
        {
            var menu = new GameObject("MainMenu").AddComponent<MainMenu>();
            menu.item = item;
            menu.value = value;
        }

        IEnumerator Start()
        {
            GameManager gameManager = GameManager.GMInstance;
            while (gameManager.loadingScene || gameManager.platformClient.GetAccount() == null)
                yield return null;

            var matchFinder = gameObject.AddComponent<MatchFinder>();
            matchFinder.Initialize(gameManager);
            matchFinder.OnJoinedRoomSuccess += gameManager.StartNetworkMatch;
            matchFinder.OnJoinedRoomFailure += error => Console.WriteLine("Could not join a match: " + error);
            matchFinder.OnStateUpdate += state => Console.WriteLine("Matchmaking: " + state);
            if (item == "--join")
            {
                IPEndPoint server = IPEndPoint.Parse(value);
                matchFinder.DirectConnectToServer(server.Address.ToString(), (ushort)server.Port, false);
            }
            else
                matchFinder.StartMatchmaking(Enum.Parse<MatchType>(value, true));
        }
    }
}
