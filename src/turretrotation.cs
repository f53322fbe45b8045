/*
 * Aims a turret from a hand proxy and fires a closed-bolt gun from a trigger. The trigger
 * callbacks move followhands to whatever collider stays inside and return it to the local origin
 * on exit. Update turns the proxy's local offset, once beyond 0.05 either way, into pitch clamped
 * between lowlimit and highlimit and into yaw that accumulates without limit.
 */
using UnityEngine;
using FistVR;
using BepInEx;
using BepInEx.Configuration;


namespace PrineRen
{
    public class turretrotation : MonoBehaviour
    {
        public GameObject turretX;
        public GameObject turretY;
        public GameObject trigger;
        public float lowlimit = 2.0f;
        public float highlimit = 47.0f;

        public FistVR.ClosedBoltWeapon gun;

        public GameObject followhands;

        public float rotX = 180.0f;
        public float rotY = 10.0f;

        private void OnTriggerStay(Collider other)
        {
            followhands.transform.position = other.gameObject.transform.position;
        }
        private void OnTriggerExit(Collider other)
        {
            followhands.transform.localPosition = new Vector3(0, 0, 0);
        }

        void Update()
        {
            // Fires on each frame that the trigger's x angle is strictly between 2 and 88 degrees.
            if (trigger.transform.localEulerAngles.x > 2)
                if (trigger.transform.localEulerAngles.x < 88)
                { 
                gun.Fire(); 
                }
            if (followhands.transform.localPosition.x >= 0.05f || followhands.transform.localPosition.x <= -0.05f)
            {
                rotX += (followhands.transform.localPosition.x * 0.75f);
                turretX.transform.localEulerAngles = new Vector3(0, rotX, 0);
            }
            if (followhands.transform.localPosition.y >= 0.05f || followhands.transform.localPosition.y <= -0.05f)
            {
                // For example, a y offset of 0.2 adds 0.05 per frame, so rotY 46.98 becomes 47.03
                // and clamps to the default 47.
                rotY += (followhands.transform.localPosition.y * 0.25f);
                if (rotY < lowlimit)
                {
                    rotY = lowlimit;
                }
                if (rotY > highlimit)
                {
                    rotY = highlimit;
                }
                turretY.transform.localEulerAngles = new Vector3(0, 0, rotY);
            }
        }
    }
}
