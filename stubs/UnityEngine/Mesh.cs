// Stand-in for the Unity engine's Mesh: a plain stand-in that holds no geometry.
namespace UnityEngine
{
    public class Mesh : Object
    {
    }
}
