using FistVR;
using UnityEngine;

namespace PrineRen
{
    /// <summary>
    /// Binocular goggles without slap flipping. Recursive scope rendering is turned off while this
    /// object exists and restored when it is destroyed.
    /// </summary>
    public class PNV57EControlAdj : MonoBehaviour
    {
        public GameObject phys;//headmount physical object
 


        public PIPScope scopeL;
        public PIPScope scopeR;
        public GameObject powerknob;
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
        public GameObject root;
        public int scopePara;
        void Start()
        {
            // The player's setting is saved before being overwritten with 0. OnDestroy writes it
            // back, so the two must stay paired.
            scopePara = GM.Options.SimulationOptions.ScopeRecursiveRendering;
            GM.Options.SimulationOptions.ScopeRecursiveRendering = 0;
            // Quality is refreshed so the changed option takes effect.
            GM.RefreshQuality();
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
        public bool isheadmounted = true;
        void FixedUpdate()
        {
            // root is held at its parent's origin every physics step.
            root.transform.localPosition = new Vector3(0, 0, 0);
            scopeL.enabled = true;
            scopeL.UpdateParameters();
            scopeR.enabled = true;
            scopeR.UpdateParameters();
            if (isheadmounted)
            {
                // Reparented to the head and zeroed each physics step, so the mount tracks the
                // head.
                phys.transform.SetParent(GM.CurrentMovementManager.Head.gameObject.transform);
                phys.transform.localPosition = Vector3.zero;
                phys.transform.localEulerAngles = Vector3.zero;
            }

            // Above 15 is off and below 15 is on. At exactly 15, neither branch runs and the
            // current values hold.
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
        /// The mount lives under the player's head, so it is destroyed explicitly. The saved
        /// setting is restored and applied.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(phys);
            GM.Options.SimulationOptions.ScopeRecursiveRendering = scopePara;
            GM.RefreshQuality();
        }
    }
}
