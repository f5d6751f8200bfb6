// Stand-in for Unity's UnityEngine.Audio mixer (not Unity): a loaded asset that lists its group paths and exposed parameters (with defaults).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio;

public class AudioMixer : Object
{
    [SerializeField] private string[] _groups = new string[0];
    [SerializeField] private Dictionary<string, float> _parameters = new Dictionary<string, float>();
    private readonly Dictionary<string, float> _values = new Dictionary<string, float>();
    private AudioMixerGroup[] _groupObjects;

    internal AudioMixer() { }

    private bool Exposes(string name) => name != null && _parameters != null && _parameters.ContainsKey(name);

    public bool SetFloat(string name, float value)
    {
        if (!Exposes(name)) return false;
        _values[name] = value;
        return true;
    }

    public bool GetFloat(string name, out float value)
    {
        value = 0f;
        if (!Exposes(name)) return false;
        value = _values.TryGetValue(name, out float set) ? set : _parameters[name];
        return true;
    }

    public AudioMixerGroup[] FindMatchingGroups(string subPath)
    {
        _groupObjects ??= (_groups ?? new string[0]).Select(path => new AudioMixerGroup(this, path)).ToArray();
        return _groupObjects.Where(g => string.IsNullOrEmpty(subPath) || g.Path.Contains(subPath, StringComparison.OrdinalIgnoreCase)).ToArray();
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
