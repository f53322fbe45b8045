/*
 * Builds the turret, drive and crank parts of the tank, wires their fields, including the names
 * they find other objects by, and steps frames to check spawning, clamping, aiming and firing.
 * Many parts look up objects by exact name, often the (Clone) name an instantiated prefab gets, so
 * each test makes objects under those names before the frame that needs them. SpawnID is created
 * inactive and activated only after its fields are set, so its start-up code sees a complete
 * setup. Angle checks read localEulerAngles, which Unity reports from 0 to 360, so a negative
 * input comes back just under 360.
 */
using System.Linq;
using FistVR;
using UnityEngine;
using UnityEngine.Windows.Speech;
using Xunit;

namespace PrineRen.Tests
{
    public class TanksTurretTests : TanksTest
    {
        /// <summary>
        /// Creates an inactive SpawnID with one prefab per part and each id set to the name that
        /// part's clone will get; cranks and handles carry a Rigidbody that joints can connect to.
        /// </summary>
        SpawnID Spawner(BMPTSwtich bmpt)
        {
            var s = Inactive<SpawnID>("Tank");
            s.bmptswitch = bmpt;
            s.turret = Prefab("Turret"); s.turretid = "Turret(Clone)"; s.turretposid = "TurretPos";
            s.cannon = Prefab("Cannon"); s.cannonid = "Cannon(Clone)"; s.cannonposid = "CannonPos";
            s.wh = Prefab("WheelH"); s.whid = "WheelH(Clone)"; s.bh = "BH";
            s.wv = Prefab("WheelV"); s.wvid = "WheelV(Clone)"; s.bv = "BV";
            s.ch = Prefab("CrankH", typeof(Rigidbody)); s.chid = s.hcrankid = "CrankH(Clone)"; s.chhid = "CHPos";
            s.cv = Prefab("CrankV", typeof(Rigidbody)); s.cvid = s.vcrankid = "CrankV(Clone)"; s.cvhid = "CVPos";
            s.hhandle = Prefab("HandleH", typeof(Rigidbody)); s.hhandleid = "HandleH(Clone)"; s.hposid = "HPos";
            s.vhandle = Prefab("HandleV", typeof(Rigidbody)); s.vhandleid = "HandleV(Clone)"; s.vposid = "VPos";
            s.hand = Prefab("Hand"); s.handid = "Hand(Clone)";
            s.ls = Prefab("StickL"); s.stl = "StickL(Clone)"; s.lsb = "LSB";
            s.rs = Prefab("StickR"); s.str = "StickR(Clone)"; s.rsb = "RSB";
            s.rigcontLOW = "RigLow"; s.rigcontUP = "RigUp";
            return s;
        }

