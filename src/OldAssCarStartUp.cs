/*
 * Turns a crank lever's spin into engine start-up. While the engine is off, the lever's y angular
 * velocity rotates startblock about x and raises the crank sound's pitch; at 90 degrees the sound
 * stops and the engine is turned on. While the vehicle reports on, startblock is held at zero, so
 * a restart needs fresh cranking, and the ignite button is shown; otherwise it is hidden.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class OldAssCarStartUp:MonoBehaviour
    {

        public Rigidbody handleLever;

        public VehicleControl vehicle;

        public GameObject startblock;

        public GameObject ignitebutton;

        public AudioSource startaudio;

        public float speed = 0.001f;

        public float pitchspeed = 0.01f;

        private void Start()
        {
            startblock.transform.localEulerAngles = new Vector3(0, 0, 0);
            ignitebutton.SetActive(false);
            startaudio.pitch = 0;
        }

        private void Update()
        {
            if (startblock.transform.localEulerAngles.x < 90 && !vehicle.isOn)
            {
                if (handleLever.angularVelocity.y > 1 )
                {
                    // The crank sound runs its clip out before it starts again.
                    if (!startaudio.isPlaying)
                        startaudio.Play();
                    startaudio.pitch = startblock.transform.localEulerAngles.x  * pitchspeed;
                    // Degrees added per frame are spin times speed times frame time: 10 rad/s at
                    // speed 0.001 over 0.02 s adds 0.0002 degrees.
                    startblock.transform.Rotate(new Vector3(handleLever.angularVelocity.y * speed * Time.deltaTime, 0, 0));
                }
            }

            if (startblock.transform.localEulerAngles.x >= 90)
            {
                startaudio.Stop();
                startaudio.pitch = 0;
                vehicle.TurnOnEngine(true);
            }

            if (vehicle.isOn)
            {
                ignitebutton.SetActive(true);
                startblock.transform.localEulerAngles = new Vector3(0, 0, 0);
            }

            if (!vehicle.isOn)
            {
                ignitebutton.SetActive(false);
            }
        }
    }
}
