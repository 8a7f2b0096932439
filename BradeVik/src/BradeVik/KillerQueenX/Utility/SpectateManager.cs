/*
 * Fetches a random recorded match from the matchmaker, downloads its zip and plays it back in the
 * local simulation. SpectateRandomMatch clears recordingData and runs FetchRandomRecording as a
 * coroutine on GameManager. StartRandomRecordingPlayback waits for recordingData to be set, then
 * passes its stream to the game's LoadRecording. LoadNextMatch stops the running playback and
 * starts that cycle again, so recordingData is the state shared by every step: null while a fetch
 * is under way.
 */
using System.Collections;
using System.IO;
using GameLogic.WebService.Model;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace BradeVik.KillerQueenX.Utility
{
    /// <summary>
    /// Spectating: fetches a random recorded match from the web service and plays it back through
    /// the local simulation (GameManager.SpectateRandom starts one), going on to the next match
    /// when a recording ends. A recording is a zip of the match stream and a .json description of
    /// it (RecordingData).
    /// </summary>
    public static class SpectateManager
    {
        public class RecordingData
        {
            public class PlayerData
            {
                public string playerID;
                public string nickname;
                /// <summary>
                /// "Blue" or "Red" (the gold team).
                /// </summary>
                public string team;
                public string rankedRating;
                public string league;
            }

            public int firstMapId;
            public PlayerData[] playerData;

            /// <summary>
            /// The match stream is not part of the JSON description; ReadRecording fills it in from
            /// the zip's other entry.
            /// </summary>
            [JsonIgnore]
            public Stream stream;
        }

        /// <summary>
        /// The recording fetched last; null while one is being fetched.
        /// </summary>
        public static RecordingData recordingData;

        public static void WaitForRecording()
        {
            recordingData = null;
        }

        public static void SpectateRandomMatch()
        {
            recordingData = null;
            GameManager.GMInstance.StartCoroutine(FetchRandomRecording());
        }

        public static void StartPlayback(Stream stream)
        {
            GameManager.GMInstance.localSim.game.LoadRecording(stream);
        }

        public static IEnumerator StartRandomRecordingPlayback(GameManager gameManager)
        {
            SpectateRandomMatch();
            // Yields one frame per pass until FetchRandomRecording stores a recording.
            while (recordingData == null)
            {
                yield return null;
            }
            StartPlayback(recordingData.stream);
        }

        /// <summary>
        /// Called when the recording being played has ended.
        /// </summary>
        public static void LoadNextMatch()
        {
            var gameManager = GameManager.GMInstance;
            // Playback is stopped before the next recording is requested.
            gameManager.localSim.game.spectateRecorder.StopPlayback();
            gameManager.StartCoroutine(StartRandomRecordingPlayback(gameManager));
        }

        private static IEnumerator FetchRandomRecording()
        {
            var request = new SpectateRandom.Request { playerId = GameManager.GMInstance.platformClient.GetAccount().playerId };
            SpectateRandom.Response response = null;
            // The error callback does nothing, so a failed request leaves response null and the
            // coroutine ends with recordingData still null.
            yield return MatchmakerClient.Post<SpectateRandom.Response>("/spectateRandom", request, r => response = r, e => { });
            if (response == null)
            {
                yield break;
            }

            // The whole zip is buffered in memory, since ReadRecording needs the full byte array.
            var download = new UnityWebRequest(response.s3url);
            download.downloadHandler = new DownloadHandlerBuffer();
            yield return download.SendWebRequest();
            if (download.isNetworkError || download.isHttpError)
            {
                UnityEngine.Debug.Log("Could not download the recording: " + download.error);
                yield break;
            }

            recordingData = ReadRecording(download.downloadHandler.data);
        }

        private static RecordingData ReadRecording(byte[] zipBytes)
        {
            RecordingData data = null;
            Stream stream = null;
            // Each file entry is copied into its own MemoryStream. Entries ending in .json become
            // the RecordingData, and any other file becomes the match stream; with two such files,
            // the one read later is kept.
            using (var zip = new ZipFile(new MemoryStream(zipBytes)))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (!entry.IsFile)
                    {
                        continue;
                    }

                    var content = new MemoryStream();
                    zip.GetInputStream(entry).CopyTo(content);
                    // Rewinds the copy so the JSON reader or the playback starts at its first
                    // byte.
                    content.Position = 0;
                    if (entry.Name.EndsWith(".json"))
                    {
                        data = JsonConvert.DeserializeObject<RecordingData>(new StreamReader(content).ReadToEnd());
                    }
                    else
                    {
                        stream = content;
                    }
                }
            }

            // Joins the stream to the description after the zip is closed; the MemoryStream copies
            // stay readable.
            data.stream = stream;
            return data;
        }
    }
}
