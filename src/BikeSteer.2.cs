using UnityEngine;
using FistVR;
using PrineRen;
using H3VRUtilitiesVehicles; 

namespace PrineRen
{
internal class BikeSteer : FVRPhysicalObject
{
    public VehicleControl vehicle;
    public H3VRUtils.Vehicles.VehicleAudioSet audioSet;
    public GameObject steerwheel;
    public float steerr = 0f;
    public UnityEngine.UI.Text rotText;
	public float rot;
    public float rh;
    public float lr;

    public float inlerp, lerp, rotAmt;

    public float resetLerpSpeed;
    public float maxRot;
    public bool reverseRot;
	
	public DriveShift driveshift;
	

	public override void BeginInteraction(FVRViveHand hand) {
		base.BeginInteraction(hand);
	}

	

	

	public override void EndInteraction(FVRViveHand hand) {
		base.EndInteraction(hand);
	}

	public override void UpdateInteraction(FVRViveHand hand) {
		base.UpdateInteraction(hand);
		rotAmt = steerwheel.transform.localEulerAngles.y;
		SetRot();
		bool brakingMode = false;
		// The touchpad counts as braking only when pressed past 0.25. Accel becomes minus the
		// magnitude squared, so a magnitude of 0.5 gives -0.25.
		if (hand.Input.TouchpadPressed && hand.Input.TouchpadAxes.magnitude > 0.25f) brakingMode = true;
		if (brakingMode) {
			vehicle.accel = -Mathf.Pow(hand.Input.TouchpadAxes.magnitude, 2);
			vehicle.brake = true;
		} else {
			// Node 1 squares the trigger (0.5 gives 0.25, a soft start). Node 0 takes the square
			// root (0.25 gives 0.5). Any other node leaves accel unchanged.
			if (driveshift.currentNode == 1) {
			vehicle.accel = Mathf.Pow(hand.Input.TriggerFloat, 2);
			vehicle.brake = false;
				} else if (driveshift.currentNode == 0){
			vehicle.accel = Mathf.Pow(hand.Input.TriggerFloat, 0.5f);
			vehicle.brake = false;
				}
			}
		}
	

	

	void FixedUpdate() {
		// While the wheel is not held, rotAmt steps down by resetLerpSpeed each physics step until
		// it is within one step of zero.
		if (m_hand == null) {
			float resetSpeed = resetLerpSpeed;
			if (rotAmt > 0) resetSpeed = -resetSpeed;
			if (rotAmt > resetSpeed || rotAmt < -resetSpeed) {
				rotAmt += resetSpeed;
				vehicle.accel = 0f;
				SetRot();
			}
		}
	}

	void SetRot() {
		// Angles up to 180 give negative steer. Above 180, the angle is measured as 360 minus the
		// angle and gives positive steer. With maxRot 30, an angle of 15 gives -0.5 and 345 gives
		// 0.5. The result is not clamped.
		bool isReverse = rotAmt > 180;
		if (!isReverse) {
			lerp = (Mathf.Abs(rotAmt)) / maxRot;
			lerp *= -1;
		} else if (isReverse) {
			lerp = (Mathf.Abs(360 - rotAmt)) / maxRot;
		}
		if (reverseRot) lerp = -lerp;
		if (rotText != null) rotText.text = lerp.ToString();
		vehicle.steer = lerp;
	}

	
}
}
