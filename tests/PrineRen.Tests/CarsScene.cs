/*
 * Builds the test rigs for the car tests: sounds, hands, hand placement in a local frame, the full
 * FSO125P with its handbrake, key, wheel, H-gate and four wheels, and a KitCar of VehicleControl
 * with DriveShiftGrab. Positions are chosen to keep test coordinates simple: the FSO gate has its
 * Left, Middle and Right columns at x -1, 0 and 1. Put takes coordinates in the gate's or the
 * handbrake's own frame. ShiftToSecond and TurnKey step frames and leave their hands holding, so
 * callers carry on from the moved state.
 */
using FistVR;
using UnityEngine;

namespace PrineRen.Tests
{
    /// <summary>Builds the cars as their prefabs hold them, and the hands that work them.</summary>
    public abstract class CarsScene : SceneTest
    {
        /// <summary>
        /// Each sound is stopped and given a clip of the given length, 0.5 seconds unless set.
        /// Tests read isPlaying, pitch and oneShots from it.
        /// </summary>
        protected static AudioSource Sound(string name, Transform parent, float length = 0.5f)
        {
            var s = Make<AudioSource>(name, parent);
            s.Stop();
            s.clip = new AudioClip { length = length };
            return s;
        }

        /// <summary>
        /// The trigger is set once here. Tests later change hand.Input to press or let go of the
        /// clutch, the throttle or the handbrake release.
        /// </summary>
        protected static FVRViveHand Hand(string name, float trigger = 0f)
        {
            var hand = Make<FVRViveHand>(name);
            hand.Input.TriggerFloat = trigger;
            return hand;
        }

        protected static void Put(FVRViveHand hand, Transform frame, float x, float y, float z)
        {
            // Coordinates are local to the frame, so Put(hand, Gate(f), -1f, 0f, 1f) puts the hand
            // at the left column, one unit forward, wherever the car stands.
            hand.transform.position = frame.TransformPoint(new Vector3(x, y, z));
        }

        /// <summary>The manual car: key, handbrake, H-gate with clutch, wheel, four wheels, sounds and lights.</summary>
        protected static FSO125P Fso()
        {
            var car = Make("FSO125P");
            // The car stands off the origin, so anything read in world space must go through its
            // transform.
            car.transform.position = new Vector3(5f, 0f, 3f);
            var body = car.AddComponent<Rigidbody>();
            var f = car.AddComponent<FSO125P>();
            Transform t = car.transform;
            f.CarRig = body;
            f.CarMassC = Make("Mass", t).transform;
            var hb = Make("Handbrake", t).transform;
            // HBGeo sits one unit behind the handbrake pivot on z, while the reference and the
            // grip sit at the pivot. Tests move the hand up along y to lift the lever.
            hb.localPosition = new Vector3(0.2f, 0.3f, 0.4f);
            f.HBGeo = Make("HandbrakeGeo", hb);
            f.HBGeo.transform.localPosition = new Vector3(0f, 0f, -1f);
            f.HandRefHB = Make("HandbrakeRef", hb);
            f.grabobjHB = Make<FVRInteractiveObject>("HandbrakeGrip", hb);
            f.IgnitionKeyHole = Make("Key", t);
            f.IgnitionInt = Make<FVRInteractiveObject>("KeyGrip", f.IgnitionKeyHole.transform);
            f.SteeringwheelInt = Make<FIATSteeringWheel>("Wheel", t);
            f.SteeringwheelInt.transform.localPosition = new Vector3(-0.4f, 0.9f, 0.6f);
            f.SteeringWheelGeo = Make("WheelGeo", t);
            var gate = Make("Gate", t).transform;
            // HandRef, GearGeo and the grip start at the gate's centre, and the stick geometry
            // hangs one unit below.
            gate.localPosition = new Vector3(0f, 0.5f, 0.8f);
            f.Left = Make("Left", gate); f.Left.transform.localPosition = new Vector3(-1f, 0f, 0f);
            f.Middle = Make("Middle", gate);
            f.Right = Make("Right", gate); f.Right.transform.localPosition = new Vector3(1f, 0f, 0f);
            f.HandRef = Make("HandRef", gate);
            f.GearGeo = Make("GearGeo", gate);
            f.shiftGeo = Make("Stick", gate); f.shiftGeo.transform.localPosition = new Vector3(0f, -1f, 0f);
            f.DriveShiftInt = Make<FVRInteractiveObject>("ShiftGrip", gate);
            string[] names = { "LF", "RF", "LR", "RR" };
            var geos = new GameObject[4]; var cols = new WheelCollider[4];
            for (int i = 0; i < 4; i++)
            {
                // Indices 0 to 3 map to LF, RF, LR and RR. Even indices sit at x -0.7 and the
                // first two at z 1.3, so index 2 is LR at (-0.7, 0, -1.3).
                var pos = new Vector3(i % 2 == 0 ? -0.7f : 0.7f, 0f, i < 2 ? 1.3f : -1.3f);
                cols[i] = Make<WheelCollider>("Col" + names[i], t); cols[i].transform.localPosition = pos;
                geos[i] = Make("Geo" + names[i], t); geos[i].transform.localPosition = pos;
            }
            f.WheelColLF = cols[0]; f.WheelColRF = cols[1]; f.WheelColLR = cols[2]; f.WheelColRR = cols[3];
            f.WheelGeoLF = geos[0]; f.WheelGeoRF = geos[1]; f.WheelGeoLR = geos[2]; f.WheelGeoRR = geos[3];
            // Idle loops so it keeps playing while the engine runs. The starter clip lasts 1
            // second and the rest last 0.5.
            f.EngineIdle = Sound("Idle", t); f.EngineIdle.loop = true;
            f.EngineOn = Sound("Starter", t, 1f);
            f.EngineOff = Sound("Off", t);
            f.ShiftGear = Sound("Shift", t);
            f.HandBrakeOn = Sound("HandbrakeOn", t);
            f.HandBrakeOff = Sound("HandbrakeOff", t);
            f.Gear1Failed = Make("Gear1Failed", t); f.Gear2Failed = Make("Gear2Failed", t);
            f.Gear3Failed = Make("Gear3Failed", t); f.Gear4Failed = Make("Gear4Failed", t);
            f.GearRFailed = Make("GearRFailed", t);
            f.ReverseLight = Make("ReverseLight", t); f.BrakeLight = Make("BrakeLight", t);
            f.LightTotal = Make("Lights", t);
            return f;
        }

