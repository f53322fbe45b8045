// Stand-in for the Unity engine's audio listener: a plain stand-in that holds the global volume
// (1 until set, and again once the scene is emptied); nothing is heard.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        static float globalVolume = 1f;

        static AudioListener()
        {
            EngineLoop.Resetting += () => globalVolume = 1f;
        }

        public static float volume { get { return globalVolume; } set { globalVolume = value; } }
    }
}
