/*
 * Links a held item to a cannon trigger flipper found by name. Until CannonTrigger is found,
 * FixedUpdate only searches for it. After that, pulling the holding hand's trigger past 0.75
 * spawns one sig object as a child, and easing off or releasing the item destroys it. The
 * flipper's aperture flag is cleared while an object named sigID exists, and set again once the
 * flipsight turns past three quarters of its end rotation.
 */
using Sodalite.Api;
using UnityEngine;
using UnityEngine.Windows.Speech;
using FistVR;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using BepInEx;
using UnityEngine.UI;
using OpenScripts2;
using UnityEngine.SceneManagement;
using H3VRUtilitiesVehicles;
using Valve.VR;

namespace PrineRen
{
	public class TriggerH3MP : MonoBehaviour
	{
        public FVRPhysicalObject item;
        public AR15HandleSightFlipper CannonTrigger;
        public string CannonTriggerID;
        public FVRObject sig;
        public string sigID;
        public GameObject firesig;

        public void FixedUpdate()
		{
            if (CannonTrigger == null)
            {
                if (GameObject.Find(CannonTriggerID) != null)
                    CannonTrigger = GameObject.Find(CannonTriggerID).GetComponent<AR15HandleSightFlipper>();
            }
            else if (CannonTrigger != null)
            {
                if (item.m_isHeld == true)
                {
                    // firesig doubles as a latch: a new sig is spawned only when none exists.
                    if (item.m_hand.Input.TriggerFloat > 0.75 && firesig == null)
                    {
                        firesig = GameObject.Instantiate(sig.GetGameObject(), this.gameObject.transform.position, this.gameObject.transform.rotation);
                        firesig.transform.SetParent(this.gameObject.transform);
                    }
                    else if (item.m_hand.Input.TriggerFloat <= 0.75 && firesig != null)
                    {
                        Destroy(firesig);
                    }
                }
                else if (item.m_isHeld == false && firesig != null)
                {
                    Destroy(firesig);
                }

                if (GameObject.Find(sigID) != null)
                {
                    CannonTrigger.m_isLargeAperture = false;
                }
                // Runs after the clear above, so it wins within the same step. Example: an end
                // rotation of 80 gives a threshold of 60 degrees.
                if (CannonTrigger.Flipsight.transform.localEulerAngles.x > CannonTrigger.m_flipsightEndRotX * 0.75f)
                {
                    CannonTrigger.m_isLargeAperture = true;
                }
            }
        }
    }
}
