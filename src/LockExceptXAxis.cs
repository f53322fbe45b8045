/*
 * Each frame, keeps only the local X rotation and zeroes local Y and Z.
 */
using UnityEngine;
using FistVR;
using PrineRen;

namespace PrineRen

{
	public class LockExceptXAxis : MonoBehaviour
	{
		void Update ()
		{
			gameObject.transform.localEulerAngles = new Vector3(gameObject.transform.localEulerAngles.x, 0, 0);
		}
	}
}
