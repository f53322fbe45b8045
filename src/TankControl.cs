/*
 * Turns two stick objects and a gear lever into drive commands for a VehicleControl. Each frame
 * Update reads the lever angle into a gear and finds the sticks by name. It reparents and clamps
 * each stick onto its base and copies its travel, scaled by five, onto display geometry. While the
 * vehicle is on, it derives accel, steer and brake from those geometry positions.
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
	public class TankControl : MonoBehaviour
	{
        public GameObject switchgear;
        public DriveShift ds;
        public VehicleControl veh;
        public GameObject Lstick;
        public GameObject Rstick;
        public string lsb;
        public string rsb;
        public string stl;
        public string str;
        public float zl;
        public float zr;
        public string geol;
        public string geor;

        void Start()
        {
        }

        void Update()
        {
            // A lever at exactly 45 degrees matches neither test and keeps the last gear.
            if (switchgear.transform.localEulerAngles.x < 45) 
            {
                veh.currentGear = 1;
                ds.currentNode = 1;
            }
            if (switchgear.transform.localEulerAngles.x > 45)
            {
                veh.currentGear = 0;
                ds.currentNode = -1;
            }

            // Sticks are looked up by name every frame. When one is absent, its geometry and zl/zr
            // keep their last values.
            if (GameObject.Find(stl) != null)
            {
                Lstick = GameObject.Find(stl);
                Lstick.transform.SetParent(GameObject.Find(lsb).transform);
                zl = Lstick.transform.localPosition.z;
                // Travel is clamped to 0.01–0.2 on local z with x and y zeroed, so the geometry
                // below ranges from 0.05 to 1.0.
                if (zl < 0.01f)
                {
                    zl = 0.01f;
                }
                else if (zl > 0.2f)
                {
                    zl = 0.2f;
                }
                Lstick.transform.localPosition = new Vector3(0, 0, zl);
                GameObject.Find(geol).transform.localPosition = new Vector3(0, 0, Lstick.transform.localPosition.z * 5);
            }
            if (GameObject.Find(str) != null)
            {
                Rstick = GameObject.Find(str);
                Rstick.transform.SetParent(GameObject.Find(rsb).transform);
                zr = Rstick.transform.localPosition.z;
                if (zr < 0.01f)
                {
                    zr = 0.01f;
                }
                else if (zr > 0.2f)
                {
                    zr = 0.2f;
                }
                Rstick.transform.localPosition = new Vector3(0, 0, zr);
                GameObject.Find(geor).transform.localPosition = new Vector3(0, 0, Rstick.transform.localPosition.z * 5);
            }

            if (veh.isOn == true)
            {
                // Drives when either geometry is at 0.2 or more, meaning stick travel of at least
                // 0.04. Example: left 1.0 and right 0.5 give accel 0.75. Their gap of 0.5 exceeds
                // 0.2, so steer = 1.0 - 0.5 = 0.5.
                if (GameObject.Find(geol).transform.localPosition.z >= 0.2f || GameObject.Find(geor).transform.localPosition.z >= 0.2f)
                {
                    veh.accel = (GameObject.Find(geol).transform.localPosition.z + GameObject.Find(geor).transform.localPosition.z) / 2;
                    veh.brake = false;

                    // Gaps within ±0.2 count as straight. A gap of exactly ±0.2 matches neither
                    // branch and leaves steer unchanged.
                    if (GameObject.Find(geor).transform.localPosition.z - GameObject.Find(geol).transform.localPosition.z > 0.2f || GameObject.Find(geor).transform.localPosition.z - GameObject.Find(geol).transform.localPosition.z < -0.2f)
                    {
                        veh.steer = GameObject.Find(geol).transform.localPosition.z - GameObject.Find(geor).transform.localPosition.z;
                    }
                    else if (GameObject.Find(geor).transform.localPosition.z - GameObject.Find(geol).transform.localPosition.z < 0.2f && GameObject.Find(geor).transform.localPosition.z - GameObject.Find(geol).transform.localPosition.z > -0.2f)
                    {
                        veh.steer = 0;
                    }
                }
                else if (GameObject.Find(geol).transform.localPosition.z < 0.2f && GameObject.Find(geor).transform.localPosition.z < 0.2f && GameObject.Find(geol).transform.localPosition.z > -0.2f && GameObject.Find(geor).transform.localPosition.z > -0.2f)
                {
                    // Both geometries below 0.2: the vehicle idles with the brake on.
                    veh.accel = 0;
                    veh.brake = true;
                }
            }
        }
    }
}
