// Stand-in for the Unity engine's Shader: a plain stand-in with no code behind it.
namespace UnityEngine
{
    public class Shader : Object
    {
    }
}
