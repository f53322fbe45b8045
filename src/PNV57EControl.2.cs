using UnityEngine;
using FistVR;

namespace PrineRen
{
    /// <summary>
    /// Binocular goggles with two scopes driven together. Here the knob is inverted: above 15° is
    /// off, below is on.
    /// </summary>
    public class PNV57EControl : MonoBehaviour
    {
        public GameObject phys;
        public GameObject armreal;
        public GameObject armfake;
        public bool isheadmounted = true;
        public Vector3 velLinearWorldL;
        public Vector3 velLinearWorldR;
        public Transform slapdirUP;
        public Transform slapdirDown;
        public HeadAttachment HA;

        public PIPScope scopeL;
        public PIPScope scopeR;
        public GameObject powerknob;

        public float refgain;
        public float reflum;
        public bool started = false;

        public float onspeed = 0.5f;
        public float offspeed = 2.5f;

        private const FVRPooledAudioType audioType = (FVRPooledAudioType)41;
        public AudioEvent flip;

        public AudioSource whing;
        public float volref;
        public float pitref;

        public float pitch;
        public float volume;

        private void Start()
        {
            // The knob starts at 30°, the off position, so the goggles begin dark.
            this.powerknob.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            this.scopeL.nvDef.nightVisionTargetBrightness = 0f;
            this.scopeL.nightVisionManualGainFactor = 0f;
            this.scopeR.nvDef.nightVisionTargetBrightness = 0f;
            this.scopeR.nightVisionManualGainFactor = 0f;

            this.refgain = 0f;
            this.reflum = 0f;

            this.volref = 0f;
            this.pitref = 0f;
            
            this.whing.volume = 0f;
            this.whing.pitch = 0f;
        }
    
