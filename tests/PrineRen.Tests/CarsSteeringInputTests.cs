/*
 * Checks that Fiat131SteeringInput on a SteeringWheel turns hand motion into wheel rotation and
 * steer, turns hand input into throttle and brake, and keeps or passes on a hand held at a grip
 * point. Each test builds a fresh car through Wheel, steps frames, then reads the input's fields
 * and the wheel's.
 */
using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    public class CarsSteeringInputTests : CarsScene
    {
        /// <summary>
        /// Yaws the car 30 degrees so that a steering angle read in world axes instead of the car's
        /// frame would fail the checks.
        /// </summary>
        static Fiat131SteeringInput Wheel(out SteeringWheel wheel, out Rigidbody body)
        {
            var car = Make("Car");
            car.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
            body = car.AddComponent<Rigidbody>();
            wheel = Make<SteeringWheel>("SteeringWheel", car.transform);
            wheel.transform.localPosition = new Vector3(-0.4f, 0.9f, 0.6f);
            // The wheel stays inactive while the input is added, so vehicleFrame is set before
            // Unity runs the new component's Awake and OnEnable on reactivation.
            wheel.gameObject.SetActive(false);
            var input = wheel.gameObject.AddComponent<Fiat131SteeringInput>();
            input.vehicleFrame = car.transform;
            wheel.gameObject.SetActive(true);
            return input;
        }

        [Fact]
        public void HandsMovingRoundTheWheelTurnIntoSteerAndTheWheelReturnsWhenLetGo()
        {
            var input = Wheel(out var wheel, out var body);
            var hand = Hand("Hand");
            hand.transform.position = wheel.transform.position + body.transform.up * 0.18f;
            wheel.BeginInteraction(hand);
            Frames(2);
            CarsEasyDriveTests.Turn(hand, wheel.transform, body.transform, 90f);
            Frames(10);
            // A 90 degree sweep of the hand 0.18 from the centre gives a rotation between -45 and
            // -50 and a steer of about 0.1 to 0.13. Both values are mirrored onto the wheel.
            Assert.InRange(input.rotation, -50f, -45f);
            Assert.InRange(input.steer, 0.1f, 0.13f);
            Assert.Equal(input.VisualRotation, wheel.rotAmt);
            Assert.Equal(input.steer, wheel.lerp);
            Assert.True(input.IsHeld);

            wheel.EndInteraction(hand);
            Frames(50);
            // Once released, the wheel holds its angle while the car stands still. It only returns
            // to zero after the body moves forward at 10.
            Assert.InRange(input.rotation, -50f, -45f);
            body.velocity = body.transform.forward * 10f;
            Frames(100);
            Assert.Equal(0f, input.rotation);
            Assert.InRange(input.steer, -0.001f, 0.001f);
            Assert.False(input.IsHeld);
        }

        [Fact]
        public void TriggerGivesThrottlePadGivesBrakeAndBrakeCancelsThrottle()
        {
            var input = Wheel(out var wheel, out var body);
            var hand = Hand("Hand", 0.5f);
            wheel.BeginInteraction(hand);
            Frames(30);
            Assert.InRange(input.throttle, 0.32f, 0.34f);
            Assert.Equal(0f, input.serviceBrake);

            hand.Input.TouchpadAxes = new Vector2(0f, -0.65f);
            Frames(30);
            Assert.InRange(input.serviceBrake, 0.49f, 0.51f);
            // A touchpad y of -0.65 gives a brake near 0.5 and zeroes the throttle. At -0.2 the
            // brake is back to zero within two frames, and disabling the input clears the throttle
            // at once.
            Assert.InRange(input.throttle, 0f, 0.001f);

            hand.Input.TouchpadAxes = new Vector2(0f, -0.2f);
            Frames(2);
            Assert.Equal(0f, input.serviceBrake);
            input.enabled = false;
            Assert.Equal(0f, input.throttle);
        }

        [Fact]
        public void GripPointHandsTheHandToTheWheelUnlessTheSteeringInputTakesGripsItself()
        {
            var input = Wheel(out var wheel, out var body);
            var grip = Make<SWGrab>("Grip", wheel.transform);
            grip.SW = wheel;
            input.gripPoints = new FVRInteractiveObject[] { grip };
            var hand = Hand("Hand");
            grip.BeginInteraction(hand);
            Frames(3);
            // While the input takes grips itself, the hand stays on the grip and the wheel holds
            // none. Disabling the input hands it to the wheel within a frame.
            Assert.Equal(hand, grip.m_hand);
            Assert.Null(wheel.m_hand);
            Assert.True(input.IsHeld);

            input.enabled = false;
            Frames(1);
            Assert.Null(grip.m_hand);
            Assert.Equal(hand, wheel.m_hand);
            Assert.Equal(wheel, hand.CurrentInteractable);
        }
    }
}
