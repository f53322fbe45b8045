/*
 * Every frame, switches between Comp and Comp2 by Rot's local X angle: 45° or more shows Comp2,
 * otherwise Comp. Unity reports this angle in 0–360, so a -10° tilt reads 350 and also shows
 * Comp2.
 */
using UnityEngine;
using FistVR;


namespace PrineRen
{
    public class control_component : MonoBehaviour
    {
        public GameObject Comp;
        public GameObject Comp2;
        public GameObject Rot;
        void Start()
        {
           
        }
        void Update()
        {
            if (Rot.transform.localEulerAngles.x >= 45)
            {
                Comp.SetActive(false);
                Comp2.SetActive(true);
            }
            else
            {
                Comp.SetActive(true);
                Comp2.SetActive(false);
            }
        }
    }
}
