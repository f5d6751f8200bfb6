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

    public GameObject(string name) : this(name, false)
    {
        MoveToScene(SceneManager.Active);
    }

    internal GameObject(string name, bool rect)
    {
        this.name = name;
        AttachComponent(rect ? new RectTransform() : new Transform());
    }

    public Transform transform => _transform;
    /// <summary>
    /// Any int is stored as the layer here, while Unity accepts only 0 to 31 and reports an error
    /// for other values.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is not
    /// defined in the project's tag list.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy => _activeSelf && (_transform._parent is null || _transform._parent.gameObject.activeInHierarchy);
    public Scene scene => new Scene(_scene?.handle ?? 0);
    internal bool IsLive => _scene != null && !_destroyed;

    public void SetActive(bool value)
    {
        if (_activeSelf == value) return;
        bool was = IsLive && activeInHierarchy;
        _activeSelf = value;
        Lifecycle.OnHierarchyActiveChanged(this, was);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>
    /// Only the requested type is added here, while Unity also adds any components that the type
    /// names through RequireComponent.
    /// </summary>
    public Component AddComponent(Type componentType)
    {
        var c = (Component)Activator.CreateInstance(componentType, true);
        AttachComponent(c);
        if (IsLive && activeInHierarchy) Lifecycle.Wake(c);
        return c;
    }

    internal void AttachComponent(Component c)
    {
        c.gameObject = this;
        _components.Add(c);
        _transform ??= c as Transform;
    }

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

    public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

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
            if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.GetComponent<T>() is { } c) return c;
        }
        return default;
    }

    internal void MoveToScene(SceneData target)
    {
        if (_transform._parent is null)
        {
            _scene?.roots.Remove(this);
            target.roots.Add(this);
        }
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
