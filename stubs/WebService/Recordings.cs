// Stands in for the web service's spectate recordings and the storage that holds them: every match
// that has players is recorded, the game server puts each recording's zip at /recordings/{id}, kept
// in memory, and /spectateRandom hands out the url of one of them.
using System;
using System.Collections.Generic;
using System.Linq;
using GameLogic.WebService.Model;

namespace WebService
{
    public class Recordings
    {
        readonly Dictionary<string, byte[]> uploaded = new Dictionary<string, byte[]>();
        readonly Random random = new Random();

        public RecordMatch.Response RecordMatch(RecordMatch.Request request)
        {
            return new RecordMatch.Response { shouldRecord = request.playerCount > 0, recordingId = Guid.NewGuid().ToString() };
        }

        public void Put(string recordingId, byte[] zip)
        {
            lock (uploaded)
                uploaded[recordingId] = zip;
        }

        public byte[] Get(string recordingId)
        {
            lock (uploaded)
                return uploaded.GetValueOrDefault(recordingId);
        }

        /// <summary>
        /// Where one of the uploaded recordings is served; no answer while there is none.
        /// </summary>
        public SpectateRandom.Response SpectateRandom(string baseUrl)
        {
            lock (uploaded)
            {
                if (uploaded.Count == 0)
                    return null;
                return new SpectateRandom.Response { s3url = baseUrl + "/recordings/" + uploaded.Keys.ElementAt(random.Next(uploaded.Count)) };
            }
        }
    }
}
