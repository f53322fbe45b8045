// Stand-in for the game's scope GUI helpers (namespace FistVR): a plain stand-in that hands out one
// shared quad mesh for GUI icons.
using UnityEngine;

namespace FistVR
{
    public static class PIPScopeGUIUtility
    {
        static Mesh quad;

        public static Mesh GetQuad()
        {
            if (quad == null) quad = new Mesh { name = "Quad" };
            return quad;
        }
    }
}
