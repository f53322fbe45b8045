// Stand-in for the game's flip-sight handle (namespace FistVR): a plain stand-in that holds which
// aperture the flipper rests on (the large one until it is flipped). The project's parts use it as a
// two-state switch: each frame its flip sight stands at its first angle about local x while the large
// aperture is up, and at m_flipsightEndRotX while it is not.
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
