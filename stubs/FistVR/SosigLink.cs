// Stand-in for one body part of the game's NPC (namespace FistVR): it holds the body it belongs to.
using UnityEngine;

namespace FistVR
{
    public class SosigLink : MonoBehaviour
    {
        public Sosig S;
    }
}
