// Stand-in for the Unity engine's Camera: a plain stand-in that holds what is set (field of view,
// aspect, target texture) and renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float aspect = 1f;
        public RenderTexture targetTexture;
    }
}
