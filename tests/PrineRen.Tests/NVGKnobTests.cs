/*
 * Checks that NVGKnob fades a PIPScope's night vision and a hum AudioSource in when its
 * powerknob's x angle passes a threshold, and back out when the knob returns. started records
 * which way it went.
 */
using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    public class NVGKnobTests : SceneTest
    {
        [Fact]
        public void KnobPastFifteenDegreesFadesNightVisionInAndBackOut()
        {
            var scope = Make<PIPScope>("Scope");
            var hum = Make<AudioSource>("Hum");
            var knobObject = Make("Knob");
            var knob = Make<NVGKnob>("NVG");
            knob.scope = scope; knob.whing = hum; knob.powerknob = knobObject;

            Frames(10);
            Assert.Equal(0f, scope.nvDef.nightVisionTargetBrightness);
            Assert.Equal(0f, hum.volume);

            // At 30 degrees the gain is only partway after 20 frames, so the change ramps rather
            // than jumps. After 200 more frames brightness, gain and reticle are full and the hum
            // is about 0.025.
            knobObject.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            Frames(20);
            float partial = scope.nightVisionManualGainFactor;
            Assert.InRange(partial, 0.01f, 0.99f);
            Frames(200);
            Assert.Equal(1f, scope.nvDef.nightVisionTargetBrightness);
            Assert.Equal(1f, scope.nightVisionManualGainFactor);
            Assert.Equal(new Color(1f, 1f, 1f, 1f), scope.reticleIllumination);
            Assert.InRange(hum.volume, 0.024f, 0.025f);
            Assert.True(knob.started);

            // Back at 10 degrees, 500 frames fade brightness and hum to near zero and clear
            // started.
            knobObject.transform.localEulerAngles = new Vector3(10f, 0f, 0f);
            Frames(500);
            Assert.InRange(scope.nvDef.nightVisionTargetBrightness, 0f, 0.01f);
            Assert.InRange(hum.volume, 0f, 0.001f);
            Assert.False(knob.started);
        }
    }
}
