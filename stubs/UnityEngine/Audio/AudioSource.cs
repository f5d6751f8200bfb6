// Stand-in for Unity's UnityEngine audio module (not Unity): a source that advances its play position with time, no sound.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> _sources = new List<AudioSource>();

        [SerializeField] private AudioClip _clip;
        public bool loop;
        public bool mute;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
        public AudioMixerGroup outputAudioMixerGroup;

        private readonly List<double> _oneShotsLeft = new List<double>();
        private double _position;
        private bool _playing;
        private bool _paused;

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
                if (_clip == value)
                {
                    return;
                }
                Stop();
                _clip = value;
            }
        }

        public bool isPlaying => !_paused && (_playing || _oneShotsLeft.Count > 0);

        public int timeSamples
        {
            get => (int)_position;
            set => _position = _clip == null ? 0 : System.Math.Clamp(value, 0, System.Math.Max(0, _clip.samples - 1));
        }

        public float time
        {
            get => _clip == null || _clip.frequency == 0 ? 0f : (float)(_position / _clip.frequency);
            set => timeSamples = _clip == null ? 0 : (int)((double)value * _clip.frequency);
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (_clip == null)
            {
                return;
            }
            if (_playing && !_paused)
            {
                _position = 0;
            }
            _playing = true;
            _paused = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            _oneShotsLeft.Add(clip.frequency == 0 ? 0 : (double)clip.samples / clip.frequency);
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _position = 0;
            _oneShotsLeft.Clear();
        }

        public void Pause()
        {
            _paused = _playing || _oneShotsLeft.Count > 0;
        }

        public void UnPause()
        {
            _paused = false;
        }

        private void Advance(float seconds)
        {
            if (!isActiveAndEnabled)
            {
                if (_playing || _oneShotsLeft.Count > 0)
                {
                    Stop();
                }
                return;
            }
            if (_paused)
            {
                return;
            }
            seconds *= pitch;
            if (_playing)
            {
                _position += (double)seconds * (_clip == null ? 0 : _clip.frequency);
                if (_clip == null || _position >= _clip.samples)
                {
                    if (loop && _clip != null && _clip.samples > 0)
                    {
                        _position %= _clip.samples;
                    }
                    else
                    {
                        _playing = false;
                        _position = 0;
                    }
                }
            }
            for (int i = _oneShotsLeft.Count - 1; i >= 0; i--)
            {
                _oneShotsLeft[i] -= seconds;
                if (_oneShotsLeft[i] <= 0)
                {
                    _oneShotsLeft.RemoveAt(i);
                }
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
            for (int i = _sources.Count - 1; i >= 0; i--)
            {
                AudioSource source = _sources[i];
                if (source == null)
                {
                    _sources.RemoveAt(i);
                    continue;
                }
                source.Advance(Time.unscaledDeltaTime);
            }
        }
    }
}
