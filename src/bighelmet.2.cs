using UnityEngine;
using FistVR;
using OpenScripts2;
using Sodalite.Api;
using Sodalite.ModPanel;
using HarmonyLib;
using System.Security.Cryptography;
using UnityEngine.UI;
using BepInEx;
using PrineRen;

namespace PrineRen
{
	/// <summary>
	/// Refits the helmet and goggle arms while a scene object named "Gearbig" exists, and reverts
	/// the fit when it is gone.
	/// </summary>
	public class bighelmet : MonoBehaviour
    {

		public GameObject main;
		public GameObject l;
		public GameObject r;
		public GameObject nvg;
		public PIPScope caml;
		public PIPScope camr;
		public GameObject gearb;
		public Vector3 movepos;
		public Vector3 scale;
		public Vector3 scaleNVG;
		
		public bool onhead = false;
		public bool shouldChangeNVGArm = true;
		



		public void FixedUpdate()
		{
			if (gearb != null)
			{
				// onhead makes each change run once. The fit and the revert must stay paired, or
				// the offsets add up.
				if (onhead == false)
				{
					if (shouldChangeNVGArm)
					{
						// The arms turn by +10 and -10 degrees from their current angles. The
						// revert applies -10 and +10, so both pairs must change together.
						l.transform.localEulerAngles = new Vector3(0, 0, l.transform.localEulerAngles.z + 10);
						r.transform.localEulerAngles = new Vector3(0, 0, r.transform.localEulerAngles.z - 10);
						caml.cameraClipRearLens = 0.05f;
						camr.cameraClipRearLens = 0.05f;

						l.transform.localScale = new Vector3(0.5f, 0.5f, 1);
						r.transform.localScale = new Vector3(0.5f, 0.5f, 1);
					}
					nvg.gameObject.transform.localScale = scaleNVG;

					main.gameObject.transform.localPosition = movepos;
					main.transform.localScale = scale;

					onhead = true;
				}
			}

			else if (gearb == null)
			{
				// GameObject.Find runs every physics step until it succeeds, and it only finds
				// active objects.
				gearb = GameObject.Find("Gearbig");
				if (onhead == true && shouldChangeNVGArm)
				{
					if (shouldChangeNVGArm)
					{


						l.transform.localEulerAngles = new Vector3(0, 0, l.transform.localEulerAngles.z - 10);
						r.transform.localEulerAngles = new Vector3(0, 0, r.transform.localEulerAngles.z + 10);

						l.transform.localScale = new Vector3(1, 1, 1);
						r.transform.localScale = new Vector3(1, 1, 1);

						// 0.011 is the normal rear clip; 0.05 is used while fitted.
						caml.cameraClipRearLens = 0.011f;
						camr.cameraClipRearLens = 0.011f;
					}
					nvg.gameObject.transform.localScale = new Vector3(1, 1, 1);

					main.transform.localScale = new Vector3(1, 1, 1);

					main.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
					onhead = false;
				}
			}
		}
}

}
