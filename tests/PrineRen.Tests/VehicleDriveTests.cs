/*
 * Steps the vehicle helpers one frame at a time: a dashboard that turns revs and speed into four
 * digits and a needle offset, a steering grip, a view that follows the running car, a bike
 * handlebar, a propeller and two water helpers. Internal types are added with AddInternal and
 * their private fields set by name with Set. Physics checks compare velocities with force × 0.02 ×
 * 0.02, one 0.02 step on a body of the default mass 1.
 */
using System.Linq;
using FistVR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PrineRen.Tests
{
    public class VehicleDriveTests : VehicleTest
    {
        /// <summary>
        /// Builds a dashboard bound to the car, with four digit Texts in thousands-to-ones order,
        /// returned through digits so a test can join them into one string. The needle starts at y
        /// 2, z 3, so the checks show that only its x moves.
        /// </summary>
        SpeedAndRPM Dash(VehicleControl car, out Text[] digits)
        {
            var dash = Make<SpeedAndRPM>("Dash");
            digits = new[] { Make<Text>("Thousands"), Make<Text>("Hundreds"), Make<Text>("Tens"), Make<Text>("Ones") };
            dash.vehicle = car;
            dash.rpmThousands = digits[0]; dash.rpmHundreds = digits[1]; dash.rpmTens = digits[2]; dash.rpmOnes = digits[3];
            dash.speedNeedle = Make("Needle").transform;
            dash.speedNeedle.localPosition = new Vector3(0f, 2f, 3f);
            return dash;
        }

        /// <summary>The angle in degrees between two rotations.</summary>
        static float Angle(Quaternion a, Quaternion b)
        {
            // Takes the absolute dot product because q and -q are the same rotation, and the angle
            // between two rotations is 2·acos(|dot|). For identity against a 90° turn about y, dot
            // is cos 45° ≈ 0.7071, acos gives 45°, and doubled that is 90°.
            float d = Mathf.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w);
            // Dots above 0.999999 return 0 because acos is very steep near 1 and float noise would
            // show up as a visible angle; Min keeps rounding above 1 away from Acos, which returns
            // NaN there.
            return d > 0.999999f ? 0f : (float)System.Math.Acos(Mathf.Min(d, 1f)) * 2f * Mathf.Rad2Deg;
        }

        [Fact]
        public void DashboardShowsTheRpmDigitsAndSlidesTheSpeedNeedle()
        {
            var car = Make<VehicleControl>("Car");
            var dash = Dash(car, out var digits);
            // 849.6 rounds to 850 and pads to four digits as 0850; with the default range the
            // needle x equals the speed, 90.
            car.motorRPM = 849.6f; car.speed = 90f;
            Frames(1);
            Assert.Equal("0850", string.Concat(digits.Select(d => d.text)));
            Near(new Vector3(90f, 2f, 3f), dash.speedNeedle.localPosition);
        }

        [Fact]
        public void DashboardClampsRpmAndSpeedToItsRange()
        {
            var car = Make<VehicleControl>("Car");
            var dash = Dash(car, out var digits);
            // The speed range 20 to 120 maps onto needle x from -10 to 10. Values above the range
            // clamp: 12345 revs show as 9999 and speed 300 pins x at 10.
            dash.minX = -10f; dash.maxX = 10f; dash.minSpeed = 20f; dash.maxSpeed = 120f;
            car.motorRPM = 12345f; car.speed = 300f;
            Frames(1);
            Assert.Equal("9999", string.Concat(digits.Select(d => d.text)));
            Assert.Equal(10f, dash.speedNeedle.localPosition.x, 3);
            // Values below the range clamp too: negative revs show as 0000 and speed 5 pins x at
            // -10.
            car.motorRPM = -40f; car.speed = 5f;
            Frames(1);
            Assert.Equal("0000", string.Concat(digits.Select(d => d.text)));
            Assert.Equal(-10f, dash.speedNeedle.localPosition.x, 3);
            // Midpoint: (70 − 20) / (120 − 20) = 0.5, and -10 + 0.5 × 20 = 0.
            car.speed = 70f;
            Frames(1);
            Assert.Equal(0f, dash.speedNeedle.localPosition.x, 3);
            dash.vehicle = null;
            Frames(1);
        }

        [Fact]
        public void SteeringGripHoldsTheWheelAtItsTurnOnThePivot()
        {
            var pivot = Make("Pivot");
            var wheel = Make<SteeringWheel>("Wheel", pivot.transform);
            wheel.transform.localPosition = new Vector3(0.1f, 0.2f, 0f);
            wheel.transform.localEulerAngles = new Vector3(10f, 20f, 0f);
            var grip = Make<SteeringWheelGrip>("Grip");
            grip.stw = wheel;
            // The wheel starts offset and tilted on its pivot; after one frame the grip has moved
            // it back to the pivot's origin with only a z turn equal to rotAmt. -30 reads back as
            // 330 because eulerAngles reports angles from 0 to 360.
            wheel.rotAmt = -30f;
            Frames(1);
            Near(Vector3.zero, wheel.transform.localPosition);
            Near(new Vector3(0f, 0f, 330f), wheel.transform.localEulerAngles, 0.01f);
            wheel.rotAmt = 40f;
            Frames(1);
            Near(new Vector3(0f, 0f, 40f), wheel.transform.localEulerAngles, 0.01f);
        }

        [Fact]
        public void ViewTurnsWithTheRunningCarFiveDegreesAFrame()
        {
            var rig = Rig();
            var car = Make<VehicleControl>("Car");
            var view = Make("View", car.transform);
            view.transform.localEulerAngles = new Vector3(0f, 30f, 0f);
            var follow = AddInternal(car.gameObject, "CarFollow");
            Set(follow, "_carControl", car); Set(follow, "_setPos", view.transform);
            // With the car off, three frames leave the rig unturned.
            Frames(3);
            Assert.Equal(0f, Angle(Quaternion.identity, rig.transform.rotation), 3);
            // Once isOn is set, the rig turns 5° per frame toward the view's 30° yaw, so six
            // frames reach it and ten more leave it matching the view.
            car.isOn = true;
            Frames(1);
            Assert.Equal(5f, Angle(Quaternion.identity, rig.transform.rotation), 1);
            Frames(10);
            Assert.Equal(0f, Angle(view.transform.rotation, rig.transform.rotation), 1);
        }

        /// <summary>
        /// Adds the internal BikeSteer to a handlebar and sets its private fields by name: the car
        /// it drives, the bar whose yaw is read as the steer angle, the shift whose node shapes the
        /// throttle, a 45° full lock and a return speed of 1.
        /// </summary>
        FVRPhysicalObject Bike(VehicleControl car, DriveShift shift, out GameObject bar)
        {
            bar = Make("Bar");
            var bike = (FVRPhysicalObject)AddInternal(Make("Handlebar"), "BikeSteer");
            Set(bike, "vehicle", car); Set(bike, "steerwheel", bar); Set(bike, "driveshift", shift);
            Set(bike, "maxRot", 45f); Set(bike, "resetLerpSpeed", 1f);
            return bike;
        }

        [Fact]
        public void HeldBikeBarSteersAndTriggerAcceleratesThenBarReturnsFromEitherSideWhenLetGo()
        {
            var car = Make<VehicleControl>("Bike");
            var shift = Make<DriveShift>("Shift");
            shift.currentNode = 1;
            var bike = Bike(car, shift, out var bar);
            var hand = Make<FVRViveHand>("Hand");
            bike.BeginInteraction(hand);
            // Bar yaw 30 with maxRot 45 gives steer -30/45 ≈ -0.667, with the sign reversed; a
            // trigger of 0.5 at node 1 gives accel 0.25.
            bar.transform.localEulerAngles = new Vector3(0f, 30f, 0f);
            hand.Input.TriggerFloat = 0.5f;
            Frames(1);
            Assert.Equal(-30f / 45f, car.steer, 3);
            Assert.Equal(0.25f, car.accel, 3);
            Assert.False(car.brake);

            // Releasing the bar zeroes accel and lets it ease back about 1° per frame: after 10
            // frames steer is near -20/45, and after 30 more it is within 1° of center.
            bike.EndInteraction(hand);
            Frames(10);
            Assert.InRange(car.steer, -21f / 45f, -19f / 45f);
            Assert.Equal(0f, car.accel);
            Frames(30);
            Assert.InRange(car.steer, -1.01f / 45f, 1.01f / 45f);

            bike.BeginInteraction(hand);
            // From the other side, yaw 330 reads as -30, so the release runs through +20/45 back
            // to center.
            bar.transform.localEulerAngles = new Vector3(0f, 330f, 0f);
            Frames(1);
            bike.EndInteraction(hand);
            Frames(10);
            Assert.InRange(car.steer, 19f / 45f, 21f / 45f);
            Frames(30);
            Assert.InRange(car.steer, -1.01f / 45f, 1.01f / 45f);
        }

        [Fact]
        public void BikeBrakesOnTheTouchpadAndShapesThrottleByNode()
        {
            var car = Make<VehicleControl>("Bike");
            var shift = Make<DriveShift>("Shift");
            var bike = Bike(car, shift, out var bar);
            var hand = Make<FVRViveHand>("Hand");
            bike.BeginInteraction(hand);
            // At the default node a trigger of 0.25 gives accel 0.5, while node 1 turned 0.5 into
            // 0.25; yaw 330 steers +30/45.
            bar.transform.localEulerAngles = new Vector3(0f, 330f, 0f);
            hand.Input.TriggerFloat = 0.25f;
            Frames(1);
            Assert.Equal(30f / 45f, car.steer, 3);
            Assert.Equal(0.5f, car.accel, 3);

            // reverseRot flips the steer sign; a pressed pad pushed up to 0.2 leaves accel and
            // brake as the trigger set them.
            Set(bike, "reverseRot", true);
            hand.Input.TouchpadPressed = true; hand.Input.TouchpadAxes = new Vector2(0f, 0.2f);
            Frames(1);
            Assert.Equal(-30f / 45f, car.steer, 3);
            Assert.Equal(0.5f, car.accel, 3);
            Assert.False(car.brake);

            // Pulling the pad down to -0.5 brakes and gives accel -0.25.
            hand.Input.TouchpadAxes = new Vector2(0f, -0.5f);
            Frames(1);
            Assert.Equal(-0.25f, car.accel, 3);
            Assert.True(car.brake);

            // Releasing the pad and moving to node 3 leaves the braking values unchanged after the
            // next frame.
            hand.Input.TouchpadPressed = false;
            shift.currentNode = 3;
            Frames(1);
            Assert.Equal(-0.25f, car.accel, 3);
            Assert.True(car.brake);
        }

        /// <summary>
        /// Sets up a propeller with two props. Dir2 is yawed 90° so its forward points along +x,
        /// which is why the second prop moves on x while the first moves on z.
        /// </summary>
        Propeller Boat(VehicleControl boat, out Rigidbody prop, out Rigidbody prop2, out GameObject lever)
        {
            var propeller = Make<Propeller>("Propeller");
            propeller.Vehicle = boat;
            propeller.Prop = prop = Make<Rigidbody>("Prop"); propeller.Prop2 = prop2 = Make<Rigidbody>("Prop2");
            propeller.ForceDir = Make("Dir").transform; propeller.ForceDir2 = Make("Dir2").transform;
            propeller.ForceDir2.localEulerAngles = new Vector3(0f, 90f, 0f);
            propeller.ForceP = 1000f;
            propeller.PropRot = lever = Make("Lever");
            return propeller;
        }

        [Fact]
        public void PropellerLeverPastFortyFivePushesTheBoatByGear()
        {
            var boat = Make<VehicleControl>("Boat");
            Boat(boat, out var prop, out var prop2, out var lever);
            // At 40° on the lever there is no push; at 60° the props are pushed.
            lever.transform.localEulerAngles = new Vector3(40f, 0f, 0f);
            boat.currentGear = 0;
            Frames(5);
            Assert.Equal(Vector3.zero, prop.velocity);

            lever.transform.localEulerAngles = new Vector3(60f, 0f, 0f);
            Frames(1);
            Assert.True(prop.velocity.z > 0f && prop2.velocity.x > 0f);
            // One step gives 1000 × 0.02 × 0.02 = 0.4 on z.
            Near(new Vector3(0f, 0f, 1000f * 0.02f * 0.02f), prop.velocity);

            // Gear 1 adds more than the gear 0 step on the next frame, and on the frame after that
            // the z speed falls.
            boat.currentGear = 1;
            Frames(1);
            Vector3 afterChange = prop.velocity;
            Assert.True(afterChange.z > 1000f * 0.02f * 0.02f);
            Frames(1);
            Assert.True(prop.velocity.z < afterChange.z);

            // At gear 3 the z speed falls over two frames.
            boat.currentGear = 3;
            Vector3 before = prop.velocity;
            Frames(2);
            Assert.True(prop.velocity.z < before.z);
        }

        [Fact]
        public void FloatHelperIsOnOnlyWhileInWater()
        {
            var hull = Make<FVRPhysicalObject>("Hull");
            var helper = Make<IfInWater>("InWater");
            helper.obj = hull; helper.floatScr = Make("Float");
            // The float object follows IsInWater each frame, off while dry and on while in water.
            Frames(1);
            Assert.False(helper.floatScr.activeSelf);
            hull.IsInWater = true;
            Frames(1);
            Assert.True(helper.floatScr.activeSelf);
            hull.IsInWater = false;
            Frames(1);
            Assert.False(helper.floatScr.activeSelf);
        }

        [Fact]
        public void BuoyancyPushesAlongTheFloatDirectionOnlyInWater()
        {
            var hull = Make<FVRPhysicalObject>("Hull");
            var floating = Make<IsFloating>("Floating");
            floating.floatObj = hull; floating.floatObjRB = hull.gameObject.AddComponent<Rigidbody>();
            floating.floatDir = Make("Up").transform;
            // Pitching -90° about x turns the float direction's forward to +y. Two steps of 500 ×
            // 0.02 × 0.02 = 0.2 each give 0.4 upward, and the three dry frames before them leave
            // the body still.
            floating.floatDir.localEulerAngles = new Vector3(-90f, 0f, 0f);
            floating.ForceF = 500f;
            Frames(3);
            Assert.Equal(Vector3.zero, floating.floatObjRB.velocity);
            hull.IsInWater = true;
            Frames(2);
            Near(new Vector3(0f, 2 * 500f * 0.02f * 0.02f, 0f), floating.floatObjRB.velocity);
        }
    }
}
