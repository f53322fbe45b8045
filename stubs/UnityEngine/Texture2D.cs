// Stand-in for the Unity engine's Texture2D: a plain stand-in that holds no pixels.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
    }
}
