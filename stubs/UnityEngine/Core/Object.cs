// Stand-in for Unity's UnityEngine (not Unity): base Object with Instantiate, Destroy and Find over the loaded scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine;

[Flags]
public enum HideFlags
{
    None = 0,
    DontSaveInBuild = 16,
    HideAndDontSave = 61
}

public enum FindObjectsInactive
{
    Exclude,
    Include
}

public enum FindObjectsSortMode
{
    None,
    InstanceID
}

public class Object
{
    private static int _nextId;
    private readonly int _instanceId = ++_nextId;
    private string _name = "";
    internal bool _destroyed;

    public string name
    {
        get => this is Component c && c.gameObject is not null ? c.gameObject.name : _name;
        set
        {
            if (this is Component c && c.gameObject is not null) c.gameObject.name = value;
            else _name = value ?? "";
        }
    }

    public HideFlags hideFlags { get; set; }

    public int GetInstanceID() => _instanceId;

    public override int GetHashCode() => _instanceId;

    public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);

    public override string ToString() => _destroyed ? "null" : $"{name} ({GetType().FullName})";

    private static bool IsNull(Object o) => o is null || o._destroyed;

    public static bool operator ==(Object a, Object b)
    {
        bool aNull = IsNull(a);
        bool bNull = IsNull(b);
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object o) => !IsNull(o);

    public static T Instantiate<T>(T original, Transform parent = null, bool worldPositionStays = false) where T : Object =>
        (T)Cloner.Clone(original, parent, worldPositionStays);

    public static void Destroy(Object obj) => Lifecycle.QueueDestroy(obj);

    /// <summary>
    /// For a child object, this stub moves its whole root hierarchy. Unity applies
    /// DontDestroyOnLoad only to root objects and warns otherwise.
    /// </summary>
    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? ((Component)target).gameObject;
        go.transform.root.gameObject.MoveToScene(SceneManager.DontDestroyScene);
    }

    public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>().FirstOrDefault();

    public static T[] FindObjectsByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

    public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
    {
        var found = new List<T>();
        foreach (var go in SceneManager.LiveObjects(findObjectsInactive == FindObjectsInactive.Include))
        {
            if (go is T t) found.Add(t);
            found.AddRange(go._components.OfType<T>());
        }
        if (sortMode == FindObjectsSortMode.InstanceID) found.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
        return found.ToArray();
    }
}