        [Fact]
        public void SpawnIDSpawnsEachPartOnceAtItsAnchorAndKeepsTurretAndCannonSeated()
        {
            // Each anchor sits at x equal to the length of its name, so TurretPos lands at (9, 1,
            // 2) and each part can be traced to its anchor.
            foreach (string a in new[] { "TurretPos", "CannonPos", "BH", "BV", "HPos", "VPos", "CHPos", "CVPos", "LSB", "RSB" })
                At(a, new Vector3(a.Length, 1f, 2f));
            // The two rigs need Rigidbodies because the spawner connects joints to them.
            Make<Rigidbody>("RigLow"); Make<Rigidbody>("RigUp");
            GameObject.Find("TurretPos").transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            var bmpt = Make<BMPTSwtich>("Switch");
            var first = Spawner(bmpt);
            bmpt.spid = first;
            // Activating the spawner runs its setup now that every field and anchor exists.
            first.gameObject.SetActive(true);

            foreach (string p in new[] { "Turret", "Cannon", "WheelH", "WheelV", "CrankH", "CrankV", "HandleH", "HandleV", "Hand", "StickL", "StickR" })
                Assert.Equal(1, Count(p + "(Clone)"));
            GameObject turret = GameObject.Find("Turret(Clone)");
            Assert.Equal(new Vector3(9f, 1f, 2f), turret.transform.position);
            Assert.Same(GameObject.Find("HPos").transform, GameObject.Find("HandleH(Clone)").transform.parent);
            // The horizontal crank's ConfigurableJoint ties it to RigLow, and RigUp gets two
            // SpringJoints of its own; GetComponentsInChildren also returns children's joints, so
            // the filter keeps only those on RigUp.
            Assert.Same(GameObject.Find("RigLow").GetComponent<Rigidbody>(), first.chobj.GetComponent<ConfigurableJoint>().connectedBody);
            GameObject rigUp = GameObject.Find("RigUp");
            Assert.Equal(2, rigUp.GetComponentsInChildren<SpringJoint>(true).Count(j => j.gameObject == rigUp));

            // A second spawner on the same switch must not add copies of the parts listed next.
            Spawner(bmpt).gameObject.SetActive(true);
            foreach (string p in new[] { "Turret", "Cannon", "CrankH", "HandleH", "HandleV", "Hand" })
                Assert.Equal(1, Count(p + "(Clone)"));

            GameObject cannon = GameObject.Find("Cannon(Clone)");
            Frames(1);
            // After a frame the turret is parented to TurretPos and the cannon's elevation starts
            // at 0.5 about z.
            Assert.Same(GameObject.Find("TurretPos").transform, turret.transform.parent);
            Assert.Equal(0.5f, cannon.transform.localEulerAngles.z, 3);
            // Tilting and shifting the turret and raising the cannon to 20 are undone in one
            // frame: the turret returns to zero offset keeping only its 30-degree yaw, and the
            // cannon is clamped to 15.
            turret.transform.localEulerAngles = new Vector3(10f, 30f, 5f);
            turret.transform.localPosition = new Vector3(1f, 1f, 1f);
            cannon.transform.localEulerAngles = new Vector3(0f, 0f, 20f);
            Frames(1);
            Assert.Equal(Vector3.zero, turret.transform.localPosition);
            Near(new Vector3(0f, 30f, 0f), turret.transform.localEulerAngles);
            Assert.Equal(15f, cannon.transform.localEulerAngles.z, 3);
            // -1 reads back as 359 and must still be held at 0.5, not treated as above 15.
            cannon.transform.localEulerAngles = new Vector3(0f, 0f, -1f);
            Frames(1);
            Assert.Equal(0.5f, cannon.transform.localEulerAngles.z, 3);
            // The spawner keeps references to what it made: t is the turret, hcj connects to the
            // horizontal crank's body, the horizontal handle stays dynamic and the vertical crank
            // sits under CVPos.
            Assert.Same(turret, first.t);
            Assert.Same(GameObject.Find("CrankH(Clone)").GetComponent<Rigidbody>(), first.hcj.connectedBody);
            Assert.False(first.hhandleobj.GetComponent<Rigidbody>().isKinematic);
            Assert.Same(GameObject.Find("CVPos").transform, first.cvobj.transform.parent);

            // In BMPT mode the cannon is no longer clamped, so 0.1 stays 0.1, and the turret is
            // hidden.
            bmpt.isBMPT = true;
            cannon.transform.localEulerAngles = new Vector3(0f, 0f, 0.1f);
            Frames(2);
            Assert.Equal(0.1f, cannon.transform.localEulerAngles.z, 3);
            Assert.False(turret.activeSelf);
        }

        [Fact]
        public void BMPTSwtichPhrasesSwapTheTurretMesh()
        {
            // Only the spawner's t field is read here, so a plain object with the turret clone's
            // name is enough.
            var spid = Inactive<SpawnID>("Spawner");
            spid.t = Make("Turret(Clone)");
            var bmpt = Make<BMPTSwtich>("Switch");
            bmpt.spid = spid;
            bmpt.BMPTMesh = Make("BMPT");
            // The phrase heard before any frame runs changes nothing, and the first frame hides
            // the BMPT mesh.
            KeywordRecognizer.StandInHear("Switch. BMPT.");
            Frames(1);
            Assert.False(bmpt.isBMPT);
            Assert.False(bmpt.BMPTMesh.activeSelf);

            // Heard again after that frame, the phrase shows the BMPT mesh and hides the turret.
            KeywordRecognizer.StandInHear("Switch. BMPT.");
            Frames(1);
            Assert.True(bmpt.BMPTMesh.activeSelf);
            Assert.False(spid.t.activeSelf);
            // With a comma and no full stops this phrase is no match and leaves isBMPT true.
            KeywordRecognizer.StandInHear("Switch, tank");
            Frames(1);
            Assert.True(bmpt.isBMPT);
            // The tank phrase reverses the swap.
            KeywordRecognizer.StandInHear("Switch. Tank.");
            Frames(1);
            Assert.False(bmpt.BMPTMesh.activeSelf);
            Assert.True(spid.t.activeSelf);
            // After the switch is destroyed and a frame has passed, hearing the phrase must no
            // longer change isBMPT.
            Object.Destroy(bmpt.gameObject);
            Frames(1);
            KeywordRecognizer.StandInHear("Switch. BMPT.");
            Assert.False(bmpt.isBMPT);
        }

