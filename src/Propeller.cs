/*
 * Pushes two propeller rigidbodies along their direction transforms while the control's local x
 * angle is at least 45 degrees. Gear 0 sets isRev and pushes along each forward axis. Gear 1
 * pushes the opposite way. Other gears keep the last direction.
 */
using UnityEngine;
using FistVR;
using BepInEx;
using BepInEx.Configuration;


namespace PrineRen
{
    public class Propeller : MonoBehaviour
    {

        public VehicleControl Vehicle;
        public Rigidbody Prop;
        public Rigidbody Prop2;
        public Transform ForceDir;
        public Transform ForceDir2;
        public bool propon;
        public bool isRev;
        public float ForceP = 400000.0f;
        public GameObject PropRot;

        void Start()
        {
            
        }

        public void PropellerON()
        {
            if (isRev)
            {
                // Force is ForceP times deltaTime, so the default 400000 at 60 fps gives about
                // 6667 per call.
                Prop.AddForce(ForceDir.forward * Time.deltaTime * ForceP, ForceMode.Force);
                Prop2.AddForce(ForceDir2.forward * Time.deltaTime * ForceP, ForceMode.Force);
            }else if (isRev==false)
            {
                Prop.AddForce(ForceDir.forward * Time.deltaTime * -ForceP, ForceMode.Force);
                Prop2.AddForce(ForceDir2.forward * Time.deltaTime * -ForceP, ForceMode.Force);
            }
        }

        void Update()
        {
            if(PropRot.transform.localEulerAngles.x >= 45)
            {
                PropellerON();
            }else if (PropRot.transform.localEulerAngles.x < 45)
            {

            }
            // This check comes after the force, so a gear change affects the push from the next
            // frame.
            if (Vehicle.currentGear == 0)
            {
                isRev = true;
            }
            else if (Vehicle.currentGear == 1)
            {
                isRev = false;
            }
        }
    }
}
