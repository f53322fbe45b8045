/*
 * Each frame, if an object named cannongeoid exists, copies its local z rotation onto gun and
 * zeroes gun's local x and y, so gun follows only that object's roll.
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
	public class TankTurret : MonoBehaviour
	{
        public string cannongeoid;
        public GameObject gun;

        void Start()
        {
        }

        void Update()
        {
            if (GameObject.Find(cannongeoid) != null)
            {
                gun.transform.localEulerAngles = new Vector3(0, 0, GameObject.Find(cannongeoid).transform.localEulerAngles.z);
            }
        }
    }
}
