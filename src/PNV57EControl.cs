/*
 * Drives a head-mounted two-tube night-vision unit. Each physics step keeps both scopes enabled
 * and refreshed. While head-mounted, it pins the physical object to the player's head, mirrors the
 * arm angle, and lets an empty hand flip the mount up or down with a fast swipe near a target
 * point. It then fades both tubes' gain, their target brightness and a hum sound by the knob's
 * angle, where above 15 degrees is off; Start turns the knob to 30 so the unit begins off.
 * OnDestroy removes the head-parented object.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class PNV57EControl : MonoBehaviour
    {
        public GameObject phys;//headmount physical object
        public GameObject armreal;
        public GameObject armfake;
        /// <summary>
        /// Hand velocities cached each step for the swipe tests.
        /// </summary>
        public Vector3 velLinearWorldL;
        public Vector3 velLinearWorldR;
        /// <summary>
        /// Swipe targets: each gives the point the palm must be near and, through its forward axis,
        /// the direction the hand must move.
        /// </summary>
        public Transform slapdirUP;
        public Transform slapdirDown;
        public HeadAttachment HA;

        public PIPScope scopeL;
        public PIPScope scopeR;
        public GameObject powerknob;
        /// <summary>
        /// One velocity field serves both tubes' brightness damps, and reflum serves both gain
        /// damps, so the right tube's call sees the velocity already updated by the left one in the
        /// same step.
        /// </summary>
        public float refgain=0;
        public float reflum=0;

        public AudioEvent flip;
        public float onspeed=0.5f;
        public float offspeed=2.5f;
        public AudioSource whing;
        public float volref = 0;
        public float pitref = 0;
        public float volume;
        public float pitch;
        void Start()
        {
            powerknob.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            scopeL.nvDef.nightVisionTargetBrightness = 0f;
            scopeL.nightVisionManualGainFactor = 0f;
            scopeR.nvDef.nightVisionTargetBrightness = 0f;
            scopeR.nightVisionManualGainFactor = 0f;

            refgain = 0f;
            reflum = 0f;

            volref = 0;
            pitref = 0;

            whing.volume = 0;
            whing.pitch = 0;
        }
        public bool started = false;
        /// <summary>
        /// When false, the head pinning and swipe checks are skipped but the power fade still runs.
        /// </summary>
        public bool isheadmounted = true;
        void FixedUpdate()
        {
            scopeL.enabled = true;
            scopeL.UpdateParameters();
            scopeR.enabled = true;
            scopeR.UpdateParameters();
            if (isheadmounted)
            {
                armfake.transform.localEulerAngles = armreal.transform.localEulerAngles;
                // Reparented and zeroed every step, which keeps the object at the head's origin
                // whatever else moves it.
                phys.transform.SetParent(GM.CurrentMovementManager.Head.gameObject.transform);
                phys.transform.localPosition = Vector3.zero;
                phys.transform.localEulerAngles = Vector3.zero;
                velLinearWorldL = GM.CurrentMovementManager.Hands[0].Input.VelLinearWorld;
                velLinearWorldR = GM.CurrentMovementManager.Hands[1].Input.VelLinearWorld;

                // A flip needs the hand empty, the palm within 0.15 of the target, movement within
                // 60 degrees of its forward axis and speed above 1.5. Down tests against slapdirUP
                // and Up against slapdirDown. Each hand has its own if/else, so both are tested in
                // the same step.
                if (GM.CurrentMovementManager.Hands[0].m_currentInteractable == null && HA.MAState == HeadAttachment.MountArticulationState.Down && Vector3.Distance(GM.CurrentMovementManager.Hands[0].PalmTransform.position, slapdirUP.position) < 0.15f && Vector3.Angle(velLinearWorldL, slapdirUP.forward) < 60f && velLinearWorldL.magnitude > 1.5f)
                {
                    HA.ToggleFlip();
                    SM.PlayCoreSound(FVRPooledAudioType.UIChirp, flip, phys.transform.position);
                }
                else if (GM.CurrentMovementManager.Hands[0].m_currentInteractable == null && HA.MAState == HeadAttachment.MountArticulationState.Up && Vector3.Distance(GM.CurrentMovementManager.Hands[0].PalmTransform.position, slapdirDown.position) < 0.15f && Vector3.Angle(velLinearWorldL, slapdirDown.forward) < 60f && velLinearWorldL.magnitude > 1.5f)
                {
                    HA.ToggleFlip();
                    SM.PlayCoreSound(FVRPooledAudioType.UIChirp, flip, phys.transform.position);
                }

                if (GM.CurrentMovementManager.Hands[1].m_currentInteractable == null && HA.MAState == HeadAttachment.MountArticulationState.Down && Vector3.Distance(GM.CurrentMovementManager.Hands[1].PalmTransform.position, slapdirUP.position) < 0.15f && Vector3.Angle(velLinearWorldR, slapdirUP.forward) < 60f && velLinearWorldR.magnitude > 1.5f)
                {
                    HA.ToggleFlip();
                    SM.PlayCoreSound(FVRPooledAudioType.UIChirp, flip, phys.transform.position);
                }
                else if (GM.CurrentMovementManager.Hands[1].m_currentInteractable == null && HA.MAState == HeadAttachment.MountArticulationState.Up && Vector3.Distance(GM.CurrentMovementManager.Hands[1].PalmTransform.position, slapdirDown.position) < 0.15f && Vector3.Angle(velLinearWorldR, slapdirDown.forward) < 60f && velLinearWorldR.magnitude > 1.5f)
                {
                    HA.ToggleFlip();
                    SM.PlayCoreSound(FVRPooledAudioType.UIChirp, flip, phys.transform.position);
                }
            }

            // Above 15 fades out and below 15 fades in; at exactly 15 neither branch runs and all
            // values hold. Wrapped angles such as 350 count as off.
            if (powerknob.transform.localEulerAngles.x > 15f)//0
            {
                scopeL.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scopeL.nvDef.nightVisionTargetBrightness, 0f, ref refgain, offspeed);
                scopeL.nightVisionManualGainFactor = Mathf.SmoothDamp(scopeL.nightVisionManualGainFactor, 0f, ref reflum, offspeed);
                scopeR.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scopeR.nvDef.nightVisionTargetBrightness, 0f, ref refgain, offspeed);
                scopeR.nightVisionManualGainFactor = Mathf.SmoothDamp(scopeR.nightVisionManualGainFactor, 0f, ref reflum, offspeed);




                whing.volume = Mathf.SmoothDamp(whing.volume, 0f, ref volref, offspeed);
                whing.pitch = Mathf.SmoothDamp(whing.pitch, 0f, ref pitref, offspeed);

                started = false;
            }
            else if (powerknob.transform.localEulerAngles.x < 15f)//1
            {
                scopeL.nightVisionManualGainFactor = Mathf.SmoothDamp(scopeL.nightVisionManualGainFactor, 1f, ref reflum, onspeed);
                scopeR.nightVisionManualGainFactor = Mathf.SmoothDamp(scopeR.nightVisionManualGainFactor, 1f, ref reflum, onspeed);

                whing.volume = Mathf.SmoothDamp(whing.volume, volume, ref volref, onspeed);
                whing.pitch = Mathf.SmoothDamp(whing.pitch, pitch, ref pitref, onspeed);

                // Brightness ramps only until both tubes pass 0.9, after which this class no
                // longer writes it until power-off clears the latch.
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
        /// <summary>
        /// The physical object was moved under the head, so it is no longer in this object's
        /// hierarchy and needs its own Destroy.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(phys);            
        }
    }
}