        [Fact]
        public void TankControlLeversDriveTheVehicle()
        {
            var tc = Make<TankControl>("Control");
            tc.switchgear = Make("GearSwitch");
            tc.ds = Make<DriveShift>("Shift");
            tc.veh = Make<VehicleControl>("Tank");
            tc.lsb = "LSB"; tc.rsb = "RSB"; tc.stl = "StickL(Clone)"; tc.str = "StickR(Clone)"; tc.geol = "SphereL(Clone)"; tc.geor = "SphereR(Clone)";
            // Stick bases sit at x -1 and 1; the left stick starts 0.5 forward of its base, the
            // right one 0.3 up and 0.1 forward.
            At("LSB", new Vector3(-1f, 0f, 0f)); At("RSB", new Vector3(1f, 0f, 0f));
            Make("SphereL(Clone)"); Make("SphereR(Clone)");
            GameObject left = At("StickL(Clone)", new Vector3(-1f, 0f, 0.5f)), right = At("StickR(Clone)", new Vector3(1f, 0.3f, 0.1f));
            tc.veh.isOn = true;
            // With the vehicle on, the first frame selects gear 1 and shift node 1.
            Frames(1);
            Assert.Equal(1, tc.veh.currentGear);
            Assert.Equal(1, tc.ds.currentNode);
            // The left stick ends 0.2 forward in local space from its 0.5 start, and the right
            // sphere sits 0.5 forward.
            Assert.Equal(new Vector3(0f, 0f, 0.2f), left.transform.localPosition);
            Assert.Equal(new Vector3(0f, 0f, 0.5f), GameObject.Find("SphereR(Clone)").transform.localPosition);
            // These stick positions give accel 0.75 and steer 0.5, checked to four places, with
            // the brake off.
            Assert.Equal(0.75f, tc.veh.accel, 4);
            Assert.Equal(0.5f, tc.veh.steer, 4);
            Assert.False(tc.veh.brake);

            // Turning the gear switch to 60 degrees about x selects gear 0 and node -1.
            X(tc.switchgear, 60f);
            // Pulled back to -1, the left stick is left at 0.01 forward, and with the right stick
            // centred accel drops to 0 and the brake comes on.
            left.transform.localPosition = new Vector3(0f, 0f, -1f);
            right.transform.localPosition = Vector3.zero;
            Frames(1);
            Assert.Equal(0, tc.veh.currentGear);
            Assert.Equal(-1, tc.ds.currentNode);
            Assert.Equal(0.01f, left.transform.localPosition.z, 5);
            Assert.Equal(0f, tc.veh.accel);
            Assert.True(tc.veh.brake);

            // Switched off, the vehicle brakes even with both sticks 0.2 forward.
            tc.veh.isOn = false;
            left.transform.localPosition = right.transform.localPosition = new Vector3(0f, 0f, 0.2f);
            Frames(1);
            Assert.True(tc.veh.brake);
        }

        [Fact]
        public void TankTurretGunFollowsTheNamedCannonsElevation()
        {
            var tt = Make<TankTurret>("Turret");
            tt.gun = Make("Gun");
            tt.cannongeoid = "CannonGeo";
            // CannonGeo is made only after the first frame, so the turret must still find it by
            // name on a later frame.
            Frames(1);
            Make("CannonGeo").transform.localEulerAngles = new Vector3(5f, 10f, 12f);
            Frames(1);
            // Only the z elevation of 12 is copied; the source's x of 5 and y of 10 are dropped.
            Near(new Vector3(0f, 0f, 12f), tt.gun.transform.localEulerAngles);
        }

