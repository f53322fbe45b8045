using System;
using UnityEngine;
using FistVR;


namespace PrineRen
{
	/// <summary>
	/// Points laserobj along the muzzle of the gun held in a hand and turns the LaserLight on. It
	/// switches the laser off once both hands are empty. Both fields must be set in the inspector,
	/// because Update uses them every frame without a null check.
	/// </summary>
	public class ReticleGunDetect : MonoBehaviour
	{
		//Set GameObjects
		public GameObject laserobj; //Laser Object
        /// <summary>
        /// LaserLight component whose IsActive is switched on and off each frame.
        /// </summary>
        public LaserLight laser; //Laser Script

		//Manage Laser
		private void Update()
		{
            // Check if left hand exists
            if (GM.CurrentMovementManager.Hands[0].m_currentInteractable != null)
            {
                // Check if left hand holds a gun
                if (GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>() != null)
                {
                    // Check if right hand is empty
                    if (GM.CurrentMovementManager.Hands[0].OtherHand.m_currentInteractable == null)
                    {
                        // Check if left hand gun exists
                        if (GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos != null)
                        {
                            // Only rotation is copied, not position. World-space eulerAngles line
                            // the laser up with the muzzle whatever laserobj is parented to.
                            laserobj.transform.eulerAngles = GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos.gameObject.transform.eulerAngles;
                            // Set every frame while a gun is held. Nothing here turns it off
                            // except the both-hands-empty check.
                            laser.IsActive = true;
                        }
                    }
                    // Check if right hand exists
                    else if (GM.CurrentMovementManager.Hands[0].OtherHand.m_currentInteractable != null)
                    {
                        // Check if right hand doesnt hold a gun
                        if (GM.CurrentMovementManager.Hands[0].OtherHand.m_currentInteractable.gameObject.GetComponent<FVRFireArm>() == null)
                        {
                            //Check if left hand gun exists
                            if (GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos != null)
                            {
                                // The right hand holds something that is not a gun, so the left
                                // gun is used.
                                laserobj.transform.eulerAngles = GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos.gameObject.transform.eulerAngles;
                                laser.IsActive = true;
                            }
                            //Check if left hand gun doesnt exist
                            else if (GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos == null)
                            {
                                // Reached only when the left hand holds a gun and the right hand
                                // holds a non-gun item.
                                // With no muzzle position the laser follows the gun itself.
                                laserobj.transform.eulerAngles = GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().gameObject.transform.eulerAngles;
                                laser.IsActive = true;
                            }
                        }
                        // Check if right hand also holds a gun
                        else if (GM.CurrentMovementManager.Hands[0].OtherHand.m_currentInteractable.gameObject.GetComponent<FVRFireArm>() != null)
                        {
                            // Check if left hand has a gun
                            if (GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos != null)
                            {
                                // Left hand wins when both hands hold guns. The right-hand gun is
                                // never used here.
                                laserobj.transform.eulerAngles = GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos.gameObject.transform.eulerAngles;
                                laser.IsActive = true;
                            }
                            //Check if left hand gun doesnt exist
                            else if (GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos == null)
                            {
                                // With no muzzle position the laser follows the gun itself.
                                laserobj.transform.eulerAngles = GM.CurrentMovementManager.Hands[0].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().gameObject.transform.eulerAngles;
                                laser.IsActive = true;
                            }
                        }
                    }
                }
			}
            // Check if right hand exists
            if (GM.CurrentMovementManager.Hands[1].m_currentInteractable != null)
            {
                // Check if right hand holds a gun
                if (GM.CurrentMovementManager.Hands[1].m_currentInteractable.gameObject.GetComponent<FVRFireArm>() != null)
                {
                    // Check if left hand is empty
                    if (GM.CurrentMovementManager.Hands[1].OtherHand.m_currentInteractable == null)
                    {
                        // Check if right hand gun exists
                        if (GM.CurrentMovementManager.Hands[1].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos != null)
                        {
                            // The left hand holds nothing, so the right gun is used.
                            laserobj.transform.eulerAngles = GM.CurrentMovementManager.Hands[1].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos.gameObject.transform.eulerAngles;
                            laser.IsActive = true;
                        }
                    }
                    // Check if left hand exists
                    else if (GM.CurrentMovementManager.Hands[1].OtherHand.m_currentInteractable != null)
                    {
                        // Check if left hand doesnt hold a gun
                        if (GM.CurrentMovementManager.Hands[1].OtherHand.m_currentInteractable.gameObject.GetComponent<FVRFireArm>() == null)
                        {
                            //Check if right hand gun exists
                            if (GM.CurrentMovementManager.Hands[1].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos != null)
                            {
                                // The left hand holds something that is not a gun, so the right
                                // gun is used.
                                laserobj.transform.eulerAngles = GM.CurrentMovementManager.Hands[1].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos.gameObject.transform.eulerAngles;
                                laser.IsActive = true;
                            }
                            //Check if right hand gun doesnt exist
                            else if (GM.CurrentMovementManager.Hands[1].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos == null)
                            {
                                // With no muzzle position the laser follows the gun itself.
                                laserobj.transform.eulerAngles = GM.CurrentMovementManager.Hands[1].m_currentInteractable.gameObject.GetComponent<FVRFireArm>().gameObject.transform.eulerAngles;
                                laser.IsActive = true;
                            }
                        }
                        // Check if left hand also holds a gun
                        else if (GM.CurrentMovementManager.Hands[1].OtherHand.m_currentInteractable.gameObject.GetComponent<FVRFireArm>() != null)
                        {
                            // Check if left hand gun exists
                            if (GM.CurrentMovementManager.Hands[1].OtherHand.m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos != null)
                            {
                                // Uses the OtherHand gun, unlike the branches above, which use
                                // Hands[1] itself.
                                laserobj.transform.eulerAngles = GM.CurrentMovementManager.Hands[1].OtherHand.m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos.gameObject.transform.eulerAngles;
                                laser.IsActive = true;
                            }
                            //Check if left hand gun doesnt exist
                            else if (GM.CurrentMovementManager.Hands[1].OtherHand.m_currentInteractable.gameObject.GetComponent<FVRFireArm>().MuzzlePos == null)
                            {
                                // With no muzzle position the laser follows the gun itself.
                                laserobj.transform.eulerAngles = GM.CurrentMovementManager.Hands[1].OtherHand.m_currentInteractable.gameObject.GetComponent<FVRFireArm>().gameObject.transform.eulerAngles;
                                laser.IsActive = true;
                            }
                        }
                    }
                }
            }
            // Disable Laser
            if ((GM.CurrentMovementManager.Hands[1].m_currentInteractable == null && GM.CurrentMovementManager.Hands[0].m_currentInteractable == null))
            {
                // The reset uses local angles, so the laser lines up with its parent's axes rather
                // than the world axes.
                laserobj.transform.localEulerAngles = new Vector3(0, 0, 0);
                // Runs only when both hands are empty. Holding a non-gun item skips every branch
                // above and this one, so the laser keeps its last direction and on/off state.
                laser.IsActive = false;
            }
        }
    }
}
