// Stand-in for Unity's UnityEngine (not Unity): the headless frame loop, its synchronization context and Time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine;

public enum EnginePhase
{
    FixedUpdate,
    Update,
    LateUpdate
}

public static class EngineLoop
{
    private static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
    private static readonly List<(int frame, Action action)>[] _queued = { new(), new(), new() };
    private static bool _initialized;
    private static List<MethodInfo> _afterSceneLoad;

    public static event Action BeforeUpdate;
    public static event Action FixedTick;
    public static event Action Tick;
    public static event Action LateTick;

    public static int FrameCount => Time.frameCount;

    // Runs the [RuntimeInitializeOnLoadMethod] methods: SubsystemRegistration, then BeforeSceneLoad; AfterSceneLoad ones after the boot scene.
    public static void Initialize()
    {
        SynchronizationContext.SetSynchronizationContext(new EngineSynchronizationContext());
        if (_initialized) return;
        _initialized = true;
        var methods = AssetStore.Types()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
            .Where(p => p.a != null)
            .ToList();
        foreach (var p in methods.Where(p => p.a.loadType != 0).OrderByDescending(p => p.a.loadType)) Invoke(p.m);
        _afterSceneLoad = methods.Where(p => p.a.loadType == 0).Select(p => p.m).ToList();
    }

    private static void Invoke(MethodInfo method) => Run(() => method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null));

    internal static void RunAfterSceneLoad()
    {
        var methods = _afterSceneLoad;
        _afterSceneLoad = null;
        methods?.ForEach(Invoke);
    }

    public static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++) Step();
    }

    public static void Step()
    {
        RunAfterSceneLoad();
        Time.Advance();

        // The fixed-update phase runs exactly once per step, with the same 1/60 s as Update. Unity
        // runs FixedUpdate zero or more times per frame to hold its own fixed step, which is 0.02
        // s by default.
        RunQueued(EnginePhase.FixedUpdate);
        Lifecycle.RunFrameMessages(EnginePhase.FixedUpdate);
        Raise(FixedTick);
        Pump();

        Raise(BeforeUpdate);
        Lifecycle.RunFrameMessages(EnginePhase.Update);
        RunQueued(EnginePhase.Update);
        Raise(Tick);
        Pump();

        Lifecycle.RunFrameMessages(EnginePhase.LateUpdate);
        RunQueued(EnginePhase.LateUpdate);
        Raise(LateTick);
        Pump();

        Lifecycle.ProcessDestroyQueue();
        Pump();
    }

    public static void Enqueue(EnginePhase phase, Action action) => _queued[(int)phase].Add((Time.frameCount, action));

    public static void Post(Action action) => _posted.Enqueue(action);

    public static void Pump()
    {
        while (_posted.TryDequeue(out var action)) Run(action);
    }

    private static void RunQueued(EnginePhase phase)
    {
        var list = _queued[(int)phase];
        var due = list.Where(q => q.frame < Time.frameCount).ToList();
        list.RemoveAll(q => q.frame < Time.frameCount);
        foreach (var q in due) Run(q.action);
    }

    private static void Raise(Action handlers)
    {
        foreach (Action handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>()) Run(handler);
    }

    internal static void Run(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}

public sealed class EngineSynchronizationContext : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object state) => EngineLoop.Post(() => d(state));

    /// <summary>
    /// The callback runs at once on whatever thread calls Send. Unity's context does so only on the
    /// main thread; from other threads it queues the work and waits for it.
    /// </summary>
    public override void Send(SendOrPostCallback d, object state) => d(state);

    public override SynchronizationContext CreateCopy() => this;
}

public static class Time
{
    /// <summary>
    /// Every frame lasts this fixed 1/60 s whatever real time passes, and deltaTime ignores any
    /// time scale. In Unity, deltaTime is measured each frame and scaled by Time.timeScale.
    /// </summary>
    private const float Step = 1f / 60f;

    public static float unscaledDeltaTime => Step;
    public static float deltaTime => Step;
    public static float fixedDeltaTime => Step;
    public static float fixedUnscaledDeltaTime => Step;
    public static float unscaledTime { get; private set; }
    public static int frameCount { get; private set; }

    internal static void Advance()
    {
        frameCount++;
        unscaledTime += Step;
    }
}
