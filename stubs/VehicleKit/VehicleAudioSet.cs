// Stand-in for the vehicle kit's set of vehicle sounds (namespace H3VRUtils.Vehicles), written from
// how src/ uses it: it holds the handbrake sounds.
using FistVR;
using UnityEngine;

namespace H3VRUtils.Vehicles
{
    public class VehicleAudioSet : Object
    {
        public AudioEvent HandbrakeUp;
        public AudioEvent HandbrakeDown;
    }
}
