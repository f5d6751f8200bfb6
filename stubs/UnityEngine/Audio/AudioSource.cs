// Stand-in for Unity's UnityEngine audio module (not Unity): a source that advances its play position with time, no sound.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine;

public class AudioSource : Behaviour
{
    private static readonly List<AudioSource> _sources = new List<AudioSource>();

    [SerializeField] private AudioClip _clip;
    public bool loop;
    public float spatialBlend;
    public AudioMixerGroup outputAudioMixerGroup;
    private double _position;
    private bool _playing;

    public AudioSource()
    {
        _sources.Add(this);
        Hook();
    }

    public AudioClip clip
    {
        get => _clip;
        set
        {
            if (_clip == value) return;
            Stop();
            _clip = value;
        }
    }

    public bool isPlaying => _playing;

    public int timeSamples
    {
        get => (int)_position;
        set => _position = _clip == null ? 0 : System.Math.Clamp(value, 0, System.Math.Max(0, _clip.samples - 1));
    }

    public void Play()
    {
        if (!isActiveAndEnabled)
        {
            Debug.LogWarning("Can not play a disabled audio source");
            return;
        }
        if (_clip == null) return;
        if (_playing) _position = 0;
        _playing = true;
    }

    public void Stop()
    {
        _playing = false;
        _position = 0;
    }

    private void Advance(float seconds)
    {
        if (!_playing) return;
        if (!isActiveAndEnabled)
        {
            Stop();
            return;
        }
        _position += _clip == null ? 0 : (double)seconds * _clip.frequency;
        if (_clip != null && _position < _clip.samples) return;
        if (loop && _clip != null && _clip.samples > 0) _position %= _clip.samples;
        else Stop();
    }

    [RuntimeInitializeOnLoadMethod]
    private static void Hook()
    {
        EngineLoop.Tick -= TickAll;
        EngineLoop.Tick += TickAll;
    }

    private static void TickAll()
    {
        _sources.RemoveAll(s => s == null);
        foreach (AudioSource source in _sources) source.Advance(Time.unscaledDeltaTime);
    }
}
