// Stand-in for Unity's UnityEngine (not Unity): Instantiate's copy of a GameObject tree or an asset, serialized fields only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine;

internal static class Cloner
{
    internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
    {
        if (original is null || original._destroyed)
            throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<Object, Object>();
        var source = original as GameObject ?? (original as Component)?.gameObject;
        if (source is null)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        var root = CloneTree(source, map);
        foreach (var pair in map) if (pair.Key is Component c && c is not Transform) CopyFields(c, pair.Value, map);
        root.name = source.name + "(Clone)";
        var t = root.transform;
        var st = source.transform;
        if (parent is null) root.MoveToScene(SceneManager.Active);
        else t.Link(parent);
        if (position.HasValue)
        {
            t.position = position.Value;
            t.rotation = rotation.Value;
        }
        else if (parent is null || worldPositionStays)
        {
            t.position = st.position;
            t.rotation = st.rotation;
            t.localScale = parent is null ? st.lossyScale : Vector3.Scale(st.lossyScale, Transform.Reciprocal(parent.lossyScale));
        }
        Lifecycle.ActivateTree(root);
        return map[original];
    }

    private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
    {
        var st = source.transform;
        var go = new GameObject(source.name, st is RectTransform, null)
        {
            layer = source.layer,
            tag = source.tag,
            hideFlags = source.hideFlags
        };
        if (!source.activeSelf) go.SetActive(false);
        map[source] = go;
        map[st] = go.transform;
        go.transform.localPosition = st.localPosition;
        go.transform.localRotation = st.localRotation;
        go.transform.localScale = st.localScale;
        if (st is RectTransform rt) ((RectTransform)go.transform).sizeDelta = rt.sizeDelta;
        foreach (var c in source._components)
        {
            if (c is Transform) continue;
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            go.AttachComponent(copy);
            if (c is Behaviour b) ((Behaviour)copy)._behaviourEnabled = b._behaviourEnabled;
            map[c] = copy;
        }
        foreach (var child in st._children) CloneTree(child.gameObject, map).transform.Link(go.transform);
        return go;
    }

    internal static bool IsSerialized(FieldInfo f)
    {
        return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute))
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
            && !typeof(Delegate).IsAssignableFrom(f.FieldType);
    }

    private static readonly object Skip = new object();

    private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
    {
        for (var t = source.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var value = IsSerialized(f) ? Copy(f.GetValue(source), map, depth) : Skip;
                if (value != Skip) f.SetValue(target, value);
            }
        }
    }

    private static object Copy(object value, Dictionary<Object, Object> map, int depth)
    {
        if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
        var type = value?.GetType();
        bool system = type?.Assembly == typeof(object).Assembly;
        if (value is null || value is string || type.IsPrimitive || type.IsEnum || (system && type.IsValueType) || depth > 10) return value;
        var list = value is Array a ? Array.CreateInstance(type.GetElementType(), a.Length)
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? (IList)Activator.CreateInstance(type) : null;
        if (list != null)
        {
            int i = 0;
            foreach (var item in (IList)value)
            {
                var copy = Copy(item, map, depth + 1);
                copy = copy == Skip ? item : copy;
                if (list.IsFixedSize) list[i++] = copy;
                else list.Add(copy);
            }
            return list;
        }
        if (value is IDictionary dict && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
        {
            var copy = (IDictionary)Activator.CreateInstance(type);
            foreach (DictionaryEntry e in dict)
            {
                var v = Copy(e.Value, map, depth + 1);
                copy[Copy(e.Key, map, depth + 1)] = v == Skip ? e.Value : v;
            }
            return copy;
        }
        if (system || value is Delegate || !(type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false))) return Skip;
        var target = type.IsValueType ? Activator.CreateInstance(type) : CreateObject(type);
        CopyFields(value, target, map, depth + 1);
        return target;
    }

    internal static object CreateObject(Type type)
    {
        return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(type, true)
            : RuntimeHelpers.GetUninitializedObject(type);
    }
}
