/*
 * Drives the tank crew voice components by handing spoken phrases to KeywordRecognizer.StandInHear
 * and stepping frames. It then reads flipper flags, hand-wheel spins, lever marker positions and
 * crew objects to check what each order did. Each test wires a crew component by hand and first
 * shows that orders given before a successful boarding move nothing. It then boards and walks
 * through the orders in sequence, so later asserts depend on the state earlier orders left behind.
 * Wheel rigidbodies keep their spin between orders, which is why some steps zero them by hand
 * before the next check.
 */
using FistVR;
using UnityEngine;
using UnityEngine.Windows.Speech;
using Xunit;

namespace PrineRen.Tests
{
    public class TanksVoiceTests : TanksTest
    {
        /// <summary>
        /// Hands each phrase to the recognizer in turn and only then runs one frame, so every order
        /// in one call has taken effect before the caller's next assert.
        /// </summary>
        static void Say(params string[] phrases)
        {
            foreach (string p in phrases) KeywordRecognizer.StandInHear(p);
            Frames(1);
        }

        static AR15HandleSightFlipper Flip(string name) { return Make<AR15HandleSightFlipper>(name); }

        /// <summary>
        /// Finds a marker by object name and reads its local z; the driver checks expect 0, 0.1 or
        /// 0.2 from the lever markers.
        /// </summary>
        static float Z(string marker) { return GameObject.Find(marker).transform.localPosition.z; }

        [Fact]
        public void DriverBoardsAndHisOrdersMoveTheLeversHoldOneShotMovesAndFlipTheSwitches()
        {
            var driver = Make<TankCommanderVoiceControl>("Driver");
            driver.DriverGeo = Make("DriverGeo"); driver.Phys = Make("DriverPhys");
            driver.EngineSwitch = Flip("Engine"); driver.Gear = Flip("Gear"); driver.DriverHatch = Flip("Hatch"); driver.Light = Flip("Light");
            // The lever markers are only created, never assigned to the driver, and the asserts
            // read them back by name.
            Make("SphereL(Clone)"); Make("SphereR(Clone)");
            // The first boarding order leaves the driver out: hasCrew stays false and the driver
            // objects stay hidden, the next engine order still flips the switch, and the forward
            // order leaves the left lever at 0.
            Say("Driver, get in.");
            Assert.False(driver.hasCrew);
            Assert.False(driver.Phys.activeSelf || driver.DriverGeo.activeSelf);
            Say("Driver, start the engine.", "Driver, move forward.");
            Assert.True(driver.EngineSwitch.m_isLargeAperture);
            Assert.Equal(0f, Z("SphereL(Clone)"));

            // No move order is given here, yet both levers read 0.2 afterwards, so the forward
            // order given before boarding takes effect once the driver is crewed.
            Say("Driver, get in.", "Driver, start the engine.", "Driver, turn on the head light.", "Driver, open the hatch.");
            Assert.True(driver.Phys.activeSelf && driver.DriverGeo.activeSelf);
            Assert.False(driver.EngineSwitch.m_isLargeAperture || driver.Light.m_isLargeAperture);
            Assert.True(driver.DriverHatch.m_isLargeAperture);
            Assert.Equal(0.2f, Z("SphereL(Clone)"));
            Assert.Equal(0.2f, Z("SphereR(Clone)"));
            // Turn Left pulls only the left lever back to 0.1; backward then brings the right
            // lever to 0.1 and turns the gear flipper off.
            Say("Driver, turn Left.");
            Assert.Equal(0.1f, Z("SphereL(Clone)"));
            Say("Driver, backward.");
            Assert.Equal(0.1f, Z("SphereR(Clone)"));
            Assert.False(driver.Gear.m_isLargeAperture);
            Say("Driver, stop.", "Driver, turn Right.");
            Assert.Equal(0.1f, Z("SphereL(Clone)"));
            Assert.Equal(0f, Z("SphereR(Clone)"));
            Assert.True(driver.Gear.m_isLargeAperture);
            // An unknown phrase such as fly must be ignored without any exception reaching the
            // engine loop, while hold position returns the left lever to 0.
            Say("Driver, hold position.", "Driver, stop the engine.", "Driver, fly.");
            Assert.Equal(0f, Z("SphereL(Clone)"));
            Assert.True(driver.EngineSwitch.m_isLargeAperture);
            Assert.Empty(EngineLoop.Exceptions);
            // A bare direction is a timed move: after 200 frames the levers still read 0.2 and
            // 0.1, and by 250 frames both are back at 0, so the move ends on its own somewhere in
            // that interval.
            Say("Driver, Right.");
            Frames(200);
            Assert.Equal(0.2f, Z("SphereL(Clone)"));
            Assert.Equal(0.1f, Z("SphereR(Clone)"));
            Frames(50);
            Assert.Equal(0f, Z("SphereL(Clone)"));
            Assert.Equal(0f, Z("SphereR(Clone)"));
            // The Chinese-language order sets the right lever to 0.2, the same value the English
            // forward order gave.
            Say("驾驶员，前进。");
            Assert.Equal(0.2f, Z("SphereR(Clone)"));
            Say("Driver, stop.");
            Assert.Equal(0f, Z("SphereR(Clone)"));

            // Bailing out hides the crew again, and once the component is destroyed a boarding
            // order must not set its hasCrew back.
            Say("Driver, bail out.");
            Assert.False(driver.Phys.activeSelf || driver.DriverGeo.activeSelf);
            Object.Destroy(driver.gameObject);
            Frames(1);
            Say("Driver, get in.");
            Assert.False(driver.hasCrew);
        }

