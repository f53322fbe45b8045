using UnityEngine;


using System;
using FistVR;

namespace PrineRen
{
	public class SnapToPointRigidbody : MonoBehaviour
	{
		public Transform snapTo;

		public float snapTime = 2;
		[NonSerialized]
		private Rigidbody body;
		[NonSerialized]
		private float dropTimer = 0;

		public void Start()
		{
			body = GetComponent<Rigidbody>();
		}

		public void FixedUpdate()
		{
			// dropTimer reaches 1 after snapTime/2 seconds, for example 1 s when snapTime is 2. A
			// snapTime of 0 makes the step infinite, so the snap is immediate.
			dropTimer += Time.deltaTime / (snapTime / 2);
			body.isKinematic = dropTimer > 1;

			// Once past 1, the body is kinematic and pinned to snapTo every step.
			if(dropTimer > 1)
			{
				transform.position = snapTo.position;
				transform.rotation = snapTo.rotation;
			}
			else
            {
				// Grows from 1 to 35 as dropTimer goes from 0 to 1, about 5.9 at 0.5, so the pull
				// tightens near the end.
				float lerpStrength = Mathf.Pow(35, dropTimer);
				body.velocity = Vector3.Lerp(body.velocity, Vector3.zero, Time.fixedDeltaTime * 4);
				// Cancels gravity while blending, so the body does not sag below the target.
				if (body.useGravity) body.AddForce(-Physics.gravity);
				transform.position = Vector3.Lerp(transform.position, snapTo.position, Time.fixedDeltaTime * lerpStrength * 3);
				transform.rotation = Quaternion.Slerp(transform.rotation, snapTo.rotation, Time.fixedDeltaTime * lerpStrength * 2);
			}
		}

	}
}
