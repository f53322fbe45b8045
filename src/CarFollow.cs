/*
 * While the vehicle is on, turns the player's movement manager each frame toward the rotation of
 * the given transform.
 */
using HarmonyLib;
using FistVR;
using UnityEngine;

namespace PrineRen
{
	class CarFollow : MonoBehaviour
	{
		public VehicleControl _carControl;
		public Transform _setPos;
		private FVRMovementManager _playerMovement;

		private void Awake()
		{

			_playerMovement = FindObjectOfType<FVRMovementManager>();
		}
		private void Update()
		{
			if (_carControl.isOn)
			{
				PlayerForwardFollowSet();
			}
		}
		private void PlayerForwardFollowSet()
		{
			// The step is 5 degrees per frame, not scaled by time, so turn speed follows the frame
			// rate.
			this._playerMovement.transform.rotation = Quaternion.RotateTowards(this._playerMovement.transform.rotation, this._setPos.transform.rotation, 5f);
		}
	}
}
