// Stand-in for Unity's UnityEngine audio module (not Unity): clips are sample counts only (blank placeholder assets), the listener is a marker.
namespace UnityEngine;

public sealed class AudioClip : Object
{
    public int frequency;
    public int samples;
    public int channels;

    private AudioClip() { }
}

public sealed class AudioListener : Behaviour { }
