/*
 * Loads Unity asset bundles from StreamingAssets and looks up assets in them.
 * LoadMainAssetBundleEnumerator runs as a coroutine. It loads the shared UI and player sprite
 * bundles once, then swaps the screen-specific main bundle when a different name is asked for,
 * sending a loading event after each load. AsyncLoadAssetBundle reads the file on a worker thread,
 * creates the bundle asynchronously and hands it back through a callback. LoadAsset and
 * PrefetchAssetAsync then search the three held bundles in the same order.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

public class AssetSystem
{
    /// <summary>
    /// Bundle file names, joined to baseAssetBundlePath by AsyncLoadAssetBundle; for example
    /// bundleGameplayName resolves to streamingAssetsPath/assets_gameplay.
    /// </summary>
    public static string bundleMainMenuName = "assets_mainmenu";
    public static string bundleTeamSelectionName = "assets_teamselection";
    public static string bundleGameplayName = "assets_gameplay";
    public static string bundlePostMatchName = "assets_postmatch";
    public static string bundlePlayerSpritesName = "assets_playersprites";
    public static string bundleSharedUIName = "assets_sharedui";
    public static string GameConfigurationPath = "Assets/Resources/JSON/GameConfiguration.json";
    /// <summary>
    /// Screen-specific bundle, replaced whenever LoadMainAssetBundleEnumerator is given a different
    /// name; the other two bundles stay loaded once set.
    /// </summary>
    private AssetBundle assetBundle;
    private AssetBundle playerSpritesBundle;
    private AssetBundle sharedUIBundle;
    private string baseAssetBundlePath;
    /// <summary>
    /// Assets fetched by PrefetchAssetAsync are kept here so that a reference to each is held; the
    /// list is emptied at the start of every main bundle load.
    /// </summary>
    private List<UnityEngine.Object> prefetchedAssets = new List<UnityEngine.Object>();

    public AssetSystem()
    {
        baseAssetBundlePath = Application.streamingAssetsPath;

    }

    public IEnumerator LoadMainAssetBundleEnumerator(string bundleName)
    {
        var gm = GameManager.GMInstance;
        
        // Prefetched references from the previous screen are dropped before the new bundles load.
        prefetchedAssets.Clear();
        // Load Shared UI
        if (sharedUIBundle == null)
        {
            yield return AsyncLoadAssetBundle(bundleSharedUIName, (AssetBundle bundle) =>
            {
                sharedUIBundle = bundle;
            });
            GameManager.GMInstance.loadingEventManager.SendEvent(LoadingEventManager.LoadEvent.AssetsLoadedShared);
        }

        // Load Player Sprites
        if (playerSpritesBundle == null)
        {
            yield return AsyncLoadAssetBundle(bundlePlayerSpritesName, (AssetBundle bundle) =>
            {
                playerSpritesBundle = bundle;
            });
            GameManager.GMInstance.loadingEventManager.SendEvent(LoadingEventManager.LoadEvent.AssetsLoadedPlayerSprites);
        }

        // A null or differently named main bundle triggers a swap; asking again for the current
        // name loads nothing.
        if (assetBundle == null || assetBundle.name != bundleName)
        {
            // The old bundle is set aside and unloaded only after the new one is assigned, so
            // assetBundle is never null during the swap.
            AssetBundle bundleToUnload = null;
            if (assetBundle != null)
            {
                bundleToUnload = assetBundle;
            }
            
            yield return AsyncLoadAssetBundle(bundleName, (AssetBundle bundle) =>
            {
                assetBundle = bundle;
            });
            
            GameManager.GMInstance.loadingEventManager.SendEvent(LoadingEventManager.LoadEvent.AssetsLoadedMain);

            
            if (bundleToUnload != null)
            {
                // Runs last, after AssetsLoadedMain has been sent.
                yield return UnloadBundleEnumerator(bundleToUnload);
            }
        }
    }

    IEnumerator UnloadBundleEnumerator(AssetBundle bundleToUnload)
    {
        var name = bundleToUnload.name;
        // Unload(false) releases the bundle but leaves objects already loaded from it alive;
        // UnloadUnusedAssets then frees those that nothing references.
        bundleToUnload.Unload(false);
        yield return Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// A coroutine cannot return a value, so the loaded bundle is delivered through
    /// assignmentCallback once the request completes.
    /// </summary>
    IEnumerator AsyncLoadAssetBundle(string bundleName, System.Action<AssetBundle> assignmentCallback)
    {
        string path = Path.Combine(baseAssetBundlePath, bundleName);

        byte[] bytes = null;
        // The disk read runs on a worker thread so the main thread keeps yielding frames instead
        // of blocking.
        var thread = new Thread( () =>
        {
            bytes = File.ReadAllBytes(path);
        });
        thread.Start();
        
        while (thread.ThreadState == System.Threading.ThreadState.Running)
        {
            yield return null;
        }
        
        var async = AssetBundle.LoadFromMemoryAsync(bytes);
        async.priority = (int)UnityEngine.ThreadPriority.BelowNormal;
        async.allowSceneActivation = false;
        // Polls once per frame; when progress reaches 0.9, allowSceneActivation is switched back
        // on.
        while (! async.isDone)
        {
            if (async.progress >= 0.9f)
            {
                async.allowSceneActivation = true;
            }
            yield return null;
        }

        AssetBundle _assetBundle = async.assetBundle;
        assignmentCallback(_assetBundle);

        yield break;
    }

    public T LoadAsset<T>(string name, string path) where T : UnityEngine.Object
    {
        return LoadAsset<T>(name);
    }
    
    /// <summary>
    /// Search order is main bundle, then shared UI, then player sprites, so a name in the main
    /// bundle hides the same name in the others. Before the first screen with assets has loaded
    /// its bundles (the main one is loaded last) there is no asset.
    /// </summary>
    public T LoadAsset<T>(string name) where T : UnityEngine.Object
    {
        T sprite = default(T);
        if (assetBundle == null)
            return sprite;
        
        sprite = assetBundle.LoadAsset<T>(name);
        if (sprite)
            return sprite;
        sprite = sharedUIBundle.LoadAsset<T>(name);
        if (sprite)
            return sprite;
        sprite = playerSpritesBundle.LoadAsset<T>(name);
        return sprite;
    }

    public IEnumerator PrefetchAssetAsync<T>(string name)
    {
        // Needs all three bundles loaded, because each one is used without a null check; only the
        // first bundle that has the name contributes an asset.
        var request = assetBundle.LoadAssetAsync<T>(name);
        yield return request;
        if (request.asset != null)
        {
            prefetchedAssets.Add(request.asset);
            yield break;
        }
        
        request = sharedUIBundle.LoadAssetAsync<T>(name);
        yield return request;
        if (request.asset != null)
        {
            prefetchedAssets.Add(request.asset);
            yield break;
        }
        
        request = playerSpritesBundle.LoadAssetAsync<T>(name);
        yield return request;
        if (request.asset != null)
        {
            prefetchedAssets.Add(request.asset);
        }
    }
    
    public AudioClip LoadAudioClip(AudioConfig.AudioClipConfig config)
    {
        return LoadAsset<AudioClip>(config.fileName);
    }
    
    public AudioEvent LoadAudioEvent(AudioEventConfig.AudioEventAssetConfig config)
    {
        return LoadAsset<AudioEvent>(config.fileName);
    }

    public void DEBUGLoadMainBundle(string bundleName)
    {
        // Synchronous load that sets only the main bundle and does not unload the one it replaces.
        assetBundle = AssetBundle.LoadFromFile(Path.Combine(baseAssetBundlePath, bundleName));
    }
}
