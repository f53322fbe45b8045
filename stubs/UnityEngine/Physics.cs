// Stand-in for the Unity engine's physics. It holds state only: bodies keep their velocities (forces
// change them by ForceMode, mass and the fixed step) but nothing integrates or collides; queries test
// the scene's enabled colliders by their world bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's physics types as plain data: joints, drag and gravity settings are only
    /// stored, and nothing moves bodies or resolves contacts. Queries filter the active scene's
    /// colliders by enabled flag, layer mask and trigger option, then test each one's world-aligned
    /// box rather than its true shape.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum QueryTriggerInteraction { UseGlobal, Ignore }
    public enum RigidbodyInterpolation { None }
    public enum ConfigurableJointMotion { Locked, Free }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
    }

    internal struct Bounds
    {
        internal Vector3 center, extents;
        internal Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        internal Vector3 min { get { return center - extents; } }
        internal Vector3 max { get { return center + extents; } }
        internal Vector3 ClosestPoint(Vector3 p) { return Vector3.Max(min, Vector3.Min(max, p)); }
    }

    public struct RaycastHit
    {
        internal Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Collision
    {
        public Vector3 relativeVelocity;
        public Vector3 impulse;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool isKinematic, useGravity = true;
        public Vector3 centerOfMass;
        public RigidbodyInterpolation interpolation;
        internal Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        static Vector3 Change(Vector3 f, ForceMode mode, float mass)
        {
            switch (mode)
            {
                case ForceMode.Force: return f * Time.fixedDeltaTime / mass;
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / mass;
                default: return f;
            }
        }
        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        /// <summary>
        /// Velocity changes at once here; Unity applies added forces during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) { if (!isKinematic) velocity += Change(force, mode, mass); }
        public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.TransformDirection(force), mode); }
        public void AddTorque(Vector3 torque, ForceMode mode) { if (!isKinematic) angularVelocity += Change(torque, mode, mass); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) { AddTorque(transform.TransformDirection(torque), mode); }
        public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }
        internal void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
        public Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass); }
        /// <summary>The stand-in weighs no colliders, so the centre goes back to the body's origin.</summary>
        public void ResetCenterOfMass() { centerOfMass = Vector3.zero; }
        /// <summary>
        /// The body is empty; Unity's WakeUp wakes a sleeping body.
        /// </summary>
        public void WakeUp() { }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        /// <summary>The world-space box around the collider's shape.</summary>
        internal virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Vector3 c = transform.TransformPoint(center), e = Vector3.zero;
            Vector3 half = Vector3.Scale(size * 0.5f, transform.lossyScale);
            Quaternion r = transform.rotation;
            foreach (Vector3 axis in new[] { Vector3.right * half.x, Vector3.up * half.y, Vector3.forward * half.z })
            {
                Vector3 w = r * axis;
                e += new Vector3(Math.Abs(w.x), Math.Abs(w.y), Math.Abs(w.z));
            }
            return new Bounds(c, e * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Bounds bounds { get { return WorldBox(Vector3.zero, size); } }
    }

    public class SphereCollider : Collider
    {
        internal float radius = 0.5f;
        /// <summary>
        /// Queries test this box, so they can hit its corners outside the sphere, whereas Unity
        /// tests the sphere itself.
        /// </summary>
        internal override Bounds bounds { get { return WorldBox(Vector3.zero, Vector3.one * radius * 2f); } }
    }

    public class CapsuleCollider : Collider
    {
        internal float radius = 0.5f, height = 2f;
        internal int direction = 1;
        internal override Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.one * radius * 2f;
                s[direction] = Math.Max(height, radius * 2f);
                return WorldBox(Vector3.zero, s);
            }
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly HashSet<KeyValuePair<Collider, Collider>> ignored = new HashSet<KeyValuePair<Collider, Collider>>();
        static Physics() { EngineLoop.Resetting += () => ignored.Clear(); }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            var k = a.id < b.id ? new KeyValuePair<Collider, Collider>(a, b) : new KeyValuePair<Collider, Collider>(b, a);
            if (ignore) ignored.Add(k); else ignored.Remove(k);
        }
        public static bool GetIgnoreCollision(Collider a, Collider b)
        {
            return ignored.Contains(a.id < b.id ? new KeyValuePair<Collider, Collider>(a, b) : new KeyValuePair<Collider, Collider>(b, a));
        }

        /// <summary>
        /// UseGlobal always counts triggers here, while Unity follows Physics.queriesHitTriggers.
        /// </summary>
        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            return UnityEngine.Object.FindObjectsOfType<Collider>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        { return Raycast(origin, direction, out hit, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal); }
        internal static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, q);
            hit = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, q);
            int n = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, n);
            return n;
        }
        /// <summary>Hits of a ray against the colliders' world boxes, nearest first.</summary>
        internal static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            Vector3 d = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, q))
            {
                Bounds b = c.bounds;
                // An origin inside a box leaves near at 0, so it reports a hit at distance 0,
                // whereas Unity skips colliders the ray starts inside.
                float near = 0f, far = maxDistance;
                int axisHit = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(d[i]) < 1e-8f) { if (origin[i] < b.min[i] || origin[i] > b.max[i]) miss = true; continue; }
                    float t1 = (b.min[i] - origin[i]) / d[i], t2 = (b.max[i] - origin[i]) / d[i];
                    if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                    if (t1 > near) { near = t1; axisHit = i; }
                    if (t2 < far) far = t2;
                    if (near > far) miss = true;
                }
                if (miss) continue;
                var normal = Vector3.zero;
                if (axisHit >= 0) normal[axisHit] = -Math.Sign(d[axisHit]);
                hits.Add(new RaycastHit { collider = c, distance = near, point = origin + d * near, normal = normal });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction q)
        {
            RaycastHit hit;
            return Raycast(start, end - start, out hit, (end - start).magnitude, layerMask, q);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Colliders(layerMask, QueryTriggerInteraction.UseGlobal)
                .Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask)
        {
            return Colliders(layerMask, QueryTriggerInteraction.UseGlobal).Where(c =>
            {
                Bounds b = c.bounds;
                Vector3 seg = point1 - point0;
                float best = float.PositiveInfinity;
                // The capsule is sampled at 33 points along its segment, an approximation, whereas
                // Unity tests the capsule exactly.
                for (int i = 0; i <= 32; i++)
                {
                    Vector3 p = point0 + seg * (i / 32f);
                    best = Math.Min(best, (b.ClosestPoint(p) - p).sqrMagnitude);
                }
                return best <= radius * radius;
            }).ToArray();
        }
    }

    public struct JointLimits
    {
        public float min, max;
    }

    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor, axis = Vector3.right;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class HingeJoint : Joint
    {
        public JointLimits limits;
        public JointSpring spring;
        public bool useSpring;
    }

    public class SpringJoint : Joint
    {
        public float spring = 10f, damper = 0.2f, minDistance, maxDistance;
        public float tolerance = 0.025f;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free, yMotion = ConfigurableJointMotion.Free, zMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free, angularYMotion = ConfigurableJointMotion.Free, angularZMotion = ConfigurableJointMotion.Free;
    }
}
