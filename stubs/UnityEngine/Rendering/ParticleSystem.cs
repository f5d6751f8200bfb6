// Stand-in for Unity's UnityEngine.ParticleSystem (not Unity): particles are positions with lifetimes that age on EngineLoop.Tick; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> _systems = new List<ParticleSystem>();

        [SerializeField] private float _duration = 5f;
        [SerializeField] private bool _loop = true;
        [SerializeField] private float _startLifetime = 5f;
        [SerializeField] private int _maxParticles = 1000;
        private readonly List<Particle> _particles = new List<Particle>();
        private bool _playing;
        private bool _paused;
        private bool _emitting;
        private float _time;

        public ParticleSystem()
        {
            _systems.Add(this);
            Hook();
        }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public float duration { get => _system._duration; set => _system._duration = value; }
            public bool loop { get => _system._loop; set => _system._loop = value; }
            public MinMaxCurve startLifetime { get => _system._startLifetime; set => _system._startLifetime = value.constant; }
            public int maxParticles { get => _system._maxParticles; set => _system._maxParticles = value; }
        }

        public struct EmitParams
        {
            private Vector3 _position;
            private float _startLifetime;

            internal bool PositionSet { get; private set; }
            internal bool StartLifetimeSet { get; private set; }

            public Vector3 position { get => _position; set { _position = value; PositionSet = true; } }
            public float startLifetime { get => _startLifetime; set { _startLifetime = value; StartLifetimeSet = true; } }
            public bool applyShapeToPosition { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
        }

        public MainModule main => new MainModule(this);
        public int particleCount => _particles.Count;
        public bool isPlaying => _playing && !_paused;
        public bool isEmitting => _emitting && !_paused;
        public bool isPaused => _paused;
        public bool isStopped => !_playing;

        public void Play()
        {
            if (!_emitting && !_paused)
            {
                _time = 0f;
            }
            _playing = true;
            _emitting = true;
            _paused = false;
        }

        public void Pause()
        {
            _paused = _playing;
        }

        public void Stop()
        {
            _emitting = false;
            _paused = false;
            _time = 0f;
            _playing = _particles.Count > 0;
        }

        public void Clear()
        {
            _particles.Clear();
            _playing = _emitting;
        }

        public void Emit(int count)
        {
            Emit(new EmitParams(), count);
        }

        public void Emit(EmitParams emitParams, int count)
        {
            float lifetime = emitParams.StartLifetimeSet ? emitParams.startLifetime : _startLifetime;
            for (int i = 0; i < count && _particles.Count < _maxParticles; i++)
            {
                _particles.Add(new Particle
                {
                    position = emitParams.PositionSet ? emitParams.position : new Vector3(0f, 0f, 0f),
                    startLifetime = lifetime,
                    remainingLifetime = lifetime
                });
                _playing = true;
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int count = System.Math.Min(particles.Length, _particles.Count);
            _particles.CopyTo(0, particles, 0, count);
            return count;
        }

        private void Simulate(float deltaTime)
        {
            if (!_playing || _paused || !gameObject.IsLive || !gameObject.activeInHierarchy)
            {
                return;
            }
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                Particle particle = _particles[i];
                particle.remainingLifetime -= deltaTime;
                if (particle.remainingLifetime <= 0f)
                {
                    _particles.RemoveAt(i);
                    continue;
                }
                _particles[i] = particle;
            }
            if (_emitting)
            {
                _time += deltaTime;
                if (!_loop && _time >= _duration)
                {
                    _emitting = false;
                }
            }
            _playing = _emitting || _particles.Count > 0;
        }

        [RuntimeInitializeOnLoadMethod]
        private static void Hook()
        {
            EngineLoop.Tick -= TickAll;
            EngineLoop.Tick += TickAll;
        }

        private static void TickAll()
        {
            for (int i = _systems.Count - 1; i >= 0; i--)
            {
                if (_systems[i] == null)
                {
                    _systems.RemoveAt(i);
                    continue;
                }
                _systems[i].Simulate(Time.deltaTime);
            }
        }
    }
}