        TurretHandCranks Cranks()
        {
            // Builds TurretHandCranks with both wheels found by clone name, both mounts by name, a
            // loaded chamber and two audio objects; the horizontal wheel starts at (1, 1, 1), away
            // from BH.
            var c = Make<TurretHandCranks>("Cranks");
            c.bh = Make<Rigidbody>("BH"); c.bv = Make<Rigidbody>("BV");
            Make<Rigidbody>("WheelH(Clone)").transform.position = new Vector3(1f, 1f, 1f);
            Make<Rigidbody>("WheelV(Clone)");
            c.whid = "WheelH(Clone)"; c.wvid = "WheelV(Clone)";
            Make("HMount"); Make("VMount"); c.hMountid = "HMount"; c.vMountid = "VMount";
            c.ejector = Make("Ejector");
            c.chamber = Make<FVRFireArmChamber>("Chamber");
            c.chamber.IsFull = true;
            c.audioh = Make("AudioH"); c.audiov = Make("AudioV");
            return c;
        }

        [Fact]
        public void TurretHandCranksWheelsOrHandlesTraverseAndElevateWithinLimits()
        {
            TurretHandCranks c = Cranks();
            GameObject wheelH = GameObject.Find("WheelH(Clone)"), wheelV = GameObject.Find("WheelV(Clone)");
            // With both wheels inactive GameObject.Find cannot see them, so the first frame must
            // leave hh unset and throw nothing.
            wheelH.SetActive(false); wheelV.SetActive(false);
            Frames(1);
            Assert.Null(c.hh);
            Assert.Empty(EngineLoop.Exceptions);
            wheelH.SetActive(true); wheelV.SetActive(true);
            Frames(1);
            // Once the wheels are active, the horizontal crank is parented to BH at zero offset
            // and its joint connects to BH.
            Assert.Same(c.bh.transform, c.hch.transform.parent);
            Assert.Equal(Vector3.zero, c.hch.transform.localPosition);
            Assert.Same(c.bh, c.hh.connectedBody);
            Transform hMount = GameObject.Find("HMount").transform, vMount = GameObject.Find("VMount").transform;

            // Spinning the horizontal wheel at 1 about x for 50 frames turns the mount to about
            // 340.4 yaw, that is -19.6; precision 0 rounds both values to whole degrees.
            c.hWheel.angularVelocity = new Vector3(1f, 0f, 0f);
            Frames(50);
            Assert.Equal(340.4f, hMount.localEulerAngles.y, 0);
            // The traverse audio is on while the wheel turns and off on the frame it stops.
            Assert.True(c.audioh.activeSelf);
            c.hWheel.angularVelocity = Vector3.zero;
            Frames(1);
            Assert.False(c.audioh.activeSelf);

            // The vertical wheel at -1 raises elevation to about 10.3 after 50 frames and to 15
            // after 100 more, where it stops.
            c.vWheel.angularVelocity = new Vector3(-1f, 0f, 0f);
            Frames(50);
            Assert.Equal(10.3f, vMount.localEulerAngles.z, 0);
            Frames(100);
            Assert.Equal(15f, vMount.localEulerAngles.z, 3);

            c.vWheel.angularVelocity = Vector3.zero;
            // Once contX and contY are assigned, handles at 50 degrees for 50 frames take
            // elevation down to about 14 and yaw from 340.4 to about 350.4.
            c.contX = Make("ContX").transform; c.contY = Make("ContY").transform;
            c.contX.localEulerAngles = new Vector3(50f, 0f, 0f);
            c.contY.localEulerAngles = new Vector3(0f, 50f, 0f);
            Frames(50);
            Assert.Equal(14f, vMount.localEulerAngles.z, 0);
            Assert.Equal(350.4f, hMount.localEulerAngles.y, 0);
            // Handles at 30 degrees drive nothing, so both audio objects go off.
            c.contX.localEulerAngles = new Vector3(30f, 0f, 0f);
            c.contY.localEulerAngles = new Vector3(0f, 30f, 0f);
            Frames(1);
            Assert.False(c.audioh.activeSelf || c.audiov.activeSelf);
            // With the chamber empty, 100 frames bring elevation to about 8.
            c.chamber.IsFull = false;
            Frames(100);
            Assert.InRange(vMount.localEulerAngles.z, 7.9f, 8.1f);

            // A step below 0 meets the lower limit; the traverse handle pushed past 0 turns nothing.
            c.chamber.IsFull = true;
            c.vWheel.angularVelocity = new Vector3(3f, 0f, 0f);
            c.contY.localEulerAngles = new Vector3(0f, -1f, 0f);
            float yaw = hMount.localEulerAngles.y;
            Frames(100);
            // DeltaAngle maps a reading such as 359.5 to -0.5, so the range check works on either
            // side of 0.
            Assert.InRange(Mathf.DeltaAngle(0f, vMount.localEulerAngles.z), -0.6f, 0.5f);
            // Yaw must match its value from before these 100 frames to three places.
            Assert.Equal(yaw, hMount.localEulerAngles.y, 3);
        }

