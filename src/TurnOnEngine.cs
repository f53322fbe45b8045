/*
 * Starts and stops a vehicle from an engine switch's rotation, with sounds. Turning the switch
 * past 45 degrees plays the start sound once, and car.isOn becomes true only after that sound
 * finishes. Turning it back below 45 plays the stop sound and sets isOn false at once.
 */
using Sodalite.Api;
using UnityEngine;
using UnityEngine.Windows.Speech;
using FistVR;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using BepInEx;
using UnityEngine.UI;
using OpenScripts2;
using UnityEngine.SceneManagement;
using H3VRUtilitiesVehicles;
using Valve.VR;

namespace PrineRen
{
	public class TurnOnEngine : MonoBehaviour
	{
        public VehicleControl car;
        public GameObject engineswitch;
        public AudioSource audioon;
        public AudioSource audiooff;
        public bool ignited = false;

        void Start()
        {
        }

        void Update()
        {
            // When an enabled Fiat131EasyDrive is on the same object, this script does nothing.
            Fiat131EasyDrive drive = GetComponent<Fiat131EasyDrive>(); if (drive != null && drive.enabled) return;
            // ignited limits each sound to one play per switch change; a switch at exactly 45
            // changes nothing.
            if (engineswitch.transform.localEulerAngles.x > 45)
            {
                if (ignited == false)
                {
                    audioon.Play();
                    ignited = true;
                }
            }
            else if (engineswitch.transform.localEulerAngles.x < 45)
            {
                if (ignited == true)
                {
                    ignited = false;
                    audiooff.Play();
                    car.isOn = false;
                }
            }

            if (ignited == true)
            {
                if (!audioon.isPlaying)
                {
                    car.isOn = true;
                }
            }
        }
    }
}
