/*
 * Polls two trigger objects and a release lever each frame: either trigger past 45 degrees fires
 * the gun, and the lever past 45 ejects a loaded magazine.
 */
using UnityEngine;
using FistVR;
using BepInEx;
using BepInEx.Configuration;


namespace PrineRen
{
    public class DshapeGrip : MonoBehaviour
    {
        public FistVR.ClosedBoltWeapon gun;
        public GameObject trigL;
        public GameObject trigR;
        public GameObject magrel;

        void Start()
        {
            
        }

        void Update()
        {
            if (trigL.transform.localEulerAngles.x > 45 || trigR.transform.localEulerAngles.x > 45)
            {
                // Called on every frame the angle stays past 45.
                gun.Fire();
            }
            if (magrel.transform.localEulerAngles.x > 45 && gun.Magazine != null)
            {
                gun.EjectMag(false);
            }
        }
    }
}
