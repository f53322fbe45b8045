// Stand-in for the Unity engine's AnimationCurve and Keyframe. A plain stand-in: the curve keeps its
// keys and Evaluate interpolates them as Unity does for keys made with Keyframe(time, value), whose
// tangents are flat (a cubic Hermite step between neighbours), clamped past the first and last key.
namespace UnityEngine
{
    public struct Keyframe
    {
        internal float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        readonly Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time) continue;
                float t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * t * t * (3f - 2f * t);
            }
            return keys[keys.Length - 1].value;
        }
    }
}
