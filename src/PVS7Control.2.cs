using UnityEngine;
using FistVR;
using OpenScripts2;
using Sodalite.Api;
using Sodalite.ModPanel;
using HarmonyLib;
using System.Security.Cryptography;
using UnityEngine.UI;
using BepInEx;
using PrineRen;




namespace PrineRen
{
    /// <summary>
    /// Single-tube goggles. A hand slap on the mount flips them up or down.
    /// </summary>
    public class PVS7Control : MonoBehaviour
    {
	
		public GameObject phys;
		
		
		public GameObject armreal;
		public GameObject armfake;
		public Vector3 velLinearWorldL;
		public Vector3 velLinearWorldR;
		public Transform slapdirUP;
		public Transform slapdirDown;
		
		public HeadAttachment HA;
		
		public PIPScope scope;
		public GameObject powerknob;
        public float refgain;
		public float reflum;
		public AudioEvent flip;

		
		public bool started =false;
		public float onspeed = 0.5f;
		public float offspeed = 2.5f;
		
		public bool isheadmounted = true;
		
	
        
			
	
		void Start ()
		{
			scope.nvDef.nightVisionTargetBrightness = 0;
			scope.nightVisionManualGainFactor = 0;
			refgain = 0f;
			reflum = 0f;
			
		}
		
		void FixedUpdate ()
		{
			scope.enabled = true;
			scope.UpdateParameters();
	  
			if (isheadmounted)
			{
				// The visible arm copies the real arm's rotation every step.
				armfake.transform.localEulerAngles = armreal.transform.localEulerAngles;
				phys.transform.SetParent(GM.CurrentMovementManager.Head.gameObject.transform);
				phys.transform.localPosition = Vector3.zero;
				phys.transform.localEulerAngles = Vector3.zero;
			  
				velLinearWorldL = GM.CurrentMovementManager.Hands[0].Input.VelLinearWorld;
				velLinearWorldR = GM.CurrentMovementManager.Hands[1].Input.VelLinearWorld;
			 
				// A slap counts only if all of these hold: the hand is empty, the mount is Up, the
				// palm is within 0.15 units of slapdirUP, and the hand moves faster than 1.5
				// units/s within 60 degrees of slapdirUP.forward.
				if (GM.CurrentMovementManager.Hands[0].m_currentInteractable == null && HA.MAState == HeadAttachment.MountArticulationState.Up 
				&& Vector3.Distance(GM.CurrentMovementManager.Hands[0].PalmTransform.position, slapdirUP.position) < 0.15f
				&& Vector3.Angle(velLinearWorldL, slapdirUP.forward) < 60 && velLinearWorldL.magnitude > 1.5f)

				{
					HA.ToggleFlip();
					SM.PlayCoreSound(FVRPooledAudioType.UIChirp, flip, phys.transform.position);
				}
				else if (GM.CurrentMovementManager.Hands[0].m_currentInteractable == null && HA.MAState == HeadAttachment.MountArticulationState.Down 
				&& Vector3.Distance(GM.CurrentMovementManager.Hands[0].PalmTransform.position, slapdirDown.position) < 0.15f 
				&& Vector3.Angle(velLinearWorldL, slapdirDown.forward) < 60 && velLinearWorldL.magnitude > 1.5f)
 				{
					HA.ToggleFlip();
					SM.PlayCoreSound(FVRPooledAudioType.UIChirp, flip, phys.transform.position);
				}

				// The right hand is tested after the left in the same step, against whatever
				// MAState then holds.
				if (GM.CurrentMovementManager.Hands[1].m_currentInteractable == null && HA.MAState == HeadAttachment.MountArticulationState.Up 
				&& Vector3.Distance(GM.CurrentMovementManager.Hands[1].PalmTransform.position, slapdirUP.position) < 0.15f 
				&& Vector3.Angle(velLinearWorldR, slapdirUP.forward) < 60 && velLinearWorldR.magnitude > 1.5f)

				{
					HA.ToggleFlip();
					SM.PlayCoreSound(FVRPooledAudioType.UIChirp, flip, phys.transform.position);
				}
				else if (GM.CurrentMovementManager.Hands[1].m_currentInteractable == null && HA.MAState == HeadAttachment.MountArticulationState.Down 
				&& Vector3.Distance(GM.CurrentMovementManager.Hands[1].PalmTransform.position, slapdirDown.position) < 0.15f 
				&& Vector3.Angle(velLinearWorldR, slapdirDown.forward) < 60 && velLinearWorldR.magnitude > 1.5f)
 				{
					HA.ToggleFlip();
					SM.PlayCoreSound(FVRPooledAudioType.UIChirp, flip, phys.transform.position);
				}

			}

            // Same knob rule as the twin-tube model: above 15 degrees is off, and 350-style
            // readings also count as off.
            if (powerknob.transform.localEulerAngles.x > 15)
            {
               scope.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scope.nvDef.nightVisionTargetBrightness, 0f, ref refgain, offspeed);
			   scope.nightVisionManualGainFactor = Mathf.SmoothDamp(scope.nightVisionManualGainFactor, 0f, ref reflum, offspeed);
			   
	  			started =false;
			}
            else if (powerknob.transform.localEulerAngles.x < 15f)
            {
				
				scope.nightVisionManualGainFactor = Mathf.SmoothDamp(scope.nightVisionManualGainFactor, 1f, ref reflum, onspeed);
				

                if (started == false)
	  			{
					scope.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scope.nvDef.nightVisionTargetBrightness, 1f, ref refgain, onspeed);
				}
				// Once brightness passes 0.9, started stops any further ramping of target
				// brightness until the goggles are switched off.
				if (scope.nvDef.nightVisionTargetBrightness > 0.9f )
				{
					started = true; 
				}
            }
		  
		}
		void OnDestroy()
        {
			// phys is parented under the head, so destroying this object alone would leave it
			// behind.
			Destroy(phys);

        }
	  
    }
}
