/*
 * Builds each gun-side tank part in a scene, wires its public fields by hand, then moves
 * transforms, colliders, chambers or hand input and steps the engine with Frames before asserting
 * what the part did. Field changes made between Frames calls take effect on the next step, so
 * every test finishes its wiring before it advances time. SendMessage of OnTriggerStay or
 * OnTriggerExit runs the handler at once, which lets several assertions follow one message with no
 * frame in between. Object creation, placement, lever angles and loose comparisons all come from
 * the shared TanksTest helpers.
 */
using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    public class TanksGunsTests : TanksTest
    {
        [Fact]
        public void CannonSafetySetsTheSelectorByTheChamber()
        {
            var safety = Make<CannonSafety>("Safety");
            safety.gun = Gun("Cannon", true);
            safety.chamber = safety.gun.Chamber;
            Frames(1);
            // With a loaded chamber the selector sits at mode 0 after the first frame; emptying
            // the chamber must move it to mode 1 on the next frame, with no other input.
            Assert.Equal(0, safety.gun.m_fireSelectorMode);
            safety.chamber.IsFull = false;
            Frames(1);
            Assert.Equal(1, safety.gun.m_fireSelectorMode);
        }

        [Fact]
        public void AutoAdjustHeight2SeatFollowsTheSeatedHeadForTheFirstSeconds()
        {
            var tank = Make("Tank");
            var seat = Make("SeatHeight", tank.transform);
            // The head sits 0.5 above the seat pivot; together with the reference at (0, 0.8, 0.1)
            // this fixes the offset the seat should take.
            var head = At("Head", new Vector3(0f, 0.5f, 0f), seat.transform);
            GM.CurrentPlayerBody = Make<FVRPlayerBody>("Player");
            GM.CurrentPlayerBody.Head = head.transform;
            var adjust = Make<AutoAdjustHeight2>("Adjust");
            adjust.acs = Make<AircraftSeat>("Seat");
            adjust.seatheight = seat;
            adjust.headpos = Make("HeadPos", tank.transform);
            adjust.headposref = At("HeadRef", new Vector3(0f, 0.8f, 0.1f), tank.transform);
            // While nobody is seated, ten frames must leave the seat pivot untouched at zero.
            Frames(10);
            Assert.Equal(Vector3.zero, seat.transform.localPosition);

            adjust.acs.is_inseat = true;
            Frames(100);
            // Once seated, the seat moves so the head meets the reference: 0.8 - 0.5 gives 0.3 up
            // and 0.1 - 0 gives 0.1 forward, hence (0, 0.3, 0.1).
            Near(new Vector3(0f, 0.3f, 0.1f), seat.transform.localPosition);
            Frames(160);
            // After 260 seated frames the head rises to 0.9, yet the seat must keep its earlier
            // offset, showing the following window has closed.
            head.transform.localPosition = new Vector3(0f, 0.9f, 0f);
            Frames(50);
            Near(new Vector3(0f, 0.3f, 0.1f), seat.transform.localPosition);

            adjust.acs.is_inseat = false;
            Frames(1);
            // Leaving the seat must put lasttime back to 5 and return the seat pivot to zero
            // within one frame.
            Assert.Equal(5f, adjust.lasttime);
            Assert.Equal(Vector3.zero, seat.transform.localPosition);
        }

        [Fact]
        public void AutoRangeSetsTheZeroIndexFromTheRaycastWhileSwitchedOn()
        {
            var range = Make<AutoRange>("Rangefinder");
            range.scope = Make<PIPScopeController>("Scope");
            range.Triggerswitch = Make("Switch");
            // Mask value 1 admits only layer 0, where new objects start, so the target is hit
            // until it is moved to layer 2.
            range.layerMask = new LayerMask { value = 1 };
            var target = Make<BoxCollider>("Target");
            target.size = new Vector3(10f, 10f, 2f);
            // The box is 2 deep, so its near face stands 450 from the origin.
            target.transform.position = new Vector3(0f, 0f, 451f);
            Frames(1);
            // The range index is worked out even while the switch is off (3 for a face 450 away),
            // but the scope keeps index 0 until the switch turns.
            Assert.Equal(3, range.rangenum);
            Assert.Equal(0, range.scope.ZeroDistanceIndex);

            // Turning the switch to 60 degrees about x turns it on, so the next frame copies the
            // index into the scope.
            X(range.Triggerswitch, 60f);
            Frames(1);
            Assert.Equal(3, range.scope.ZeroDistanceIndex);
            target.transform.position = new Vector3(0f, 0f, 5000f);
            Frames(1);
            // A face nearly 5000 away gives index 29, and one about 50 away gives 0: the far and
            // near cases the test checks.
            Assert.Equal(29, range.scope.ZeroDistanceIndex);
            target.transform.position = new Vector3(0f, 0f, 50f);
            Frames(1);
            Assert.Equal(0, range.scope.ZeroDistanceIndex);
            target.gameObject.layer = 2;
            target.transform.position = new Vector3(0f, 0f, 1000f);
            Frames(1);
            // On layer 2 the collider falls outside the mask, so a target 1000 away must leave the
            // index at 0.
            Assert.Equal(0, range.scope.ZeroDistanceIndex);
        }

        [Fact]
        public void FireRopeFiresALoadedCannonOncePerPullWithOneFlash()
        {
            GM.CurrentSceneSettings = Make<FVRSceneSettings>("Scene");
            int shots = 0;
            // Shots are counted through ShotFiredEvent, so each shot the rope causes must pass
            // through the scene settings.
            GM.CurrentSceneSettings.ShotFiredEvent += f => shots++;
            var rope = Make<FireRope>("Rope");
            rope.gun = Gun("Cannon", true);
            rope.chamber = rope.gun.Chamber;
            rope.trigger = Make("Lanyard");
            rope.MuzzleFlash = Prefab("Flash").Prefab;
            rope.muzzle = At("Muzzle", new Vector3(0f, 2f, 5f)).transform;
            // With the lanyard at rest, three frames must fire nothing even though the chamber is
            // loaded.
            Frames(3);
            Assert.Equal(0, shots);

            // Pulling the lanyard 0.15 along z fires once, and the flash clone appears at the
            // muzzle's world position (0, 2, 5).
            rope.trigger.transform.localPosition = new Vector3(0f, 0f, 0.15f);
            Frames(5);
            Assert.Equal(1, shots);
            Assert.Equal(1, Count("Flash(Clone)"));
            Assert.Equal(new Vector3(0f, 2f, 5f), GameObject.Find("Flash(Clone)").transform.position);
            // Reloading while the lanyard is still pulled fires a second shot, but the flash count
            // stays 1, so that shot makes no new flash.
            rope.chamber.IsSpent = false;
            Frames(1);
            Assert.Equal(2, shots);
            Assert.Equal(1, Count("Flash(Clone)"));

            // Returning the lanyard to zero for a frame rearms it; the next pull to 0.2 fires a
            // third shot with a second flash.
            rope.trigger.transform.localPosition = Vector3.zero;
            Frames(1);
            rope.chamber.IsSpent = false;
            rope.trigger.transform.localPosition = new Vector3(0f, 0f, 0.2f);
            Frames(2);
            Assert.Equal(3, shots);
            Assert.Equal(2, Count("Flash(Clone)"));
        }

        [Fact]
        public void SmokeLauncherFiresFourEmittersOncePerPull()
        {
            var launcher = Make<SmokeLauncher>("Launcher");
            launcher.trigger = Make("Lever");
            var ps = new ParticleSystem[4];
            for (int i = 0; i < 4; i++) ps[i] = Make<ParticleSystem>("Smoke" + i);
            launcher.PS1 = ps[0]; launcher.PS2 = ps[1]; launcher.PS3 = ps[2]; launcher.PS4 = ps[3];
            Frames(2);
            Assert.Equal(0, ps[0].playCount);
            // Holding the lever at 30 degrees for ten frames must play each emitter once, not once
            // per frame.
            X(launcher.trigger, 30f);
            Frames(10);
            foreach (ParticleSystem p in ps) Assert.Equal(1, p.playCount);
            // Returning the lever to 0 for one frame rearms it, so the second pull plays all four
            // again.
            X(launcher.trigger, 0f);
            Frames(1);
            X(launcher.trigger, 30f);
            Frames(1);
            foreach (ParticleSystem p in ps) Assert.Equal(2, p.playCount);
        }

        [Fact]
        public void SmokeOnRotatePlaysPastFortyFiveDegrees()
        {
            var smoke = Make<SmokeOnRotate>("Smoke");
            smoke.rot = Make("Lever");
            smoke.PS = Make<ParticleSystem>("Emitter");
            // At 60 degrees about x the emitter plays on the next frame.
            X(smoke.rot, 60f);
            Frames(1);
            Assert.True(smoke.PS.isPlaying);
            // Back at 30 degrees the emitter must stop on the next frame.
            X(smoke.rot, 30f);
            Frames(1);
            Assert.False(smoke.PS.isPlaying);
        }

        [Fact]
        public void LockExceptXAxisKeepsOnlyTheXTurn()
        {
            var locked = Make<LockExceptXAxis>("Lever");
            locked.transform.localEulerAngles = new Vector3(20f, 30f, 40f);
            // x is read back from the transform instead of using 20, so the check compares against
            // the same Euler conversion the component reads.
            float x = locked.transform.localEulerAngles.x;
            Frames(1);
            // After one frame y and z are cleared and only that x turn remains.
            Near(new Vector3(x, 0f, 0f), locked.transform.localEulerAngles);
        }

        [Fact]
        public void MGMount2AimsFromTheMarkerAndDropsAnEmptyBelt()
        {
            var mount = Make<MGMount2>("Mount");
            mount.gun = Gun("PKT", true);
            mount.gun.Magazine = Make<FVRFireArmMagazine>("Box");
            mount.gun.Magazine.m_numRounds = 50;
            mount.gun.HasBelt = mount.gun.ConnectedToBox = true;
            mount.gun.BeltDD.m_roundsOnBelt = 3;
            // The aiming space sits at (0, 1, 0); the hand below is placed relative to it.
            mount.mgSpace = At("Space", new Vector3(0f, 1f, 0f));
            mount.mgObj = Make("Aim", mount.mgSpace.transform);
            mount.mgX = Make("MGX"); mount.mgY = Make("MGY"); mount.proxyrounds = Make("Rounds");
            // A sphere collider acts as the hand, 0.25 across and 0.5 above the aiming space.
            var hand = At("Hand", new Vector3(0.25f, 1.5f, 0f)).AddComponent<SphereCollider>();
            mount.SendMessage("OnTriggerStay", hand);
            Frames(1);
            // That hand offset aims mgX at 30 degrees about y and mgY at 20 degrees about x.
            Near(new Vector3(0f, 30f, 0f), mount.mgX.transform.localEulerAngles);
            Near(new Vector3(20f, 0f, 0f), mount.mgY.transform.localEulerAngles);
            hand.transform.position = new Vector3(2f, 0f, 0f);
            // OnTriggerStay runs at once, so the angles are checked with no frame in between; a
            // hand at (2, 0, 0) must return both parts to zero.
            mount.SendMessage("OnTriggerStay", hand);
            Near(Vector3.zero, mount.mgX.transform.localEulerAngles);
            Near(Vector3.zero, mount.mgY.transform.localEulerAngles);
            // With the chamber empty, a hand at (0.5, 1.5, 0) must not aim the mount, and the
            // proxy rounds stay shown while the magazine still has rounds.
            mount.gun.Chamber.IsFull = false;
            hand.transform.position = new Vector3(0.5f, 1.5f, 0f);
            mount.SendMessage("OnTriggerStay", hand);
            Near(Vector3.zero, mount.mgX.transform.localEulerAngles);
            Assert.True(mount.proxyrounds.activeSelf);

            // With the magazine emptied, within five frames mgX turns to 20 about y, the proxy
            // rounds hide, both belt flags clear and the belt's round count goes to 0.
            mount.gun.Magazine.m_numRounds = 0;
            Frames(5);
            Near(new Vector3(0f, 20f, 0f), mount.mgX.transform.localEulerAngles);
            Assert.False(mount.proxyrounds.activeSelf);
            Assert.False(mount.gun.HasBelt || mount.gun.ConnectedToBox);
            Assert.Equal(0, mount.gun.BeltDD.m_roundsOnBelt);
            // With no magazine at all, mgX reset to zero must go back to 20 about y after one
            // frame and the proxy rounds stay hidden, so a null magazine is handled like an empty
            // one.
            mount.gun.Magazine = null;
            mount.mgX.transform.localEulerAngles = Vector3.zero;
            Frames(1);
            Near(new Vector3(0f, 20f, 0f), mount.mgX.transform.localEulerAngles);
            Assert.False(mount.proxyrounds.activeSelf);
        }

        [Fact]
        public void DshapeGripThumbTriggersFireAndReleaseDropsTheMagazine()
        {
            var grip = Make<DshapeGrip>("Grip");
            grip.gun = Gun("MG", true);
            grip.gun.Magazine = Make<FVRFireArmMagazine>("Box");
            grip.trigL = Make("L"); grip.trigR = Make("R"); grip.magrel = Make("Release");
            Frames(2);
            Assert.False(grip.gun.Chamber.IsSpent);
            // Turning the right trigger to 60 degrees about x fires, spending the loaded chamber
            // on the next frame.
            X(grip.trigR, 60f);
            Frames(1);
            Assert.True(grip.gun.Chamber.IsSpent);
            Assert.NotNull(grip.gun.Magazine);
            // Turning the release to 60 degrees must clear the gun's magazine reference.
            X(grip.magrel, 60f);
            Frames(1);
            Assert.Null(grip.gun.Magazine);
        }

        [Fact]
        public void SnapToPointRigidbodyGlidesOntoItsPointThenHoldsIt()
        {
            var body = Make<Rigidbody>("Shell");
            // The starting velocity points down, away from the rack above, so the test shows the
            // snap pulling against it.
            body.velocity = new Vector3(0f, -5f, 0f);
            var snap = body.gameObject.AddComponent<SnapToPointRigidbody>();
            snap.snapTo = At("Rack", new Vector3(0f, 1f, 1f)).transform;
            snap.snapTo.rotation = Quaternion.Euler(0f, 90f, 0f);
            Frames(25);
            Assert.False(body.isKinematic);
            // After 25 frames the body is still dynamic and has closed from its starting gap of
            // about 1.41 (the rack is 1 up and 1 forward) to under 1.4, without arriving.
            float gap = (body.transform.position - snap.snapTo.position).magnitude;
            Assert.InRange(gap, 0.001f, 1.4f);
            Frames(30);
            // Thirty frames later it is kinematic, sits exactly on the rack's position and matches
            // its 90-degree turn.
            Assert.True(body.isKinematic);
            Assert.Equal(snap.snapTo.position, body.transform.position);
            Near(snap.snapTo.rotation, body.transform.rotation);
            // Once held, moving the rack takes the body straight to the new point in one frame.
            snap.snapTo.position = new Vector3(3f, 0f, 0f);
            Frames(1);
            Assert.Equal(new Vector3(3f, 0f, 0f), body.transform.position);
        }

        [Fact]
        public void OnlyOneSecondCopyDestroysItself()
        {
            var item = Prefab("Radio", typeof(FVRPhysicalObject), typeof(OnlyOne));
            // Instantiate with a null parent places each copy at the scene root.
            var first = Object.Instantiate(item.Prefab, null);
            // The first copy gets a frame on its own before the second appears.
            Frames(1);
            var second = Object.Instantiate(item.Prefab, null);
            var other = Object.Instantiate(Prefab("Phone", typeof(FVRPhysicalObject), typeof(OnlyOne)).Prefab, null);
            Frames(1);
            // Unity's overloaded == reports a destroyed object as null, which Assert.Null would
            // not, so these checks use == and !=; a second copy of the same prefab must be gone,
            // while a copy of a different prefab survives.
            Assert.True(first != null);
            Assert.True(second == null);
            Assert.True(other != null);
        }

        [Fact]
        public void ControlComponentLeverSwapsTwoParts()
        {
            var cc = Make<control_component>("Swap");
            cc.Comp = Make("A"); cc.Comp2 = Make("B"); cc.Rot = Make("Lever");
            Frames(1);
            // Before the lever moves, only A is active.
            Assert.True(cc.Comp.activeSelf && !cc.Comp2.activeSelf);
            // Turning the lever to 50 degrees about x must hide A and show B on the next frame.
            X(cc.Rot, 50f);
            Frames(1);
            Assert.True(!cc.Comp.activeSelf && cc.Comp2.activeSelf);
        }

        /// <summary>
        /// Builds a physical item named Mag at a point, with a Rigidbody and BoxCollider, so the
        /// cargo test can check its isKinematic, useGravity and parent.
        /// </summary>
        FVRPhysicalObject Item(Vector3 at)
        {
            var item = At("Mag", at).AddComponent<FVRPhysicalObject>();
            item.gameObject.AddComponent<Rigidbody>();
            item.gameObject.AddComponent<BoxCollider>();
            return item;
        }

        [Fact]
        public void SlotareasCatchReleasedItemsAndFreeThemWhenCarriedOut()
        {
            GM.CurrentPlayerBody = Make<FVRPlayerBody>("Player");
            // The left hand is 0.1 from near and 2 from far; the right hand is 5 along x, out of
            // reach of all three items.
            GM.CurrentPlayerBody.LeftHand = At("Left", new Vector3(0f, 1f, 0f)).transform;
            GM.CurrentPlayerBody.RightHand = At("Right", new Vector3(5f, 1f, 0f)).transform;
            var byHand = Make<Slotarea>("Cargo");
            var loose = Make<Slotarea1>("Cargo1");
            byHand.parent = loose.parent = Make("Car");
            FVRPhysicalObject near = Item(new Vector3(0f, 1f, 0.1f)), far = Item(new Vector3(0f, 3f, 0f)), slotted = Item(Vector3.zero);
            slotted.m_quickbeltSlot = Make<FVRQuickBeltSlot>("Slot");
            Rigidbody rb = near.GetComponent<Rigidbody>(), farRb = far.GetComponent<Rigidbody>();
            var hand = Make<FVRViveHand>("Hand");
            // None of these messages may change anything: Slotarea is offered far, 2 from the
            // nearest hand; Slotarea1 is offered slotted, which has a quickbelt slot; and both are
            // offered near while it is held.
            byHand.SendMessage("OnTriggerStay", far.GetComponent<Collider>());
            loose.SendMessage("OnTriggerStay", slotted.GetComponent<Collider>());
            near.BeginInteraction(hand);
            byHand.SendMessage("OnTriggerStay", near.GetComponent<Collider>());
            loose.SendMessage("OnTriggerStay", near.GetComponent<Collider>());
            Assert.False(rb.isKinematic || farRb.isKinematic || slotted.GetComponent<Rigidbody>().isKinematic);
            Assert.Null(near.transform.parent);

            // Once released, near is caught by Slotarea, and Slotarea1 takes far with no hand
            // near; both are parented to the car, made kinematic and lose gravity.
            near.EndInteraction(hand);
            byHand.SendMessage("OnTriggerStay", near.GetComponent<Collider>());
            loose.SendMessage("OnTriggerStay", far.GetComponent<Collider>());
            Assert.Same(byHand.parent.transform, near.transform.parent);
            Assert.Same(byHand.parent.transform, far.transform.parent);
            Assert.True(rb.isKinematic && !rb.useGravity && farRb.isKinematic && !farRb.useGravity);

            // Leaving an area while not held keeps the item caught and kinematic.
            byHand.SendMessage("OnTriggerExit", near.GetComponent<Collider>());
            loose.SendMessage("OnTriggerExit", far.GetComponent<Collider>());
            Assert.True(rb.isKinematic && farRb.isKinematic);
            // Only held items are freed on exit: they return to the scene root, dynamic and with
            // gravity restored.
            near.BeginInteraction(hand);
            far.BeginInteraction(hand);
            byHand.SendMessage("OnTriggerExit", near.GetComponent<Collider>());
            loose.SendMessage("OnTriggerExit", far.GetComponent<Collider>());
            Assert.True(!rb.isKinematic && rb.useGravity && !farRb.isKinematic && farRb.useGravity);
            Assert.Null(near.transform.parent);
            Assert.Null(far.transform.parent);
        }

        [Fact]
        public void TriggerH3MPSignalPullsTheCannonTriggerAndFireRopeOB2LeverMovesTheSear()
        {
            // A sight flipper serves as the cannon trigger, and its Flipsight object is also the
            // lever FireRopeOB2 watches, so flipping it moves the sear.
            var flip = Make<AR15HandleSightFlipper>("CannonTrigger");
            flip.Flipsight = Make("Sight").transform;
            flip.m_flipsightEndRotX = 40f;
            var sear = Make<FireRopeOB2>("Sear");
            sear.gun = Make<OpenBoltReceiver>("Cannon");
            sear.trigger = flip.Flipsight.gameObject;
            var remote = Make<TriggerH3MP>("Remote");
            remote.item = Make<FVRPhysicalObject>("Handset");
            remote.CannonTriggerID = "CannonTrigger";
            // sigID is the name the signal's clones get, and the same name is made by hand at the
            // end.
            remote.sig = Prefab("FireSignal");
            remote.sigID = "FireSignal(Clone)";
            var hand = Make<FVRViveHand>("Hand");
            // After one frame the remote has found the flipper by the object name CannonTrigger,
            // and the sear starts engaged.
            Frames(1);
            Assert.Same(flip, remote.CannonTrigger);
            Assert.True(sear.gun.IsSeerEngaged);

            remote.item.BeginInteraction(hand);
            // Holding the handset and squeezing to 0.9 spawns the signal as a child of the remote
            // on that frame; the sear drops while the flipper has not flipped yet.
            hand.Input.TriggerFloat = 0.9f;
            Frames(1);
            Assert.Same(remote.transform, remote.firesig.transform.parent);
            Assert.False(flip.m_isLargeAperture);
            Assert.False(sear.gun.IsSeerEngaged);
            // On the next frame the flipper shows its large aperture, the sear is engaged again
            // and only one signal exists, so a held trigger spawns no more.
            Frames(1);
            Assert.True(flip.m_isLargeAperture);
            Assert.True(sear.gun.IsSeerEngaged);
            Assert.Equal(1, Count("FireSignal(Clone)"));

            // Easing the trigger to 0.5 removes the signal within a frame, and the sear stays
            // engaged afterwards.
            hand.Input.TriggerFloat = 0.5f;
            Frames(1);
            Assert.Equal(0, Count("FireSignal(Clone)"));
            Frames(2);
            Assert.True(sear.gun.IsSeerEngaged);

            // With the handset let go, a signal object made by hand under the same name still
            // disengages the sear, so a signal the remote did not spawn also works it.
            remote.item.EndInteraction(hand);
            Make("FireSignal(Clone)");
            Frames(1);
            Assert.False(sear.gun.IsSeerEngaged);
        }
    }
}
