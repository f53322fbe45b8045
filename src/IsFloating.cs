/*
 * While the object is in water, pushes its rigidbody along the forward axis of the direction
 * transform each frame.
 */
using UnityEngine;
using FistVR;
using BepInEx;
using BepInEx.Configuration;


namespace PrineRen
{
    public class IsFloating : MonoBehaviour
    {
        public FistVR.FVRPhysicalObject floatObj;
        public Rigidbody floatObjRB;
        public Transform floatDir;
        public float ForceF;

        void Start()
        {
            
        }

        void Update()
        {
            if (floatObj.IsInWater)
            {
                // For example, ForceF 100 at 60 fps gives a force of about 1.67 per frame.
                floatObjRB.AddForce(floatDir.forward * Time.deltaTime * ForceF, ForceMode.Force);
            }
            else if (floatObj.IsInWater == false)
            {

            }
        }
    }
}
