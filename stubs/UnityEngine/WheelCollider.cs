// Stand-in for the Unity engine's wheel collider: it holds what is set on it (torques, steer angle,
// suspension, friction), its spin (rpm) and whether it is on the ground. Nothing rolls, and it
// touches ground only when a caller says so (isGrounded); its contact then is an empty hit.
namespace UnityEngine
{
    public class WheelCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float mass = 20f;
        public float suspensionDistance = 0.3f;
        public JointSpring suspensionSpring;
        public float forceAppPointDistance;
        public float wheelDampingRate = 0.25f;
        public WheelFrictionCurve forwardFriction;
        public WheelFrictionCurve sidewaysFriction;
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;
        public float rpm;
        public bool isGrounded;

        public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold)
        {
        }

        /// <summary>The contact, while the wheel is on the ground.</summary>
        public bool GetGroundHit(out WheelHit hit)
        {
            hit = default(WheelHit);
            return isGrounded;
        }

        /// <summary>The wheel's world pose: its own position and rotation (no suspension travel here).</summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.TransformPoint(center);
            quat = transform.rotation;
        }
    }

    public struct WheelHit
    {
        public Collider collider;
        public Vector3 point, normal, forwardDir;
        public float forwardSlip;
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
    }
}
