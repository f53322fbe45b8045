// Stand-in for the Unity engine's audio mixer group (UnityEngine.Audio). A plain stand-in: an
// AudioSource holds a reference to one; nothing is mixed.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