        [Fact]
        public void TurretRotationTouchAimsWithinLimitsAndTriggerFires()
        {
            var tr = Make<turretrotation>("Turret");
            tr.turretX = Make("X"); tr.turretY = Make("Y"); tr.trigger = Make("Trigger");
            // The gun is loaded so the trigger can be seen spending the chamber.
            tr.gun = Gun("Gun", true);
            var space = At("Space", new Vector3(0f, 1f, 0f));
            tr.followhands = Make("Hand", space.transform);
            var finger = Make<SphereCollider>("Finger");
            // The finger is 0.1 across and 0.04 above the aiming space at (0, 1, 0).
            finger.transform.position = new Vector3(0.1f, 1.04f, 0f);
            tr.SendMessage("OnTriggerStay", finger);
            // After 10 frames that touch gives yaw 180.75 and leaves elevation at 0.
            Frames(10);
            Assert.Equal(180.75f, tr.turretX.transform.localEulerAngles.y, 3);
            Assert.Equal(0f, tr.turretY.transform.localEulerAngles.z, 3);
            // A finger 1 straight above the space drives elevation up, and after 200 frames it
            // must have stopped at 47 in both rotY and turretY.
            finger.transform.position = new Vector3(0f, 2f, 0f);
            tr.SendMessage("OnTriggerStay", finger);
            Frames(200);
            Assert.Equal(47f, tr.rotY);
            Assert.Equal(47f, tr.turretY.transform.localEulerAngles.z, 3);
            // On exit the hand marker returns to the space's origin and the turret keeps the yaw
            // it had.
            tr.SendMessage("OnTriggerExit", finger);
            Frames(10);
            Assert.Equal(Vector3.zero, tr.followhands.transform.localPosition);
            Assert.Equal(180.75f, tr.turretX.transform.localEulerAngles.y, 3);
            Assert.False(tr.gun.Chamber.IsSpent);

            // Turning the trigger to 30 degrees about x fires and spends the chamber.
            X(tr.trigger, 30f);
            Frames(1);
            Assert.True(tr.gun.Chamber.IsSpent);
        }

