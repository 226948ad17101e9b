// Stand-in for Unity's Addressables and ResourceManagement packages: scenes are names. A load or
// unload finishes at once; the loaded scene names are kept in order (Single replaces them all), an
// unload with autoReleaseHandle releases its handle so that IsValid() turns false, and the host may
// hand in a builder for a scene name, run when that scene loads.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal string sceneName;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public class AsyncOperationHandle<TObject>
    {
        internal bool released;
        public bool IsDone { get; internal set; }
        public AsyncOperationStatus Status { get; internal set; }
        public TObject Result { get; internal set; }
        public bool IsValid() => !released;
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        /// <summary>Here the key is the scene's name.</summary>
        public AssetReference(string guid) => RuntimeKey = guid;

        public object RuntimeKey { get; }

        public AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode = LoadSceneMode.Single,
            bool activateOnLoad = true, int priority = 100) => Addressables.LoadSceneAsync(this, loadMode, activateOnLoad);
    }

    public static class Addressables
    {
        public static readonly List<string> loadedScenes = new();
        public static readonly Dictionary<string, Action> sceneBuilders = new();

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key,
            LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true)
        {
            string sceneName = (string)(key is AssetReference reference ? reference.RuntimeKey : key);
            if (loadMode == LoadSceneMode.Single) loadedScenes.Clear();
            loadedScenes.Add(sceneName);
            if (sceneBuilders.TryGetValue(sceneName, out var build)) build();
            return Done(sceneName);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle,
            bool autoReleaseHandle = true)
        {
            loadedScenes.Remove(handle.Result.sceneName);
            handle.released = autoReleaseHandle;
            return Done(handle.Result.sceneName);
        }

        private static AsyncOperationHandle<SceneInstance> Done(string sceneName) => new()
        {
            IsDone = true,
            Status = AsyncOperationStatus.Succeeded,
            Result = new SceneInstance { sceneName = sceneName }
        };
    }
}
