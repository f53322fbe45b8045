// Stand-in for the game's NPC body (namespace FistVR): it holds its body state and its links
// (head first).
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class Sosig : MonoBehaviour
    {
        public enum SosigBodyState { InControl, Dead }
        public SosigBodyState BodyState;
        public List<SosigLink> Links = new List<SosigLink>();
    }
}
