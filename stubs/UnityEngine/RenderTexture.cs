// Stand-in for the Unity engine's RenderTexture: a plain stand-in; a camera's picture goes nowhere.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { }
        public bool Create() { return true; }
    }
}
