// Stand-in for the Unity engine's ConstantForce component. A plain stand-in: it holds the relative
// force set on it; nothing is simulated.
namespace UnityEngine
{
    public class ConstantForce : Behaviour
    {
        public Vector3 relativeForce;
    }
}
