// Stand-in for the vehicle kit's car controller (global namespace), written from how src/ uses it.
// A plain stand-in: it holds the car's state (speed, RPM, gear, inputs, engine on) and its setting,
// sound, light and wheel groups; it drives nothing itself.
using UnityEngine;

public class VehicleControl : MonoBehaviour
{
    public float speed;
    public float motorRPM;
    public float curTorque;
    public bool isOn;
    public int currentGear;
    public bool NeutralGear;
    public float accel;
    public bool brake;
    public float steer;
    public bool useFiat131Physics;
    public bool useFiat131RallyPhysics;

    public CarSetting carSetting = new CarSetting();
    public CarSounds carSounds = new CarSounds();
    public CarLights carLights = new CarLights();
    public CarWheels carWheels = new CarWheels();

    /// <summary>Turns the engine on or off.</summary>
    public void TurnOnEngine(bool on)
    {
        isOn = on;
    }

    public class CarSetting
    {
        public Vector3 shiftCentre;
        public Transform carSteer;
    }

    public class CarSounds
    {
        public AudioSource IdleEngine;
        public AudioSource LowEngine;
        public AudioSource HighEngine;
        public AudioSource switchGear;
    }

    public class CarLights
    {
        public Light[] brakeLights = new Light[0];
        public Light[] reverseLights = new Light[0];
    }

    public class CarWheels
    {
        public ConnectWheel wheels = new ConnectWheel();
    }

    /// <summary>The wheel meshes the car turns.</summary>
    public class ConnectWheel
    {
        public Transform frontRight;
        public Transform frontLeft;
        public Transform backRight;
        public Transform backLeft;
    }
}
