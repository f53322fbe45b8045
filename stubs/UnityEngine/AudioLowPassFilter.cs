// Stand-in for the Unity engine's low-pass audio filter: a plain stand-in that holds its cutoff
// (5000 Hz until set, as in Unity); nothing is heard.
namespace UnityEngine
{
    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}
