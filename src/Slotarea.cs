/*
 * Catches loose items inside this trigger so they ride with `parent`. An item qualifies when it
 * has the Standard quickbelt slot type, is not held, is in no quickbelt slot, and is within 0.25
 * of either player hand, such as one just let go. The catch parents it and freezes its rigidbody.
 */
using FistVR;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PrineRen
{
	public class Slotarea : MonoBehaviour
	{
		public GameObject parent;

		private void OnTriggerStay(Collider other)
		{
			GameObject otherObject = other.gameObject;
			FVRPhysicalObject physicalObject = otherObject.GetComponent<FVRPhysicalObject>();
			// Excluding `parent` keeps the container from parenting itself.
			if (physicalObject != null && otherObject != this.parent && physicalObject.QBSlotType == FVRQuickBeltSlot.QuickbeltSlotType.Standard && !physicalObject.m_isHeld && physicalObject.m_quickbeltSlot == null)
			{
				float leftDistance = Vector3.Distance(physicalObject.transform.position, GM.CurrentPlayerBody.LeftHand.transform.position);
				float rightDistance = Vector3.Distance(physicalObject.transform.position, GM.CurrentPlayerBody.RightHand.transform.position);
				// Either hand is enough; an item 0.2 from the right hand and far from the left
				// qualifies.
				if (leftDistance < 0.25f || rightDistance < 0.25f)
				{
					Rigidbody rigidbody = otherObject.GetComponent<Rigidbody>();
					if (rigidbody != null)
					{
						otherObject.transform.SetParent(this.parent.transform);
						rigidbody.useGravity = false;
						rigidbody.isKinematic = true;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Applies to items that are held as they leave the volume. Physics is restored, but the
		/// item no longer rides with the car: it is unparented.
		/// </summary>
		private void OnTriggerExit(Collider other)
		{
			GameObject otherObject = other.gameObject;
			FVRPhysicalObject physicalObject = otherObject.GetComponent<FVRPhysicalObject>();
			if (physicalObject != null && otherObject != this.parent && physicalObject.QBSlotType == FVRQuickBeltSlot.QuickbeltSlotType.Standard && physicalObject.m_isHeld && physicalObject.m_quickbeltSlot == null)
			{
				Rigidbody rigidbody = otherObject.GetComponent<Rigidbody>();
				if (rigidbody != null)
				{
					otherObject.transform.SetParent(null);
					rigidbody.useGravity = true;
					rigidbody.isKinematic = false;
				}
			}
		}
	}
}
