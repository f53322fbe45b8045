// Stand-in for the vehicle kit's handbrake (global namespace), written from how src/ uses it: it
// holds whether the brake is on and the sounds its lever plays.
using H3VRUtils.Vehicles;
using UnityEngine;

public class ParkingBrakeClick : MonoBehaviour
{
    public bool isOn;
    public VehicleAudioSet audioSet;
}
