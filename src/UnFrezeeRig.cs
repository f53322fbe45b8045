/*
 * Clears rig's kinematic flag every frame, so physics drives it and any re-set flag is undone.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class UnFrezeeRig:MonoBehaviour
    {

        public Rigidbody rig;

        private void Start()
        {
            
        }

        private void Update()
        {
            rig.isKinematic = false;
        }

    }
}
