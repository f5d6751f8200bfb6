// Stand-in for Unity's UnityEngine.Audio mixer (not Unity): a loaded asset that lists its group paths and exposed parameters (with defaults).
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [SerializeField] private string[] _groups = new string[0];
        [SerializeField] private Dictionary<string, float> _parameters = new Dictionary<string, float>();

        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        private AudioMixerGroup[] _groupObjects;

        internal AudioMixer()
        {
        }

        public bool SetFloat(string name, float value)
        {
            if (name == null || _parameters == null || !_parameters.ContainsKey(name))
            {
                return false;
            }
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            if (name == null || _parameters == null || !_parameters.TryGetValue(name, out float initial))
            {
                return false;
            }
            value = _values.TryGetValue(name, out float set) ? set : initial;
            return true;
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (_groupObjects == null)
            {
                string[] paths = _groups ?? new string[0];
                _groupObjects = new AudioMixerGroup[paths.Length];
                for (int i = 0; i < paths.Length; i++)
                {
                    _groupObjects[i] = new AudioMixerGroup(this, paths[i]);
                }
            }
            var found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in _groupObjects)
            {
                if (string.IsNullOrEmpty(subPath) || group.Path.Contains(subPath, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(group);
                }
            }
            return found.ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer, string path)
        {
            audioMixer = mixer;
            Path = path;
            name = path.Substring(path.LastIndexOf('/') + 1);
        }

        internal string Path { get; }

        public AudioMixer audioMixer { get; }
    }
}
