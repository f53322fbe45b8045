// Stand-in for the Unity engine's Texture base: a plain stand-in that holds no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
    }
}
