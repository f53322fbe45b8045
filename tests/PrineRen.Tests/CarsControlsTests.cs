/*
 * Exercises the parts that start a VehicleControl and put it in gear: the KitCar's DriveShiftGrab
 * lever and handbrake, the Fiat131 gate rules, the TurnOnEngine switch and how it hands over to
 * Fiat131EasyDrive, and the OldAssCarStartUp crank. Tests move hands to points in the gate's local
 * frame with Put, begin or end interactions, and step frames. They then read gear numbers, shifter
 * nodes, indicator objects and sound state. Ignition is the shared builder that gives a
 * TurnOnEngine its switch object and its start and stop sounds.
 */
using FistVR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PrineRen.Tests
{
    public class CarsControlsTests : CarsScene
    {
        /// <summary>
        /// The ignition sits on the car's own object. Its start sound has a 1-second clip, and the
        /// tests expect isOn only after that sound has run. The stop sound keeps the 0.5-second
        /// default.
        /// </summary>
        static TurnOnEngine Ignition(VehicleControl vc)
        {
            var ign = vc.gameObject.AddComponent<TurnOnEngine>();
            ign.car = vc;
            ign.engineswitch = Make("Switch", vc.transform);
            ign.audioon = Sound("On", vc.transform, 1f);
            ign.audiooff = Sound("Off", vc.transform);
            return ign;
        }

        [Fact]
        public void DriveShiftGrabSetsGearNodeAndIndicatorAndTheHandbrakeLatches()
        {
            var s = KitCar();
            var gate = s.HandRef.transform.parent;
            var hand = Hand("LeverHand", 1f);
            // The hand is at the gate's far end on z, with trigger 1. After 2 frames,
            // VehicleControl reports gear 1 with NeutralGear set and the gear3 indicator on. Only
            // after 100 frames is the lever in gear 2 on node 2 with the gear1 indicator, so
            // engaging a gear takes time.
            Put(hand, gate, 0f, 0f, 1f);
            s.grabobj.BeginInteraction(hand);
            Frames(2);
            Assert.Equal(1, s.VC.currentGear);
            Assert.True(s.VC.NeutralGear);
            Assert.True(s.gear3.activeSelf);
            Frames(100);
            Assert.Equal(2, s.VC.currentGear);
            Assert.Equal(2, s.DR.currentNode);
            Assert.False(s.VC.NeutralGear);
            Assert.True(s.gear1.activeSelf);
            Assert.False(s.gear3.activeSelf);
            // Letting go keeps the gear, and HandRef settles back to z between 0.99 and 1.
            s.grabobj.EndInteraction(hand);
            Frames(50);
            Assert.Equal(2, s.VC.currentGear);
            Assert.InRange(s.HandRef.transform.localPosition.z, 0.99f, 1f);

            var hb = s.HandRefHB.transform.parent;
            var hbHand = Hand("HandbrakeHand");
            // Lifting the handbrake one unit up latches it: ParkingBrakeClick.isOn and
            // VehicleControl.brake are set, and the click object replaces the down object.
            // Releasing it needs the trigger held while the hand comes back to the pivot.
            Put(hbHand, hb, 0f, 1f, 0f);
            s.grabobjHB.BeginInteraction(hbHand);
            Frames(2);
            Assert.True(s.HB.isOn);
            Assert.True(s.VC.brake);
            Assert.True(s.click.activeSelf);
            Assert.False(s.down.activeSelf);
            hbHand.Input.TriggerFloat = 1f;
            Put(hbHand, hb, 0f, 0f, 0f);
            Frames(2);
            Assert.False(s.HB.isOn);
            Assert.True(s.down.activeSelf);
            Assert.False(s.click.activeSelf);
        }

        [Fact]
        public void Fiat131GateMapsGearsRefusesReverseAtSpeedAndOpensFifthInRallyMode()
        {
            var s = KitCar();
            s.VC.useFiat131Physics = true;
            s.VC.carSounds.switchGear = Sound("Gear", s.transform);
            s.DR.gearText = Make<Text>("GearText");
            var gate = s.HandRef.transform.parent;
            var hand = Hand("LeverHand", 1f);
            s.grabobj.BeginInteraction(hand);
            // An x of 2 is the right-hand column. At speed 5 the lever stays neutral on node 1, so
            // reverse is refused while moving. At speed 0, the next frame gives gear 0, node 0,
            // the gear6 indicator and the shift sound.
            Put(hand, gate, 2f, 0f, 0f);
            s.VC.speed = 5f;
            Frames(150);
            Assert.True(s.VC.NeutralGear);
            Assert.Equal(1, s.DR.currentNode);
            Assert.True(s.gear3.activeSelf);
            s.VC.speed = 0f;
            Frames(1);
            Assert.False(s.VC.NeutralGear);
            Assert.Equal(0, s.VC.currentGear);
            Assert.Equal(0, s.DR.currentNode);
            Assert.True(s.gear6.activeSelf);
            Assert.True(s.VC.carSounds.switchGear.isPlaying);

            // The right column pushed forward is neutral only until useFiat131RallyPhysics is set.
            // After that it becomes gear 5 on node 6, and the gear text shows 5. The centre column
            // at z 0 maps to gear 2 on node 3.
            Put(hand, gate, 2f, 0f, 1f);
            Frames(150);
            Assert.True(s.VC.NeutralGear);
            s.VC.useFiat131RallyPhysics = true;
            Frames(1);
            Assert.Equal(5, s.VC.currentGear);
            Assert.Equal(6, s.DR.currentNode);
            Assert.Equal("5", s.DR.gearText.text);
            Put(hand, gate, 0f, 0f, 0f);
            Frames(150);
            Assert.Equal(2, s.VC.currentGear);
            Assert.Equal(3, s.DR.currentNode);
            Assert.True(s.gear2.activeSelf);
        }

        [Fact]
        public void IgnitionSwitchStartsTheCarAfterTheStartSoundAndStopsIt()
        {
            var vc = Make<VehicleControl>("Car");
            var ign = Ignition(vc);
            Frames(5);
            Assert.False(ign.audioon.isPlaying);
            // Turning the switch to 60 degrees about x sets ignited and starts the start clip at
            // once, but isOn waits about 50 frames for the clip to finish. Turning back to 10
            // degrees stops the engine, clears ignited and plays the stop sound in the same frame.
            ign.engineswitch.transform.localEulerAngles = new Vector3(60f, 0f, 0f);
            Frames(5);
            Assert.True(ign.ignited);
            Assert.True(ign.audioon.isPlaying);
            Assert.False(vc.isOn);
            Frames(50);
            Assert.True(vc.isOn);

            ign.engineswitch.transform.localEulerAngles = new Vector3(10f, 0f, 0f);
            Frames(1);
            Assert.False(vc.isOn);
            Assert.False(ign.ignited);
            Assert.True(ign.audiooff.isPlaying);
        }

        [Fact]
        public void IgnitionStandsAsideForAnEnabledEasyDriveWhichStartsOnlyInNeutral()
        {
            var s = KitCar();
            Transform t = s.transform;
            var ign = Ignition(s.VC);
            var wheels = s.VC.carWheels.wheels;
            var meshes = new Transform[4];
            // Four wheel meshes and four colliders are placed at ±0.7 across and ±1.3 along. Index
            // 0 is front right, and only the meshes go into the wheel set.
            for (int i = 0; i < 4; i++)
            {
                var pos = new Vector3(i % 2 == 0 ? 0.7f : -0.7f, 0f, i < 2 ? 1.3f : -1.3f);
                meshes[i] = Make("Mesh" + i, t).transform; meshes[i].localPosition = pos;
                Make<WheelCollider>("Collider" + i, t).transform.localPosition = pos;
            }
            wheels.frontRight = meshes[0]; wheels.frontLeft = meshes[1]; wheels.backRight = meshes[2]; wheels.backLeft = meshes[3];
            var drive = s.gameObject.AddComponent<Fiat131EasyDrive>();
            drive.steering = Make<SteeringWheel>("Wheel", t).gameObject.AddComponent<Fiat131SteeringInput>();

            var gate = s.HandRef.transform.parent;
            var hand = Hand("LeverHand");
            // The lever is walked in three steps: from the right column's middle to the centre,
            // then forward. This leaves gear 1 engaged and out of neutral.
            Put(hand, gate, 1f, 0f, 0.5f);
            s.grabobj.BeginInteraction(hand);
            Frames(1);
            Put(hand, gate, 0f, 0f, 0.5f);
            Frames(1);
            Put(hand, gate, 0f, 0f, 1f);
            Frames(1);
            Assert.Equal(1, s.VC.currentGear);
            Assert.False(s.VC.NeutralGear);

            // With Fiat131EasyDrive present and a gear engaged, turning the switch on does nothing
            // for 100 frames: no ignition, no engine and no stop one-shot. Moving back to the
            // centre and letting go gives neutral. The switch, still turned, then ignites, and the
            // engine runs after 60 frames.
            ign.engineswitch.transform.localEulerAngles = new Vector3(60f, 0f, 0f);
            Frames(100);
            Assert.False(s.VC.isOn);
            Assert.False(ign.ignited);
            Assert.Equal(0, ign.audiooff.oneShots);

            Put(hand, gate, 0f, 0f, 0.5f);
            Frames(1);
            s.grabobj.EndInteraction(hand);
            Frames(1);
            Assert.True(s.VC.NeutralGear);
            Assert.True(ign.ignited);
            Assert.True(ign.audioon.isPlaying);
            Frames(60);
            Assert.True(s.VC.isOn);

            ign.engineswitch.transform.localEulerAngles = new Vector3(10f, 0f, 0f);
            Frames(1);
            Assert.False(s.VC.isOn);
            // Turning off plays the stop sound exactly once as a one-shot, and no frame may have
            // logged an exception.
            Assert.Equal(1, ign.audiooff.oneShots);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void CrankingTheHandleTurnsTheBlockToNinetyAndStartsTheEngine()
        {
            var vc = Make<VehicleControl>("Car");
            var crank = vc.gameObject.AddComponent<OldAssCarStartUp>();
            crank.vehicle = vc;
            crank.handleLever = Make<Rigidbody>("Handle", vc.transform);
            crank.startblock = Make("Block", vc.transform);
            crank.ignitebutton = Make("Button", vc.transform);
            crank.startaudio = Sound("Crank", vc.transform);
            crank.speed = 1f;
            Frames(2);
            Assert.False(crank.ignitebutton.activeSelf);

            // Negative angular velocity on the handle must not turn the block. At 50 in the
            // positive direction, the block reaches 40 to 50 degrees after 45 frames, with the
            // crank sound pitched 0.4 to 0.5, and stopping the handle stops the sound. Cranking on
            // past the end starts the engine, shows the ignite button, puts the block back at 0
            // and silences the sound.
            crank.handleLever.angularVelocity = new Vector3(0f, -50f, 0f);
            Frames(20);
            Assert.Equal(0f, crank.startblock.transform.localEulerAngles.x, 3);
            crank.handleLever.angularVelocity = new Vector3(0f, 50f, 0f);
            Frames(45);
            Assert.InRange(crank.startblock.transform.localEulerAngles.x, 40f, 50f);
            Assert.True(crank.startaudio.isPlaying);
            Assert.InRange(crank.startaudio.pitch, 0.4f, 0.5f);
            Assert.False(vc.isOn);
            crank.handleLever.angularVelocity = Vector3.zero;
            Frames(15);
            Assert.False(crank.startaudio.isPlaying);
            crank.handleLever.angularVelocity = new Vector3(0f, 50f, 0f);
            Frames(50);
            Assert.True(vc.isOn);
            Assert.True(crank.ignitebutton.activeSelf);
            Assert.Equal(0f, crank.startblock.transform.localEulerAngles.x, 3);
            Assert.False(crank.startaudio.isPlaying);
        }
    }
}
