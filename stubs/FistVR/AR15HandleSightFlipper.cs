// Stand-in for the game's two-position flip sight (namespace FistVR), which the project's parts use
// as a two-state switch. It holds its state; each frame its flip sight stands at its first (start)
// angle while m_isLargeAperture is true and at m_flipsightEndRotX about local x while it is false.
using UnityEngine;

namespace FistVR
{
    public class AR15HandleSightFlipper : FVRInteractiveObject
    {
        public bool m_isLargeAperture = true;
        public Transform Flipsight;
        public float m_flipsightEndRotX;
        Transform recorded;
        float startRotX;

        private void Update()
        {
            if (Flipsight == null) return;
            if (recorded != Flipsight) { recorded = Flipsight; startRotX = Flipsight.localEulerAngles.x; }
            Vector3 e = Flipsight.localEulerAngles;
            Flipsight.localEulerAngles = new Vector3(m_isLargeAperture ? startRotX : m_flipsightEndRotX, e.y, e.z);
        }
    }
}
