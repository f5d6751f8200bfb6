// Stand-in for Unity's UnityEngine (not Unity): Instantiate's copy of a GameObject tree, serialized fields only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Alchemy.Serialization;
using UnityEngine.SceneManagement;

namespace UnityEngine;

internal static class Cloner
{
    internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
    {
        var map = new Dictionary<Object, Object>();
        var source = original as GameObject ?? ((Component)original).gameObject;
        var root = CloneTree(source, map);
        foreach (var pair in map) if (pair.Key is Component c && c is not Transform) CopyFields(c, pair.Value, map);
        root.name = source.name + "(Clone)";
        var t = root.transform;
        var st = source.transform;
        if (parent is null) root.MoveToScene(SceneManager.Active);
        else t.Link(parent);
        if (parent is null || worldPositionStays)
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
        var go = new GameObject(source.name, st is RectTransform) { layer = source.layer, tag = source.tag };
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

    // As in Unity, a game's dictionary is not serialized, unless Alchemy serializes it.
    internal static bool IsSerialized(FieldInfo f)
    {
        if (f.IsDefined(typeof(AlchemySerializeFieldAttribute)) && f.DeclaringType.IsDefined(typeof(AlchemySerializeAttribute)))
            return !f.IsStatic && !f.IsInitOnly;
        return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute))
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
            && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)
                && f.DeclaringType.Assembly != typeof(Cloner).Assembly);
    }

    private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
    {
        for (var t = source.GetType(); t != typeof(object) && t != typeof(Object); t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (IsSerialized(f)) f.SetValue(target, Copy(f.GetValue(source), map));
        }
    }

    // A copy of a serialized value (arrays, List, Dictionary, structs and [Serializable] classes) with references into the cloned tree re-pointed.
    private static object Copy(object value, Dictionary<Object, Object> map)
    {
        if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
        if (value is Array a)
        {
            var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map), i);
            return array;
        }
        var type = value?.GetType();
        if (type is { IsGenericType: true } && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
        {
            var copy = Activator.CreateInstance(type);
            if (copy is IDictionary d) foreach (DictionaryEntry e in (IDictionary)value) d[Copy(e.Key, map)] = Copy(e.Value, map);
            else foreach (var item in (IList)value) ((IList)copy).Add(Copy(item, map));
            return copy;
        }
        // An object whose class lacks [Serializable] is returned as is, so the clone shares the
        // original's object. Unity does not serialize such a field, so its clone keeps only what
        // the class's own initialization gives.
        if (value is null || type.IsPrimitive || type.IsEnum || type.Assembly == typeof(object).Assembly
            || !(type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false))) return value;
        var target = Activator.CreateInstance(type, true);
        CopyFields(value, target, map);
        return target;
    }
}
