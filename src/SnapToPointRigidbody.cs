/*
 * Pulls the Rigidbody onto snapTo for snapTime/2 seconds, then keeps it kinematic and pinned
 * there.
 */
using UnityEngine;
using OpenScripts2;
using PrineRen;
using Sodalite.Api;
using FistVR;


namespace PrineRen
{
	public class SnapToPointRigidbody : MonoBehaviour 
	{
		public Transform snapTo;
		public float snapTime = 2f;

		[System.NonSerialized]
		private Rigidbody body;
		[System.NonSerialized]
		private float dropTimer = 0f;

		public void Start()
		{
			body = GetComponent<Rigidbody>();
		}

		public void FixedUpdate()
		{
			// Inside FixedUpdate, Time.deltaTime reads the fixed step, so with snapTime 2 the
			// timer passes 1 after one second.
			dropTimer += Time.deltaTime / (snapTime / 2);
			body.isKinematic = dropTimer > 1f;

			if (dropTimer > 1f) 
			{
				transform.position = snapTo.position;
				transform.rotation = snapTo.rotation;
			}
            else
            {
                // The pull grows as 35^dropTimer: 1 at the start, about 5.9 at 0.5 and 35 at 1,
                // while velocity is damped and gravity is cancelled.
                float mul = Mathf.Pow(35f, dropTimer);

                body.velocity = Vector3.Lerp(body.velocity, Vector3.zero, Time.fixedDeltaTime * 4.0f);
                if (body.useGravity)
                {
                    body.AddForce(-Physics.gravity, ForceMode.Acceleration);
                }
                transform.position = Vector3.Lerp(transform.position, snapTo.position, Time.fixedDeltaTime * mul * 3.0f);
                transform.rotation = Quaternion.Slerp(transform.rotation, snapTo.rotation, Time.fixedDeltaTime * mul * 2.0f);

            }
        }
	}
}
