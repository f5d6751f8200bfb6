// Stand-in for Unity's UnityEngine audio module (not Unity): clips are sample counts only (blank placeholder assets), the listener is a marker.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int frequency;
        public int samples;
        public int channels;

        private AudioClip()
        {
        }

        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
