using System;

namespace GameLogic
{
    // The game server's reporters whose services are not here; the server's start and the client's
    // local server both use these (moved out of GameManager).
    public class SpectateManagerStub : GameLogic.Interfaces.ISpectateManager
    {
        public void CheckToRecord(GameLogic.GameServer gameServer, int playerCount) { }
        public void UploadRecording(string recordingId, string recordingName, GameLogic.Stats.Tracker tracker) { }
        public void Stop() { }
    }

    public class RankedDataReporterStub : GameLogic.Interfaces.IRankedDataReporter
    {
        public void Upload(GameLogic.Ranking.Data.MatchResults matchResults) { }
        public void Stop() { }
    }

    public class PlayerStatsUpdaterStub : GameLogic.Interfaces.IPlayerStatsUpdater
    {
		public void UpdateStats(GameLogic.GameServer gameServer, GameLogic.Stats.Tracker tracker) {}
		public void Stop() {}
    }

    public class ErrorReporterStub : GameLogic.Interfaces.IErrorReporter
    {
        public void ReportError(Exception e) { }
        public void Stop() { }
    }
}
