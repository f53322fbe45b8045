/*
 * Drives a single-tube head-mounted night-vision scope with no sound. Each physics step keeps the
 * scope enabled and refreshed. While head-mounted, it pins the physical object to the player's
 * head, mirrors the arm angle, and lets an empty hand flip the mount with a fast swipe at a target
 * point. Gain and target brightness then fade out when the knob is above 15 degrees and in when it
 * is below, with brightness ramping only until it passes 0.9. OnDestroy removes the head-parented
 * object.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class PVS7Control : MonoBehaviour
    {
        public GameObject phys;//headmount physical object
        public GameObject armreal;
        public GameObject armfake;
        /// <summary>
        /// Velocities of Hands[0] and Hands[1], cached each step for the swipe tests.
        /// </summary>
        public Vector3 velLinearWorldL;
        public Vector3 velLinearWorldR;
        public Transform slapdirUP;
        public Transform slapdirDown;
        public HeadAttachment HA;

        public PIPScope scope;
        public GameObject powerknob;
        /// <summary>
        /// SmoothDamp velocities: refgain for target brightness and reflum for manual gain.
        /// </summary>
        public float refgain=0;
        public float reflum=0;

        public AudioEvent flip;
        public float onspeed=0.5f;
        public float offspeed=2.5f;
        void Start()
        {
            // Start leaves the knob where it is, so the initial power state follows its authored
            // angle.
            scope.nvDef.nightVisionTargetBrightness = 0f;
            scope.nightVisionManualGainFactor = 0f;

            refgain = 0f;
            reflum = 0f;
        }
        public bool started = false;
        /// <summary>
        /// Clearing this skips head pinning and swipe checks, but power fading still runs.
        /// </summary>
        public bool isheadmounted = true;
        void FixedUpdate()
        {
            scope.enabled = true;
            scope.UpdateParameters();
            if (isheadmounted)
            {
                armfake.transform.localEulerAngles = armreal.transform.localEulerAngles;
                // Reparenting and zeroing every step holds the object exactly at the head's
                // origin.
                phys.transform.SetParent(GM.CurrentMovementManager.Head.gameObject.transform);
                phys.transform.localPosition = Vector3.zero;
                phys.transform.localEulerAngles = Vector3.zero;
                velLinearWorldL = GM.CurrentMovementManager.Hands[0].Input.VelLinearWorld;
                velLinearWorldR = GM.CurrentMovementManager.Hands[1].Input.VelLinearWorld;

                // With the mount Down, a swipe near slapdirUP along its forward axis flips it up;
                // with the mount Up, a swipe near slapdirDown flips it down. Each needs an empty
                // hand, the palm within 0.15, direction within 60 degrees and speed above 1.5.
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

                // The second hand is tested independently in the same step.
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

            // At exactly 15 neither branch runs and values hold; wrapped angles such as 350 count
            // as off.
            if (powerknob.transform.localEulerAngles.x > 15f)//0
            {


                scope.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scope.nvDef.nightVisionTargetBrightness, 0f, ref refgain, offspeed);
                scope.nightVisionManualGainFactor = Mathf.SmoothDamp(scope.nightVisionManualGainFactor, 0f, ref reflum, offspeed);





                started = false;
            }
            else if (powerknob.transform.localEulerAngles.x < 15f)//1
            {
                scope.nightVisionManualGainFactor = Mathf.SmoothDamp(scope.nightVisionManualGainFactor, 1f, ref reflum, onspeed);



                // Once latched, brightness stays where it crossed 0.9 until power-off clears the
                // latch.
                if (started == false)
                {
                    scope.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scope.nvDef.nightVisionTargetBrightness, 1f, ref refgain, onspeed);
                }
                if (scope.nvDef.nightVisionTargetBrightness > 0.9f)
                {
                    started = true;
                }
            }
        }
        /// <summary>
        /// Needed because the physical object now lives under the head, outside this object's
        /// hierarchy.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(phys);            
        }
    }
}
