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
    public string tag
    {
        get => gameObject.tag;
        set => gameObject.tag = value;
    }

    public bool CompareTag(string value) => gameObject.CompareTag(value);
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public Component GetComponent(Type type) => gameObject.GetComponent(type);

    public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

    public T[] GetComponents<T>() => gameObject.GetComponents<T>();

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
            if (_behaviourEnabled != value)
            {
                _behaviourEnabled = value;
                Lifecycle.OnEnabledChanged(this);
            }
        }
    }

    public bool isActiveAndEnabled => _behaviourEnabled && gameObject.IsLive && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

    public static ScriptableObject CreateInstance(Type type)
    {
        var so = (ScriptableObject)Activator.CreateInstance(type, true);
        Lifecycle.Send(so, Message.Awake);
        Lifecycle.Send(so, Message.OnEnable);
        return so;
    }
}

public class TextAsset : Object
{
    private readonly byte[] _bytes;

    public TextAsset() : this("")
    {
    }

    public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text))
    {
    }

    internal TextAsset(byte[] bytes)
    {
        _bytes = bytes;
    }

    public byte[] bytes => (byte[])_bytes.Clone();
    public string text => Encoding.UTF8.GetString(_bytes);

    public override string ToString() => text;
}
