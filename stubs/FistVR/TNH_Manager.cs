// Stand-in for the game's game-mode manager (namespace FistVR): a plain stand-in that holds the
// current hold point, the reticle target and the indices of the active supply points.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class TNH_Manager : MonoBehaviour
    {
        public GameObject CurHoldPoint;
        public GameObject TAHReticle;
        public List<int> activeSupplyPoints = new List<int>();

        public List<int> ActiveSupplyPointIndicies() { return activeSupplyPoints; }
    }
}
