// Stand-in for the game's scope controller (namespace FistVR): it holds the selected zero-distance
// index.
using UnityEngine;

namespace FistVR
{
    public class PIPScopeController : MonoBehaviour
    {
        public int ZeroDistanceIndex;
    }
}
