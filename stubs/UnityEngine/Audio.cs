// Stand-in for the Unity engine's audio: AudioClip and AudioSource hold state; a played clip is
// playing until Stop or until its length has passed on the loop's clock. Nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float dopplerLevel = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public int oneShots;
        float startedAt = -1f;
        public bool isPlaying
        {
            get
            {
                if (startedAt < 0f) return false;
                if (loop || clip == null || clip.length <= 0f) return true;
                return Time.time - startedAt < clip.length / System.Math.Max(0.01f, System.Math.Abs(pitch));
            }
        }
        public void Play() { startedAt = Time.time; }
        public void Stop() { startedAt = -1f; }
        public void PlayOneShot(AudioClip c) { oneShots++; }
        private void OnEnable() { if (playOnAwake) Play(); }
        private void OnDisable() { Stop(); }
    }
}
