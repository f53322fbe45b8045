// Stand-in for the Unity engine's Graphics: a plain stand-in that draws nothing and keeps a list of
// the draws asked of it (mesh, matrix, and the material last set by SetPass), so a result can be
// read back. Emptied with the scene.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct MeshDraw
    {
        public Mesh mesh;
        public Matrix4x4 matrix;
        public Material material;
    }

    public static class Graphics
    {
        /// <summary>The draws since the scene was last emptied, oldest first.</summary>
        public static readonly List<MeshDraw> Draws = new List<MeshDraw>();
        internal static Material activeMaterial;

        static Graphics()
        {
            EngineLoop.Resetting += () => { Draws.Clear(); activeMaterial = null; };
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
            Draws.Add(new MeshDraw { mesh = mesh, matrix = matrix, material = activeMaterial });
        }
    }
}
