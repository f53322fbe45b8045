/*
 * Tests the small car parts one at a time. Each test builds a bare scene object with Make, wires
 * the component's public fields by hand, steps the scene with Frames, and then checks transforms,
 * active flags or physics values. The parts do not depend on each other. The CarsScene helpers
 * supply hands and the FSO125P rig that the dashboard test uses. Every part is expected to react
 * on the frame after its input changes, so each change is followed by at least Frames(1) before an
 * assert.
 */
using FistVR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PrineRen.Tests
{
    public class CarsComponentsTests : CarsScene
    {
        [Fact]
        public void StartButtonSoundPlaysWhilePushedAndTheEngineIsOff()
        {
            var vc = Make<VehicleControl>("Car");
            var part = Make<enginestartsound>("StartButton", vc.transform);
            part.vehicle = vc; part.button = Make("Button", vc.transform); part.sound = Make("Sound", vc.transform);
            Frames(1);
            Assert.False(part.sound.activeSelf);
            // A 50-degree tilt about x counts as pushed. The sound shows only while
            // VehicleControl.isOn is false, so setting isOn hides it even though the button stays
            // tilted.
            part.button.transform.localEulerAngles = new Vector3(50f, 0f, 0f);
            Frames(1);
            Assert.True(part.sound.activeSelf);
            vc.isOn = true;
            Frames(1);
            Assert.False(part.sound.activeSelf);
        }

        [Fact]
        public void GunpodTriggerTurnsWhilePulledInTheHoldingHand()
        {
            var pod = Make<FVRInteractiveObject>("Gunpod");
            var part = Make<gunpodtrigger>("TriggerPart", pod.transform);
            part.obj = pod; part.trigger = Make("Trigger", pod.transform);
            var hand = Hand("Hand");
            // The trigger is pressed before the pod is held, so the first check shows that an
            // unheld pod is ignored. Once BeginInteraction runs, the trigger piece turns to 90
            // degrees about x. Letting go of the trigger returns it to 0.
            hand.Input.TriggerPressed = true;
            Frames(1);
            Assert.Equal(0f, part.trigger.transform.localEulerAngles.x);
            pod.BeginInteraction(hand);
            Frames(1);
            Assert.Equal(90f, part.trigger.transform.localEulerAngles.x, 3);
            hand.Input.TriggerPressed = false;
            Frames(1);
            Assert.Equal(0f, part.trigger.transform.localEulerAngles.x);
        }

        [Fact]
        public void GrabToUnlockHoldsThePartAtItsLockPointUntilGrabbed()
        {
            var car = Make("Car");
            var lockpoint = Make("LockPoint", car.transform).transform;
            lockpoint.localPosition = new Vector3(1f, 2f, 3f);
            var rig = Make<Rigidbody>("Part");
            // The part starts far from the lock point, so the first asserts show it being pulled
            // in: kinematic, parented to Lockpoint and at its world position.
            rig.transform.position = new Vector3(9f, 9f, 9f);
            var part = rig.gameObject.AddComponent<GrabToUnlock>();
            part.rig = rig; part.Lockpoint = lockpoint; part.Grab = rig.gameObject.AddComponent<FVRInteractiveObject>();
            Frames(1);
            Assert.True(rig.isKinematic);
            Assert.Equal(lockpoint, rig.transform.parent);
            Assert.Equal(lockpoint.position, rig.transform.position);
            // Once grabbed, the body must become non-kinematic and stop being snapped back, so a
            // position set afterwards survives the next frame.
            part.Grab.BeginInteraction(Hand("Hand"));
            Frames(1);
            Assert.False(rig.isKinematic);
            rig.transform.position = Vector3.zero;
            Frames(1);
            Assert.Equal(Vector3.zero, rig.transform.position);
        }

        [Fact]
        public void SlotFixerPinsTheNamedItemAndTurnsOtherItemsOut()
        {
            var slot = Make<FVRQuickBeltSlot>("Slot");
            var fix = Make("FixPos").transform;
            fix.position = new Vector3(1f, 1f, 1f);
            fix.eulerAngles = new Vector3(0f, 90f, 0f);
            var part = Make<SlotFixer>("Fixer");
            part.Slot = slot; part.FixPos = fix; part.Name = "Magazine";
            var item = Make<FVRPhysicalObject>("Magazine");
            // Both sides of the slot link are set. An item whose name equals Name is pinned to
            // FixPos, in position and in the 90-degree yaw, and it keeps its slot.
            slot.CurObject = item; item.m_quickbeltSlot = slot;
            Frames(1);
            Assert.Equal(fix.position, item.transform.position);
            Assert.Equal(90f, item.transform.eulerAngles.y, 3);
            Assert.Equal(slot, item.m_quickbeltSlot);

            var other = Make<FVRPhysicalObject>("Grenade");
            // An item with a different name is turned out. The slot and the item drop their links
            // to each other, and the item is not moved to FixPos, so it stays at zero.
            slot.CurObject = other; other.m_quickbeltSlot = slot;
            Frames(1);
            Assert.Null(slot.CurObject);
            Assert.Null(other.m_quickbeltSlot);
            Assert.Equal(Vector3.zero, other.transform.position);
        }

        [Fact]
        public void BikeHandlebarTurnsIntoSideForcesWithACentreDeadZone()
        {
            var bike = Make("Bike");
            var part = bike.AddComponent<Bikehandle>();
            part.realbikeh = Make("Handlebar", bike.transform); part.fakebikeh = Make("Hidden", bike.transform);
            part.forceF = Make<ConstantForce>("Front", bike.transform); part.forceR = Make<ConstantForce>("Rear", bike.transform);
            // With forcesize 40, a 20-degree yaw pushes both ConstantForces by +40 along local x,
            // and -20 gives -40. A yaw of 90 also gives -40 on the rear. A 1-degree yaw falls in
            // the centre dead zone and zeroes both forces.
            part.forcesize = 40f;
            part.realbikeh.transform.localEulerAngles = new Vector3(0f, 20f, 0f);
            Frames(1);
            Assert.Equal(new Vector3(40f, 0f, 0f), part.forceF.relativeForce);
            Assert.Equal(new Vector3(40f, 0f, 0f), part.forceR.relativeForce);
            part.realbikeh.transform.localEulerAngles = new Vector3(0f, -20f, 0f);
            Frames(1);
            Assert.Equal(new Vector3(-40f, 0f, 0f), part.forceF.relativeForce);
            part.realbikeh.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
            Frames(1);
            Assert.Equal(new Vector3(-40f, 0f, 0f), part.forceR.relativeForce);
            part.realbikeh.transform.localEulerAngles = new Vector3(0f, 1f, 0f);
            Frames(1);
            Assert.Equal(Vector3.zero, part.forceF.relativeForce);
            Assert.Equal(Vector3.zero, part.forceR.relativeForce);
        }

        [Fact]
        public void HeadLeanShiftsTheCentreOfGravityWhileTheEngineRuns()
        {
            var vc = Make<VehicleControl>("Bike");
            var part = vc.gameObject.AddComponent<moveGC>();
            part.vc = vc; part.trackinghead = Make("Head", vc.transform);
            // Before the engine runs, the head is ignored and shiftCentre keeps x at 0, with y
            // 0.25 and z 0.3. Once isOn is set, a lean of 0.3 is capped to 0.2, -0.18 passes
            // through unchanged, and 0.05 falls in a dead zone and gives 0. Throughout, y and z
            // stay as they were.
            part.trackinghead.transform.localPosition = new Vector3(0.3f, 1f, 0f);
            Frames(1);
            Assert.Equal(new Vector3(0f, 0.25f, 0.3f), vc.carSetting.shiftCentre);
            vc.isOn = true;
            Frames(1);
            Assert.Equal(new Vector3(0.2f, 0.25f, 0.3f), vc.carSetting.shiftCentre);
            part.trackinghead.transform.localPosition = new Vector3(-0.18f, 1f, 0f);
            Frames(1);
            Assert.Equal(new Vector3(-0.18f, 0.25f, 0.3f), vc.carSetting.shiftCentre);
            part.trackinghead.transform.localPosition = new Vector3(0.05f, 1f, 0f);
            Frames(1);
            Assert.Equal(new Vector3(0f, 0.25f, 0.3f), vc.carSetting.shiftCentre);
        }

        [Fact]
        public void SpeedNeedleFollowsSpeedWithJointLimitsAroundIt()
        {
            var vc = Make<VehicleControl>("Car");
            var needle = Make("Needle", vc.transform);
            var part = needle.AddComponent<speedlimit>();
            part.vehicle = vc; part.needle = needle; part.joint = needle.AddComponent<HingeJoint>();
            // The needle sweeps 60 degrees, from 10 to 70, over maxSpeed 200. Speed -100 lands at
            // 40, so the size of the speed counts and not its sign. The hinge limits sit limit 5
            // either side of the needle, giving 35 to 45.
            part.limit = 5f; part.maxSpeed = 200f;
            part.needleNoSpeed = new Vector3(10f, 0f, 0f); part.needleMaxSpeed = new Vector3(70f, 0f, 0f);
            vc.speed = -100f;
            Frames(1);
            Assert.Equal(40f, needle.transform.localEulerAngles.x, 3);
            Assert.Equal(35f, part.joint.limits.min, 3);
            Assert.Equal(45f, part.joint.limits.max, 3);
            // In imperial mode, 500 is past maxSpeed and the needle stops at 70. A speed of 100 is
            // expected at 0.3106856 of the sweep rather than at half of it.
            part.isImperial = true;
            vc.speed = 500f;
            Frames(1);
            Assert.Equal(70f, needle.transform.localEulerAngles.x, 3);
            vc.speed = 100f;
            Frames(1);
            Assert.Equal(10f + 60f * 0.3106856f, needle.transform.localEulerAngles.x, 2);
        }

        [Fact]
        public void DashboardShowsRpmDigitsAndTheSpeedNeedle()
        {
            var f = Fso();
            var dash = Make<FIATSAR>("Dashboard", f.transform);
            dash.Vehicle = f; dash.RIG = f.CarRig;
            dash.rpmThousands = Make<Text>("T"); dash.rpmHundreds = Make<Text>("H");
            dash.rpmTens = Make<Text>("Te"); dash.rpmOnes = Make<Text>("O");
            dash.speedNeedle = Make("Needle", f.transform).transform;
            // Before the key is turned, the readout is four zeros, one digit per Text. After 100
            // idle frames, the rounded currentRPM must lie between 1000 and 1500 and be split into
            // digits, so 1234 shows as 1, 2, 3 and 4.
            Frames(1);
            Assert.Equal("0000", dash.rpmThousands.text + dash.rpmHundreds.text + dash.rpmTens.text + dash.rpmOnes.text);
            TurnKey(f);
            Frames(100);
            int rpm = Mathf.RoundToInt(f.currentRPM);
            Assert.InRange(rpm, 1000, 1500);
            Assert.Equal((rpm / 1000).ToString() + (rpm / 100 % 10) + (rpm / 10 % 10) + (rpm % 10),
                dash.rpmThousands.text + dash.rpmHundreds.text + dash.rpmTens.text + dash.rpmOnes.text);
            // The needle slides rather than turns. Its local x must equal the body's speed times
            // 2.7, so a speed of 20 along z gives 54.
            f.CarRig.velocity = new Vector3(0f, 0f, 20f);
            Frames(1);
            Assert.Equal(f.CarRig.velocity.magnitude * 2.7f, dash.speedNeedle.localPosition.x, 3);
        }
    }
}
