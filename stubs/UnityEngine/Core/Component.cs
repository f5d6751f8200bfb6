// Stand-in for Unity's UnityEngine (not Unity): Component, Behaviour, MonoBehaviour, ScriptableObject and TextAsset.
using System;
using System.Text;

namespace UnityEngine;

public class Component : Object
{
    internal bool _wasAwoken;
    internal bool _onEnableSent;
    internal bool _startSent;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    /// <summary>
    /// Plain string comparison, so a tag that is not defined just gives false in this stub, whereas
    /// Unity reports an error for it.
    /// </summary>
    public bool CompareTag(string value) => gameObject.tag == value;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

    public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
}

public class Behaviour : Component
{
    internal bool _behaviourEnabled = true;

    public bool enabled
    {
        get => _behaviourEnabled;
        set
        {
            if (_behaviourEnabled == value) return;
            _behaviourEnabled = value;
            Lifecycle.OnEnabledChanged(this);
        }
    }

    public bool isActiveAndEnabled => _behaviourEnabled && gameObject.IsLive && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        var so = (T)Activator.CreateInstance(typeof(T), true);
        so.Awaken();
        return so;
    }

    internal void Awaken()
    {
        Lifecycle.Send(this, Message.Awake);
        Lifecycle.Send(this, Message.OnEnable);
    }
}

public class TextAsset : Object
{
    private readonly byte[] _bytes;

    internal TextAsset(byte[] bytes) => _bytes = bytes;

    public byte[] bytes => (byte[])_bytes.Clone();
    public string text => Encoding.UTF8.GetString(_bytes);
}
