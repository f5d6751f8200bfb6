// Stand-in for Unity's UnityEngine (not Unity): plain transform hierarchy (local TRS, world values by the parent chain) and RectTransform.
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    internal Transform _parent;
    internal readonly List<Transform> _children = new List<Transform>();
    public Vector3 localPosition { get; set; } = Vector3.zero;
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Vector3 position
    {
        get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
        set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent is null ? localRotation : _parent.rotation * localRotation;
        set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }


    public Vector3 eulerAngles => rotation.eulerAngles;
    public Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

    public Vector3 forward => rotation * Vector3.forward;
    public Transform parent => _parent;
    public Transform root => _parent is null ? this : _parent.root;

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }

    public Vector3 TransformPoint(Vector3 point)
    {
        var local = localRotation * Vector3.Scale(localScale, point) + localPosition;
        return _parent is null ? local : _parent.TransformPoint(local);
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        var p = _parent is null ? point : _parent.InverseTransformPoint(point);
        return Vector3.Scale(Quaternion.Inverse(localRotation) * (p - localPosition), Reciprocal(localScale));
    }

    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

    public void SetParent(Transform newParent, bool worldPositionStays = true)
    {
        if (newParent == _parent) return;
        var worldPosition = position;
        var worldRotation = rotation;
        var worldScale = lossyScale;
        var go = gameObject;
        bool wasRunning = go.IsLive && go.activeInHierarchy;
        Link(newParent);
        if (worldPositionStays)
        {
            position = worldPosition;
            rotation = worldRotation;
            localScale = newParent is null ? worldScale : Vector3.Scale(worldScale, Reciprocal(newParent.lossyScale));
        }
        Lifecycle.OnHierarchyActiveChanged(go, wasRunning);
    }

    internal void Link(Transform newParent)
    {
        var go = gameObject;
        if (_parent is null) go._scene?.roots.Remove(go);
        else _parent._children.Remove(this);
        _parent = newParent;
        if (newParent is null) go._scene?.roots.Add(go);
        else
        {
            newParent._children.Add(this);
            go.SetSceneRecursive(newParent.gameObject._scene);
        }
    }

    internal static Vector3 Reciprocal(Vector3 v) => new Vector3(
        v.x == 0f ? 0f : 1f / v.x, v.y == 0f ? 0f : 1f / v.y, v.z == 0f ? 0f : 1f / v.z);
}

public sealed class RectTransform : Transform
{
    public enum Axis
    {
        Horizontal,
        Vertical
    }

    public Vector2 sizeDelta { get; set; }

    /// <summary>
    /// The size is written straight into sizeDelta. Unity subtracts the parent's extent between the
    /// anchors, so the two agree only when the anchors coincide.
    /// </summary>
    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
    }
}
