// Stand-in for the game's item definition (namespace FistVR): it holds the item's prefab, which
// GetGameObject hands out for the caller to Instantiate.
using UnityEngine;

namespace FistVR
{
    public class FVRObject : Object
    {
        public GameObject Prefab;
        public GameObject GetGameObject() { return Prefab; }
    }
}