        /// <summary>
        /// Sets the fields shared by the gunner and operator components through dynamic, so the
        /// same code serves both types. Member names are bound at run time, and a type lacking one
        /// of them throws when it is set. LatchingMask value 1 selects layer 0 only.
        /// </summary>
        static T Crew<T>(string name) where T : Component
        {
            dynamic c = Make<T>(name);
            c.GunnerGeo = Make("GunnerGeo"); c.Phys = Make("Phys"); c.PhysCannon = Make("PhysCannon");
            c.sightX = Make("SightX"); c.sightY = Make("SightY"); c.FireArm = Make("Barrel").transform;
            c.GunnerHatch = Flip("Hatch"); c.PKTTrigger = Flip("PKT"); c.Smoke = Flip("Smoke");
            c.LatchingMask = new LayerMask { value = 1 };
            c.THC = Inactive<TurretHandCranks>("Cranks");
            c.THC.hWheel = Make<Rigidbody>("WheelH"); c.THC.vWheel = Make<Rigidbody>("WheelV");
            return (T)c;
        }

        /// <summary>
        /// Builds a sosig with a Head link and then a Torso link at the same point, so Links[0] is
        /// the head and Links[1] the torso. Each link gets a Rigidbody and a SphereCollider, and
        /// its S points back to the sosig.
        /// </summary>
        static Sosig Target(Vector3 at)
        {
            var sosig = Make<Sosig>("Sosig");
            foreach (string part in new[] { "Head", "Torso" })
            {
                var link = At(part, at, sosig.transform).AddComponent<SosigLink>();
                link.S = sosig;
                link.gameObject.AddComponent<Rigidbody>();
                link.gameObject.AddComponent<SphereCollider>();
                sosig.Links.Add(link);
            }
            return sosig;
        }

