using UnityEngine;
using FistVR;

namespace PrineRen
{
    /// <summary>
    /// Cargo area: loose standard-slot items resting here are parented to the vehicle and made
    /// kinematic so they ride along; picking one up and carrying it out turns physics back on.
    /// </summary>
    public class Slotarea1 : MonoBehaviour
    {
        public GameObject parent;

        void OnTriggerStay(Collider other)
        {
            GameObject parentobject = other.gameObject;
            FVRPhysicalObject comp = parentobject.GetComponent<FVRPhysicalObject>();
            // Only items that are not held and not in a quickbelt slot are captured, so a held
            // item passing through is left alone.
            if (comp != null && parentobject != parent && comp.QBSlotType == FVRQuickBeltSlot.QuickbeltSlotType.Standard && comp.IsHeld == false && comp.m_quickbeltSlot == null)
            {
                Rigidbody rb = parentobject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    parentobject.transform.SetParent(parent.transform);
                    rb.useGravity = false;
                    rb.isKinematic = true;
                }
            }
        }
        void OnTriggerExit(Collider other)
        {
            GameObject parentobject = other.gameObject;
            FVRPhysicalObject comp = parentobject.GetComponent<FVRPhysicalObject>();
            // Release requires the item to be held as it leaves, so a kinematic item never drops
            // out on its own.
            if (comp != null && parentobject != parent && comp.QBSlotType == FVRQuickBeltSlot.QuickbeltSlotType.Standard && comp.IsHeld == true && comp.m_quickbeltSlot == null)
            {
                Rigidbody rb = parentobject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    parentobject.transform.SetParent(null);
                    rb.useGravity = true;
                    rb.isKinematic = false;
                }
            }
        }
    }
}
