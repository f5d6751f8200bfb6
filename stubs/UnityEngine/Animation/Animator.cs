// Stand-in for Unity's UnityEngine.Animator (not Unity): plays one state at a time by hash, advances its time, keeps parameters; no poses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public int nameHash { get; internal set; }
        public AnimatorControllerParameterType type { get; internal set; }
        internal float value;
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private const string LayerPrefix = "Base Layer.";
        private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();

        public AnimationClip[] clips;
        public string defaultState;
        public float speed = 1f;
        public bool applyRootMotion;

        private readonly List<AnimatorControllerParameter> _parameters = new List<AnimatorControllerParameter>();
        private readonly float[] _layerWeights = { 1f };
        private bool _started;
        private int _state;
        private float _time;
        private float _transitionLeft;

        public int layerCount => _layerWeights.Length;
        public int parameterCount => _parameters.Count;

        // Unity's hash: CRC-32 of the UTF-8 name. Names are remembered so that full-path hashes resolve to states.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            int hash = (int)~crc;
            _names.TryAdd(hash, name ?? string.Empty);
            return hash;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Subscribe()
        {
            EngineLoop.Tick -= TickAll;
            EngineLoop.Tick += TickAll;
        }

        private static void TickAll()
        {
            foreach (var animator in Object.FindObjectsByType<Animator>())
            {
                if (animator.enabled && animator.gameObject.activeInHierarchy) animator.Update(Time.deltaTime);
            }
        }

        public void Update(float deltaTime)
        {
            EnsureStarted();
            _time += deltaTime * speed;
            _transitionLeft = MathF.Max(0f, _transitionLeft - deltaTime * speed);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            EnsureStarted();
            int state = ShortHash(stateNameHash);
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (state == _state) return;
                normalizedTime = 0f;
            }
            _state = state;
            _time = normalizedTime * StateLength(state);
            _transitionLeft = 0f;
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1,
            float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            EnsureStarted();
            // The state switches at once, so GetCurrentAnimatorStateInfo reports the new state
            // from this call on, whereas Unity keeps the old state current during the transition
            // and reports the new one as next; the layer and normalizedTransitionTime arguments
            // are ignored.
            _state = ShortHash(stateHashName);
            _time = fixedTimeOffset;
            _transitionLeft = MathF.Max(0f, fixedTransitionDuration);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnsureStarted();
            float length = StateLength(_state);
            return new AnimatorStateInfo
            {
                shortNameHash = _state,
                fullPathHash = _names.TryGetValue(_state, out var name) ? StringToHash(LayerPrefix + name) : _state,
                normalizedTime = _time / length
            };
        }

        public void Rebind()
        {
            _started = false;
            EnsureStarted();
            foreach (var p in _parameters) p.value = 0f;
        }

        public float GetLayerWeight(int layerIndex) => layerIndex >= 0 && layerIndex < _layerWeights.Length ? _layerWeights[layerIndex] : 0f;

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex >= 0 && layerIndex < _layerWeights.Length) _layerWeights[layerIndex] = weight;
        }

        public AnimatorControllerParameter GetParameter(int index) => _parameters[index];
        /// <summary>
        /// Always false in this stub, whereas Unity returns true for a parameter that an animation
        /// curve drives.
        /// </summary>
        public bool IsParameterControlledByCurve(int id) => false;

        public float GetFloat(int id) => _parameters.Find(p => p.nameHash == id)?.value ?? 0f;
        public int GetInteger(int id) => (int)GetFloat(id);
        public bool GetBool(int id) => GetFloat(id) != 0f;
        public void SetFloat(int id, float value) => Set(id, AnimatorControllerParameterType.Float, value);
        public void SetInteger(int id, int value) => Set(id, AnimatorControllerParameterType.Int, value);
        public void SetBool(int id, bool value) => Set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        public void SetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 1f);
        public void ResetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 0f);

        private void Set(int id, AnimatorControllerParameterType type, float value)
        {
            var p = _parameters.Find(x => x.nameHash == id);
            // A parameter that does not exist yet is created with the type of the first setter
            // used, whereas Unity warns that the parameter does not exist and changes nothing.
            if (p == null) _parameters.Add(p = new AnimatorControllerParameter { nameHash = id, type = type });
            p.value = p.type == AnimatorControllerParameterType.Int ? MathF.Truncate(value) : value;
        }

        private void EnsureStarted()
        {
            if (_started) return;
            _started = true;
            _state = string.IsNullOrEmpty(defaultState) ? 0 : StringToHash(defaultState);
            _time = 0f;
            _transitionLeft = 0f;
        }

        private static int ShortHash(int hash) =>
            _names.TryGetValue(hash, out var name) && name.StartsWith(LayerPrefix, StringComparison.Ordinal)
                ? StringToHash(name.Substring(LayerPrefix.Length))
                : hash;

        private float StateLength(int state)
        {
            foreach (var clip in clips ?? Array.Empty<AnimationClip>())
            {
                if (clip != null && StringToHash(clip.name) == state) return clip.length > 0f ? clip.length : 1f;
            }
            return 1f;
        }
    }
}
