// Stand-in for the Unity engine's UI text (namespace UnityEngine.UI): it holds the text shown.
// Nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}
