/*
 * Checks Fiat131EasyDrive laid over the FSO125P, where a Fiat131SteeringInput on the steering
 * wheel supplies the throttle and steer values. Over attaches both components and links them. Turn
 * walks a hand round the wheel rim so the steering sees a real turning motion. The tests start the
 * car, shift through the H-gate and drive, then check wheel torques, steer angles, the handbrake,
 * reverse and ignition. Each test also requires that no exception was logged.
 */
using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    public class CarsEasyDriveTests : CarsScene
    {
        /// <summary>
        /// The input goes on the same object as the car's FIATSteeringWheel, and Over returns it
        /// through the out parameter.
        /// </summary>
        static Fiat131EasyDrive Over(FSO125P f, out Fiat131SteeringInput input)
        {
            var drive = f.gameObject.AddComponent<Fiat131EasyDrive>();
            input = f.SteeringwheelInt.gameObject.AddComponent<Fiat131SteeringInput>();
            drive.steering = input;
            return drive;
        }

        /// <summary>Moves the hand round the wheel's rim, from the top, by the given degrees, 5 degrees a frame.</summary>
        internal static void Turn(FVRViveHand hand, Transform wheel, Transform car, float degrees)
        {
            // The angle a steps by 5 in the sign of degrees, and the bound includes the end, so 90
            // gives 19 positions from 0 to 90. Each position is sin and cos of a on a 0.18 rim in
            // the car's x-y plane, so a = 0 is straight up.
            for (float a = 0f; Mathf.Abs(a) <= Mathf.Abs(degrees); a += Mathf.Sign(degrees) * 5f)
            {
                float r = a * Mathf.Deg2Rad;
                hand.transform.position = wheel.position + car.rotation * new Vector3(Mathf.Sin(r), Mathf.Cos(r), 0f) * 0.18f;
                Frames(1);
            }
        }

        [Fact]
        public void OverFSO125PStartsSelectsFirstDrivesTheRearWheelsAndSteersTheFrontWheels()
        {
            var f = Fso();
            var drive = Over(f, out var input);
            Frames(1);
            TurnKey(f);
            Assert.True(f.isEngineOn);
            Assert.True(f.EngineIdle.isPlaying);

            var shift = Hand("ShiftHand");
            // With the easy drive, the shift hand's trigger stays at 0, yet moving left and then
            // forward still gives gear 2 and one shift one-shot.
            Put(shift, Gate(f), 0f, 0f, 0f);
            f.DriveShiftInt.BeginInteraction(shift);
            Frames(1);
            Put(shift, Gate(f), -1f, 0f, 0f);
            Frames(2);
            Put(shift, Gate(f), -1f, 0f, 1f);
            Frames(2);
            Assert.Equal(2, f.curGear);
            Assert.Equal(1, f.ShiftGear.oneShots);

            var hand = Hand("WheelHand", 1f);
            // The hand starts at the rim top with trigger 1, which the input reads as throttle
            // above 0.9. Only the rear colliders get torque.
            hand.transform.position = f.SteeringwheelInt.transform.position + f.transform.up * 0.18f;
            f.SteeringwheelInt.BeginInteraction(hand);
            Frames(40);
            Assert.True(f.isEngineOn);
            Assert.True(input.throttle > 0.9f);
            Assert.True(f.WheelColLR.motorTorque > 0f && f.WheelColRR.motorTorque > 0f);
            Assert.Equal(0f, f.WheelColLF.motorTorque);

            // After a 90-degree turn, the steer value is positive, the wheel's CurSteer equals the
            // input's value, and both front colliders turn by the same angle, above 1 degree.
            Turn(hand, f.SteeringwheelInt.transform, f.transform, 90f);
            Frames(10);
            Assert.True(input.steer > 0.05f);
            Assert.Equal(input.steer, f.SteeringwheelInt.CurSteer);
            Assert.True(f.WheelColLF.steerAngle > 1f);
            Assert.Equal(f.WheelColLF.steerAngle, f.WheelColRF.steerAngle);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void HandbrakeLatchesAGearAbortsCrankingReverseWaitsForAStopAndTheKeyStops()
        {
            var f = Fso();
            Over(f, out var input);
            var hb = f.HandRefHB.transform.parent;
            var hbHand = Hand("HandbrakeHand");
            // Lifting the lever from 0.2 to 1.2 up and letting go latches it, with one one-shot
            // and 1500 brake torque on the rear wheels only. Taking it again and lowering it
            // releases it, here without the trigger.
            Put(hbHand, hb, 0f, 0.2f, 0f);
            f.grabobjHB.BeginInteraction(hbHand);
            Frames(1);
            Put(hbHand, hb, 0f, 1.2f, 0f);
            Frames(1);
            f.grabobjHB.EndInteraction(hbHand);
            Frames(5);
            Assert.True(f.isHandBrakeOn);
            Assert.Equal(1, f.HandBrakeOn.oneShots);
            Assert.Equal(1500f, f.WheelColLR.brakeTorque);
            Assert.Equal(0f, f.WheelColLF.brakeTorque);
            f.grabobjHB.BeginInteraction(hbHand);
            Frames(1);
            Put(hbHand, hb, 0f, 0f, 0f);
            Frames(2);
            Assert.False(f.isHandBrakeOn);
            Assert.Equal(0f, f.WheelColLR.brakeTorque);

            var key = Hand("KeyHand");
            f.IgnitionInt.BeginInteraction(key);
            // Putting the lever in gear while the key is cranking stops the starter sound and
            // clears isIgnited. The engine then stays off for 70 frames, even with the key still
            // held.
            f.IgnitionKeyHole.transform.localEulerAngles = new Vector3(80f, 0f, 0f);
            Frames(10);
            Assert.True(f.EngineOn.isPlaying);
            var shift = Hand("ShiftHand");
            Put(shift, Gate(f), 0f, 0f, 0f);
            f.DriveShiftInt.BeginInteraction(shift);
            Frames(1);
            Put(shift, Gate(f), -1f, 0f, 0f);
            Frames(1);
            Put(shift, Gate(f), -1f, 0f, 1f);
            Frames(2);
            Assert.Equal(2, f.curGear);
            Assert.False(f.isIgnited);
            Assert.False(f.EngineOn.isPlaying);
            Frames(70);
            Assert.False(f.isEngineOn);

            Put(shift, Gate(f), -1f, 0f, 0f);
            Frames(1);
            Put(shift, Gate(f), 1f, 0f, 0f);
            Frames(1);
            Put(shift, Gate(f), 1f, 0f, 1f);
            // Right then forward is reverse. At a speed of 5 along the car's forward axis, curGear
            // stays 1, and once the body stops it becomes 0. Moving back to neutral and releasing
            // the lever lets the still-turned key start the engine.
            f.CarRig.velocity = f.transform.forward * 5f;
            Frames(2);
            Assert.Equal(1, f.curGear);
            f.CarRig.velocity = Vector3.zero;
            Frames(2);
            Assert.Equal(0, f.curGear);
            Put(shift, Gate(f), 1f, 0f, 0f);
            Frames(2);
            f.DriveShiftInt.EndInteraction(shift);
            Frames(70);
            Assert.True(f.isEngineOn);
            f.IgnitionKeyHole.transform.localEulerAngles = new Vector3(10f, 0f, 0f);
            Frames(1);
            Assert.False(f.isEngineOn);
            Assert.False(f.EngineIdle.isPlaying);
            Assert.True(f.EngineOff.isPlaying);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
