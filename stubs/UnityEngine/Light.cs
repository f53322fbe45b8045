// Stand-in for the Unity engine's light: it holds whether it is enabled and its intensity. Nothing
// is lit.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1f;
    }
}
