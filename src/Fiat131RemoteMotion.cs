/*
 * Buffers timestamped remote poses and renders them at now − 0.1 s, interpolating between the two
 * oldest buffered samples. Samples that playback has passed are dropped as time advances. Before
 * the first sample or after the last, the result clamps to that sample rather than extrapolating.
 */
using UnityEngine;

namespace PrineRen
{
    /// <summary>
    /// Buffered remote transform samples, rendered 0.1 s behind with linear interpolation
    /// and without extrapolation.
    /// </summary>
    public sealed class Fiat131RemoteMotion
    {
        private struct Sample
        {
            public Vector3 position;
            public Quaternion rotation;
            public float time;
        }

        private readonly System.Collections.Generic.List<Sample> samples =
            new System.Collections.Generic.List<Sample>();

        public bool Ready { get { return samples.Count > 0; } }

        public void Reset()
        {
            samples.Clear();
        }

        /// <summary>
        /// Drops the oldest sample while the next one is already at or before playback time,
        /// keeping at least two. It returns 1 as the segment end, or 0 when only one sample exists.
        /// </summary>
        private int Segment(float now)
        {
            float t = now - 0.10f;
            while (samples.Count > 2 && samples[1].time <= t) samples.RemoveAt(0);
            return samples.Count <= 1 ? 0 : 1;
        }

        /// <summary>
        /// Example: samples at 1.00 and 1.05 and now 1.125 give playback 1.025, so the blend is
        /// 0.025/0.05 = 0.5. The 0.0001 floor avoids dividing by zero.
        /// </summary>
        private float Blend(float now, int end)
        {
            return end == 0 ? 0f : Mathf.Clamp01((now - 0.10f - samples[0].time) /
                Mathf.Max(0.0001f, samples[end].time - samples[0].time));
        }

        public Vector3 Position(float now)
        {
            if (!Ready) return Vector3.zero;
            int end = Segment(now);
            float t = Blend(now, end);
            return samples[0].position + t * (samples[end].position - samples[0].position);
        }

        public Quaternion Rotation(float now)
        {
            if (!Ready) return Quaternion.identity;
            int end = Segment(now);
            return Quaternion.Slerp(samples[0].rotation, samples[end].rotation, Blend(now, end));
        }

        public void Push(Vector3 position, Quaternion facing, Vector3 reportedVelocity, float now)
        {
            if (Ready)
            {
                var last = samples[samples.Count - 1];
                float dt = now - last.time;
                if (dt < 0f) return;

                // A long gap or a jump beyond the reported speed restarts the history;
                // a sample with the same time replaces the previous one.
                float maximumStep = 12f + Mathf.Sqrt(reportedVelocity.sqrMagnitude) * dt;
                // Example: at 10 m/s with dt 0.1 the limit is 13 m, so a 14 m jump clears the
                // buffer. A gap over 0.5 s also clears it.
                if (dt > 0.5f || (position - last.position).sqrMagnitude > maximumStep * maximumStep)
                    samples.Clear();
                else if (dt < 0.0001f) samples.RemoveAt(samples.Count - 1);
            }

            samples.Add(new Sample { position = position, rotation = facing, time = now });
            // Caps the buffer at 32 by discarding the oldest sample.
            if (samples.Count > 32) samples.RemoveAt(0);
        }
    }
}
