// Stand-in for the Unity engine's Canvas: a plain stand-in that holds nothing and renders nothing.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}