        [Fact]
        public void GunnerAimsTheHandWheelsTheSameWayInEachLanguageTracksALockedTargetAndFires()
        {
            var gunner = Crew<TankCommanderVoiceControl2>("Gunner");
            gunner.CannonTrigger = Flip("Cannon"); gunner.IR = Flip("IR");
            Rigidbody h = gunner.THC.hWheel, v = gunner.THC.vWheel;
            // As with the driver, the first boarding order fails: the aim order leaves the wheel
            // still, fire still flips the cannon trigger, and the gunner stays hidden.
            Say("Gunner, get in.");
            Assert.False(gunner.hasCrew);
            Say("Gunner, keep aiming Right.", "Gunner, fire.");
            Assert.Equal(0f, h.angularVelocity.x);
            Assert.True(gunner.CannonTrigger.m_isLargeAperture);
            Assert.False(gunner.GunnerGeo.activeSelf);

            // Boarding alone brings the horizontal wheel to -10, so the keep-aiming-right order
            // given before boarding applies once the gunner is crewed.
            Say("Gunner, get in.");
            Assert.Equal(-10f, h.angularVelocity.x, 3);
            // Stop does not zero a wheel that is already spinning: the horizontal rigidbody keeps
            // its -10 while the upward order sets -10 on the vertical wheel.
            Say("Gunner, stop.", "Gunner, keep aiming upward.");
            Assert.Equal(-10f, v.angularVelocity.x, 3);
            Assert.Equal(-10f, h.angularVelocity.x, 3);
            // Each fire order flips the cannon trigger: true before crewing, false here, and true
            // again on the next fire order.
            Say("Gunner, stop.", "Gunner, fire.", "Gunner, turn on IR light.");
            Assert.False(gunner.CannonTrigger.m_isLargeAperture || gunner.IR.m_isLargeAperture);
            Assert.True(gunner.GunnerGeo.activeSelf && gunner.Phys.activeSelf);
            Say("Gunner, fire.");
            Assert.True(gunner.CannonTrigger.m_isLargeAperture);

            // Wheels are zeroed by hand so each timed check starts from rest. A bare direction
            // keeps adding spin: 30 frames give about -150, inside -156 to -144, which fits
            // roughly 5 per frame.
            h.angularVelocity = Vector3.zero;
            Say("Gunner, Right.");
            Frames(30);
            Assert.False(gunner.moveLeft2);
            Assert.InRange(h.angularVelocity.x, -156f, -144f);
            h.angularVelocity = Vector3.zero;
            // The Chinese aim-left order gives +10 at once, the mirror of keep aiming right. The
            // Russian order then adds spin on top without a reset: 10 plus about 150 over 30
            // frames lands near 160, inside 154 to 166.
            Say("炮手，向左瞄准。");
            Assert.Equal(10f, h.angularVelocity.x, 3);
            Say("Gunner, stop.", "Наводчик, слева.");
            Frames(30);
            Assert.InRange(h.angularVelocity.x, 154f, 166f);

            // Two targets stand 10 ahead: a live one up and to the right, and a dead one that the
            // lock must pass over. Lock picks the live torso (Links[1]), turns the sight's y angle
            // to between 1 and 90 degrees toward the right, and sets both wheels to -4.
            Sosig sosig = Target(new Vector3(3f, 2f, 10f));
            Target(new Vector3(-1f, 0f, 10f)).BodyState = Sosig.SosigBodyState.Dead;
            h.angularVelocity = v.angularVelocity = Vector3.zero;
            Say("Gunner, lock target.");
            Assert.Same(sosig.Links[1], gunner.sosigLink);
            Assert.InRange(gunner.sightY.transform.localEulerAngles.y, 1f, 90f);
            Assert.Equal(-4f, h.angularVelocity.x, 3);
            Assert.Equal(-4f, v.angularVelocity.x, 3);

            // With the target moved 30 behind, a new lock finds nothing: the link clears and the
            // sight returns to zero angles. Search then picks the head link (Links[0]), and cancel
            // clears it.
            sosig.transform.position = new Vector3(0f, 0f, -30f);
            Say("Gunner, lock target.");
            Assert.Null(gunner.sosigLink);
            Assert.Equal(Vector3.zero, gunner.sightY.transform.localEulerAngles);
            Say("Gunner, search target.");
            Assert.Same(sosig.Links[0], gunner.sosigLink);
            Say("Gunner, cancel.");
            Assert.Null(gunner.sosigLink);
        }

        [Fact]
        public void OperatorVolleyFiresBothCannonsForFiveSeconds()
        {
            var op = Crew<TankCommanderVoiceControl3>("Operator");
            op.CannonL = Gun("CannonL", true); op.CannonR = Gun("CannonR", true);
            GM.CurrentSceneSettings = Make<FVRSceneSettings>("Scene");
            int left = 0, right = 0;
            // Any shot whose firearm is not CannonL counts toward right.
            GM.CurrentSceneSettings.ShotFiredEvent += f => { if (f == op.CannonL) left++; else right++; };
            // Fire before boarding shoots nothing; after boarding, the first volley shot comes
            // from the left cannon within the same frame.
            Say("Operator, fire.");
            Assert.Equal(0, left);
            Say("Operator, get in.", "Operator, fire.");
            Assert.Equal(1, left);
            // Both chambers are re-armed every frame so spent rounds never stop the volley; over
            // the 300 frames the right cannon fires 10 times and the left at least 11.
            for (int i = 0; i < 300; i++)
            {
                op.CannonL.Chamber.IsSpent = op.CannonR.Chamber.IsSpent = false;
                Frames(1);
            }
            Assert.Equal(10, right);
            Assert.InRange(left, 11, 200);
            Assert.Equal(0.5f, op.cd);

            // The left aim gives +10, and stop and bail out leave that spin in place; fire after
            // bailing out leaves firecd in the small range checked last.
            Say("Operator, keep aiming Left.");
            Assert.Equal(10f, op.THC.hWheel.angularVelocity.x, 3);
            Say("Operator, stop.", "Operator, bail out.", "Operator, fire.");
            Assert.False(op.GunnerGeo.activeSelf);
            Assert.Equal(10f, op.THC.hWheel.angularVelocity.x, 3);
            Assert.InRange(op.firecd, -0.03f, 0f);
        }
    }
}
