/*
 * Each frame sets the wheel's local z rotation to its rotAmt and pins its local position to the
 * origin.
 */
using UnityEngine;
using FistVR;
using BepInEx;
using BepInEx.Configuration;

namespace PrineRen
{
    public class SteeringWheelGrip : MonoBehaviour
    {
        public SteeringWheel stw;


        public void Update()
        {
            stw.gameObject.transform.localEulerAngles = new Vector3(0, 0, stw.rotAmt);
            stw.gameObject.transform.localPosition = new Vector3(0, 0, 0);
        }
    }
}
