// Stand-in for Unity's UnityEngine.ParticleSystem (not Unity): particles are lifetimes that age on EngineLoop.Tick; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine;

public sealed class ParticleSystem : Component
{
    private static readonly List<ParticleSystem> _systems = new List<ParticleSystem>();

    [SerializeField] private float _startLifetime = 5f;
    [SerializeField] private int _maxParticles = 1000;
    private readonly List<float> _remainingLifetimes = new List<float>();

    public ParticleSystem()
    {
        _systems.Add(this);
        Hook();
    }

    public int particleCount => _remainingLifetimes.Count;

    /// <summary>
    /// This is the only source of particles here; in Unity, a new system's default emission also
    /// spawns particles over time while it plays.
    /// </summary>
    public void Emit(int count)
    {
        for (int i = 0; i < count && _remainingLifetimes.Count < _maxParticles; i++) _remainingLifetimes.Add(_startLifetime);
    }

    private void Simulate(float deltaTime)
    {
        if (!gameObject.IsLive || !gameObject.activeInHierarchy) return;
        for (int i = _remainingLifetimes.Count - 1; i >= 0; i--)
        {
            if ((_remainingLifetimes[i] -= deltaTime) <= 0f) _remainingLifetimes.RemoveAt(i);
        }
    }

    [RuntimeInitializeOnLoadMethod]
    private static void Hook()
    {
        EngineLoop.Tick -= TickAll;
        EngineLoop.Tick += TickAll;
    }

    private static void TickAll()
    {
        _systems.RemoveAll(s => s == null);
        foreach (ParticleSystem system in _systems) system.Simulate(Time.deltaTime);
    }
}
