using System.Runtime.CompilerServices;
using FistVR;
using UnityEngine;

namespace PrineRen
{
	/// <summary>
	/// Parents the player rig to this object while the seat is occupied, so the player rides with
	/// the vehicle.
	/// </summary>
	public class ParentPlayer : MonoBehaviour
	{
		public AircraftSeat seat;

		private void Start()
		{
		}

		private void Update()
		{
			// Re-parents every frame without tracking state, and unparents every frame while the
			// seat is empty and the rig rides on this object, so another vehicle's empty seat
			// leaves it alone.
			if (this.seat.is_inseat)
			{
				GM.CurrentMovementManager.Hands[0].gameObject.transform.SetParent(base.gameObject.transform);
				GM.CurrentMovementManager.Hands[1].gameObject.transform.SetParent(base.gameObject.transform);
				GM.CurrentMovementManager.gameObject.transform.SetParent(base.gameObject.transform);
			}
			if (!this.seat.is_inseat)
			if (GM.CurrentMovementManager.gameObject.transform.parent == base.gameObject.transform)
			{
				GM.CurrentMovementManager.Hands[0].gameObject.transform.SetParent(GM.CurrentMovementManager.gameObject.transform);
				GM.CurrentMovementManager.Hands[1].gameObject.transform.SetParent(GM.CurrentMovementManager.gameObject.transform);
				GM.CurrentMovementManager.gameObject.transform.SetParent(null);
			}
		}

		/// <summary>
		/// Detaches the rig before this object goes, so the player is not destroyed with it.
		/// </summary>
		private void OnDestroy()
		{
			GM.CurrentMovementManager.Hands[0].gameObject.transform.SetParent(GM.CurrentMovementManager.gameObject.transform);
			GM.CurrentMovementManager.Hands[1].gameObject.transform.SetParent(GM.CurrentMovementManager.gameObject.transform);
			GM.CurrentMovementManager.gameObject.transform.SetParent(null);
		}
	}
}
