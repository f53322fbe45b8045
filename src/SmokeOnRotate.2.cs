using UnityEngine;
using FistVR;
using OpenScripts2;
using PrineRen;

namespace PrineRen

{

	public class SmokeOnRotate : MonoBehaviour
	{
        public GameObject rot;
        public ParticleSystem PS;
		
		void Start ()
		{
		    
		}
		void Update ()
		{
			
			
            // Play is called every frame above 45 degrees. Calling Play on a system that is
            // already playing keeps it going rather than restarting it.
            if (rot.transform.localEulerAngles.x > 45f)
            {
                PS.Play();
            }
            else if (rot.transform.localEulerAngles.x <= 45f)
            {
                PS.Stop();
            }
		}
		
	}
}
