// Stand-in for Unity's UnityEngine.SceneManagement (not Unity): scenes built from JSON scene assets, loaded on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

/// <summary>
/// Scenes are records kept by handle and numbered from one in creation order. A load or unload
/// queues its work for the next Update phase, builds root objects from assets, and raises
/// sceneLoaded or sceneUnloaded through the engine loop. The don't-destroy scene is created the
/// first time it is used.
/// </summary>
public enum LoadSceneMode
{
    Single,
    Additive
}

internal sealed class SceneData
{
    internal int handle;
    internal string name;
    internal string path;
    internal bool isLoaded = true;
    internal bool isBoot;
    internal readonly List<GameObject> roots = new List<GameObject>();
}

public readonly record struct Scene(int handle)
{
    internal SceneData Data => SceneManager.Find(handle);
    public string name => Data?.name;
    public string path => Data?.path;
    public bool isLoaded => Data?.isLoaded ?? false;

    public GameObject[] GetRootGameObjects() => Data?.roots.ToArray() ?? Array.Empty<GameObject>();
}

public static class SceneManager
{
    private static readonly Dictionary<int, SceneData> _all = new Dictionary<int, SceneData>();
    private static readonly List<SceneData> _loaded = new List<SceneData>();
    private static SceneData _dontDestroy;

    public static event Action<Scene, LoadSceneMode> sceneLoaded;
    public static event Action<Scene> sceneUnloaded;

    public static int sceneCount => _loaded.Count;

    internal static SceneData Active { get; private set; }

    internal static SceneData DontDestroyScene => _dontDestroy ??= CreateData("DontDestroyOnLoad", "DontDestroyOnLoad");

    internal static SceneData Find(int handle) => _all.GetValueOrDefault(handle);

    /// <summary>
    /// This returns true for any scene, even an unloaded or invalid one, unlike Unity, which
    /// returns false then.
    /// </summary>
    public static bool SetActiveScene(Scene scene)
    {
        Active = scene.Data;
        return true;
    }

    public static Scene GetSceneAt(int index) => new Scene(_loaded[index].handle);

    // The host's first scene, loaded at once; it stays loaded when a scene is loaded with Single.
    public static void LoadBootScene(string address)
    {
        var data = Create(address);
        data.isBoot = true;
        Active = data;
        AssetStore.BuildScene(address, data);
        EngineLoop.Run(() => sceneLoaded?.Invoke(new Scene(data.handle), LoadSceneMode.Single));
        EngineLoop.RunAfterSceneLoad();
    }

    public static AsyncOperation LoadSceneAsync(string address, LoadSceneMode mode = LoadSceneMode.Single)
    {
        var operation = new AsyncOperation();
        EngineLoop.Enqueue(EnginePhase.Update, () =>
        {
            if (mode == LoadSceneMode.Single) _loaded.Where(s => !s.isBoot).ToList().ForEach(Unload);
            var data = Create(address);
            if (mode == LoadSceneMode.Single) Active = data;
            try
            {
                AssetStore.BuildScene(address, data);
                EngineLoop.Run(() => sceneLoaded?.Invoke(new Scene(data.handle), mode));
            }
            finally
            {
                operation.Complete();
            }
        });
        return operation;
    }

    public static AsyncOperation UnloadSceneAsync(Scene scene)
    {
        var data = scene.Data;
        var operation = new AsyncOperation();
        EngineLoop.Enqueue(EnginePhase.Update, () =>
        {
            Unload(data);
            operation.Complete();
        });
        return operation;
    }

    internal static IEnumerable<GameObject> LiveObjects(bool includeInactive)
    {
        var scenes = _dontDestroy == null ? _loaded.ToList() : _loaded.Append(_dontDestroy).ToList();
        return scenes.SelectMany(s => s.roots.ToList()).SelectMany(r => r.SelfAndDescendants()).Where(g => includeInactive || g.activeInHierarchy).ToList();
    }

    private static void Unload(SceneData data)
    {
        foreach (var root in data.roots.ToList()) Lifecycle.DestroyNow(root);
        data.isLoaded = false;
        _loaded.Remove(data);
        if (Active == data) Active = _loaded.FirstOrDefault();
        EngineLoop.Run(() => sceneUnloaded?.Invoke(new Scene(data.handle)));
    }

    private static SceneData Create(string address)
    {
        var data = CreateData(address.Substring(address.LastIndexOf('/') + 1), address);
        _loaded.Add(data);
        return data;
    }

    private static SceneData CreateData(string name, string path)
    {
        var data = new SceneData { handle = _all.Count + 1, name = name, path = path };
        _all[data.handle] = data;
        return data;
    }
}
