// Stand-in for the Unity engine's UI text (namespace UnityEngine.UI): a plain stand-in that holds
// the text set on it and shows nothing.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}
