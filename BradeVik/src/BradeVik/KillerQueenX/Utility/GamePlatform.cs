using System.IO;
using System.Threading;
using GameLogic;
using UnityEngine;

namespace BradeVik.KillerQueenX.Utility
{
    /// <summary>
    /// The client's platform: a resource is the engine's text asset under Resources/JSON, named
    /// without its extension (prefixPath "Maps/" reads JSON/Maps/...). The other calls are the .NET
    /// platform's; the client's own simulation has no game server behind it.
    /// </summary>
    public class GamePlatform : DotNetGamePlatform
    {
        public static new GamePlatform Instance = new GamePlatform();

        public static string ResourcePath(string name, string prefixPath)
        {
            return "JSON/" + prefixPath + Path.GetFileNameWithoutExtension(name);
        }

        public override Stream LoadResource(string name, string prefixPath = "")
        {
            TextAsset asset = Resources.Load<TextAsset>(ResourcePath(name, prefixPath));
            return asset == null ? null : new MemoryStream(asset.bytes);
        }
    }

    /// <summary>
    /// The platform of the game server that runs on a thread of the client. The engine's assets can
    /// only be read on the main thread, so a resource is queued for GameManager to load there while
    /// this thread waits; the server calls go to that game server.
    /// </summary>
    public class GamePlatformAsync : GamePlatform
    {
        private readonly GameManager gameManager;

        public GamePlatformAsync(GameManager gameManager, GameServer gameServer)
        {
            this.gameManager = gameManager;
            this.gameServer = gameServer;
        }

        public override Stream LoadResource(string name, string prefixPath = "")
        {
            Stream resource = null;
            using (var loaded = new ManualResetEventSlim())
            {
                var request = new GameManager.ResourceLoadRequest();
                request.resourceName = ResourcePath(name, prefixPath);
                request.completionHandler = stream =>
                {
                    resource = stream;
                    loaded.Set();
                };
                gameManager.EnqueueResourceLoadRequest(request);
                loaded.Wait();
            }
            return resource;
        }
    }
}
