// Stand-in for Unity's UnityEngine (not Unity): GameObject with its component list, activation and scene membership.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> _components = new List<Component>();
    internal SceneData _scene;
    private bool _activeSelf = true;
    private Transform _transform;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name, params Type[] components) : this(name, false, null)
    {
        MoveToScene(SceneManager.Active);
        foreach (var type in components) AddComponent(type);
    }

    internal GameObject(string name, bool rect, SceneData scene)
    {
        this.name = name;
        _scene = scene;
        AttachComponent(rect ? new RectTransform() : new Transform());
    }

    public Transform transform => _transform;
    public GameObject gameObject => this;
    public int layer { get; set; }
    public string tag { get; set; } = "Untagged";
    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy => _activeSelf && (_transform._parent is null || _transform._parent.gameObject.activeInHierarchy);
    public Scene scene => new Scene(_scene?.handle ?? 0);
    internal bool IsLive => _scene != null && !_destroyed;

    public bool CompareTag(string value) => tag == value;

    public void SetActive(bool value)
    {
        if (_activeSelf == value) return;
        bool was = IsLive && activeInHierarchy;
        _activeSelf = value;
        Lifecycle.OnHierarchyActiveChanged(this, was);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (var t in req.types)
                if (t != null && GetComponent(t) is null) AddComponent(t);
        var c = (Component)Activator.CreateInstance(componentType, true);
        AttachComponent(c);
        if (IsLive && activeInHierarchy) Lifecycle.Wake(c);
        return c;
    }

    internal void AttachComponent(Component c)
    {
        c.gameObject = this;
        _components.Add(c);
        if (c is Transform t && _transform is null) _transform = t;
    }

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

    public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

    public bool TryGetComponent<T>(out T component)
    {
        component = GetComponent<T>();
        return component != null;
    }

    public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var result = new List<T>();
        CollectInChildren(this, includeInactive, result);
        return result.ToArray();
    }

    private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
    {
        if (!includeInactive && !go.activeInHierarchy) return;
        result.AddRange(go._components.OfType<T>());
        foreach (var child in go._transform._children) CollectInChildren(child.gameObject, includeInactive, result);
    }

    public T GetComponentInParent<T>(bool includeInactive = false)
    {
        for (var t = _transform; t is not null; t = t._parent)
        {
            if (includeInactive || t.gameObject.activeInHierarchy)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
        }
        return default;
    }

    public static GameObject Find(string name)
    {
        return SceneManager.LiveObjects().FirstOrDefault(go => go.name == name);
    }

    internal void MoveToScene(SceneData target)
    {
        if (_transform._parent is null && _scene != null) _scene.roots.Remove(this);
        if (_transform._parent is null && target != null) target.roots.Add(this);
        SetSceneRecursive(target);
    }

    internal void SetSceneRecursive(SceneData target)
    {
        _scene = target;
        foreach (var child in _transform._children) child.gameObject.SetSceneRecursive(target);
    }

    internal IEnumerable<GameObject> SelfAndDescendants()
    {
        yield return this;
        foreach (var child in _transform._children.ToArray())
            foreach (var go in child.gameObject.SelfAndDescendants()) yield return go;
    }
}
