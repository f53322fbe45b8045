// Stand-in for the game's laser light attachment (namespace FistVR): a plain stand-in that holds
// whether the laser is on and the dot it puts in the world.
using UnityEngine;

namespace FistVR
{
    public class LaserLight : MonoBehaviour
    {
        public bool IsActive;
        public Transform laserDot;
    }
}