        /// <summary>
        /// The gate is found as Middle's parent, which is the transform created as Gate in Fso.
        /// </summary>
        protected static Transform Gate(FSO125P f) { return f.Middle.transform.parent; }

        /// <summary>Takes the lever and moves it from the gate's left end into the 2nd slot.</summary>
        protected static void ShiftToSecond(FSO125P f, FVRViveHand hand)
        {
            f.DriveShiftInt.BeginInteraction(hand);
            Put(hand, Gate(f), -1f, 0f, 0f);
            Frames(40);
            Put(hand, Gate(f), -1f, 0f, 1f);
            Frames(40);
        }

        /// <summary>Holds the key turned to crank until the starter has run.</summary>
        protected static FVRViveHand TurnKey(FSO125P f)
        {
            // A new hand grabs the key and sets it to 80 degrees, and 70 frames are enough for the
            // starter to finish in these tests. The hand is returned still holding, so the key
            // stays turned until EndInteraction.
            var hand = Hand("KeyHand");
            f.IgnitionInt.BeginInteraction(hand);
            f.IgnitionKeyHole.transform.localEulerAngles = new Vector3(80f, 0f, 0f);
            Frames(70);
            return hand;
        }

        /// <summary>A kit car: VehicleControl with its H-gate lever and handbrake (DriveShiftGrab).</summary>
        protected static DriveShiftGrab KitCar()
        {
            var car = Make("Car");
            car.AddComponent<Rigidbody>();
            var vc = car.AddComponent<VehicleControl>();
            var s = car.AddComponent<DriveShiftGrab>();
            Transform t = car.transform;
            s.VC = vc;
            var gate = Make("Gate", t).transform;
            // The gate and handbrake positions are local to the car. HandRef starts at x 1, z 0.5,
            // with the lever geometry one unit below it.
            gate.localPosition = new Vector3(0.3f, 0.5f, 0.5f);
            s.HandRef = Make("HandRef", gate);
            s.HandRef.transform.localPosition = new Vector3(1f, 0f, 0.5f);
            s.DRGeo = Make("Lever", gate); s.DRGeo.transform.localPosition = new Vector3(1f, -1f, 0.5f);
            s.grabobj = Make<FVRInteractiveObject>("LeverGrip", gate);
            s.DR = Make<DriveShift>("Shifter", gate);
            var hb = Make("Handbrake", t).transform;
            s.HBGeo = Make("HandbrakeGeo", hb); s.HBGeo.transform.localPosition = new Vector3(0f, 0f, -1f);
            s.HandRefHB = Make("HandbrakeRef", hb);
            s.grabobjHB = Make<FVRInteractiveObject>("HandbrakeGrip", hb);
            s.HB = Make<ParkingBrakeClick>("HandbrakeClick", hb);
            // click and down are the handbrake's two state objects, and gear1 to gear6 are the
            // indicators the tests read.
            s.click = Make("Click", t); s.down = Make("Down", t);
            s.gear1 = Make("G1", t); s.gear2 = Make("G2", t); s.gear3 = Make("G3", t);
            s.gear4 = Make("G4", t); s.gear5 = Make("G5", t); s.gear6 = Make("G6", t);
            return s;
        }
    }
}
