// Stand-in for the Unity engine's Renderer: a plain stand-in that holds its material.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material material;
    }
}
