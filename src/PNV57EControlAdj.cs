/*
 * Drives a two-tube night-vision unit without swipe flipping. Start saves the game's recursive
 * scope rendering option, sets it to 0 and refreshes quality, and OnDestroy writes the saved value
 * back. Each physics step pins root to its local origin, refreshes both scopes and keeps the
 * physical object at the head while head-mounted. It also fades gain, target brightness and hum by
 * the knob angle, with above 15 degrees being off.
 */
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
    public class PNV57EControlAdj : MonoBehaviour
    {
	
		public GameObject phys;
		
		
		public PIPScope scopeL;
		public PIPScope scopeR;
		public GameObject powerknob;
        public float refgain;
		public float reflum;
		public AudioEvent flip;
		
		public AudioSource whing;
		public float volref;
		public float pitref;
		
		public float volume;
		public float pitch;
		public GameObject root;
		public int scopePara;
		
		public bool started =false;
		public float onspeed = 0.5f;
		public float offspeed = 2.5f;
		
		public bool isheadmounted = true;
		
	
        
			
	
		void Start ()
		{
            // Saved before overwriting. If the object is destroyed before Start runs, OnDestroy
            // writes back whatever this field already held.
            scopePara = GM.Options.SimulationOptions.ScopeRecursiveRendering;
            GM.Options.SimulationOptions.ScopeRecursiveRendering = 0;
            // Makes the changed option take effect.
            GM.RefreshQuality();
			// 30 degrees is above 15, so the unit starts in the off branch.
			powerknob.transform.localEulerAngles = new Vector3(30,0,0);
			scopeL.nvDef.nightVisionTargetBrightness = 0;
			scopeL.nightVisionManualGainFactor = 0;
			scopeR.nvDef.nightVisionTargetBrightness = 0;
			scopeR.nightVisionManualGainFactor = 0;
			refgain = 0f;
			reflum = 0f;
			volref = 0f;
			pitref = 0f;
			whing.volume = 0;
			whing.pitch = 0;
			
		}
		
		void FixedUpdate ()
		{
			// Reset every step so the root cannot drift from its parent.
			root.transform.localPosition = new Vector3(0,0,0);
			scopeL.enabled = true;
			scopeL.UpdateParameters();
			scopeR.enabled = true;
			scopeR.UpdateParameters();
	  
	  		if (isheadmounted)
	  		{
				  phys.transform.SetParent(GM.CurrentMovementManager.Head.gameObject.transform);
				  phys.transform.localPosition = Vector3.zero;
				  phys.transform.localEulerAngles = Vector3.zero;
			}
            // At exactly 15 neither branch runs, so every value holds; wrapped angles like 350
            // count as off.
            if (powerknob.transform.localEulerAngles.x > 15)
            {
               scopeL.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scopeL.nvDef.nightVisionTargetBrightness, 0f, ref refgain, offspeed);
			   scopeL.nightVisionManualGainFactor = Mathf.SmoothDamp(scopeL.nightVisionManualGainFactor, 0f, ref reflum, offspeed);
			   scopeR.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scopeR.nvDef.nightVisionTargetBrightness, 0f, ref refgain, offspeed);
			   scopeR.nightVisionManualGainFactor = Mathf.SmoothDamp(scopeR.nightVisionManualGainFactor, 0f, ref reflum, offspeed);
			   
			   whing.volume = Mathf.SmoothDamp(whing.volume, 0f, ref volref, offspeed);
			   whing.pitch = Mathf.SmoothDamp(whing.pitch, 0f, ref pitref, offspeed);
			   
			   
	  			started =false;
			}
            else if (powerknob.transform.localEulerAngles.x < 15f)
            {
				
				scopeL.nightVisionManualGainFactor = Mathf.SmoothDamp(scopeL.nightVisionManualGainFactor, 1f, ref reflum, onspeed);
				scopeR.nightVisionManualGainFactor = Mathf.SmoothDamp(scopeR.nightVisionManualGainFactor, 1f, ref reflum, onspeed);
				
				whing.volume = Mathf.SmoothDamp(whing.volume, volume, ref volref, onspeed);
				whing.pitch = Mathf.SmoothDamp(whing.pitch, pitch, ref pitref, onspeed);
				
			   

                // Both tubes share refgain and reflum as damping velocities. The brightness ramp
                // stops once both pass 0.9 and is then left at that level.
                if (started == false)
	  			{
					scopeL.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scopeL.nvDef.nightVisionTargetBrightness, 1f, ref refgain, onspeed);
					scopeR.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scopeR.nvDef.nightVisionTargetBrightness, 1f, ref refgain, onspeed);
				}
				if (scopeL.nvDef.nightVisionTargetBrightness > 0.9f && scopeR.nvDef.nightVisionTargetBrightness > 0.9f)
				{
					started = true; 
				}
            }
		  
		}
		void OnDestroy()
        {
			Destroy(phys);

            // Restores the option saved in Start and applies it.
            GM.Options.SimulationOptions.ScopeRecursiveRendering = scopePara;
            GM.RefreshQuality();
        }
	  
    }
}
