/*
 * Checks the seat-related vehicle parts by building each one by hand, stepping frames and reading
 * back positions, parents, active flags and velocities. The parts are a wheelchair moved by hand
 * slaps and gun recoil, a body that poses itself on a seat collider, and a detector that seats the
 * body while the seat reports the player turned in. The rest are a component that carries the rig
 * with a vehicle while its seat is occupied and one that clears the rig's kinematic flag. Triggers
 * are driven with SendMessage, which calls the OnTrigger methods directly without any physics
 * overlap.
 */
using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    public class VehicleSeatTests : VehicleTest
    {
        /// <summary>
        /// Wires a wheelchair with its seat as a child. The two slap points sit 0.4 either side of
        /// center at y 0.5, z 3, and L2 and R2 sit one unit forward of L and R.
        /// </summary>
        WheelChairWheel Chair(out AircraftSeat seat)
        {
            var chair = Make<WheelChairWheel>("Chair");
            chair.seat = seat = Make<AircraftSeat>("Seat", chair.transform);
            chair.nav = Make("Nav");
            chair.chair = chair.gameObject.AddComponent<Rigidbody>();
            chair.wheelL = Make<Rigidbody>("WheelL"); chair.wheelR = Make<Rigidbody>("WheelR");
            chair.slapdirDownL = Make("SlapL").transform; chair.slapdirDownR = Make("SlapR").transform;
            chair.slapdirDownL.position = new Vector3(-0.4f, 0.5f, 3f);
            chair.slapdirDownR.position = new Vector3(0.4f, 0.5f, 3f);
            chair.L = Make("L"); chair.L2 = Make("L2", chair.L.transform);
            chair.R = Make("R"); chair.R2 = Make("R2", chair.R.transform);
            chair.L2.transform.localPosition = chair.R2.transform.localPosition = new Vector3(0f, 0f, 1f);
            return chair;
        }

        [Fact]
        public void FastPalmSlapNearTheWheelTurnsIt()
        {
            var rig = Rig();
            var chair = Chair(out _);
            var palm = rig.Hands[0].PalmTransform;
            // The palm is 0.2 above the left slap point. Moving forward at speed 1 does not turn
            // the wheel, but at (0, 0.5, 2), a speed of about 2.06, the left wheel spins forward
            // and the right wheel is untouched.
            palm.position = chair.slapdirDownL.position + new Vector3(0f, 0.2f, 0f);
            rig.Hands[0].Input.VelLinearWorld = new Vector3(0f, 0f, 1f);
            Frames(1);
            Assert.Equal(Vector3.zero, chair.wheelL.angularVelocity);
            rig.Hands[0].Input.VelLinearWorld = new Vector3(0f, 0.5f, 2f);
            Frames(1);
            Assert.True(chair.wheelL.angularVelocity.x > 0f);
            Assert.Equal(Vector3.zero, chair.wheelR.angularVelocity);
        }

        [Fact]
        public void SlapTurnsTheWheelBackAlongUpOnlyCloseByAndWithinFortyFiveDegrees()
        {
            var rig = Rig();
            var chair = Chair(out _);
            var palm = rig.Hands[1].PalmTransform;
            // The right slap point is yawed 90°, which leaves its up on +y, and a palm 0.6 to the
            // side is too far away even at speed 2.
            chair.slapdirDownR.localEulerAngles = new Vector3(0f, 90f, 0f);
            palm.position = chair.slapdirDownR.position + new Vector3(0.6f, 0f, 0f);
            rig.Hands[1].Input.VelLinearWorld = new Vector3(2f, 0f, 0f);
            Frames(1);
            Assert.Equal(Vector3.zero, chair.wheelR.angularVelocity);
            palm.position = chair.slapdirDownR.position;
            // Velocity (2, 2, 1.5) has length about 3.2, so its cosine to up is 2 / 3.2 ≈ 0.625,
            // about 51°; that is past 45°, so nothing turns. Straight up at 3 turns the right
            // wheel backward.
            rig.Hands[1].Input.VelLinearWorld = new Vector3(2f, 2f, 1.5f);
            Frames(1);
            Assert.Equal(Vector3.zero, chair.wheelR.angularVelocity);
            rig.Hands[1].Input.VelLinearWorld = new Vector3(0f, 3f, 0f);
            Frames(1);
            Assert.True(chair.wheelR.angularVelocity.x < 0f);
            Assert.Equal(Vector3.zero, chair.wheelL.angularVelocity);
        }

        /// <summary>
        /// Makes a closed-bolt weapon yawed 90° so the muzzle faces +x, with a full chamber and a
        /// small per-shot recoil; it is put in the hand only when one is given.
        /// </summary>
        ClosedBoltWeapon Gun(FVRViveHand hand)
        {
            var gun = Make<ClosedBoltWeapon>("Gun");
            gun.Chamber = Make<FVRFireArmChamber>("Chamber", gun.transform);
            gun.Chamber.IsFull = true;
            gun.MuzzlePos = Make("Muzzle", gun.transform).transform;
            gun.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
            gun.RecoilProfile = new FVRFireArmRecoilProfile { ZLinearPerShot = 0.01f };
            if (hand != null) gun.BeginInteraction(hand);
            return gun;
        }

        [Fact]
        public void FiringTheHeldGunPushesTheSeatedChairAwayFromTheMuzzleAndNavShowsWhileSeated()
        {
            var rig = Rig();
            var chair = Chair(out var seat);
            var gun = Gun(rig.Hands[0]);
            // Nav stays hidden until the seat has a hand and shows once it does.
            Frames(1);
            Assert.False(chair.nav.activeSelf);
            seat.hand = rig.Hands[0];
            Frames(1);
            Assert.True(chair.nav.activeSelf);

            // The shot pushes the chair away from the muzzle, along -x, past 100 within 30 frames
            // and with no z part. Five more frames leave the velocity unchanged, so the push has
            // ended by then.
            gun.Fire();
            Frames(30);
            Vector3 pushed = chair.chair.velocity;
            Assert.True(pushed.x < -100f, pushed.ToString());
            Assert.Equal(0f, pushed.z, 2);
            Frames(5);
            Assert.Equal(pushed, chair.chair.velocity);
            seat.hand = null;
            Frames(1);
            Assert.False(chair.nav.activeSelf);
        }

        [Fact]
        public void OnlyTheHeldGunsShotOpensThePushWindowAndAnEmptySeatSpendsIt()
        {
            var rig = Rig();
            var chair = Chair(out var seat);
            Gun(rig.Hands[1]);
            var other = Gun(null);
            seat.hand = rig.Hands[1];
            // A shot from a gun nobody holds leaves the chair still.
            other.Fire();
            Frames(30);
            Assert.Equal(0f, chair.cd);
            Assert.Equal(Vector3.zero, chair.chair.velocity);

            // The held gun fires while the seat is empty; when a hand is seated afterwards the
            // chair does not move, so the push from that shot was used up while the seat was
            // empty.
            seat.hand = null;
            rig.Hands[1].CurrentInteractable.GetComponent<ClosedBoltWeapon>().Fire();
            Frames(30);
            seat.hand = rig.Hands[1];
            Frames(5);
            Assert.Equal(Vector3.zero, chair.chair.velocity);
        }

        /// <summary>
        /// Creates one named GameObject for each public GameObject field by reflection, then puts
        /// hands under handsbase. The seat collider is rolled 10° about z, with FootL and FootR as
        /// children 0 and 1. The head is placed at (3, 500, -70) in the seat's space with a 20, 40
        /// head turn.
        /// </summary>
        seatanimation Body(out Collider seat)
        {
            var body = Make<seatanimation>("HeadSensor");
            foreach (var field in typeof(seatanimation).GetFields())
                if (field.FieldType == typeof(GameObject)) field.SetValue(body, Make(field.Name));
            body.hands.transform.SetParent(body.handsbase.transform, false);
            seat = Make<BoxCollider>("VehicleSeat");
            seat.transform.localEulerAngles = new Vector3(0f, 0f, 10f);
            Make("FootL", seat.transform).transform.localPosition = new Vector3(-10f, 0f, 40f);
            Make("FootR", seat.transform).transform.localPosition = new Vector3(10f, 0f, 40f);
            body.head.transform.position = seat.transform.TransformPoint(new Vector3(3f, 500f, -70f));
            body.headrot.transform.localEulerAngles = new Vector3(20f, 40f, 0f);
            return body;
        }

        [Fact]
        public void SeatTriggerPosesTheBodyOnTheSeatAndLeavingRestoresTheRig()
        {
            var body = Body(out var seat);
            // A collider other than the seat, here named Door, leaves the body standing.
            body.SendMessage("OnTriggerStay", Make<BoxCollider>("Door"));
            Frames(1);
            Assert.False(body.is_seated);
            Assert.True(body.normalbody.activeSelf);

            // Once seated, the seat body sits 65 below the head in seat space (500 becomes 435),
            // lockpos takes the head's 40° yaw and the seat's 10° roll, the right foot goes to
            // FootR (child 1), and the hands sit at y 375 under the seat.
            body.SendMessage("OnTriggerStay", seat);
            Frames(1);
            Assert.True(body.seatgeo.activeSelf && body.helmetseat.activeSelf);
            Assert.False(body.normalbody.activeSelf || body.helmetreal.activeSelf);
            Assert.Same(seat.transform, body.seatbody.transform.parent);
            Assert.Same(seat.transform, body.hands.transform.parent);
            Near(new Vector3(3f, 435f, -70f), body.seatbody.transform.localPosition, 0.01f);
            Near(new Vector3(0f, 40f, 10f), body.lockpos.transform.eulerAngles, 0.01f);
            Near(seat.transform.eulerAngles, body.seatbody.transform.eulerAngles, 0.01f);
            Near(seat.transform.GetChild(1).position, body.rightfootsit.transform.position);
            Near(new Vector3(0f, 375f, 0f), body.hands.transform.localPosition);

            // Leaving puts the seat body back under the head at zero and rebuilds the hand chain
            // under handsbase.
            body.SendMessage("OnTriggerExit", seat);
            Frames(1);
            Assert.True(body.normalbody.activeSelf && body.helmetreal.activeSelf);
            Assert.False(body.seatgeo.activeSelf);
            Assert.Same(body.head.transform, body.seatbody.transform.parent);
            Near(Vector3.zero, body.seatbody.transform.localPosition);
            Assert.Same(body.handsbase.transform, body.hands.transform.parent);
            Assert.Same(body.hands.transform, body.handL.transform.parent);
        }

        [Fact]
        public void SeatDetectSeatsTheHeadOnlyWhileTheSeatReportsThePlayerTurnedIn()
        {
            var body = Body(out _);
            var seat = Make<AircraftSeat>("Seat");
            var detect = Make<seatdetect>("Detect");
            detect.seat = seat;
            // Only the collider on the body object counts; a hand collider entering leaves the
            // body unseated.
            detect.SendMessage("OnTriggerEnter", Make<SphereCollider>("Hand"));
            seat.isplayerrotated = true;
            Frames(1);
            Assert.False(body.is_seated);

            // Seating through the detector leaves normalbody active, unlike the seat trigger.
            detect.SendMessage("OnTriggerEnter", body.gameObject.AddComponent<SphereCollider>());
            Frames(1);
            Assert.True(body.is_seated);
            Assert.True(body.normalbody.activeSelf);

            // Turning out unseats the body, and turning back in without a new trigger enter does
            // not reseat it.
            seat.isplayerrotated = false;
            Frames(1);
            Assert.False(body.is_seated);
            Assert.Null(detect.sa);
            seat.isplayerrotated = true;
            Frames(1);
            Assert.False(body.is_seated);
        }

        [Fact]
        public void PlayerRidesWithTheVehicleWhileSeatedAndIsLetGoAfter()
        {
            // Only the car whose seat is occupied takes the rig; the second car's empty seat must
            // not claim it. While the player is seated, the rig and hands are children of the car,
            // so moving the car carries the rig along.
            var rig = Rig();
            var car = Make("Car");
            var ride = car.AddComponent<ParentPlayer>();
            ride.seat = Make<AircraftSeat>("Seat", car.transform);
            var other = Make("OtherCar");
            other.AddComponent<ParentPlayer>().seat = Make<AircraftSeat>("OtherSeat", other.transform);
            Frames(1);
            Assert.Null(rig.transform.parent);

            ride.seat.is_inseat = true;
            Frames(1);
            Assert.Same(car.transform, rig.transform.parent);
            Assert.Same(car.transform, rig.Hands[1].transform.parent);
            car.transform.position = new Vector3(10f, 0f, 5f);
            Near(new Vector3(10f, 0f, 5f), rig.transform.position);

            // Leaving unparents the rig, returns the hands to it, and keeps the world position the
            // car gave it.
            ride.seat.is_inseat = false;
            Frames(1);
            Assert.Null(rig.transform.parent);
            Assert.Same(rig.transform, rig.Hands[0].transform.parent);
            Near(new Vector3(10f, 0f, 5f), rig.transform.position);

            // Destroying the component while the player is seated also releases the rig and hands.
            ride.seat.is_inseat = true;
            Frames(1);
            Object.Destroy(ride);
            Frames(1);
            Assert.Null(rig.transform.parent);
            Assert.Same(rig.transform, rig.Hands[1].transform.parent);
        }

        [Fact]
        public void RigIsMadeNonKinematicAgainEachFrame()
        {
            // A single frame is enough to clear the kinematic flag the test set.
            var unfreeze = Make<UnFrezeeRig>("Unfreeze");
            unfreeze.rig = Make<Rigidbody>("Rig");
            unfreeze.rig.isKinematic = true;
            Frames(1);
            Assert.False(unfreeze.rig.isKinematic);
        }
    }
}
