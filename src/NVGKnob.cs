/*
 * Fades one night-vision scope and a hum sound on or off according to a knob's angle. Each physics
 * step re-enables the scope and has it reapply its parameters. It then SmoothDamps reticle colour,
 * gain, target brightness, volume and pitch toward zero with offspeed, or toward full with
 * onspeed. Each damped value keeps its velocity in its own ref field between steps. The started
 * flag latches once target brightness passes 0.9, which snaps the scope values to full and ends
 * the brightness ramp until the knob is turned off.
 */
using UnityEngine;
using FistVR;

namespace PrineRen
{
    public class NVGKnob : MonoBehaviour
{
    public PIPScope scope;
    public GameObject powerknob;

    /// <summary>
    /// Damping velocity for target brightness; reflum holds the one for manual gain.
    /// </summary>
    public float refgain;
    public float reflum;

    public AudioSource whing;

    public float volref;
    public float pitref;
    /// <summary>
    /// Per-channel damping velocities for the reticle colour.
    /// </summary>
    public float aref;
    public float rref;
    public float gref;
    public float bref;

    public bool started = false;

    /// <summary>
    /// SmoothDamp smoothing times in seconds, where larger means slower, so by default switching
    /// off fades about five times slower than switching on.
    /// </summary>
    public float onspeed = 0.5f;
    public float offspeed = 2.5f;

    public float pitch = 1f;
    public float volume = 0.025f;

    private void Start()
        {
            // Starts dark and silent with zero velocities so the first power-on ramps from rest.
            this.scope.reticleIllumination = new Color(0f, 0f, 0f, 0f);
            this.scope.nvDef.nightVisionTargetBrightness = 0f;
            this.scope.nightVisionManualGainFactor = 0f;

            this.refgain = 0f;
            this.reflum = 0f;

            this.volref = 0f;
            this.pitref = 0f;


            
            this.whing.volume = 0f;
            this.whing.pitch = 0f;
        }
    
    private void FixedUpdate()
        {
            this.scope.enabled = true;
            // Runs before this step's writes, so the scope is refreshed with the values from the
            // previous step.
            this.scope.UpdateParameters();

            // Angles up to 15 are off, and anything above, including wrapped values such as 350,
            // is on.
            if (this.powerknob.transform.localEulerAngles.x <= 15f)
            {
                this.scope.reticleIllumination = new Color(
                    Mathf.SmoothDamp(this.scope.reticleIllumination.a, 0f, ref this.aref, offspeed),
                    Mathf.SmoothDamp(this.scope.reticleIllumination.r, 0f, ref this.rref, offspeed),
                    Mathf.SmoothDamp(this.scope.reticleIllumination.g, 0f, ref this.gref, offspeed),
                    Mathf.SmoothDamp(this.scope.reticleIllumination.b, 0f, ref this.bref, offspeed)
                );

                this.scope.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(this.scope.nvDef.nightVisionTargetBrightness, 
                    0f, ref this.refgain, offspeed);
                
                this.scope.nightVisionManualGainFactor = Mathf.SmoothDamp(this.scope.nightVisionManualGainFactor, 
                    0f, ref this.reflum, offspeed);
                

                this.whing.volume = Mathf.SmoothDamp(this.whing.volume, 0f, ref this.volref, offspeed);
                this.whing.pitch = Mathf.SmoothDamp(this.whing.pitch, 0f, ref this.pitref, offspeed);

                // Clearing the latch lets the next power-on ramp brightness again.
                this.started = false;
            }
            else if (this.powerknob.transform.localEulerAngles.x > 15f)
            {
                
                this.scope.nightVisionManualGainFactor = Mathf.SmoothDamp(this.scope.nightVisionManualGainFactor, 
                1f, ref this.reflum, onspeed);

                this.whing.volume = Mathf.SmoothDamp(this.whing.volume, this.volume, ref this.volref, onspeed);
                this.whing.pitch = Mathf.SmoothDamp(this.whing.pitch, this.pitch, ref this.pitref, onspeed);

                this.scope.reticleIllumination = new Color(
                    Mathf.SmoothDamp(this.scope.reticleIllumination.a, 1f, ref this.aref, onspeed),
                    Mathf.SmoothDamp(this.scope.reticleIllumination.r, 1f, ref this.rref, onspeed),
                    Mathf.SmoothDamp(this.scope.reticleIllumination.g, 1f, ref this.gref, onspeed),
                    Mathf.SmoothDamp(this.scope.reticleIllumination.b, 1f, ref this.bref, onspeed)
                );
               
               if(!started)
               {
                this.scope.nvDef.nightVisionTargetBrightness = Mathf.SmoothDamp(this.scope.nvDef.nightVisionTargetBrightness, 
                1f, ref this.refgain, onspeed);
               }
               

                // Past 0.9, the rest of the ramp is skipped by snapping reticle, gain and
                // brightness to 1, while volume and pitch keep damping on their own.
                if(this.scope.nvDef.nightVisionTargetBrightness > 0.9f)
                {
                    this.scope.reticleIllumination = new Color(1f, 1f, 1f, 1f);
                    this.scope.nightVisionManualGainFactor = 1f;
                    this.scope.nvDef.nightVisionTargetBrightness = 1f;
                    started = true;
                }
            }
        }
    }
}
