/*
 * Each frame, activates the game object while the physical object is in water and deactivates it
 * otherwise.
 */
using UnityEngine;
using FistVR;
using BepInEx;
using BepInEx.Configuration;


namespace PrineRen
{
    public class IfInWater : MonoBehaviour
    {
        public FistVR.FVRPhysicalObject obj;
        public GameObject floatScr;

        void Start()
        {
            
        }

        void Update()
        {
            if (obj.IsInWater)
            {
                floatScr.SetActive(true);
            }
            else if (obj.IsInWater==false)
            {
                floatScr.SetActive(false);
            }
        }
    }
}
