/*
 * Runs the FSO125P manual car with no driving aid. The key cranks and starts it, the shift hand's
 * trigger is the clutch, and drive goes to the rear colliders. Each test uses the CarsScene rig
 * and helpers, keeps or releases hands, and steps enough frames for the starter, the shifts and
 * the handbrake to settle. After a start, curGear reads 1, which these tests treat as neutral;
 * left then forward gives 2.
 */
using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    public class CarsFSO125PTests : CarsScene
    {
        [Fact]
        public void StartsOnTheKeyRevsInNeutralShiftsWithTheClutchDrivesTheRearWheelsAndTheClutchCutsDrive()
        {
            var f = Fso();
            // The mass point is moved before the start, so the first frames can be checked for
            // copying it into the body's centerOfMass.
            f.CarMassC.localPosition = new Vector3(0f, -0.2f, 0.3f);
            var key = Hand("KeyHand");
            f.IgnitionInt.BeginInteraction(key);
            // At 80 degrees the starter sound plays at once, but isEngineOn stays false until
            // after 65 frames. Idle, lights and curGear 1 follow.
            f.IgnitionKeyHole.transform.localEulerAngles = new Vector3(80f, 0f, 0f);
            Frames(5);
            Near(new Vector3(0f, -0.2f, 0.3f), f.CarRig.centerOfMass);
            Assert.True(f.EngineOn.isPlaying);
            Assert.False(f.isEngineOn);
            Frames(60);
            Assert.True(f.isEngineOn);
            Assert.True(f.EngineIdle.isPlaying);
            Assert.True(f.LightTotal.activeSelf);
            Assert.Equal(1, f.curGear);
            // Trigger 0.9 on the steering wheel hand is the throttle, so 90 frames in neutral
            // raise currentRPM above 2000.
            var rev = Hand("RevHand", 0.9f);
            f.SteeringwheelInt.BeginInteraction(rev);
            Frames(90);
            Assert.True(f.currentRPM > 2000f, "rpm " + f.currentRPM);
            f.SteeringwheelInt.EndInteraction(rev);

            var shift = Hand("ShiftHand", 1f);
            ShiftToSecond(f, shift);
            Assert.Equal(2, f.curGear);
            Assert.True(f.isclutchstepped);

            var wheel = Hand("WheelHand", 1f);
            f.SteeringwheelInt.BeginInteraction(wheel);
            f.CarRig.velocity = f.transform.forward * 5f;
            // With the car rolling at 5 and the wheel hand on full throttle, the clutch trigger is
            // let go. The engine keeps running, the rear colliders get positive torque and the
            // front ones get none, and maxspeed is a number. Pressing the clutch again cuts both
            // rear torques to 0.
            shift.Input.TriggerFloat = 0f;
            Frames(30);
            Assert.False(f.isclutchstepped);
            Assert.True(f.isEngineOn);
            Assert.True(f.WheelColLR.motorTorque > 0f && f.WheelColRR.motorTorque > 0f);
            Assert.Equal(0f, f.WheelColLF.motorTorque);
            Assert.False(float.IsNaN(f.maxspeed));

            shift.Input.TriggerFloat = 1f;
            Frames(10);
            Assert.True(f.isclutchstepped);
            Assert.Equal(0f, f.WheelColLR.motorTorque);
            Assert.Equal(0f, f.WheelColRR.motorTorque);
        }

        [Fact]
        public void HandbrakeLeverLatchesHoldsTheRearWheelsCutsDriveAndTheTriggerReleasesIt()
        {
            var f = Fso();
            var hb = f.HandRefHB.transform.parent;
            var hand = Hand("HandbrakeHand");
            // Lifting the lever one unit up with trigger 0 latches it, and it stays latched after
            // release. It holds the rear wheels with HandBrakeForce and leaves the front wheels
            // free.
            Put(hand, hb, 0f, 1f, 0f);
            f.grabobjHB.BeginInteraction(hand);
            Frames(2);
            Assert.True(f.isHandBrakeOn);
            Assert.True(f.HandBrakeOn.isPlaying);
            f.grabobjHB.EndInteraction(hand);
            Frames(10);
            Assert.True(f.isHandBrakeOn);
            Assert.Equal(f.HandBrakeForce, f.WheelColLR.brakeTorque);
            Assert.Equal(f.HandBrakeForce, f.WheelColRR.brakeTorque);
            Assert.Equal(0f, f.WheelColLF.brakeTorque);
            TurnKey(f);
            var shift = Hand("ShiftHand", 1f);
            ShiftToSecond(f, shift);
            f.SteeringwheelInt.BeginInteraction(Hand("WheelHand", 1f));
            f.CarRig.velocity = f.transform.forward * 5f;
            // In gear with the clutch out and the throttle held, the latched handbrake keeps both
            // rear torques at 0.
            shift.Input.TriggerFloat = 0f;
            Frames(30);
            Assert.Equal(2, f.curGear);
            Assert.False(f.isclutchstepped);
            Assert.Equal(0f, f.WheelColLR.motorTorque);
            Assert.Equal(0f, f.WheelColRR.motorTorque);

            // Releasing takes the trigger held while the lever is brought back down, and it plays
            // HandBrakeOff.
            hand.Input.TriggerFloat = 1f;
            Put(hand, hb, 0f, 0f, 0f);
            f.grabobjHB.BeginInteraction(hand);
            Frames(2);
            Assert.False(f.isHandBrakeOn);
            Assert.True(f.HandBrakeOff.isPlaying);
            Assert.Equal(0f, f.WheelColLR.brakeTorque);
        }

        [Fact]
        public void GearNeedsTheClutchCrankingNeedsNeutralAKeyOffStopsAndALoadedLowRevEngineStalls()
        {
            var f = Fso();
            var shift = Hand("ShiftHand");
            // Here ShiftToSecond gets a hand with trigger 0, so the clutch is not pressed. The
            // gear stays 1, Gear1Failed shows, and the lever geometry is held within 0.11 of the
            // gate start on z. Pressing the clutch then lets the shift complete to 2.
            ShiftToSecond(f, shift);
            Assert.Equal(1, f.curGear);
            Assert.True(f.Gear1Failed.activeSelf);
            Assert.InRange(f.GearGeo.transform.localPosition.z, 0f, 0.11f);

            shift.Input.TriggerFloat = 1f;
            Frames(40);
            Assert.Equal(2, f.curGear);
            Assert.False(f.Gear1Failed.activeSelf);
            // Cranking in gear does nothing. Back in neutral, with the key still held at 80, the
            // engine starts after 70 frames.
            var key = TurnKey(f);
            Assert.False(f.isEngineOn);
            Assert.False(f.EngineOn.isPlaying);

            Put(shift, Gate(f), -1f, 0f, 0f);
            Frames(40);
            f.DriveShiftInt.EndInteraction(shift);
            Frames(2);
            Assert.Equal(1, f.curGear);
            Frames(70);
            Assert.True(f.isEngineOn);
            // A released key springs back to about 45 degrees and the engine keeps running. Turned
            // to 10, the key stops the engine and EngineOff plays.
            f.IgnitionInt.EndInteraction(key);
            Frames(30);
            Assert.InRange(f.IgnitionKeyHole.transform.localEulerAngles.x, 44f, 46f);
            Assert.True(f.isEngineOn);
            f.IgnitionInt.BeginInteraction(key);
            f.IgnitionKeyHole.transform.localEulerAngles = new Vector3(10f, 0f, 0f);
            Frames(1);
            Assert.False(f.isEngineOn);
            Assert.False(f.EngineIdle.isPlaying);
            Assert.True(f.EngineOff.isPlaying);

            f.IgnitionKeyHole.transform.localEulerAngles = new Vector3(80f, 0f, 0f);
            Frames(70);
            Assert.True(f.isEngineOn);
            f.DriveShiftInt.BeginInteraction(shift);
            Put(shift, Gate(f), -1f, 0f, 1f);
            Frames(40);
            Assert.Equal(2, f.curGear);
            // Letting the clutch out in second, with the car standing and full throttle, stalls
            // the engine within 20 frames. The engine stops, EngineOff plays, rear torque drops to
            // 0 and the stall message is logged.
            f.SteeringwheelInt.BeginInteraction(Hand("WheelHand", 1f));
            shift.Input.TriggerFloat = 0f;
            Frames(20);
            Assert.False(f.isEngineOn);
            Assert.True(f.EngineOff.isPlaying);
            Assert.Equal(0f, f.WheelColLR.motorTorque);
            Assert.Contains("Engine stalled!", Debug.messages);
        }
    }
}
