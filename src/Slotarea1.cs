/*
 * Holds loose items in place inside a trigger volume. Each physics step, an unheld
 * FVRPhysicalObject that has a rigidbody, uses the Standard quickbelt slot type and is in no
 * quickbelt slot is parented to parent and frozen by turning gravity off and making it kinematic.
 * When a held one leaves the volume, it is unparented and its physics are restored.
 */
using UnityEngine;
using FistVR;

namespace PrineRen
{
    public class Slotarea1 : MonoBehaviour
    {
        public GameObject parent;

        void OnTriggerStay(Collider other)
        {
            GameObject otherObject = other.gameObject;
            FVRPhysicalObject physObj = otherObject.GetComponent<FVRPhysicalObject>();
            // Requiring IsHeld false means an item is captured only once it is let go inside the
            // volume.
            if (physObj != null && otherObject != parent && physObj.QBSlotType == FVRQuickBeltSlot.QuickbeltSlotType.Standard && physObj.IsHeld == false && physObj.m_quickbeltSlot == null)
            {
                Rigidbody rb = otherObject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    otherObject.transform.SetParent(parent.transform);
                    rb.useGravity = false;
                    rb.isKinematic = true;
                }
            }
        }
        void OnTriggerExit(Collider other)
        {
            GameObject otherObject = other.gameObject;
            FVRPhysicalObject physObj = otherObject.GetComponent<FVRPhysicalObject>();
            if (physObj != null && otherObject != parent && physObj.QBSlotType == FVRQuickBeltSlot.QuickbeltSlotType.Standard && physObj.IsHeld == true && physObj.m_quickbeltSlot == null)
            {
                Rigidbody rb = otherObject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    otherObject.transform.SetParent(null);
                    rb.useGravity = true;
                    rb.isKinematic = false;
                }
            }
        }
    }
}
