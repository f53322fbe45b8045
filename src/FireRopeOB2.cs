/*
 * Each frame, a trigger local X angle between 2 and 88 degrees releases the receiver's seer, and
 * an angle outside that range engages it; exactly 2 or 88 leaves it unchanged.
 */
using UnityEngine;
using FistVR;
using OpenScripts2;
using PrineRen;

namespace PrineRen

{

	public class FireRopeOB2 : MonoBehaviour
	{
        public OpenBoltReceiver gun;
        public GameObject trigger;
		
		void Start ()
		{
		    
		}
		void Update ()
		{
			
			
			if(trigger.transform.localEulerAngles.x > 2f && trigger.transform.localEulerAngles.x < 88f)
			{
				gun.ReleaseSeer();
			}
			else if(trigger.transform.localEulerAngles.x < 2f || trigger.transform.localEulerAngles.x > 88f)
			{
				gun.EngageSeer();
			}
			
		}
		
	}
}
