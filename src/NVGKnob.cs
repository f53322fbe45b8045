using FistVR;
using UnityEngine;

namespace PrineRen
{
    /// <summary>
    /// Fades one PIP scope's night vision, reticle glow and hum in or out, based on the knob's
    /// local X angle.
    /// </summary>
    public class NVGKnob : MonoBehaviour
    {
        public PIPScope scope;
        public GameObject powerknob;
        public float refgain=0;
        public float reflum=0;
        public float onspeed=0.5f;
        public float offspeed=2.5f;
        public bool started = false;

        public AudioSource whing;
        public float volref = 0;
        public float pitref = 0;
        public float pitch = 1;
        public float volume = 0.025f;

        /// <summary>
        /// Starts fully dark and silent, so the hum's volume and pitch ramp up from 0 the first
        /// time the knob is turned on.
        /// </summary>
        void Start()
        {
            scope.reticleIllumination = new Color(0f, 0f, 0f, 0f);
            scope.nvDef.nightVisionTargetBrightness = 0f;
            scope.nightVisionManualGainFactor = 0f;

            refgain = 0f;
            reflum = 0f;

            volref = 0;
            pitref = 0;

            whing.volume = 0;
            whing.pitch = 0;
        }
        public float aref;
        public float rref;
        public float gref;
        public float bref;

        void FixedUpdate()
        {
            // The scope is forced on and its parameters reapplied every physics step, before the
            // faded values are written.
            scope.enabled = true;
            scope.UpdateParameters();
            // 15 degrees or less counts as off. localEulerAngles wraps into 0–360, so a knob
            // turned just below zero reads near 360 and counts as on.
            if (powerknob.transform.localEulerAngles.x <= 15f)//0
            {
                // offspeed and onspeed are SmoothDamp smooth times in seconds, so a larger value
                // fades more slowly: 2.5 going off against 0.5 coming on.
                scope.reticleIllumination = new Color(Mathf.SmoothDamp(scope.reticleIllumination.a, 0f, ref aref, offspeed), Mathf.SmoothDamp(scope.reticleIllumination.r, 0f, ref rref, offspeed), Mathf.SmoothDamp(scope.reticleIllumination.g, 0f, ref gref, offspeed), Mathf.SmoothDamp(scope.reticleIllumination.b, 0f, ref bref, offspeed));
                scope.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scope.nvDef.nightVisionTargetBrightness, 0f, ref refgain, offspeed);
                scope.nightVisionManualGainFactor = Mathf.SmoothDamp(scope.nightVisionManualGainFactor, 0f, ref reflum, offspeed);



                whing.volume = Mathf.SmoothDamp(whing.volume, 0f, ref volref, offspeed);
                whing.pitch = Mathf.SmoothDamp(whing.pitch, 0f, ref pitref, offspeed);


                started = false;
            }
            else if (powerknob.transform.localEulerAngles.x > 15f)//1
            {
                scope.nightVisionManualGainFactor = Mathf.SmoothDamp(scope.nightVisionManualGainFactor, 1f, ref reflum, onspeed);
                whing.volume = Mathf.SmoothDamp(whing.volume, volume, ref volref, onspeed);
                whing.pitch = Mathf.SmoothDamp(whing.pitch, pitch, ref pitref, onspeed);


                scope.reticleIllumination = new Color(Mathf.SmoothDamp(scope.reticleIllumination.a, 1f, ref aref, onspeed), Mathf.SmoothDamp(scope.reticleIllumination.r, 1f, ref rref, onspeed), Mathf.SmoothDamp(scope.reticleIllumination.g, 1f, ref gref, onspeed), Mathf.SmoothDamp(scope.reticleIllumination.b, 1f, ref bref, onspeed));
                // Brightness ramps only until it first passes 0.9. started then stays true until
                // the knob goes off.
                if (started == false)
                {
                    scope.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(scope.nvDef.nightVisionTargetBrightness, 1f, ref refgain, onspeed);
                }
                // Past 0.9 every value snaps to full, instead of waiting out the slow tail of the
                // ease.
                if (scope.nvDef.nightVisionTargetBrightness > 0.9f)
                {
                    scope.reticleIllumination = new Color(1f, 1f, 1f, 1f);
                    scope.nightVisionManualGainFactor = 1f;
                    scope.nvDef.nightVisionTargetBrightness = 1f;
                    started = true;
                }
            }
        }
    }

}
