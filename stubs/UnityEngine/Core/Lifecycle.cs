// Stand-in for Unity's UnityEngine (not Unity): script messages found by reflection, activation and deferred destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

internal enum Message
{
    Awake,
    OnEnable,
    Start,
    FixedUpdate,
    Update,
    LateUpdate,
    OnDisable,
    OnDestroy
}

internal static class Lifecycle
{
    private static readonly Dictionary<Type, MethodInfo[]> _messages = new Dictionary<Type, MethodInfo[]>();
    private static readonly List<Component> _ticking = new List<Component>();
    private static readonly List<Object> _destroyQueue = new List<Object>();

    private static MethodInfo[] MessagesOf(Type type)
    {
        if (!_messages.TryGetValue(type, out var methods))
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            methods = new MethodInfo[8];
            foreach (Message m in Enum.GetValues(typeof(Message)))
                for (var t = type; t != typeof(Object) && methods[(int)m] == null; t = t.BaseType)
                    methods[(int)m] = t.GetMethod(m.ToString(), flags, null, Type.EmptyTypes, null);
            _messages[type] = methods;
        }
        return methods;
    }

    internal static void Send(Object target, Message message)
    {
        var method = MessagesOf(target.GetType())[(int)message];
        if (method != null) EngineLoop.Run(() => method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null));
    }

    private static bool IsRunning(Component c) =>
        !c._destroyed && (c is not Behaviour b || b._behaviourEnabled) && c.gameObject.IsLive && c.gameObject.activeInHierarchy;

    internal static void Wake(Component c)
    {
        var go = c.gameObject;
        if (c._destroyed || !go.IsLive || !go.activeInHierarchy) return;
        if (!c._wasAwoken)
        {
            c._wasAwoken = true;
            if (MessagesOf(c.GetType())[(int)Message.Start..((int)Message.LateUpdate + 1)].Any(m => m != null)) _ticking.Add(c);
            Send(c, Message.Awake);
        }
        if (!c._onEnableSent && IsRunning(c))
        {
            c._onEnableSent = true;
            Send(c, Message.OnEnable);
        }
    }

    private static void Activate(GameObject go)
    {
        foreach (var c in go._components.ToArray()) Wake(c);
        foreach (var child in go.transform._children.ToArray())
            if (child.gameObject.activeSelf && go.activeInHierarchy) Activate(child.gameObject);
    }

    private static void Deactivate(GameObject go)
    {
        foreach (var obj in go.SelfAndDescendants()) foreach (var c in obj._components.ToArray()) Disable(c);
    }

    private static void Disable(Component c)
    {
        if (c._onEnableSent)
        {
            c._onEnableSent = false;
            Send(c, Message.OnDisable);
        }
    }

    internal static void OnHierarchyActiveChanged(GameObject go, bool wasRunning)
    {
        bool now = go.IsLive && go.activeInHierarchy;
        if (!wasRunning && now) Activate(go);
        else if (wasRunning && !now) Deactivate(go);
    }

    internal static void ActivateTree(GameObject root)
    {
        if (root.IsLive && root.activeInHierarchy) Activate(root);
    }

    internal static void OnEnabledChanged(Behaviour b)
    {
        if (b._behaviourEnabled) Wake(b);
        else Disable(b);
    }

    internal static void RunFrameMessages(EnginePhase phase)
    {
        _ticking.RemoveAll(c => c._destroyed);
        var snapshot = _ticking.ToArray();
        if (phase != EnginePhase.LateUpdate)
        {
            foreach (var c in snapshot)
            {
                bool wanted = phase == EnginePhase.Update || MessagesOf(c.GetType())[(int)Message.FixedUpdate] != null;
                if (!c._startSent && wanted && IsRunning(c))
                {
                    c._startSent = true;
                    Send(c, Message.Start);
                }
            }
        }
        foreach (var c in snapshot) if (c._startSent && IsRunning(c)) Send(c, Message.FixedUpdate + (int)phase);
    }

    internal static void QueueDestroy(Object target) => _destroyQueue.Add(target);

    internal static void ProcessDestroyQueue()
    {
        while (_destroyQueue.Count > 0)
        {
            var due = _destroyQueue.ToList();
            _destroyQueue.Clear();
            due.ForEach(DestroyNow);
        }
    }

    internal static void DestroyNow(Object target)
    {
        if (target is null || target._destroyed) return;
        if (target is GameObject go)
        {
            var all = go.SelfAndDescendants().ToList();
            Deactivate(go);
            foreach (var c in all.SelectMany(o => o._components).ToList())
                if (c._wasAwoken && !c._destroyed) Send(c, Message.OnDestroy);
            var parent = go.transform._parent;
            if (parent is null) go._scene?.roots.Remove(go);
            else parent._children.Remove(go.transform);
            foreach (var o in all)
            {
                o._destroyed = true;
                o._components.ForEach(c => c._destroyed = true);
            }
        }
        else if (target is Component c)
        {
            Disable(c);
            if (c._wasAwoken) Send(c, Message.OnDestroy);
            c.gameObject._components.Remove(c);
            c._destroyed = true;
        }
        else target._destroyed = true;
    }
}
