// Stand-in for Unity's UnityEngine.SceneManagement (not Unity): scenes built from JSON scene assets, loaded on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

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
    internal bool isLoaded;
    internal bool isBoot;
    internal readonly List<GameObject> roots = new List<GameObject>();
}

public readonly record struct Scene(int handle)
{
    internal SceneData Data => SceneManager.Find(handle);
    public string name => Data?.name;
    public string path => Data?.path;
    public bool isLoaded => Data?.isLoaded ?? false;
    public bool IsBoot => Data?.isBoot ?? false;

    public bool IsValid() => isLoaded;

    public GameObject[] GetRootGameObjects() => Data?.roots.ToArray() ?? Array.Empty<GameObject>();
}

public static class SceneManager
{
    private static readonly Dictionary<int, SceneData> _all = new Dictionary<int, SceneData>();
    private static readonly List<SceneData> _loaded = new List<SceneData>();
    private static SceneData _active;
    private static SceneData _dontDestroy;
    private static int _nextHandle;

    public static event Action<Scene, LoadSceneMode> sceneLoaded;
    public static event Action<Scene> sceneUnloaded;

    public static int sceneCount => _loaded.Count;

    internal static SceneData Active => _active ??= Create("Untitled", "");

    internal static SceneData DontDestroyScene => _dontDestroy ??= CreateData("DontDestroyOnLoad", "DontDestroyOnLoad");

    internal static SceneData Find(int handle) => _all.TryGetValue(handle, out var data) ? data : null;

    public static Scene GetActiveScene() => new Scene(Active.handle);

    public static bool SetActiveScene(Scene scene)
    {
        var data = scene.Data;
        if (data == null || !data.isLoaded || data == _dontDestroy) return false;
        _active = data;
        return true;
    }

    public static Scene GetSceneAt(int index) => new Scene(_loaded[index].handle);

    public static Scene GetSceneByName(string name)
    {
        return new Scene(_loaded.FirstOrDefault(s => s.name == name || s.path == name)?.handle ?? 0);
    }

    public static void LoadBootScene(string address)
    {
        if (_active != null && _active.path == "" && _active.roots.Count == 0) Unload(_active);
        var data = Create(address.Substring(address.LastIndexOf('/') + 1), address);
        data.isBoot = true;
        _active = data;
        AssetStore.BuildScene(address, data);
        EngineLoop.Run(() => sceneLoaded?.Invoke(new Scene(data.handle), LoadSceneMode.Single));
        EngineLoop.RunAfterSceneLoad();
    }

    public static AsyncOperation LoadSceneAsync(string address, LoadSceneMode mode = LoadSceneMode.Single)
    {
        if (!AssetStore.Exists(address))
            throw new ArgumentException($"Scene '{address}' is not an asset under '{AssetStore.Root}'.");
        var operation = new AsyncOperation();
        EngineLoop.Enqueue(EnginePhase.Update, () =>
        {
            if (mode == LoadSceneMode.Single) foreach (var other in _loaded.Where(s => !s.isBoot).ToList()) Unload(other);
            var data = Create(address.Substring(address.LastIndexOf('/') + 1), address);
            if (mode == LoadSceneMode.Single) _active = data;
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

    public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

    public static AsyncOperation UnloadSceneAsync(Scene scene)
    {
        var data = scene.Data;
        if (data == null || !data.isLoaded || data == _dontDestroy)
            throw new ArgumentException("Scene to unload is invalid.");
        var operation = new AsyncOperation();
        EngineLoop.Enqueue(EnginePhase.Update, () =>
        {
            if (data.isLoaded) Unload(data);
            operation.Complete();
        });
        return operation;
    }

    internal static IEnumerable<GameObject> LiveObjects(bool includeInactive = false)
    {
        var scenes = _dontDestroy == null ? _loaded.ToList() : _loaded.Append(_dontDestroy).ToList();
        return scenes.SelectMany(s => s.roots.ToList()).SelectMany(r => r.SelfAndDescendants()).Where(g => includeInactive || g.activeInHierarchy).ToList();
    }

    private static void Unload(SceneData data)
    {
        foreach (var root in data.roots.ToList()) Lifecycle.DestroyNow(root);
        data.isLoaded = false;
        _loaded.Remove(data);
        if (_active == data) _active = _loaded.FirstOrDefault();
        EngineLoop.Run(() => sceneUnloaded?.Invoke(new Scene(data.handle)));
    }

    private static SceneData Create(string name, string path)
    {
        var data = CreateData(name, path);
        _loaded.Add(data);
        return data;
    }

    private static SceneData CreateData(string name, string path)
    {
        var data = new SceneData { handle = ++_nextHandle, name = name, path = path, isLoaded = true };
        _all[data.handle] = data;
        return data;
    }
}