        [Fact]
        public void TurretRotation1SpringHandAimsTheMGAndEasesBack()
        {
            var tr = Make<turretrotation1>("Commander");
            tr.seatrot = Make("Seat"); tr.hatch = Make("Hatch"); tr.trigger = Make("Trigger");
            // Seat and hatch both start at 60 degrees about x; turning the seat back to 0 later
            // changes how the gun is aimed.
            X(tr.seatrot, 60f); X(tr.hatch, 60f);
            tr.X = "MGX"; tr.Y = "MGY"; Make("MGX"); Make("MGY");
            tr.gun = Make<OpenBoltReceiver>("MG");
            tr.rigcomt = Make<Rigidbody>("Anchor");
            tr.rigcomtlock = At("Lock", new Vector3(0f, 1f, 0f)).transform;
            tr.handb = "HandBase"; tr.handid = "CommanderHand";
            Make("HandBase"); var hand = Make("CommanderHand");
            // The first frame connects the spring joint SJ to the anchor body, parents the hand
            // under HandBase at (0, 0.027, 0) and moves the anchor to the lock's position (0, 1,
            // 0).
            Frames(1);
            Assert.Same(tr.rigcomt, tr.SJ.connectedBody);
            Assert.Same(GameObject.Find("HandBase").transform, hand.transform.parent);
            Assert.Equal(new Vector3(0f, 0.027f, 0f), hand.transform.localPosition);
            Assert.Equal(new Vector3(0f, 1f, 0f), tr.rigcomt.transform.localPosition);

            // A hand pushed to (0.3, 0.04, 0.2) is drawn back to (0.1, 0.04, 0) within 50 frames,
            // and the MG turns to about 150 yaw.
            hand.transform.localPosition = new Vector3(0.3f, 0.04f, 0.2f);
            Frames(50);
            Assert.Equal(new Vector3(0.1f, 0.04f, 0f), hand.transform.localPosition);
            Assert.Equal(150f, tr.turretX.transform.localEulerAngles.y, 0);

            // With the seat at 0 and the hand at (0.1, 0.1, 0), 500 frames ease yaw back to within
            // a degree of 0 and set elevation to about 27.
            X(tr.seatrot, 0f);
            hand.transform.localPosition = new Vector3(0.1f, 0.1f, 0f);
            Frames(500);
            Assert.InRange(tr.turretX.transform.localEulerAngles.y, 0f, 1f);
            Assert.Equal(27f, tr.turretY.transform.localEulerAngles.z, 0);
            // From 350 yaw, 100 frames keep it between 350 and 360, so it never turns the long way
            // through 180.
            tr.turretX.transform.localEulerAngles = new Vector3(0f, 350f, 0f);
            Frames(100);
            Assert.InRange(tr.turretX.transform.localEulerAngles.y, 350f, 360f);

            // The sear starts engaged; a trigger at 30 degrees releases it on the next frame.
            Assert.True(tr.gun.IsSeerEngaged);
            X(tr.trigger, 30f);
            Frames(1);
            Assert.False(tr.gun.IsSeerEngaged);
        }

        [Fact]
        public void HandCrankHandleFollowsItsCrankClamped()
        {
            // The handle finds the crank by its clone name.
            var crank = At("Crank(Clone)", new Vector3(2f, 0f, 0f));
            var handle = Make<HandCrankHandle>("Handle");
            handle.objdragged = "Crank(Clone)";
            handle.transform.position = new Vector3(2.02f, 0.3f, -0.2f);
            // After one frame the handle is parented to the crank, and its offset of (0.02, 0.3,
            // -0.2) becomes (0, 0.05, -0.05).
            Frames(1);
            Assert.Same(crank.transform, handle.transform.parent);
            Assert.Equal(new Vector3(0f, 0.05f, -0.05f), handle.transform.localPosition);
            // An offset of (0.02, 0.01, 0.02) is kept, so the handle follows the crank to (5.02,
            // 0.01, 0.02).
            handle.transform.localPosition = new Vector3(0.02f, 0.01f, 0.02f);
            crank.transform.position = new Vector3(5f, 0f, 0f);
            Frames(1);
            Assert.Equal(new Vector3(5.02f, 0.01f, 0.02f), handle.transform.position);
        }

        [Fact]
        public void ElevLimitKeepsTheMGWithinTwoToEightyEightDegrees()
        {
            var limit = Make<ElevLimit>("Limit");
            limit.MG = Make("MG");
            // A y of 10 is cleared and a z of 1 is raised to 2.
            limit.MG.transform.localEulerAngles = new Vector3(0f, 10f, 1f);
            Frames(1);
            Near(new Vector3(0f, 0f, 2f), limit.MG.transform.localEulerAngles);
            // 95 is lowered to 88, while 45 stays as it is.
            limit.MG.transform.localEulerAngles = new Vector3(0f, 0f, 95f);
            Frames(1);
            Assert.Equal(88f, limit.MG.transform.localEulerAngles.z, 3);
            limit.MG.transform.localEulerAngles = new Vector3(0f, 0f, 45f);
            Frames(1);
            Assert.Equal(45f, limit.MG.transform.localEulerAngles.z, 3);
            // -1 reads back as 359, yet it must be raised to 2, not lowered to 88.
            limit.MG.transform.localEulerAngles = new Vector3(0f, 0f, -1f);
            Frames(1);
            Assert.Equal(2f, limit.MG.transform.localEulerAngles.z, 3);
        }
    }
}
