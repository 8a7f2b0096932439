using System;
using GameLogic;
using GameLogic.Utility;

namespace GameServerStart
{
    // The game server's start: hosts a match over NetLib on the first free port of a range. Given
    // the web service's address, the hosting service's stand-in places matchmade matches on it, and
    // the server reports stats and time-outs to the web service.
    // Usage: GameServerStart [address] [bindAddress] [startPort] [endPort] [matchType] [dataDir] [webServiceUrl]
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";
            string bindAddress = args.Length > 1 ? args[1] : "0.0.0.0";
            ushort startPort = args.Length > 2 ? ushort.Parse(args[2]) : (ushort)5000;
            ushort endPort = args.Length > 3 ? ushort.Parse(args[3]) : startPort;
            var matchType = args.Length > 4 ? Enum.Parse<MatchType>(args[4], true) : MatchType.Unranked;

            var logger = new Logger("Server");
            NetLib.Library.Init(logger, NetLib.Constants.NextCustomerPublicKey, "");
            Game.staticLogger = logger;
            Game.splunkLogger = new SplunkLogger(logger, null);
            if (args.Length > 5)
                DotNetGamePlatform.Instance.dataDir = args[5];

            var server = new GameServer();
            DotNetGamePlatform.Instance.gameServer = server;
            var config = new GameServer.StartupConfig();
            config.platform = DotNetGamePlatform.Instance;
            config.logger = logger;
            config.stringSanitizer = new PassthroughStringSanitizer();
            config.spectateManager = new SpectateManagerStub();
            config.playerStatsUpdater = new PlayerStatsUpdaterStub();
            // Ranked time-outs go to the web service, at AWS.baseUrl unless it is given.
            server.webserviceUrl = args.Length > 6 ? args[6] : AWS.baseUrl;
            config.timeoutPunishmentManager = new TimeoutPunishmentManager();
            if (args.Length > 6)
            {
                config.gameLiftManager = new GameLift.GameLiftManager(server.webserviceUrl);
                config.playerStatsUpdater = new PlayerStatsUpdater();
                config.spectateManager = new ServerSpectateManager();
            }
            config.errorReporter = new ErrorReporterStub();
            config.rankedDataReporter = new RankedDataReporterStub();
            config.ipAddress = address;
            config.bindAddress = bindAddress;
            config.startPort = startPort;
            config.endPort = endPort;
            config.matchType = matchType;
            config.loopback = false;

            var serverConfig = NetLib.Constants.GetServerConfig();
            serverConfig.netcodePrivateKey = NetLib.Constants.NetCodeInsecurePrivateKey;
            server.Start(config, serverConfig);
        }
    }
}
