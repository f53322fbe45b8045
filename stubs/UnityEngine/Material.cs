// Stand-in for the Unity engine's Material: a plain stand-in that holds the properties set on it
// (mainTexture is the "_MainTex" property, as in Unity). SetPass makes it the material of the draws
// that follow.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Color color;

        public Material(Shader shader) { }

        public Texture mainTexture
        {
            get { Texture t; return textures.TryGetValue("_MainTex", out t) ? t : null; }
            set { textures["_MainTex"] = value; }
        }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public bool SetPass(int pass) { Graphics.activeMaterial = this; return true; }
    }
}
