// Stand-in for the Unity engine's scene handle (UnityEngine.SceneManagement.Scene). A plain stand-in:
// it carries the scene's name; the engine stand-in holds one scene, left unnamed.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get { return ""; } }
    }
}
