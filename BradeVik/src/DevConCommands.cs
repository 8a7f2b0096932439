/*
 * Registers developer console commands as static methods marked with DevCommand. Each takes
 * console arguments and either changes local settings (cvars, frame rate, vsync, debug camera,
 * followed player) or builds a server command and sends it reliably through the game manager's
 * network manager. Commands that take a string array parse it themselves and mostly do nothing,
 * without logging, when the count or a number is wrong. The recording commands share
 * GetRecordings, which lists .dsm files in the working directory newest first, so playback with no
 * name picks the latest recording and ListRecordings shows the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using UnityEngine;


using MiteVik;

using static MiteVik.DevCon;

using GameLogic;
using GameLogic.ServerCommands;
using MatchType = GameLogic.MatchType;
using BradeVik.KillerQueenX;



using Rewired;


using UnityEngine.Playables;



public class DevConCommands
{
    private const string InterpolateWarning = "Game recording does not currently work with interpolation enabled.  Please disable in GameConfiguration.json (debugParams.entityInterpolationEnabled)";

    [DevCommand("TriggerNotifications", "Trigger N notifications")]
    public static void TriggerNotifications (int n)
    {
        var gm = GameManager.GMInstance;

        for (int i = 0; i < n; i++) 
        {
			// Notification i is shown 0.5*i seconds after the call; n = 3 shows them at 0, 0.5 and
			// 1.0 seconds, each in its own chain.
			float delay = 0.5f * (float)i;
            // A fresh local per iteration, so each delayed callback shows its own index as both
            // title and text.
            string text = i.ToString();

            CoroutineUtility.Chain(gm, new IEnumerator[]
                           {
                               CoroutineUtility.DelayForSeconds(delay, () => 
                               {
                                   gm.notificationManager.ShowNotification(text, text, Notification.Type.General);   
                               })
                           });
        }
    }

    [DevCommand("ClearTutorials", "Clear all tutorial data")]
    public static void ClearTutorials ()
    {
        TutorialSelection.DEBUGClearTutorialProgress();
    }

    [DevCommand("CompleteTutorials", "Complete the first N tutorails.  Pass the number of tutorials desired to be completed")]
    public static void CompleteTutorials (int n)
    {
        TutorialSelection.DEBUGCompleteTutorials(n);
    }

    [DevCommand("SwitchClient", "Switch to a client with the provided actorNr")]
    public static void SwitchClient(int actorNr)
    {
        MatchManager.Instance.SetCurrentClientToActor(actorNr);
    }

  
    [DevCommand("sp", "Start playback of a recording. Arguments: (1) Name of recording.  If none is provided, the most recent recording is used.  (2) startTime - time to start the recording.  (3) endTime - time to end the recording and loop.  All arguments are optional.", DevCon.CastErrorType.CallAnyway)]
    public static void StartPlayback(string[] parameters)
    {
        string path;
        uint startTick = 0, endTick = 0;

        // No arguments: newest recording, ticks 0. First argument numeric: newest recording from
        // that start tick, plus an end tick only when exactly two arguments are given. Otherwise
        // the first argument is a recording name without .dsm, followed by optional start and end
        // ticks.
        if (parameters == null)
        {
            // First() throws InvalidOperationException when no .dsm file exists in the working
            // directory.
            path = GetRecordings().First();
        }
        else if (uint.TryParse(parameters.First(), out startTick))
        {
            path = GetRecordings().First();
            
            // With three numeric arguments the third is ignored and endTick stays 0; "sp 100 200"
            // gives start 100, end 200.
            if (parameters.Count() == 2) 
            {
                endTick = uint.Parse (parameters[1]);
            }
        }
        else
        {
            // Example: "sp run1 100" plays run1 from tick 100 with endTick 0; uint.Parse throws on
            // a non-numeric tick.
            path = parameters[0];
            if (parameters.Count() > 1)
            {
                startTick = uint.Parse (parameters[1]);
            }
            if (parameters.Count () == 3) 
            {
                endTick = uint.Parse (parameters [2]);
            }
        }
     
        // An endTick of 0 is what gets sent when no end was given.
        GameLogic.ServerCommands.DEBUGRecordingCommand command = new DEBUGRecordingCommand();
        command.recordingType = DEBUGRecordingCommand.Type.StartPlayback;
        command.recordingName = path;
        command.startTick = startTick;
        command.endTick = endTick;
        GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
    }

    [DevCommand("SetPlaybackScrubbingInterval", "Sets how much to scrub playback when using the arrow keys.", DevCon.CastErrorType.CallAnyway)]
    public static void SetPlaybackScrubbingInterval(int interval)
    {
        // Zero and negatives are rejected before the cast to uint, which would otherwise wrap them
        // to huge values.
        if (interval > 0)
            GameManager.GMInstance.cvars.playbackScrubbingInterval = (uint)interval;
        else
            Debug.LogError("Interval must be greater than 0");
    }

    [DevCommand("sr", "Start a recording.  Passing no argument will only record inputs.  This is what should be used if configuration values are being reloaded", DevCon.CastErrorType.CallAnyway)]
    public static void StartRecording(bool recordIntervals = false)
    {
        GameLogic.ServerCommands.DEBUGRecordingCommand command = new DEBUGRecordingCommand();
        // Passing true sets recordSnapshotIntervals; the default false leaves it off.
        command.recordSnapshotIntervals = recordIntervals;
        command.recordingType = DEBUGRecordingCommand.Type.StartRecording;
        GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
    }

    [DevCommand("er", "Stop a recording")]
    public static void StopRecording()
    {
        GameLogic.ServerCommands.DEBUGRecordingCommand command = new DEBUGRecordingCommand();
        // Stopping needs no name or ticks; only the type is set.
        command.recordingType = DEBUGRecordingCommand.Type.StopRecording;
        GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
    }


    [DevCommand("ssr", "Start recording a spectate game -- Only works when connected to remote server")]
    public static void StartSpectateRecord(string path)
    {
        SpectateCommand command = new SpectateCommand();
        command.type = SpectateCommand.Type.StartRecording;
        // The path is sent as given; unlike playback names it is not looked up among local .dsm
        // files.
        command.recordingPath = path;

        GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
    }

    [DevCommand("ser", "End recording a spectate game -- Only works when connected to remote server")]
    public static void EndSpectateRecord()
    {
        SpectateCommand command = new SpectateCommand();
        command.type = SpectateCommand.Type.StopRecording;

        GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
    }

    /// <summary>
    /// Lists all the recordings available in the working directory.
    /// </summary>
    [DevCommand("ListRecordings", "List all available recordings")]
    public static void ListRecordings()
    {
        // Names come newest first and without the .dsm extension.
        foreach (string name in GetRecordings())
            DevCon.Instance.Log(name);
    }

    [DevCommand("EnableAudio", "Enables audio in game for all clients")]
    public static void EnableAudio()
    {
        // Generic ServerCommand instances are sent as they are, while the specific command types
        // here go through Pack() first.
        var command = new GameLogic.ServerCommands.ServerCommand();

        command.type = GameLogic.ServerCommands.ServerCommand.Type.DEBUGEnableAudio;

        GameManager.GMInstance.networkManager.SendCommand(command, SendCommandFlags.Reliable);
    }

    [DevCommand("DisableAudio", "Disables audio in game for all clients")]
    public static void DisableAudio()
    {
        var command = new GameLogic.ServerCommands.ServerCommand();

        command.type = GameLogic.ServerCommands.ServerCommand.Type.DEBUGDisableAudio;

        GameManager.GMInstance.networkManager.SendCommand(command, SendCommandFlags.Reliable);
    }

    [DevCommand("PromoteQueen", "Promote player to queen. Provide actorNr and inputID separated by spaces")]
    public static void PromoteQueen(string[] parameters)
    {
        GameLogic.ServerCommands.PromoteQueenCommand command = new GameLogic.ServerCommands.PromoteQueenCommand();

        // TryParse writes straight into the command's fields; the command is sent only with
        // exactly two integers, otherwise nothing happens and nothing is logged.
        if (parameters != null
            && parameters.Length == 2
            && int.TryParse(parameters[0], out command.actorNr)
            && int.TryParse(parameters[1], out command.inputID))
        {
            GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
        }
    }

    [DevCommand("PromoteBlackTeam", "Promote team to black team.  1:Gold, 2: Blue")]
    public static void PromoteBlackTeam(int teamIndex)
    {
        GameLogic.ServerCommands.PromoteBlackTeamCommand command = new GameLogic.ServerCommands.PromoteBlackTeamCommand();

        if (teamIndex != 1 && teamIndex != 2)
        {
            Debug.LogError("Invalid team identifier given");
            return;
        }

        // 1 maps to Team.Red, which ConnectionStats draws in gold, and 2 to Team.Blue; the server
        // receives the team's index, not the number typed.
        command.team = teamIndex == 1 ? Team.Red.Index() : Team.Blue.Index();

        GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
    }

    [DevCommand("SwitchTeam", "Switches player to specified team. Args are actorNr, inputId, team. Team can be  1 - Gold, 2 - Blue")]
    public static void SwitchTeam(string[] parameters)
    {
        GameLogic.ServerCommands.DEBUGSwitchTeamCommand command = new GameLogic.ServerCommands.DEBUGSwitchTeamCommand();

        int teamAsInt;

        if (parameters != null
            && parameters.Length == 3
            && int.TryParse(parameters[0], out command.actorNr)
            && int.TryParse(parameters[1], out command.inputID)
            && int.TryParse(parameters[2], out teamAsInt))
        {
            // The third number is cast straight to Team.Color with no range check, so its meaning
            // follows that enum's numbering.
            command.team = (Team.Color)teamAsInt;

            GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
        }
    }

    [DevCommand("EndMatch", "Ends the match immediately")]
    public static void EndMatch()
    {
        var command = new GameLogic.ServerCommands.ServerCommand();
        command.type = GameLogic.ServerCommands.ServerCommand.Type.EndMatch;

        GameManager.GMInstance.networkManager.SendCommand(command, SendCommandFlags.Reliable);
    }

    [DevCommand("SwapUpgrade", "Swap All weapons for the specified type.  Provide no parameter to see upgrade options.", DevCon.CastErrorType.CallAnyway)]
    public static void SwapUpgrade(string[] parameters)
    {
        // No arguments lists the upgrade menu; two or more only logs a message; one argument must
        // parse as an int, else int.Parse throws before anything is sent.
        if (parameters == null)
        {
            LogDevCon(Upgrade.ListDevConMenu(), LogType.Log);
        }
        else if (parameters.Length > 1)
        {
            LogDevCon("Only 0 or 1 parameter allowed", LogType.Log);

        }
        else
        {
            // The same argument is parsed here for the log line and again below for the command.
            LogDevCon("You selected: " + ((Upgrade.Type)int.Parse(parameters[0])).ToString(), LogType.Log);

            var req = new ServerCommand();
            req.type = ServerCommand.Type.DEBUGSwapUpgrades;

            var command = new DEBUGSwapUpgradesCommand();
            command.upgrade = (Upgrade.Type)int.Parse(parameters[0]);
            // The swap command travels inside a generic ServerCommand of type DEBUGSwapUpgrades.
            req.command = command;

            GameManager.GMInstance.networkManager.SendCommand (req, SendCommandFlags.Reliable);
        }
    }

    [DevCommand("ExportStats", "Export the match stats as JSON")]
    public static void ExportStats()
    {
        MatchManager.Instance.DEBUGExportStats();
    }

    [DevCommand("ToggleDebugCam", "Toggles debug camera. While in debug mode, wsad pan, -/= zoom. Shift increases speed of pan and zoom. Z resets zoom. P resets position.", DevCon.CastErrorType.CallAnyway)]
    public static void ToggleDebugCam()
    {
        var gm = GameManager.GMInstance;
        // With no game manager the toggle does nothing.
        if (gm != null)
            gm.cvars.debugCam = !gm.cvars.debugCam;
    }


    [DevCommand("FollowPlayer", "Follows player. Args are actorNr inputID", DevCon.CastErrorType.CallAnyway)]
    public static void FollowPlayer(string[] parameters)
    {
        var gm = GameManager.GMInstance;
        int actorNr, inputID;

        // Needs exactly two integers, actor number then input ID; anything else leaves the
        // followed player unchanged.
        if (gm != null  && parameters != null && parameters.Count() == 2 
            && int.TryParse(parameters.First(), out actorNr)
            && int.TryParse (parameters[1], out inputID))
        {
            gm.debugCamFollowPlayerActorNr = actorNr;
            gm.debugCamFollowPlayerInputID = inputID;
        }
    }

    [DevCommand("TogglePlayerBlinking", "Toggles player blinking. Default is blinking on", DevCon.CastErrorType.CallAnyway)]
    public static void TogglePlayerBlinking(string[] parameters)
    {
        // Arguments are ignored; each call flips the flag.
        GameManager.GMInstance.cvars.debugDisablePlayerBlinking = !GameManager.GMInstance.cvars.debugDisablePlayerBlinking;
    }

    [DevCommand("LoadLevel", "Loads a level by name. This will persist if you launch with TiledScene in the editor.", DevCon.CastErrorType.CallAnyway)]
    public static void LoadLevel(string[] parameters)
    {    
        // With no arguments, logs every configured level as its name followed by its short name in
        // brackets.
        if (parameters == null)
        {
            foreach (var level in Game.gameConfiguration.levels)
            {
                LogDevCon("Level " + level.name + " (" + level.shortName +")", LogType.Log);
            }
        }
        else
        {
            var dynamicPlayerCount = false;
            // The second argument must be exactly the lowercase string "true" to set immediate;
            // any other value, or none, leaves it false.
            if (parameters.Length == 1)
            {
                dynamicPlayerCount = false;
            } else if (parameters[1] == "true")
            {

                dynamicPlayerCount = true;
            } else
            {
                dynamicPlayerCount = false;
            }
            // The level is found by its short name, but the command carries its numeric id.
            var level = Level.GetLevelByShortHand(parameters[0]);
            // An unknown short name sends nothing and stores nothing.
            if (level != null)
            {
                var command = new DEBUGSelectLevelCommand();
                command.levelID = level.id;
                command.immediate = dynamicPlayerCount;

                GameManager.GMInstance.networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);

                // The level ID is stored in player prefs under this key, which carries the choice
                // into a later direct launch.
                PlatformPlayerPrefs.SetInt("DEBUGLevelIDForDirectLaunch", level.id);
            }
        }
    }

    [DevCommand("ReadyAll", "Readys all players")]
    public static void ReadyAll()
    {
        var command = new GameLogic.ServerCommands.ServerCommand();
        command.type = GameLogic.ServerCommands.ServerCommand.Type.DEBUGReadyAll;

        GameManager.GMInstance.networkManager.SendCommand(command, SendCommandFlags.Reliable);
    }

    [DevCommand("StartRoleSelect", "Starts server driven role selection")]
    public static void StartRoleSelect()
    {
        var command = new GameLogic.ServerCommands.ServerCommand();
        command.type = GameLogic.ServerCommands.ServerCommand.Type.DEBUGStartRoleSelect;

        GameManager.GMInstance.networkManager.SendCommand(command, SendCommandFlags.Reliable);
    }

    [DevCommand("AcceptAllRoles", "Accepts all party roles")]
    public static void AcceptAllRoles()
    {
    }

    [DevCommand("BotPathInputID", "Show AI path for given input ID. -1 shows all paths")]
    public static void BotPathInputID(int inputID)
    {
        GameManager.GMInstance.cvars.botPathInputID = inputID;
    }

    [DevCommand("StartCustomMatch", "Starts a local custom match")]
    public static void StartCustomMatch()
    {
        GameManager.GMInstance.StartCustomMatch();
    }

    [DevCommand("StartLocalServer", "Starts a local server")]
    public static void StartLocalServer()
    {
        var uiManager = UIManager.Instance;

        // Does nothing without a UIManager; otherwise starts the server, then at once connects the
        // client to loopback port 5000.
        if (uiManager != null)
        {       

            GameManager.GMInstance.StartLocalServer("127.0.0.1", "0.0.0.0", MatchType.Unranked);
            uiManager.DirectConnectToServer("127.0.0.1", 5000,false);
        }
    }

    [DevCommand("JoinServer", "Joins a server - joinserver ip port", CastErrorType.FailWithError)]
    public static void JoinServer(String[] parameters)
    {
        var uiManager = UIManager.Instance;

        // Fewer than two arguments return silently; extra ones are ignored.
        if (parameters.Length < 2) { return; }

        String serverAddress = parameters[0];

        ushort serverPort;

        // The port must fit a ushort, 0 to 65535; "70000" fails and the command returns without
        // connecting.
        if (!ushort.TryParse(parameters[1], out serverPort)) { return; }

        uiManager.DirectConnectToServer(serverAddress, serverPort, false);
    }

    [DevCommand("RespondToCheckStatus", "Sets whether client responds to party leader check status command.", CastErrorType.FailWithError)]
    public static void RespondToCheckStatus(bool val)
    {
        GameManager.GMInstance.cvars.respondToCheckStatus = val;
    }

    [DevCommand("VSync", "Sets VSync count", CastErrorType.FailWithError)]
    public static void VSync(int val)
    {
        // In Unity, 0 turns vsync off and a positive value waits that many vertical blanks per
        // frame.
        QualitySettings.vSyncCount = val;
    }

    [DevCommand("TargetFrameRate", "Sets target frame rate. Turns off vsync", CastErrorType.FailWithError)]
    public static void TargetFrameRate(int val)
    {
        Application.targetFrameRate = val;
        // Vsync is cleared because Unity ignores targetFrameRate while vSyncCount is above 0.
        QualitySettings.vSyncCount = 0;
    }

    [DevCommand("ResetInterpolation", "Resets interpolation clocks", CastErrorType.FailWithError)]
    public static void ResetInterpolation()
    {
        var client = GameManager.GMInstance.currentClient;
        // No current client means there is nothing to reset.
        if (client != null)
        {
            client.ResetInterpolation();
        }
    }

    static IEnumerable<String> GetRecordings()
    {
        // Only the working directory itself is searched, not subfolders.
        var files = Directory.GetFiles(".", "*.dsm");

        // Sorted by file creation time, newest first, then stripped of folder and extension:
        // "./run1.dsm" becomes "run1". The sort runs when the result is first enumerated.
        return files.OrderByDescending(f => new FileInfo(f).CreationTime).Select(f => Path.GetFileNameWithoutExtension(f));
    }
    
}
