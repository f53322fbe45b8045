using UnityEngine;
using FistVR;
using OpenScripts2;
using PrineRen;



namespace PrineRen

{
	public class CannonSafety : MonoBehaviour
	{
		
		public ClosedBoltWeapon gun;
		public FVRFireArmChamber chamber;

		
		
		void Start ()
		{
		    
		}
		void Update ()
		{
		    // This runs every frame, so any manual selector change is overridden: a loaded chamber
		    // gives mode 0 and an empty one gives mode 1.
		    if(chamber.IsFull)
			{
				gun.m_fireSelectorMode = 0;
			}
			else if(!chamber.IsFull)
			{
				gun.m_fireSelectorMode = 1;
			}
		}
	}
}
