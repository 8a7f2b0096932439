using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GameLogic;
using GameLogic.Utility;
using NetLib;

namespace Tests.GameLogic
{
    /// <summary>
    /// A game server set up as GameServerStart's start sets it up, running on a thread on the first
    /// free UDP port of 5600-5610 on 127.0.0.1. The server's tests and the client's network play
    /// tests share it. Given the web service's address, it joins the hosting service's stand-in and
    /// reports to the web service, as the start does.
    /// </summary>
    sealed class TestGameServer : IDisposable
    {
        // Keeps the server's log, which names the port the server took.
        public class Log : global::GameLogic.Interfaces.ILogger
        {
            public readonly ConcurrentQueue<string> lines = new();
            public void Debug(object msg) => lines.Enqueue("" + msg);
            public void Info(object msg) => lines.Enqueue("" + msg);
            public void Warning(object msg) => lines.Enqueue("" + msg);
            public void Error(object msg) => lines.Enqueue("" + msg);
        }

        public readonly Log log;
        public readonly string address;
        readonly GameServer gameServer = new GameServer();
        readonly Thread thread;

        public TestGameServer(string dataDir, Log log = null, string webServiceUrl = null)
        {
            this.log = log = log ?? new Log();
            var config = new GameServer.StartupConfig
            {
                platform = new DotNetGamePlatform { dataDir = dataDir, gameServer = gameServer },
                logger = log,
                stringSanitizer = new PassthroughStringSanitizer(),
                spectateManager = new SpectateManagerStub(),
                playerStatsUpdater = new PlayerStatsUpdaterStub(),
                errorReporter = new ErrorReporterStub(),
                rankedDataReporter = new RankedDataReporterStub(),
                ipAddress = "127.0.0.1",
                bindAddress = "127.0.0.1",
                startPort = 5600,
                endPort = 5610,
                matchType = global::GameLogic.MatchType.Unranked,
            };
            if (webServiceUrl != null)
            {
                gameServer.webserviceUrl = webServiceUrl;
                config.gameLiftManager = new global::GameLift.GameLiftManager(webServiceUrl);
                config.playerStatsUpdater = new PlayerStatsUpdater();
                config.timeoutPunishmentManager = new TimeoutPunishmentManager();
                config.spectateManager = new ServerSpectateManager();
            }
            var serverConfig = Constants.GetServerConfig();
            serverConfig.netcodePrivateKey = Constants.NetCodeInsecurePrivateKey;
            thread = new Thread(() => gameServer.Start(config, serverConfig));
            thread.Start();
            for (int i = 0; i < 1000 && address == null; i++, Thread.Sleep(10))
                address = log.lines.Select(l => Regex.Match(l, @"^Started server on (\S+)$")).Where(m => m.Success).Select(m => m.Groups[1].Value).FirstOrDefault();
        }

        public void Dispose()
        {
            gameServer.QueueEvent(GameServer.ServerEvent.Type.Shutdown);
            thread.Join();
        }
    }
}
