// Stand-in for the Unity engine's MeshRenderer: a plain stand-in that holds its material.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
