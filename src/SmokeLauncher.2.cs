using UnityEngine;
using FistVR;
using OpenScripts2;
using PrineRen;

namespace PrineRen

{
	public class SmokeLauncher : MonoBehaviour
	{
		public GameObject trigger;
		public ParticleSystem PS1;
		public ParticleSystem PS2;
		public ParticleSystem PS3;
		public ParticleSystem PS4;
		public bool shoot = false;
		
		void Start ()
		{
		    
		}
		void Update ()
		{
			
			
			// shoot latches, so all four systems fire once per pull. The trigger must go back
			// outside 2–88 degrees to re-arm.
			if(trigger.transform.localEulerAngles.x > 2f && trigger.transform.localEulerAngles.x < 88f)
			{
				if (shoot == false)
				{
					PS1.Play();
					PS2.Play();
					PS3.Play();
					PS4.Play();
					shoot = true;
				}
			}
			else if(trigger.transform.localEulerAngles.x < 2f || trigger.transform.localEulerAngles.x > 88f)
			{
				shoot = false;
			}
			
		}
		
	}
}
