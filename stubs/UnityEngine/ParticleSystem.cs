// Stand-in for the Unity engine's particle system: it holds whether it plays and counts the times it
// was told to play. No particle is emitted.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public int playCount;
        public void Play() { isPlaying = true; playCount++; }
        public void Stop() { isPlaying = false; }
    }
}