    private void FixedUpdate()
        {
            this.scopeL.enabled = true;
            this.scopeL.UpdateParameters();
            this.scopeR.enabled = true;
            this.scopeR.UpdateParameters();

            if (isheadmounted)
                {
                 // The visible arm copies the real arm's angle every step.
                 armfake.transform.localEulerAngles = armreal.transform.localEulerAngles;
                 
                 // Re-parented to the head every step with zero offset, so the physics object
                 // always follows the head.
                 phys.transform.SetParent(GM.CurrentMovementManager.Head.gameObject.transform);
                 phys.transform.localPosition = Vector3.zero;
                 phys.transform.localEulerAngles = Vector3.zero;

                 // Hand velocities feed slap detection. A slap needs an empty hand, a palm within
                 // 0.15 m of the marker, motion within 60° of its forward, and a speed above 1.5
                 // m/s.
                 velLinearWorldL = GM.CurrentMovementManager.Hands[0].Input.VelLinearWorld;
                 velLinearWorldR = GM.CurrentMovementManager.Hands[1].Input.VelLinearWorld;

                  //if slapping
                   if (GM.CurrentMovementManager.Hands[0].m_currentInteractable == null && HA.MAState == HeadAttachment.MountArticulationState.Up 
                    && Vector3.Distance(GM.CurrentMovementManager.Hands[0].PalmTransform.position, slapdirUP.position) < 0.15f 
                    && Vector3.Angle(velLinearWorldL, slapdirUP.forward) < 60f
                    && velLinearWorldL.magnitude > 1.5f)
                        {
                            // Up and down use else-if, so each hand toggles at most once per step.
                            // Each hand is checked on its own.
                            HA.ToggleFlip();
                            SM.PlayCoreSound(audioType, flip, phys.transform.position);
                        }
                    else if (GM.CurrentMovementManager.Hands[0].m_currentInteractable == null 
                    && HA.MAState == HeadAttachment.MountArticulationState.Down 
                    && Vector3.Distance(GM.CurrentMovementManager.Hands[0].PalmTransform.position, slapdirDown.position) < 0.15f 
                    && Vector3.Angle(velLinearWorldL, slapdirDown.forward) < 60f
                    && velLinearWorldL.magnitude > 1.5f)
                        {
                            HA.ToggleFlip();
                            SM.PlayCoreSound(audioType, flip, phys.transform.position);
                        }

                    // The right hand repeats the same tests with its own velocity.
                    if (GM.CurrentMovementManager.Hands[1].m_currentInteractable == null 
                    && HA.MAState == HeadAttachment.MountArticulationState.Up 
                    && Vector3.Distance(GM.CurrentMovementManager.Hands[1].PalmTransform.position, slapdirUP.position) < 0.15f 
                    && Vector3.Angle(velLinearWorldR, slapdirUP.forward) < 60f
                    && velLinearWorldR.magnitude > 1.5f)
                        {
                            HA.ToggleFlip();
                            SM.PlayCoreSound(audioType, flip, phys.transform.position);
                        }
                    else if (GM.CurrentMovementManager.Hands[1].m_currentInteractable == null 
                    && HA.MAState == HeadAttachment.MountArticulationState.Down 
                    && Vector3.Distance(GM.CurrentMovementManager.Hands[1].PalmTransform.position, slapdirDown.position) < 0.15f 
                    && Vector3.Angle(velLinearWorldR, slapdirDown.forward) < 60f
                    && velLinearWorldR.magnitude > 1.5f)
                        {
                            HA.ToggleFlip();
                            SM.PlayCoreSound(audioType, flip, phys.transform.position);
                        }
                    }

            if (this.powerknob.transform.localEulerAngles.x > 15f)
            {
                this.scopeL.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(this.scopeL.nvDef.nightVisionTargetBrightness, 
                    0f, ref this.refgain, offspeed);
                
                this.scopeL.nightVisionManualGainFactor = Mathf.SmoothDamp(this.scopeL.nightVisionManualGainFactor, 
                    0f, ref this.reflum, offspeed);

                // scopeR shares refgain and reflum with scopeL, so both scopes step on the same
                // damping velocity.
                this.scopeR.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(this.scopeR.nvDef.nightVisionTargetBrightness, 
                    0f, ref this.refgain, offspeed);
                
                this.scopeR.nightVisionManualGainFactor = Mathf.SmoothDamp(this.scopeR.nightVisionManualGainFactor, 
                    0f, ref this.reflum, offspeed);
                

                this.whing.volume = Mathf.SmoothDamp(this.whing.volume, 0f, ref this.volref, offspeed);
                this.whing.pitch = Mathf.SmoothDamp(this.whing.pitch, 0f, ref this.pitref, offspeed);

                this.started = false;
            }
            else if (this.powerknob.transform.localEulerAngles.x < 15f)
            {
                this.scopeL.nightVisionManualGainFactor = Mathf.SmoothDamp(this.scopeL.nightVisionManualGainFactor, 
                1f, ref this.reflum, onspeed);

                this.scopeR.nightVisionManualGainFactor = Mathf.SmoothDamp(this.scopeR.nightVisionManualGainFactor, 
                1f, ref this.reflum, onspeed);

                this.whing.volume = Mathf.SmoothDamp(this.whing.volume, this.volume, ref this.volref, onspeed);
                this.whing.pitch = Mathf.SmoothDamp(this.whing.pitch, this.pitch, ref this.pitref, onspeed);
               
               if(!started)
               {
                this.scopeL.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(this.scopeL.nvDef.nightVisionTargetBrightness, 
                1f, ref this.refgain, onspeed);

                this.scopeR.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(this.scopeR.nvDef.nightVisionTargetBrightness, 
                1f, ref this.refgain, onspeed);
               }
               

                // Started only when both scopes pass 0.9. Nothing snaps the values to 1 here.
                if(this.scopeL.nvDef.nightVisionTargetBrightness > 0.9f && this.scopeR.nvDef.nightVisionTargetBrightness > 0.9)
                {
                    started = true;
                }
            }
        }

        private void OnDestroy()
        {
            // phys is re-parented under the head, so it is destroyed explicitly with this
            // component.
            Destroy(this.phys);
        }
    }
}
