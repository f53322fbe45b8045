// Stand-in for the game's scope GUI drawer base (namespace FistVR): a plain stand-in; a scope calls
// DrawGUI on each of its drawers when it draws its GUI.
using UnityEngine;

namespace FistVR
{
    public abstract class PIPScopeGUIDrawer : MonoBehaviour
    {
        public abstract void DrawGUI(PIPScope scope, Canvas canvas, Vector2 canvasSize);
    }
}
