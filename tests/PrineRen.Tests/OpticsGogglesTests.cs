/*
 * Tests three head-mounted night-vision controls and two related components. PNV57EControl,
 * PVS7Control and PNV57EControlAdj pin their mount to the player's head, flip it on a slap, and
 * fade their tubes and hum with a knob. nvandthr picks night vision or thermal on a scope, and
 * bighelmet refits goggles while an object named Gearbig exists. Each test builds its parts from
 * plain objects through a helper, steps frames, and checks transforms, scope fields and the sounds
 * in SM.Played.
 */
using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    public class OpticsGogglesTests : OpticsTest
    {
        /// <summary>The parts of a head-mounted goggle prefab: the mount with its flip targets and arms.</summary>
        sealed class Goggles
        {
            public GameObject root, phys, armReal, armFake, knob;
            public HeadAttachment head;
            public Transform up, down;
        }

        /// <summary>
        /// Builds the root, a Mount child with the HeadAttachment, two slap targets 0.2 apart, both
        /// arms and a knob. The up target faces up and the down target faces down, so a slap's
        /// direction can be compared with each.
        /// </summary>
        static Goggles MakeGoggles(string name)
        {
            var g = new Goggles { root = Make(name) };
            g.phys = Make("Mount", g.root.transform);
            g.head = g.phys.AddComponent<HeadAttachment>();
            g.up = Make("SlapUp", g.phys.transform).transform;
            g.up.localPosition = new Vector3(0f, 0.1f, 0.1f);
            g.up.localEulerAngles = new Vector3(-90f, 0f, 0f); // forward points up
            g.down = Make("SlapDown", g.phys.transform).transform;
            g.down.localPosition = new Vector3(0f, 0.3f, 0.1f);
            g.down.localEulerAngles = new Vector3(90f, 0f, 0f); // forward points down
            g.armReal = Make("ArmReal", g.phys.transform);
            g.armFake = Make("ArmFake", g.phys.transform);
            g.knob = Make("Knob", g.root.transform);
            return g;
        }

        /// <summary>
        /// Wires a PNV57EControl to the goggle parts with two tube scopes and a hum source. Its
        /// volume of 0.3 is the level the hum later approaches.
        /// </summary>
        static PNV57EControl MakePNV57E(Goggles g, out PIPScope left, out PIPScope right, out AudioSource hum)
        {
            var c = g.root.AddComponent<PNV57EControl>();
            c.phys = g.phys; c.armreal = g.armReal; c.armfake = g.armFake; c.HA = g.head;
            c.slapdirUP = g.up; c.slapdirDown = g.down; c.powerknob = g.knob;
            c.scopeL = left = Make<PIPScope>("TubeL", g.phys.transform);
            c.scopeR = right = Make<PIPScope>("TubeR", g.phys.transform);
            c.whing = hum = Make<AudioSource>("Hum", g.root.transform);
            c.flip = new AudioEvent(); c.volume = 0.3f; c.pitch = 1f;
            return c;
        }

        /// <summary>
        /// Puts the palm on a target and gives the hand a linear velocity. The controller only sees
        /// it on the next frame.
        /// </summary>
        static void Slap(FVRViveHand hand, Transform target, Vector3 velocity)
        {
            hand.PalmTransform.position = target.position;
            hand.Input.VelLinearWorld = velocity;
        }

        [Fact]
        public void PNV57EIsPinnedToTheHeadFlipsOnASlapAndItsKnobFadesBothTubesAndTheHum()
        {
            var player = MakePlayer();
            var g = MakeGoggles("PNV57E");
            var nvg = MakePNV57E(g, out var left, out var right, out var hum);
            player.Head.position = new Vector3(1f, 1.7f, 0f);
            g.armReal.transform.localEulerAngles = new Vector3(0f, 0f, 20f);
            Frames(1);
            // After one frame the mount sits under the player's head at its position. The fake arm
            // copies the real arm's 20 degree z angle, and the knob has been turned to 30 degrees
            // about x.
            Assert.Same(player.Head, g.phys.transform.parent);
            Near(player.Head.position, g.phys.transform.position, 0.01f);
            NearAngles(new Vector3(0f, 0f, 20f), g.armFake.transform.localEulerAngles);
            NearAngles(new Vector3(30f, 0f, 0f), g.knob.transform.localEulerAngles);

            // The mount keeps following the head when the head moves.
            player.Head.position = new Vector3(2f, 1.6f, 0.5f);
            Frames(1);
            Near(player.Head.position, g.phys.transform.position, 0.01f);

            // An upward slap at 2 m/s on the up target flips the mount to Up and plays the flip
            // event once as a UIChirp.
            Slap(player.Hands[0], g.up, new Vector3(0f, 2f, 0f));
            Frames(3);
            Assert.Equal(HeadAttachment.MountArticulationState.Up, g.head.MAState);
            var chirp = Assert.Single(SM.Played);
            Assert.Equal(FVRPooledAudioType.UIChirp, chirp.type);
            Assert.Same(nvg.flip, chirp.audioEvent);

            Assert.Equal(0f, left.nightVisionManualGainFactor);
            // Knob at zero: after 150 frames both tubes are near full brightness and gain, and the
            // hum is close to 0.3. Back at 30 degrees, 600 frames bring all of them near zero.
            g.knob.transform.localEulerAngles = Vector3.zero;
            Frames(150);
            Assert.True(nvg.started);
            Assert.InRange(left.nvDef.nightVisionTargetBrightness, 0.9f, 1f);
            Assert.InRange(right.nvDef.nightVisionTargetBrightness, 0.9f, 1f);
            Assert.InRange(left.nightVisionManualGainFactor, 0.99f, 1f);
            Assert.InRange(right.nightVisionManualGainFactor, 0.99f, 1f);
            Assert.InRange(hum.volume, 0.29f, 0.3f);

            g.knob.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            Frames(600);
            Assert.False(nvg.started);
            Assert.InRange(left.nvDef.nightVisionTargetBrightness, 0f, 0.01f);
            Assert.InRange(right.nightVisionManualGainFactor, 0f, 0.01f);
            Assert.InRange(hum.volume, 0f, 0.01f);

            // Destroying the root also removes the mount, even though it was moved under the head.
            Object.Destroy(g.root);
            Frames(2);
            Assert.True(g.phys == null);
        }

        [Fact]
        public void ASlapCountsOnlyFromAnEmptyFastHandAtTheTargetAndTheRightHandSeesTheLeftHandsFlip()
        {
            var player = MakePlayer();
            var g = MakeGoggles("PNV57E");
            MakePNV57E(g, out _, out _, out _);
            Frames(1);
            FVRViveHand left = player.Hands[0], right = player.Hands[1];
            var item = Make<FVRPhysicalObject>("Item");

            // Four slaps that must not count: one while the hand holds an item, one at only 1.4
            // m/s, one with its velocity turned 70 degrees off the target's axis, and one with the
            // palm 0.16 from the target.
            item.BeginInteraction(left);
            Slap(left, g.up, new Vector3(0f, 2f, 0f));
            Frames(1);
            item.EndInteraction(left);
            Slap(left, g.up, new Vector3(0f, 1.4f, 0f));
            Frames(1);
            Slap(left, g.up, Quaternion.Euler(0f, 0f, 70f) * new Vector3(0f, 2f, 0f));
            Frames(1);
            Slap(left, g.up, new Vector3(0f, 2f, 0f));
            left.PalmTransform.position += new Vector3(0.16f, 0f, 0f);
            Frames(1);
            Assert.Equal(HeadAttachment.MountArticulationState.Down, g.head.MAState);
            Assert.Empty(SM.Played);

            // A left slap up and a right slap down in the same frame both play a sound. The right
            // hand acts on the state the left one just set, so the mount ends Down.
            Slap(left, g.up, new Vector3(0f, 2f, 0f));
            Slap(right, g.down, new Vector3(0f, -2f, 0f));
            Frames(1);
            Assert.Equal(HeadAttachment.MountArticulationState.Down, g.head.MAState);
            Assert.Equal(2, SM.Played.Count);
        }

        [Fact]
        public void PVS7FlipsOnASlapAndItsKnobFadesTheTubeInAndHoldsItOnceBright()
        {
            var player = MakePlayer();
            var g = MakeGoggles("PVS7");
            // The mount starts flipped up and the knob starts at 5 degrees, which the tube treats
            // as on, since it fades in without the knob being moved.
            g.head.MAState = HeadAttachment.MountArticulationState.Up;
            g.knob.transform.localEulerAngles = new Vector3(5f, 0f, 0f);
            var c = g.root.AddComponent<PVS7Control>();
            c.phys = g.phys; c.armreal = g.armReal; c.armfake = g.armFake; c.HA = g.head;
            c.slapdirUP = g.up; c.slapdirDown = g.down; c.powerknob = g.knob; c.flip = new AudioEvent();
            var tube = c.scope = Make<PIPScope>("Tube", g.phys.transform);
            Frames(1);
            Assert.Same(player.Head, g.phys.transform.parent);

            Slap(player.Hands[1], g.down, new Vector3(0f, -2f, 0f));
            Frames(1);
            Assert.Equal(HeadAttachment.MountArticulationState.Down, g.head.MAState);
            Assert.Single(SM.Played);

            Frames(100);
            Assert.True(c.started);
            // Once bright, the target brightness stays fixed: 50 more frames leave it exactly the
            // same.
            float held = tube.nvDef.nightVisionTargetBrightness;
            Assert.InRange(held, 0.9f, 1f);
            Frames(50);
            Assert.Equal(held, tube.nvDef.nightVisionTargetBrightness);
            Assert.InRange(tube.nightVisionManualGainFactor, 0.99f, 1f);

            g.knob.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            Frames(600);
            Assert.False(c.started);
            Assert.InRange(tube.nvDef.nightVisionTargetBrightness, 0f, 0.01f);
        }

        [Fact]
        public void PNV57EAdjTurnsScopeRenderingOffWhileItExistsAndFadesWithItsKnob()
        {
            var player = MakePlayer();
            // Recursive scope rendering starts at 2, so the test can see it forced to 0 while the
            // goggles exist and set back to 2 after they are destroyed.
            GM.Options.SimulationOptions.ScopeRecursiveRendering = 2;
            var g = MakeGoggles("PNV57EAdj");
            var c = g.root.AddComponent<PNV57EControlAdj>();
            c.phys = g.phys; c.powerknob = g.knob; c.root = g.armReal; c.flip = new AudioEvent();
            c.scopeL = Make<PIPScope>("TubeL", g.phys.transform);
            c.scopeR = Make<PIPScope>("TubeR", g.phys.transform);
            c.whing = Make<AudioSource>("Hum", g.root.transform);
            c.volume = 0.2f; c.pitch = 1f;
            // The real arm starts 0.05 up, and after one frame it has been reset to zero.
            g.armReal.transform.localPosition = new Vector3(0f, 0.05f, 0f);
            Frames(1);
            Assert.Equal(0, GM.Options.SimulationOptions.ScopeRecursiveRendering);
            Assert.Same(player.Head, g.phys.transform.parent);
            Assert.Equal(Vector3.zero, g.armReal.transform.localPosition);
            NearAngles(new Vector3(30f, 0f, 0f), g.knob.transform.localEulerAngles);

            g.knob.transform.localEulerAngles = Vector3.zero;
            Frames(150);
            Assert.True(c.started);
            Assert.InRange(c.scopeR.nvDef.nightVisionTargetBrightness, 0.9f, 1f);
            Assert.InRange(c.whing.volume, 0.19f, 0.2f);

            Object.Destroy(g.root);
            Frames(2);
            Assert.Equal(2, GM.Options.SimulationOptions.ScopeRecursiveRendering);
            Assert.True(g.phys == null);
        }

        /// <summary>
        /// Builds nvandthr on a scope with a Power child and two AR15HandleSightFlipper objects
        /// named NV and THR. Setting a flipper's m_isLargeAperture to false is how the tests press
        /// it.
        /// </summary>
        static nvandthr NvAndThermal(out PIPScope scope, out GameObject power)
        {
            scope = Make<PIPScope>("Scope");
            power = Make("Power", scope.transform);
            var c = scope.gameObject.AddComponent<nvandthr>();
            c.scope = scope; c.power = power; c.click = new AudioEvent();
            c.nv = Make<AR15HandleSightFlipper>("NV", scope.transform);
            c.thr = Make<AR15HandleSightFlipper>("THR", scope.transform);
            return c;
        }

        [Fact]
        public void NvAndThermalScopeSelectsAModeWithItsFlipperWhilePoweredAndSwitchesOffWithThePower()
        {
            PIPScope scope; GameObject power;
            var c = NvAndThermal(out scope, out power);
            Frames(1);
            Assert.False(scope.enableNightvision || scope.enableThermal);

            // Pressing the NV flipper turns night vision on, sets the flag back to true and plays
            // one GenericClose sound. Pressing THR then swaps to thermal.
            c.nv.m_isLargeAperture = false;
            Frames(1);
            Assert.True(scope.enableNightvision);
            Assert.False(scope.enableThermal);
            Assert.True(c.nv.m_isLargeAperture);
            Assert.Equal(FVRPooledAudioType.GenericClose, Assert.Single(SM.Played).type);

            c.thr.m_isLargeAperture = false;
            Frames(1);
            Assert.True(scope.enableThermal);
            Assert.False(scope.enableNightvision);

            // Turning Power 30 degrees about z switches both modes off and plays a second sound.
            power.transform.localEulerAngles = new Vector3(0f, 0f, 30f);
            Frames(1);
            Assert.False(scope.enableNightvision || scope.enableThermal);
            Assert.Equal(2, SM.Played.Count);
        }

        [Fact]
        public void NvAndThermalFlippersActAsButtonsThermalWinsATieAndPowerOffOnlyResetsThem()
        {
            PIPScope scope; GameObject power;
            var c = NvAndThermal(out scope, out power);

            // With both flippers pressed in one frame, thermal wins and each press plays a sound.
            c.nv.m_isLargeAperture = false; c.thr.m_isLargeAperture = false;
            Frames(1);
            Assert.True(scope.enableThermal);
            Assert.False(scope.enableNightvision);
            Assert.Equal(2, SM.Played.Count);

            // With the power off, a press is still reset and still sounds, but no mode turns on.
            power.transform.localEulerAngles = new Vector3(0f, 0f, 30f);
            c.nv.m_isLargeAperture = false;
            Frames(1);
            Assert.True(c.nv.m_isLargeAperture);
            Assert.False(scope.enableNightvision || scope.enableThermal);
            Assert.Equal(3, SM.Played.Count);
        }

        /// <summary>
        /// Builds bighelmet on Goggles: a Main child holds ArmL, ArmR, NVG and one PIPScope under
        /// each arm. Both rear clip values start at 0.011 so the restore can be checked.
        /// </summary>
        static bighelmet MakeHelmetFit(out PIPScope camL, out PIPScope camR)
        {
            var goggles = Make("Goggles");
            var fit = goggles.AddComponent<bighelmet>();
            fit.main = Make("Main", goggles.transform);
            fit.l = Make("ArmL", fit.main.transform);
            fit.r = Make("ArmR", fit.main.transform);
            fit.nvg = Make("NVG", fit.main.transform);
            fit.caml = camL = Make<PIPScope>("CamL", fit.l.transform);
            fit.camr = camR = Make<PIPScope>("CamR", fit.r.transform);
            camL.cameraClipRearLens = camR.cameraClipRearLens = 0.011f;
            fit.movepos = new Vector3(0f, 0.02f, -0.01f);
            fit.scale = new Vector3(1.1f, 1.1f, 1.1f);
            fit.scaleNVG = new Vector3(0.9f, 0.9f, 0.9f);
            return fit;
        }

        [Fact]
        public void GogglesRefitOnceWhileABigHelmetIsInTheSceneAndUndoWhenItGoes()
        {
            var fit = MakeHelmetFit(out var camL, out var camR);
            Frames(3);
            Assert.False(fit.onhead);
            Assert.Equal(new Vector3(1f, 1f, 1f), fit.main.transform.localScale);

            // Creating Gearbig brings the refit within five frames. The arms turn plus and minus
            // 10 degrees about z and scale to (0.5, 0.5, 1), the rear clip becomes 0.05, NVG and
            // Main take their scales, and Main moves by movepos.
            var helmet = Make("Gearbig");
            Frames(5);
            Assert.True(fit.onhead);
            NearAngles(new Vector3(0f, 0f, 10f), fit.l.transform.localEulerAngles);
            NearAngles(new Vector3(0f, 0f, -10f), fit.r.transform.localEulerAngles);
            Assert.Equal(new Vector3(0.5f, 0.5f, 1f), fit.l.transform.localScale);
            Assert.Equal(0.05f, camL.cameraClipRearLens);
            Assert.Equal(0.05f, camR.cameraClipRearLens);
            Assert.Equal(fit.scaleNVG, fit.nvg.transform.localScale);
            Assert.Equal(fit.movepos, fit.main.transform.localPosition);
            Assert.Equal(fit.scale, fit.main.transform.localScale);

            // Destroying Gearbig undoes every change: angles, scales and position go back to
            // identity and the rear clip back to 0.011.
            Object.Destroy(helmet);
            Frames(2);
            Assert.False(fit.onhead);
            NearAngles(Vector3.zero, fit.l.transform.localEulerAngles);
            NearAngles(Vector3.zero, fit.r.transform.localEulerAngles);
            Assert.Equal(new Vector3(1f, 1f, 1f), fit.r.transform.localScale);
            Assert.Equal(0.011f, camL.cameraClipRearLens);
            Assert.Equal(new Vector3(1f, 1f, 1f), fit.nvg.transform.localScale);
            Assert.Equal(Vector3.zero, fit.main.transform.localPosition);
            Assert.Equal(new Vector3(1f, 1f, 1f), fit.main.transform.localScale);
        }

        [Fact]
        public void WithoutTheArmChangeOnlyTheGogglesAreRefitAndStillUndone()
        {
            var fit = MakeHelmetFit(out var camL, out _);
            // With shouldChangeNVGArm false, only Main is moved and scaled, while the arms and the
            // rear clip stay as built. Removing Gearbig still restores Main and the NVG scale.
            fit.shouldChangeNVGArm = false;
            var helmet = Make("Gearbig");
            Frames(2);
            Assert.Equal(fit.movepos, fit.main.transform.localPosition);
            Assert.Equal(new Vector3(1f, 1f, 1f), fit.l.transform.localScale);
            Assert.Equal(0.011f, camL.cameraClipRearLens);

            Object.Destroy(helmet);
            Frames(2);
            Assert.False(fit.onhead);
            Assert.Equal(Vector3.zero, fit.main.transform.localPosition);
            Assert.Equal(new Vector3(1f, 1f, 1f), fit.nvg.transform.localScale);
        }
    }
}
