/*
 * Drives a rigidbody car from hand-grabbed controls: a handbrake lever, an ignition key, an
 * H-pattern gear lever whose trigger works the clutch, and a steering wheel whose trigger is the
 * throttle and whose touchpad pushed down is the foot brake. Update runs the whole model each
 * frame, but only while no enabled Fiat131EasyDrive sits on the same object. It moves the lever
 * and key proxies, turns the lever position into curGear, then derives clutch, RPM, wheel torque
 * and brakes and pushes them into four WheelColliders, with shift and stall effects in between.
 * Most state lives in public fields, so later steps in a frame read values that earlier steps set,
 * and a few values, such as steering, reach the colliders one frame late.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
	/// <summary>
	/// The gate tests expect Left, Middle and Right at increasing local x, since Left's x is used
	/// as the lower clamp bound and Right's as the upper. They compare those local positions
	/// directly with GearGeo's and HandRef's.
	/// </summary>
	public class FSO125P : MonoBehaviour
	{
		/// <summary>
		/// When the easy-drive component is absent or disabled, moves the rigidbody's centre of
		/// mass to CarMassC. ResetCenterOfMass first clears any earlier override, and then the
		/// marker's world position is converted into the rigidbody's local space, which
		/// centerOfMass uses. The check runs only here, so toggling that component later leaves the
		/// centre of mass as set now.
		/// </summary>
		public void Start()
		{
			Fiat131EasyDrive easyDriver = base.GetComponent<Fiat131EasyDrive>();
			bool easyDriverOn = easyDriver != null && easyDriver.enabled;
			if (!easyDriverOn)
			{
				this.CarRig.ResetCenterOfMass();
				this.CarRig.centerOfMass = this.CarRig.transform.InverseTransformPoint(this.CarMassC.transform.position);
			}
		}

		/// <summary>
		/// Swings tr_self so that its local directionAxis points at lookPos. The angle between the
		/// current world axis and the direction to lookPos is applied as a rotation about their
		/// cross product, on the world side of the current rotation, and the local roll (z Euler)
		/// is then zeroed. The visible shift lever is aimed at GearGeo this way.
		/// </summary>
		private void AxisLookAtXZ(Transform tr_self, Vector3 lookPos, Vector3 directionAxis)
		{
			Quaternion rotation = tr_self.rotation;
			Vector3 toLookPos = lookPos - tr_self.position;
			Vector3 aimedAxis = tr_self.rotation * directionAxis;
			Vector3 axis = Vector3.Cross(aimedAxis, toLookPos).normalized;
			float angle = Vector3.Angle(aimedAxis, toLookPos);
			tr_self.rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			tr_self.localEulerAngles = new Vector3(tr_self.localEulerAngles.x, tr_self.localEulerAngles.y, 0f);
		}

		/// <summary>
		/// Aims the same way as AxisLookAtXZ, but afterwards keeps only the local x Euler angle, so
		/// the object can only pitch. The handbrake lever uses this to tilt toward its hand proxy.
		/// </summary>
		private void AxisLookAtY(Transform tr_self, Vector3 lookPos, Vector3 directionAxis)
		{
			Quaternion rotation = tr_self.rotation;
			Vector3 toLookPos = lookPos - tr_self.position;
			Vector3 aimedAxis = tr_self.rotation * directionAxis;
			Vector3 axis = Vector3.Cross(aimedAxis, toLookPos).normalized;
			float angle = Vector3.Angle(aimedAxis, toLookPos);
			tr_self.rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			tr_self.localEulerAngles = new Vector3(tr_self.localEulerAngles.x, 0f, 0f);
		}

		/// <summary>
		/// Every input and drive step runs here in a fixed order, so reorder with care. For
		/// example, the rear brake torque is set before BrakeInput moves, and the wheel steer angle
		/// is set before curSteer is updated, so both use last frame's values. Fetching the
		/// easy-drive component each frame lets it take over at runtime.
		/// </summary>
		private void Update()
		{
			Fiat131EasyDrive easyDriver = base.GetComponent<Fiat131EasyDrive>();
			bool easyDriverOn = easyDriver != null && easyDriver.enabled;
			if (!easyDriverOn)
			{
				// Pins the handbrake proxy to its local y axis within 0..1 so the lever's tilt has
				// a fixed range. The release (0.25) and engage (0.75) thresholds below are on this
				// scale.
				this.HandRefHB.transform.localPosition = new Vector3(0f, Mathf.Clamp(this.HandRefHB.transform.localPosition.y, 0f, 1f), 0f);
				this.AxisLookAtY(this.HBGeo.transform, this.HandRefHB.transform.position, Vector3.forward);
				bool isHeld = this.grabobjHB.m_isHeld;
				if (isHeld)
				{
					// Release comes from a firm trigger squeeze (above 0.75) or from pushing the
					// proxy below 0.25. It is tested before the proxy follows the hand, so a lever
					// released this frame starts following at once.
					bool hbReleaseAsked = this.grabobjHB.m_hand.Input.TriggerFloat > 0.75f || this.HandRefHB.transform.localPosition.y < 0.25f;
					if (hbReleaseAsked)
					{
						bool hbWasOn = this.isHandBrakeOn;
						if (hbWasOn)
						{
							this.isHandBrakeOn = false;
							this.HandBrakeOff.Play();
						}
					}
					// While the brake is engaged the proxy stays put, so the lever can't be moved
					// until it is released.
					bool hbFollowsHand = !this.isHandBrakeOn;
					if (hbFollowsHand)
					{
						// This sets a world position. The clamp at the top of the next frame
						// brings the proxy back onto its 0..1 track.
						this.HandRefHB.transform.position = this.grabobjHB.m_hand.gameObject.transform.position;
					}
					// Engaging needs the proxy above 0.75 with the trigger relaxed: pull the lever
					// up with a loose grip to set it, and squeeze to let it drop.
					bool hbEngageAsked = this.HandRefHB.transform.localPosition.y > 0.75f && this.grabobjHB.m_hand.Input.TriggerFloat <= 0.75f;
					if (hbEngageAsked)
					{
						bool hbWasOff = !this.isHandBrakeOn;
						if (hbWasOff)
						{
							this.isHandBrakeOn = true;
							this.HandBrakeOn.Play();
						}
					}
				}
				// Top speed eases toward speedlim divided by the gear ratio's magnitude. With
				// speedlim 200: 2nd slot (ratio 3.75) gives about 53.3, top slot (ratio 1) gives
				// 200, reverse (-3.8) gives about 52.6. Neutral (ratio 0) eases toward speedlim, as
				// ratio 1 would.
				if (this.gearRatios[this.curGear] != 0f)
					this.maxspeed = Mathf.Lerp(this.maxspeed, this.speedlim / Mathf.Abs(this.gearRatios[this.curGear]), Time.deltaTime);
				else
					this.maxspeed = Mathf.Lerp(this.maxspeed, this.speedlim, Time.deltaTime);
				// localEulerAngles reports 0..360, so the key thresholds (below 15 off, 45 rest,
				// above 75 crank) assume the key turns toward positive x. Past 45 with the engine
				// off, a start request is raised. A key that is let go springs back toward 45 at a
				// rate of 25 times the frame time.
				bool keyTurned = this.IgnitionKeyHole.transform.localEulerAngles.x > 45f;
				if (keyTurned)
				{
					bool engineWasOff = !this.isEngineOn;
					if (engineWasOff)
					{
						this.IsIgniting = true;
					}
					bool keyLetGo = this.IgnitionInt.m_hand == null;
					if (keyLetGo)
					{
						this.IgnitionKeyHole.transform.localEulerAngles = Vector3.Lerp(this.IgnitionKeyHole.transform.localEulerAngles, new Vector3(45f, 0f, 0f), Time.deltaTime * 25f);
					}
				}
				// IsIgniting is cleared unless the key is beyond 75, so a start request lasts only
				// while the key is held in the crank range. The spring back to 45 ends the request
				// on release.
				bool keyShortOfCrank = this.IgnitionKeyHole.transform.localEulerAngles.x <= 75f;
				if (keyShortOfCrank)
				{
					this.IsIgniting = false;
				}
				// Turning the key below 15 is the off switch: it stops a running engine and clears
				// isIgnited. A key that is not held drifts back to 0.
				bool keyAtOff = this.IgnitionKeyHole.transform.localEulerAngles.x < 15f;
				if (keyAtOff)
				{
					bool runningAtKeyOff = this.isEngineOn;
					if (runningAtKeyOff)
					{
						bool offSoundSilent = !this.EngineOff.isPlaying;
						if (offSoundSilent)
						{
							this.EngineOff.Play();
						}
						this.EngineIdle.Stop();
						this.isEngineOn = false;
						this.isIgnited = false;
					}
					bool offKeyLetGo = this.IgnitionInt.m_hand == null;
					if (offKeyLetGo)
					{
						this.IgnitionKeyHole.transform.localEulerAngles = Vector3.Lerp(this.IgnitionKeyHole.transform.localEulerAngles, new Vector3(0f, 0f, 0f), Time.deltaTime * 5f);
					}
				}
				// The gear lever's trigger doubles as the clutch: above 0.25 it sets altPressed,
				// which moves clutchInput further down. While the lever is held, HandRef tracks
				// the hand. When it is let go, HandRef returns to the gate origin and both flags
				// drop.
				bool shifterHeld = this.DriveShiftInt.m_hand != null;
				if (shifterHeld)
				{
					bool clutchSqueezed = this.DriveShiftInt.m_hand.Input.TriggerFloat > 0.25f;
					if (clutchSqueezed)
					{
						this.altPressed = true;
					}
					bool clutchUnsqueezed = this.DriveShiftInt.m_hand.Input.TriggerFloat <= 0.25f;
					if (clutchUnsqueezed)
					{
						this.altPressed = false;
					}
					this.HandRef.transform.position = this.DriveShiftInt.m_hand.gameObject.transform.position;
					this.shiftPressed = true;
				}
				else
				{
					bool shifterLetGo = this.DriveShiftInt.m_hand == null;
					if (shifterLetGo)
					{
						this.HandRef.transform.localPosition = new Vector3(0f, 0f, 0f);
						this.altPressed = false;
						this.shiftPressed = false;
					}
				}
				// Both proxies are boxed to the gate: x between Left and Right, z within one unit
				// either side of Middle, and y flat.
				this.HandRef.transform.localPosition = new Vector3(Mathf.Clamp(this.HandRef.transform.localPosition.x, this.Left.transform.localPosition.x, this.Right.transform.localPosition.x), 0f, Mathf.Clamp(this.HandRef.transform.localPosition.z, this.Middle.transform.localPosition.z - 1f, this.Middle.transform.localPosition.z + 1f));
				this.GearGeo.transform.localPosition = new Vector3(Mathf.Clamp(this.GearGeo.transform.localPosition.x, this.Left.transform.localPosition.x, this.Right.transform.localPosition.x), 0f, Mathf.Clamp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z - 1f, this.Middle.transform.localPosition.z + 1f));
				// Between columns (more than 0.1 from each column) the lever is held in the cross
				// lane, Middle z ± 0.1, so it can only slide sideways there. For example, with
				// Left 0, Middle 1 and Right 2, an x of 0.5 forces z into the lane.
				bool leverBetweenColumns = (double)this.GearGeo.transform.localPosition.x > (double)this.Left.transform.localPosition.x + 0.1 && this.GearGeo.transform.localPosition.x < this.Middle.transform.localPosition.x - 0.1f || ((double)this.GearGeo.transform.localPosition.x > (double)this.Middle.transform.localPosition.x + 0.1 && this.GearGeo.transform.localPosition.x < this.Right.transform.localPosition.x - 0.1f);
				if (leverBetweenColumns)
				{
					this.GearGeo.transform.localPosition = new Vector3(Mathf.Clamp(this.GearGeo.transform.localPosition.x, this.Left.transform.localPosition.x, this.Right.transform.localPosition.x), 0f, Mathf.Clamp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z - 0.1f, this.Middle.transform.localPosition.z + 0.1f));
				}
				// curVel is the rigidbody's speed and feeds the RPM target and the stall test.
				// currentRPM is capped to 0..MaxRPM before any use this frame.
				this.curVel = this.CarRig.velocity.magnitude;
				this.currentRPM = Mathf.Clamp(this.currentRPM, 0f, this.MaxRPM);
				// shifted is raised when the clutch goes down while the lever sits in a slot or in
				// the neutral band. When the clutch comes back up, the HandBrakeOff clip plays
				// once and the flag clears, so the next clutch press can raise it again.
				bool clutchBackUp = !this.isclutchstepped;
				if (clutchBackUp)
				{
					bool justShifted = this.shifted;
					if (justShifted)
					{
						this.HandBrakeOff.Play();
						this.shifted = false;
					}
				}
				// The visible lever is aimed at GearGeo, the point that actually moves through the
				// gate.
				this.AxisLookAtXZ(this.shiftGeo.transform, this.GearGeo.transform.position, Vector3.forward);
				bool leverGrabbed = this.shiftPressed;
				if (leverGrabbed)
				{
					// Outside the lane, inside a slot, only z follows the hand (rate factor 15),
					// so the lever can't be dragged sideways out of a slot. In the lane, x follows
					// too, at half that rate. Both tests run in order, so a lever that enters the
					// lane this frame also gets the sideways step.
					bool leverOutOfLane = this.GearGeo.transform.localPosition.z > this.Middle.transform.localPosition.z + 0.1f || this.GearGeo.transform.localPosition.z < this.Middle.transform.localPosition.z - 0.1f;
					if (leverOutOfLane)
					{
						this.GearGeo.transform.localPosition = new Vector3(this.GearGeo.transform.localPosition.x, 0f, Mathf.Lerp(this.GearGeo.transform.localPosition.z, this.HandRef.transform.localPosition.z, Time.deltaTime * 15f));
					}
					bool leverInLane = this.GearGeo.transform.localPosition.z >= this.Middle.transform.localPosition.z - 0.1f && this.GearGeo.transform.localPosition.z <= this.Middle.transform.localPosition.z + 0.1f;
					if (leverInLane)
					{
						this.GearGeo.transform.localPosition = new Vector3(Mathf.Lerp(this.GearGeo.transform.localPosition.x, this.HandRef.transform.localPosition.x, Time.deltaTime * 7.5f), 0f, Mathf.Lerp(this.GearGeo.transform.localPosition.z, this.HandRef.transform.localPosition.z, Time.deltaTime * 15f));
					}
					this.GearGeo.transform.localPosition = new Vector3(this.GearGeo.transform.localPosition.x, 0f, this.GearGeo.transform.localPosition.z);
				}
				// A slot is detected when the lever is within 0.1 of a column's x and beyond
				// Middle z ± 0.5. Right forward gives index 0, which is reverse in gearRatios. A
				// lever that isn't held is drawn to the slot's end, Middle z + 1. With the clutch
				// down, shifted clear and ShiftCD at 0, the clutch event fires and ShiftCD
				// restarts at 0.5 s.
				bool atRightColumn = this.GearGeo.transform.localPosition.x >= this.Right.transform.localPosition.x - 0.1f;
				if (atRightColumn)
				{
					bool rightFwdSlot = this.GearGeo.transform.localPosition.z > this.Middle.transform.localPosition.z + 0.5f;
					if (rightFwdSlot)
					{
						bool rightFwdLeverFree = !this.shiftPressed;
						if (rightFwdLeverFree)
						{
							this.GearGeo.transform.localPosition = new Vector3(Mathf.Lerp(this.GearGeo.transform.localPosition.x, this.Right.transform.localPosition.x, Time.deltaTime * 10f), 0f, Mathf.Lerp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z + 1f, Time.deltaTime * 10f));
						}
						bool rightFwdNotShifted = !this.shifted;
						if (rightFwdNotShifted)
						{
							bool rightFwdClutchDown = this.isclutchstepped;
							if (rightFwdClutchDown)
							{
								bool rightFwdCdDone = this.ShiftCD <= 0f;
								if (rightFwdCdDone)
								{
									this.HandBrakeOff.Play();
									this.ShiftCD = 0.5f;
									Debug.Log("Shifted");
									this.shifted = true;
								}
							}
						}
						// Entering a new slot records the old gear in PrevGear, which the
						// clutch-up shift table uses once. curGear changes whether or not the
						// clutch is down; the clutch only decides, further down, whether the lever
						// could be pushed this far.
						bool rightFwdNewGear = this.curGear != 0;
						if (rightFwdNewGear)
						{
							this.ShiftGear.Play();
							this.PrevGear = this.curGear;
						}
						this.curGear = 0;
					}
				}
				// In the left column, forward is index 2 (ratio 3.75) and back is index 3 (ratio
				// 2.12). Each slot runs the same snap, clutch-event and gear-record steps as the
				// right column.
				bool atLeftColumn = this.GearGeo.transform.localPosition.x <= this.Left.transform.localPosition.x + 0.1f;
				if (atLeftColumn)
				{
					bool leftFwdSlot = this.GearGeo.transform.localPosition.z > this.Middle.transform.localPosition.z + 0.5f;
					if (leftFwdSlot)
					{
						bool leftFwdLeverFree = !this.shiftPressed;
						if (leftFwdLeverFree)
						{
							this.GearGeo.transform.localPosition = new Vector3(Mathf.Lerp(this.GearGeo.transform.localPosition.x, this.Left.transform.localPosition.x, Time.deltaTime * 10f), 0f, Mathf.Lerp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z + 1f, Time.deltaTime * 10f));
						}
						bool leftFwdNotShifted = !this.shifted;
						if (leftFwdNotShifted)
						{
							bool leftFwdClutchDown = this.isclutchstepped;
							if (leftFwdClutchDown)
							{
								bool leftFwdCdDone = this.ShiftCD <= 0f;
								if (leftFwdCdDone)
								{
									this.HandBrakeOff.Play();
									this.ShiftCD = 0.5f;
									Debug.Log("Shifted");
									this.shifted = true;
								}
							}
						}
						bool leftFwdNewGear = this.curGear != 2;
						if (leftFwdNewGear)
						{
							this.ShiftGear.Play();
							this.PrevGear = this.curGear;
						}
						this.curGear = 2;
					}
					bool leftBackSlot = this.GearGeo.transform.localPosition.z < this.Middle.transform.localPosition.z - 0.5f;
					if (leftBackSlot)
					{
						bool leftBackLeverFree = !this.shiftPressed;
						if (leftBackLeverFree)
						{
							this.GearGeo.transform.localPosition = new Vector3(Mathf.Lerp(this.GearGeo.transform.localPosition.x, this.Left.transform.localPosition.x, Time.deltaTime * 10f), 0f, Mathf.Lerp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z - 1f, Time.deltaTime * 10f));
						}
						bool leftBackNotShifted = !this.shifted;
						if (leftBackNotShifted)
						{
							bool leftBackClutchDown = this.isclutchstepped;
							if (leftBackClutchDown)
							{
								bool leftBackCdDone = this.ShiftCD <= 0f;
								if (leftBackCdDone)
								{
									this.HandBrakeOff.Play();
									this.ShiftCD = 0.5f;
									Debug.Log("Shifted");
									this.shifted = true;
								}
							}
						}
						bool leftBackNewGear = this.curGear != 3;
						if (leftBackNewGear)
						{
							this.ShiftGear.Play();
							this.PrevGear = this.curGear;
						}
						this.curGear = 3;
					}
				}
				// In the middle column, forward is index 4 (ratio 1.36) and back is index 5 (ratio
				// 1). The right column has no back slot, because its z is later clamped to at most
				// 0.1 behind the lane.
				bool atMiddleColumn = this.GearGeo.transform.localPosition.x <= this.Middle.transform.localPosition.x + 0.1f && this.GearGeo.transform.localPosition.x >= this.Middle.transform.localPosition.x - 0.1f;
				if (atMiddleColumn)
				{
					bool midFwdSlot = this.GearGeo.transform.localPosition.z > this.Middle.transform.localPosition.z + 0.5f;
					if (midFwdSlot)
					{
						bool midFwdLeverFree = !this.shiftPressed;
						if (midFwdLeverFree)
						{
							this.GearGeo.transform.localPosition = new Vector3(Mathf.Lerp(this.GearGeo.transform.localPosition.x, this.Middle.transform.localPosition.x, Time.deltaTime * 10f), 0f, Mathf.Lerp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z + 1f, Time.deltaTime * 10f));
						}
						bool midFwdNotShifted = !this.shifted;
						if (midFwdNotShifted)
						{
							bool midFwdClutchDown = this.isclutchstepped;
							if (midFwdClutchDown)
							{
								bool midFwdCdDone = this.ShiftCD <= 0f;
								if (midFwdCdDone)
								{
									this.HandBrakeOff.Play();
									this.ShiftCD = 0.5f;
									Debug.Log("Shifted");
									this.shifted = true;
								}
							}
						}
						bool midFwdNewGear = this.curGear != 4;
						if (midFwdNewGear)
						{
							this.ShiftGear.Play();
							this.PrevGear = this.curGear;
						}
						this.curGear = 4;
					}
					bool midBackSlot = this.GearGeo.transform.localPosition.z < this.Middle.transform.localPosition.z - 0.5f;
					if (midBackSlot)
					{
						bool midBackLeverFree = !this.shiftPressed;
						if (midBackLeverFree)
						{
							this.GearGeo.transform.localPosition = new Vector3(Mathf.Lerp(this.GearGeo.transform.localPosition.x, this.Middle.transform.localPosition.x, Time.deltaTime * 10f), 0f, Mathf.Lerp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z - 1f, Time.deltaTime * 10f));
						}
						bool midBackNotShifted = !this.shifted;
						if (midBackNotShifted)
						{
							bool midBackClutchDown = this.isclutchstepped;
							if (midBackClutchDown)
							{
								bool midBackCdDone = this.ShiftCD <= 0f;
								if (midBackCdDone)
								{
									this.HandBrakeOff.Play();
									this.ShiftCD = 0.5f;
									Debug.Log("Shifted");
									this.shifted = true;
								}
							}
						}
						bool midBackNewGear = this.curGear != 5;
						if (midBackNewGear)
						{
							this.ShiftGear.Play();
							this.PrevGear = this.curGear;
						}
						this.curGear = 5;
					}
				}
				// Within Middle ± 0.5 the lever is in neutral, but curGear only becomes 1 once the
				// lever is let go; while it is held here, curGear keeps the last slot's value.
				// PrevGear is set to 1 on each free frame, so a later slot entry records neutral
				// as the gear left.
				bool inNeutralBand = this.GearGeo.transform.localPosition.z <= this.Middle.transform.localPosition.z + 0.5f && this.GearGeo.transform.localPosition.z >= this.Middle.transform.localPosition.z - 0.5f;
				if (inNeutralBand)
				{
					bool neutralLeverFree = !this.shiftPressed;
					if (neutralLeverFree)
					{
						this.curGear = 1;
						this.PrevGear = 1;
						this.GearGeo.transform.localPosition = new Vector3(Mathf.Lerp(this.GearGeo.transform.localPosition.x, this.Middle.transform.localPosition.x, Time.deltaTime * 10f), 0f, Mathf.Lerp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z, Time.deltaTime * 10f));
					}
					// A clutch press in neutral raises shifted too, subject to the same 0.5 s
					// ShiftCD.
					bool neutralNotShifted = !this.shifted;
					if (neutralNotShifted)
					{
						bool neutralClutchDown = this.isclutchstepped;
						if (neutralClutchDown)
						{
							bool neutralCdDone = this.ShiftCD <= 0f;
							if (neutralCdDone)
							{
								this.HandBrakeOff.Play();
								this.ShiftCD = 0.5f;
								Debug.Log("Shifted");
								this.shifted = true;
							}
						}
					}
				}
				// In the lane, x may range across the whole gate. Once in a slot (more than 0.1
				// off the lane), x is pinned within 0.075 of whichever column it is near, which
				// stops a lever from leaving a slot sideways.
				bool xFreeInLane = Mathf.Abs(this.GearGeo.transform.localPosition.z - this.Middle.transform.localPosition.z) <= 0.1f;
				if (xFreeInLane)
				{
					this.GearGeo.transform.localPosition = new Vector3(Mathf.Clamp(this.GearGeo.transform.localPosition.x, this.Left.transform.localPosition.x, this.Right.transform.localPosition.x), 0f, this.GearGeo.transform.localPosition.z);
				}
				bool xPinnedInSlot = Mathf.Abs(this.GearGeo.transform.localPosition.z - this.Middle.transform.localPosition.z) > 0.1f;
				if (xPinnedInSlot)
				{
					bool pinToLeftColumn = this.GearGeo.transform.localPosition.x <= this.Left.transform.localPosition.x + 0.1f;
					if (pinToLeftColumn)
					{
						this.GearGeo.transform.localPosition = new Vector3(Mathf.Clamp(this.GearGeo.transform.localPosition.x, this.Left.transform.localPosition.x, this.Left.transform.localPosition.x + 0.075f), 0f, this.GearGeo.transform.localPosition.z);
					}
					bool pinToRightColumn = this.GearGeo.transform.localPosition.x >= this.Right.transform.localPosition.x - 0.1f;
					if (pinToRightColumn)
					{
						// The right column also limits z to Middle - 0.1 through Middle + 1,
						// leaving it only the forward slot.
						this.GearGeo.transform.localPosition = new Vector3(Mathf.Clamp(this.GearGeo.transform.localPosition.x, this.Right.transform.localPosition.x - 0.075f, this.Right.transform.localPosition.x), 0f, Mathf.Clamp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z - 0.1f, this.Middle.transform.localPosition.z + 1f));
					}
					bool pinToMiddleColumn = this.GearGeo.transform.localPosition.x >= this.Middle.transform.localPosition.x - 0.1f && this.GearGeo.transform.localPosition.x <= this.Middle.transform.localPosition.x + 0.1f;
					if (pinToMiddleColumn)
					{
						this.GearGeo.transform.localPosition = new Vector3(Mathf.Clamp(this.GearGeo.transform.localPosition.x, this.Middle.transform.localPosition.x - 0.075f, this.Middle.transform.localPosition.x + 0.075f), 0f, this.GearGeo.transform.localPosition.z);
					}
				}
				// This blocks gear entry without the clutch. Near a column with the clutch down,
				// the lever may travel the full ±1 and all markers clear. With the clutch up and
				// the lever grabbed, a push 0.075..0.75 out from the lane lights that slot's
				// marker and is clamped back to ±0.1, so the lever never reaches the 0.5 slot
				// threshold. A lever already past 0.75 may stay in its slot.
				bool nearAnyColumn = (double)Mathf.Abs(this.GearGeo.transform.localPosition.x - this.Middle.transform.localPosition.x) <= 0.1 || Mathf.Abs(this.GearGeo.transform.localPosition.x - this.Right.transform.localPosition.x) <= 0.1f || Mathf.Abs(this.GearGeo.transform.localPosition.x - this.Left.transform.localPosition.x) <= 0.1f;
				if (nearAnyColumn)
				{
					bool clutchDownNearColumn = this.isclutchstepped;
					if (clutchDownNearColumn)
					{
						this.Gear1Failed.SetActive(false);
						this.Gear2Failed.SetActive(false);
						this.Gear3Failed.SetActive(false);
						this.Gear4Failed.SetActive(false);
						this.GearRFailed.SetActive(false);
						this.GearGeo.transform.localPosition = new Vector3(this.GearGeo.transform.localPosition.x, 0f, Mathf.Clamp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z - 1f, this.Middle.transform.localPosition.z + 1f));
					}
					bool clutchUpNearColumn = !this.isclutchstepped;
					if (clutchUpNearColumn)
					{
						bool leverFreeNoClutch = !this.shiftPressed;
						if (leverFreeNoClutch)
						{
							this.Gear1Failed.SetActive(false);
							this.Gear2Failed.SetActive(false);
							this.Gear3Failed.SetActive(false);
							this.Gear4Failed.SetActive(false);
							this.GearRFailed.SetActive(false);
						}
						bool leverPushedNoClutch = this.shiftPressed;
						if (leverPushedNoClutch)
						{
							bool nearLaneNoClutch = this.GearGeo.transform.localPosition.z <= this.Middle.transform.localPosition.z + 0.075f || this.GearGeo.transform.localPosition.z >= this.Middle.transform.localPosition.z - 0.075f;
							if (nearLaneNoClutch)
							{
								this.Gear1Failed.SetActive(false);
								this.Gear2Failed.SetActive(false);
								this.Gear4Failed.SetActive(false);
								this.Gear3Failed.SetActive(false);
								this.GearRFailed.SetActive(false);
							}
							// Markers map to slots as follows: left forward is Gear1Failed (index
							// 2), left back is Gear2Failed (index 3), middle forward is
							// Gear3Failed (index 4), middle back is Gear4Failed (index 5), and
							// right forward is GearRFailed (index 0).
							bool halfIntoFront = this.GearGeo.transform.localPosition.z > this.Middle.transform.localPosition.z + 0.075f && this.GearGeo.transform.localPosition.z < this.Middle.transform.localPosition.z + 0.75f;
							if (halfIntoFront)
							{
								bool leftFwdMarkOn = this.GearGeo.transform.localPosition.x < this.Left.transform.localPosition.x + 0.1f;
								if (leftFwdMarkOn)
								{
									this.Gear1Failed.SetActive(true);
								}
								bool leftFwdMarkOff = this.GearGeo.transform.localPosition.x >= this.Left.transform.localPosition.x + 0.1f;
								if (leftFwdMarkOff)
								{
									this.Gear1Failed.SetActive(false);
								}
								bool midFwdMarkOn = this.GearGeo.transform.localPosition.x > this.Middle.transform.localPosition.x - 0.1f && this.GearGeo.transform.localPosition.x < this.Middle.transform.localPosition.x + 0.1f;
								if (midFwdMarkOn)
								{
									this.Gear3Failed.SetActive(true);
								}
								bool midFwdMarkOff = this.GearGeo.transform.localPosition.x < this.Middle.transform.localPosition.x - 0.1f || this.GearGeo.transform.localPosition.x > this.Middle.transform.localPosition.x + 0.1f;
								if (midFwdMarkOff)
								{
									this.Gear3Failed.SetActive(false);
								}
								bool rightFwdMarkOn = this.GearGeo.transform.localPosition.x > this.Right.transform.localPosition.x - 0.1f;
								if (rightFwdMarkOn)
								{
									this.GearRFailed.SetActive(true);
								}
								bool rightFwdMarkOff = this.GearGeo.transform.localPosition.x <= this.Right.transform.localPosition.x - 0.1f;
								if (rightFwdMarkOff)
								{
									this.GearRFailed.SetActive(false);
								}
							}
							bool halfIntoBack = this.GearGeo.transform.localPosition.z < this.Middle.transform.localPosition.z - 0.075f && this.GearGeo.transform.localPosition.z > this.Middle.transform.localPosition.z - 0.75f;
							if (halfIntoBack)
							{
								bool leftBackMarkOn = this.GearGeo.transform.localPosition.x < this.Left.transform.localPosition.x + 0.1f;
								if (leftBackMarkOn)
								{
									this.Gear2Failed.SetActive(true);
								}
								bool leftBackMarkOff = this.GearGeo.transform.localPosition.x >= this.Left.transform.localPosition.x + 0.1f;
								if (leftBackMarkOff)
								{
									this.Gear2Failed.SetActive(false);
								}
								bool midBackMarkOn = this.GearGeo.transform.localPosition.x > this.Middle.transform.localPosition.x - 0.1f && this.GearGeo.transform.localPosition.x < this.Middle.transform.localPosition.x + 0.1f;
								if (midBackMarkOn)
								{
									this.Gear4Failed.SetActive(true);
								}
								bool midBackMarkOff = this.GearGeo.transform.localPosition.x < this.Middle.transform.localPosition.x - 0.1f || this.GearGeo.transform.localPosition.x > this.Middle.transform.localPosition.x + 0.1f;
								if (midBackMarkOff)
								{
									this.Gear4Failed.SetActive(false);
								}
							}
							// This clamp runs after the markers are set, so the marker lights for
							// the slot that was tried in the same frame the lever is pushed back.
							// For example, z at Middle + 0.4 is pulled back to Middle + 0.1.
							bool shortOfSlot = this.GearGeo.transform.localPosition.z < this.Middle.transform.localPosition.z + 0.75f && this.GearGeo.transform.localPosition.z > this.Middle.transform.localPosition.z - 0.75f;
							if (shortOfSlot)
							{
								this.GearGeo.transform.localPosition = new Vector3(this.GearGeo.transform.localPosition.x, 0f, Mathf.Clamp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z - 0.1f, this.Middle.transform.localPosition.z + 0.1f));
							}
							bool pastSlotEdge = this.GearGeo.transform.localPosition.z >= this.Middle.transform.localPosition.z + 0.75f || this.GearGeo.transform.localPosition.z <= this.Middle.transform.localPosition.z - 0.75f;
							if (pastSlotEdge)
							{
								this.GearGeo.transform.localPosition = new Vector3(this.GearGeo.transform.localPosition.x, 0f, Mathf.Clamp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z - 1f, this.Middle.transform.localPosition.z + 1f));
							}
						}
					}
				}
				else
				{
					// Away from all columns no slot can be tried, so every marker is cleared.
					this.Gear1Failed.SetActive(false);
					this.Gear2Failed.SetActive(false);
					this.Gear3Failed.SetActive(false);
					this.Gear4Failed.SetActive(false);
					this.GearRFailed.SetActive(false);
				}
				// Repeats the lane clamp after the lever has moved this frame, so a lever that
				// slid between columns during the steps above still can't leave the lane.
				bool leverStillBetweenColumns = (this.GearGeo.transform.localPosition.x > this.Left.transform.localPosition.x + 0.1f && this.GearGeo.transform.localPosition.x < this.Middle.transform.localPosition.x - 0.1f) || (this.GearGeo.transform.localPosition.x > this.Middle.transform.localPosition.x + 0.1f && this.GearGeo.transform.localPosition.x < this.Right.transform.localPosition.x - 0.1f);
				if (leverStillBetweenColumns)
				{
					this.GearGeo.transform.localPosition = new Vector3(this.GearGeo.transform.localPosition.x, 0f, Mathf.Clamp(this.GearGeo.transform.localPosition.z, this.Middle.transform.localPosition.z - 0.1f, this.Middle.transform.localPosition.z + 0.1f));
				}
				// Wheel meshes spin from collider rpm: degrees added = rpm / 60 * 360 * deltaTime,
				// wrapped to 0..360. For example, 600 rpm at 0.02 s per frame adds 72 degrees.
				// Front wheels also ease 10% per frame toward the collider steer angle, a
				// per-frame rate rather than a per-second one.
				this.rotLF = Mathf.Repeat(this.rotLF + Time.deltaTime * this.WheelColLF.rpm * 360f / 60f, 360f);
				this.rotLF2 = Mathf.Lerp(this.rotLF2, this.WheelColLF.steerAngle, 0.1f);
				this.WheelGeoLF.transform.localRotation = Quaternion.Euler(this.rotLF, this.rotLF2, 0f);
				this.rotRF = Mathf.Repeat(this.rotRF + Time.deltaTime * this.WheelColRF.rpm * 360f / 60f, 360f);
				this.rotRF2 = Mathf.Lerp(this.rotRF2, this.WheelColRF.steerAngle, 0.1f);
				this.WheelGeoRF.transform.localRotation = Quaternion.Euler(this.rotRF, this.rotRF2, 0f);
				this.rotLR = Mathf.Repeat(this.rotLR + Time.deltaTime * this.WheelColLR.rpm * 360f / 60f, 360f);
				this.WheelGeoLR.transform.localRotation = Quaternion.Euler(this.rotLR, 0f, 0f);
				this.rotRR = Mathf.Repeat(this.rotRR + Time.deltaTime * this.WheelColRR.rpm * 360f / 60f, 360f);
				this.WheelGeoRR.transform.localRotation = Quaternion.Euler(this.rotRR, 0f, 0f);
				// Mesh positions come from the colliders' world poses, so suspension travel shows.
				// Mesh rotation stays the one built above.
				this.WheelColLF.GetWorldPose(out this.WLFPos, out this.WLFRot);
				this.WheelColRF.GetWorldPose(out this.WRFPos, out this.WRFRot);
				this.WheelColRR.GetWorldPose(out this.WRRPos, out this.WRRRot);
				this.WheelColLR.GetWorldPose(out this.WLRPos, out this.WLRRot);
				this.WheelGeoLF.transform.position = this.WLFPos;
				this.WheelGeoLR.transform.position = this.WLRPos;
				this.WheelGeoRF.transform.position = this.WRFPos;
				this.WheelGeoRR.transform.position = this.WRRPos;
				// curSteer is updated at the end of Update, so the colliders get last frame's
				// steering.
				this.WheelColLF.steerAngle = this.curSteer;
				this.WheelColRF.steerAngle = this.curSteer;
				// ShiftCD counts down in seconds and is floored at 0. Every clutch event and every
				// stall sets it to 0.5.
				bool shiftCdRunning = this.ShiftCD > 0f;
				if (shiftCdRunning)
				{
					this.ShiftCD -= Time.deltaTime;
				}
				else
				{
					bool shiftCdBelowZero = (double)this.ShiftCD < 0.0;
					if (shiftCdBelowZero)
					{
						this.ShiftCD = 0f;
					}
				}
				// With the handbrake on, rear brake torque is BrakeForce * BrakeInput +
				// HandBrakeForce (1000 * 1 + 1500 = 2500 with defaults), and rear motor torque is
				// zeroed. The BrakeInput used here is last frame's value. It moves toward 1 or 0
				// at 5 per second, so a full press takes 0.2 s.
				bool hbOnBraking = this.isHandBrakeOn;
				if (hbOnBraking)
				{
					this.WheelColLR.brakeTorque = this.BrakeForce * this.BrakeInput + this.HandBrakeForce;
					this.WheelColRR.brakeTorque = this.BrakeForce * this.BrakeInput + this.HandBrakeForce;
					bool hbWheelHeld = this.SteeringwheelInt.m_hand != null;
					if (hbWheelHeld)
					{
						// The touchpad pushed down past -0.5 is the foot brake. The brake light
						// shows while the engine runs. With the engine off it is turned off,
						// except in neutral, where it is left as it was.
						bool hbFootBrakeDown = this.SteeringwheelInt.m_hand.Input.TouchpadAxes.y < -0.5f;
						if (hbFootBrakeDown)
						{
							this.BrakeInput = Mathf.MoveTowards(this.BrakeInput, 1f, Time.deltaTime * 5f);
							bool hbBrakeEngineOn = this.isEngineOn;
							if (hbBrakeEngineOn)
							{
								this.BrakeLight.SetActive(true);
							}
							else
							{
								bool hbBrakeEngineOff = !this.isEngineOn;
								if (hbBrakeEngineOff)
								{
									bool hbBrakeNotNeutral = this.curGear != 1;
									if (hbBrakeNotNeutral)
									{
										this.BrakeLight.SetActive(false);
									}
								}
							}
						}
						// Without the foot brake, only the handbrake torque remains, replacing the
						// sum set above.
						bool hbFootBrakeUp = this.SteeringwheelInt.m_hand.Input.TouchpadAxes.y >= -0.5f;
						if (hbFootBrakeUp)
						{
							this.BrakeInput = Mathf.MoveTowards(this.BrakeInput, 0f, Time.deltaTime * 5f);
							this.WheelColLR.brakeTorque = this.HandBrakeForce;
							this.WheelColRR.brakeTorque = this.HandBrakeForce;
							this.BrakeLight.SetActive(false);
						}
					}
					else
					{
						bool hbWheelLetGo = this.SteeringwheelInt.m_hand == null;
						if (hbWheelLetGo)
						{
							this.BrakeInput = Mathf.MoveTowards(this.BrakeInput, 0f, Time.deltaTime * 5f);
							this.WheelColLR.brakeTorque = this.HandBrakeForce;
							this.WheelColRR.brakeTorque = this.HandBrakeForce;
							this.BrakeLight.SetActive(false);
						}
					}
					this.WheelColLR.motorTorque = 0f;
					this.WheelColRR.motorTorque = 0f;
				}
				else
				{
					bool hbOffBraking = !this.isHandBrakeOn;
					if (hbOffBraking)
					{
						// With the handbrake off, rear brake torque is BrakeForce * BrakeInput
						// alone. When the engine is off and the car rolls faster than 1, a much
						// larger torque set later this frame replaces it.
						this.WheelColLR.brakeTorque = this.BrakeForce * this.BrakeInput;
						this.WheelColRR.brakeTorque = this.BrakeForce * this.BrakeInput;
						bool brakeWheelHeld = this.SteeringwheelInt.m_hand != null;
						if (brakeWheelHeld)
						{
							bool footBrakeDown = this.SteeringwheelInt.m_hand.Input.TouchpadAxes.y < -0.5f;
							if (footBrakeDown)
							{
								this.BrakeInput = Mathf.MoveTowards(this.BrakeInput, 1f, Time.deltaTime * 5f);
								this.BrakeLight.SetActive(true);
								bool brakeEngineOn = this.isEngineOn;
								if (brakeEngineOn)
								{
									this.BrakeLight.SetActive(true);
								}
								else
								{
									bool brakeEngineOff = !this.isEngineOn;
									if (brakeEngineOff)
									{
										bool brakeNotNeutral = this.curGear != 1;
										if (brakeNotNeutral)
										{
											this.BrakeLight.SetActive(false);
										}
									}
								}
							}
							else
							{
								bool footBrakeUp = this.SteeringwheelInt.m_hand.Input.TouchpadAxes.y > -0.5f;
								if (footBrakeUp)
								{
									this.BrakeInput = Mathf.MoveTowards(this.BrakeInput, 0f, Time.deltaTime * 5f);
									this.BrakeLight.SetActive(false);
								}
							}
						}
						else
						{
							bool brakeWheelLetGo = this.SteeringwheelInt.m_hand == null;
							if (brakeWheelLetGo)
							{
								this.BrakeInput = Mathf.MoveTowards(this.BrakeInput, 0f, Time.deltaTime * 5f);
								this.BrakeLight.SetActive(false);
							}
						}
					}
				}
				// clutchInput runs from 1 (up) to 0 (down) at 5 per second. isclutchstepped uses
				// hysteresis: it goes down below 0.5 and comes up above 0.75. For example, from
				// fully up a squeeze takes 0.1 s to press the clutch, and from fully down a
				// release takes 0.15 s to lift it.
				bool clutchHandSqueezed = this.altPressed;
				if (clutchHandSqueezed)
				{
					this.clutchInput = Mathf.MoveTowards(this.clutchInput, 0f, Time.deltaTime * 5f);
				}
				else
				{
					this.clutchInput = Mathf.MoveTowards(this.clutchInput, 1f, Time.deltaTime * 5f);
				}
				bool clutchPressesDown = (double)this.clutchInput < 0.5 && !this.isclutchstepped;
				if (clutchPressesDown)
				{
					this.isclutchstepped = true;
				}
				bool clutchLetsUp = (double)this.clutchInput > 0.75 && this.isclutchstepped;
				if (clutchLetsUp)
				{
					this.isclutchstepped = false;
				}
				bool engineRunning = this.isEngineOn;
				if (engineRunning)
				{
					// Above top speed, the velocity is shrunk toward maxspeed by a Lerp with
					// deltaTime. For example, speed 60, maxspeed 50 and dt 0.02 give 59.8, so the
					// cap bites gradually.
					bool overTopSpeed = this.CarRig.velocity.magnitude > this.maxspeed;
					if (overTopSpeed)
					{
						float magnitude = this.CarRig.velocity.magnitude;
						magnitude = Mathf.Lerp(magnitude, this.maxspeed, Time.deltaTime);
						this.CarRig.velocity = Vector3.ClampMagnitude(this.CarRig.velocity, magnitude);
					}
					// wheelTorque = throttle * torqueCurve(RPM) / (finalDriveRatio * gear ratio) *
					// RPM. For example, index 2 at 1000 RPM and full throttle gives 80 / 15.375 *
					// 1000 ≈ 5203. Reverse's negative ratio makes the torque negative; neutral,
					// and any speed at or above top speed, give 0.
					float curRatio = this.gearRatios[this.curGear];
					float curveTorque = this.torqueCurve.Evaluate(this.currentRPM);
					float throttledTorque = this.throttleInput * curveTorque;
					bool belowTopSpeed = this.CarRig.velocity.magnitude < this.maxspeed;
					if (belowTopSpeed)
					{
						bool inGearForTorque = this.curGear != 1;
						if (inGearForTorque)
						{
							this.wheelTorque = throttledTorque / (this.finalDriveRatio * curRatio) * this.currentRPM;
						}
						else
						{
							bool inNeutralForTorque = this.curGear == 1;
							if (inNeutralForTorque)
							{
								this.wheelTorque = 0f;
							}
						}
					}
					bool atTopSpeed = this.CarRig.velocity.magnitude >= this.maxspeed;
					if (atTopSpeed)
					{
						this.wheelTorque = 0f;
					}
					// Torque reaches the rear wheels only with the clutch up and the handbrake off,
					// split evenly between them.
					bool torqueReachesWheels = !this.isclutchstepped && !this.isHandBrakeOn;
					if (torqueReachesWheels)
					{
						this.WheelColLR.motorTorque = this.wheelTorque / 2f;
						this.WheelColRR.motorTorque = this.wheelTorque / 2f;
					}
					// A pressed clutch cuts drive, even if torque was applied just above.
					bool clutchHeldDown = this.isclutchstepped;
					if (clutchHeldDown)
					{
						this.torque = 0f;
						this.WheelColLR.motorTorque = this.WheelColRR.motorTorque = 0f;
					}
					else
					{
						bool clutchNowUp = !this.isclutchstepped;
						if (clutchNowUp)
						{
							// This shift table is keyed on PrevGear, then curGear, and runs on
							// clutch-up frames. Each entry scales RPMRef and the idle pitch by the
							// same factor, which differs per pair, and shifts torque. It then sets
							// PrevGear to -1 so it applies once per shift. For example, index 2 to
							// 5 leaves RPMRef at 0.18 of its value, which then SmoothDamps back
							// toward MaxRPM.
							bool fromReverse = this.PrevGear == 0;
							if (fromReverse)
							{
								bool revToNeutral = this.curGear == 1;
								if (revToNeutral)
								{
									this.RPMRef *= 0.8f;
									this.torque += 600f;
									this.EngineIdle.pitch *= 0.8f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool revToG2 = this.curGear == 2;
								if (revToG2)
								{
									this.RPMRef *= 0.85f;
									this.torque += 550f;
									this.EngineIdle.pitch *= 0.85f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool revToG3 = this.curGear == 3;
								if (revToG3)
								{
									this.RPMRef *= 0.65f;
									this.torque += 1500f;
									this.EngineIdle.pitch *= 0.65f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool revToG4 = this.curGear == 4;
								if (revToG4)
								{
									this.RPMRef *= 0.46f;
									this.torque += 3500f;
									this.EngineIdle.pitch *= 0.46f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool revToG5 = this.curGear == 5;
								if (revToG5)
								{
									this.RPMRef *= 0.2f;
									this.torque += 5500f;
									this.EngineIdle.pitch *= 0.2f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
							}
							bool fromG2 = this.PrevGear == 2;
							if (fromG2)
							{
								bool g2ToRev = this.curGear == 0;
								if (g2ToRev)
								{
									this.RPMRef *= 1.08f;
									this.torque -= 100f;
									this.EngineIdle.pitch *= 1.08f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g2ToNeutral = this.curGear == 1;
								if (g2ToNeutral)
								{
									this.RPMRef *= 0.9f;
									this.torque += 500f;
									this.EngineIdle.pitch *= 0.9f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool g2ToG3 = this.curGear == 3;
								if (g2ToG3)
								{
									this.RPMRef *= 0.6f;
									this.torque += 1600f;
									this.EngineIdle.pitch *= 0.6f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool g2ToG4 = this.curGear == 4;
								if (g2ToG4)
								{
									this.RPMRef *= 0.4f;
									this.torque += 4000f;
									this.EngineIdle.pitch *= 0.4f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool g2ToG5 = this.curGear == 5;
								if (g2ToG5)
								{
									this.RPMRef *= 0.18f;
									this.torque += 6000f;
									this.EngineIdle.pitch *= 0.18f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
							}
							bool fromG3 = this.PrevGear == 3;
							if (fromG3)
							{
								bool g3ToRev = this.curGear == 0;
								if (g3ToRev)
								{
									this.RPMRef *= 1.28f;
									this.torque -= 1500f;
									this.EngineIdle.pitch *= 1.28f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g3ToNeutral = this.curGear == 1;
								if (g3ToNeutral)
								{
									this.RPMRef *= 1.19f;
									this.torque -= 450f;
									this.EngineIdle.pitch *= 1.19f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g3ToG2 = this.curGear == 2;
								if (g3ToG2)
								{
									this.RPMRef *= 1.05f;
									this.torque -= 200f;
									this.EngineIdle.pitch *= 1.05f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g3ToG4 = this.curGear == 4;
								if (g3ToG4)
								{
									this.RPMRef *= 0.75f;
									this.torque += 2000f;
									this.EngineIdle.pitch *= 0.75f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool g3ToG5 = this.curGear == 5;
								if (g3ToG5)
								{
									this.RPMRef *= 0.58f;
									this.torque += 4000f;
									this.EngineIdle.pitch *= 0.58f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
							}
							bool fromG4 = this.PrevGear == 4;
							if (fromG4)
							{
								bool g4ToRev = this.curGear == 0;
								if (g4ToRev)
								{
									this.RPMRef *= 1.38f;
									this.torque -= 3500f;
									this.EngineIdle.pitch *= 1.38f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g4ToNeutral = this.curGear == 1;
								if (g4ToNeutral)
								{
									this.RPMRef *= 1.29f;
									this.torque -= 2550f;
									this.EngineIdle.pitch *= 1.29f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g4ToG2 = this.curGear == 2;
								if (g4ToG2)
								{
									this.RPMRef *= 1.15f;
									this.torque -= 1550f;
									this.EngineIdle.pitch *= 1.15f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g4ToG3 = this.curGear == 3;
								if (g4ToG3)
								{
									this.RPMRef *= 1.05f;
									this.torque -= 2000f;
									this.EngineIdle.pitch *= 1.05f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g4ToG5 = this.curGear == 5;
								if (g4ToG5)
								{
									this.RPMRef *= 0.68f;
									this.torque += 1500f;
									this.EngineIdle.pitch *= 0.68f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
							}
							bool fromG5 = this.PrevGear == 5;
							if (fromG5)
							{
								bool g5ToRev = this.curGear == 0;
								if (g5ToRev)
								{
									this.RPMRef *= 1.48f;
									this.torque -= 4500f;
									this.EngineIdle.pitch *= 1.48f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g5ToNeutral = this.curGear == 1;
								if (g5ToNeutral)
								{
									this.RPMRef *= 1.39f;
									this.torque -= 3550f;
									this.EngineIdle.pitch *= 1.39f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g5ToG2 = this.curGear == 2;
								if (g5ToG2)
								{
									this.RPMRef *= 1.25f;
									this.torque -= 2550f;
									this.EngineIdle.pitch *= 1.25f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g5ToG3 = this.curGear == 3;
								if (g5ToG3)
								{
									this.RPMRef *= 1.17f;
									this.torque -= 2000f;
									this.EngineIdle.pitch *= 1.17f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
								bool g5ToG4 = this.curGear == 4;
								if (g5ToG4)
								{
									this.RPMRef *= 1.07f;
									this.torque -= 1500f;
									this.EngineIdle.pitch *= 1.07f;
									Debug.Log("RPMHIGH");
									this.PrevGear = -1;
								}
							}
							bool fromNeutral = this.PrevGear == 1;
							if (fromNeutral)
							{
								bool neutralToRev = this.curGear == 0;
								if (neutralToRev)
								{
									this.RPMRef *= 0.8f;
									this.torque += 2550f;
									this.EngineIdle.pitch *= 0.8f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool neutralToG2 = this.curGear == 2;
								if (neutralToG2)
								{
									this.RPMRef *= 0.9f;
									this.torque += 2500f;
									this.EngineIdle.pitch *= 0.9f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool neutralToG3 = this.curGear == 3;
								if (neutralToG3)
								{
									this.RPMRef *= 0.6f;
									this.torque += 5600f;
									this.EngineIdle.pitch *= 0.6f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool neutralToG4 = this.curGear == 4;
								if (neutralToG4)
								{
									this.RPMRef *= 0.4f;
									this.torque += 8000f;
									this.EngineIdle.pitch *= 0.4f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
								bool neutralToG5 = this.curGear == 5;
								if (neutralToG5)
								{
									this.RPMRef *= 0.18f;
									this.torque += 16000f;
									this.EngineIdle.pitch *= 0.18f;
									Debug.Log("RPMLOW");
									this.PrevGear = -1;
								}
							}
							// torque leaves this branch equal to wheelTorque, and that is the
							// value the stall test compares.
							this.torque = this.wheelTorque;
						}
					}
					// The stall test needs the clutch up and checks each gear: index 5 at speed ≤
					// 4, RPM < 5500 and torque > 400; index 4 at ≤ 2, < 4500 and > 250; index 3 at
					// ≤ 1.5, < 2500 and > 500; index 2 at ≤ 0.25, < 1500 and > 150; reverse at ≤
					// 0.25, < 1500 with torque below -150. For example, index 2 at rest, 1000 RPM
					// and throttle 0.05 gives 0.05 * 80 / 15.375 * 1000 ≈ 260, which is above 150,
					// so the engine stalls.
					bool stallsNow = (double)this.curVel <= 4.0 && (double)this.currentRPM < 5500.0 && (double)this.torque > 400.0 && this.curGear == 5 && !this.isclutchstepped || ((double)this.curVel <= 2.0 && (double)this.currentRPM < 4500.0 && (double)this.torque > 250.0 && this.curGear == 4 && !this.isclutchstepped || ((double)this.curVel <= 1.5 && (double)this.currentRPM < 2500.0 && (double)this.torque > 500.0 && this.curGear == 3 && !this.isclutchstepped || ((double)this.curVel <= 0.25 && (double)this.currentRPM < 1500.0 && (double)this.torque > 150.0 && this.curGear == 2 && !this.isclutchstepped || ((double)this.curVel <= 0.25 && (double)this.currentRPM < 1500.0 && (double)this.torque < -150.0 && this.curGear == 0 && !this.isclutchstepped))));
					if (stallsNow)
					{
						bool runningAtStall = this.isEngineOn;
						if (runningAtStall)
						{
							// A stall resets the drive state, starts the 0.5 s ShiftCD and swaps
							// the idle clip for the off clip. It also kicks the body with
							// impulses: upforce along its up axis and rotforce about its right
							// axis.
							this.RPMRef = 0f;
							this.ShiftCD = 0.5f;
							this.currentRPM = 0f;
							this.torque = 0f;
							this.WheelColLR.motorTorque = 0f;
							this.WheelColRR.motorTorque = 0f;
							this.isEngineOn = false;
							this.EngineIdle.Stop();
							this.EngineOff.Play();
							this.CarRig.AddRelativeForce(Vector3.up * this.upforce, ForceMode.Impulse);
							this.CarRig.AddRelativeTorque(Vector3.right * this.rotforce, ForceMode.Impulse);
							Debug.Log("Engine stalled!");
						}
					}
					// RPMRef is the RPM ceiling. It recovers toward MaxRPM (smooth time 1.25) on
					// every running frame, and the shift table moves it away.
					this.RPMRef = Mathf.SmoothDamp(this.RPMRef, this.MaxRPM, ref this.RPMRefref, 1.25f);
					bool inGearForRpm = this.curGear != 1;
					if (inGearForRpm)
					{
						// In gear, the RPM target is Lerp(500, 400 + (0.5 + curVel/MaxVel) *
						// (RPMRef - 450), throttle), reached with smooth time 0.1 / (1.1 -
						// curVel/MaxVel). For example, at rest with RPMRef 6000 and full throttle
						// the target is 3175, with smooth time about 0.09. At curVel 37.5 with
						// MaxVel 75 it is 5950, with smooth time 0.167.
						this.currentRPM = Mathf.SmoothDamp(this.currentRPM, Mathf.Lerp(500f, 400f + (0.5f + this.curVel / this.MaxVel) * (this.RPMRef - 450f), this.throttleInput), ref this.curRPMRef, 0.1f / (1.1f - this.curVel / this.MaxVel));
					}
					else
					{
						bool inNeutralForRpm = this.curGear == 1;
						if (inNeutralForRpm)
						{
							// Neutral aims at Lerp(900, RPMRef, throttle). For example, creep
							// throttle 0.05 with RPMRef 6000 gives 1155.
							this.currentRPM = Mathf.SmoothDamp(this.currentRPM, Mathf.Lerp(900f, this.RPMRef, this.throttleInput), ref this.curRPMRef, 0.25f);
						}
					}
					this.LightTotal.SetActive(true);
					// Pitch eases toward 0.75 + 0.5 * RPM/MaxRPM, which is 0.825 at 900 RPM and
					// 1.25 at MaxRPM. Over time this also undoes the shift table's pitch scaling.
					this.EngineIdle.pitch = Mathf.Lerp(this.EngineIdle.pitch, 0.75f + 0.5f * this.currentRPM / this.MaxRPM, Time.deltaTime);
					// With no hand on the wheel, throttle settles at a 0.05 creep: it moves at 1
					// per second below top speed and 50 per second at it.
					bool noHandOnWheel = this.SteeringwheelInt.m_hand == null;
					if (noHandOnWheel)
					{
						bool creepBelowTop = this.CarRig.velocity.magnitude < this.maxspeed;
						if (creepBelowTop)
						{
							this.throttleInput = Mathf.MoveTowards(this.throttleInput, 0.05f, Time.deltaTime);
						}
						bool creepAtTop = this.CarRig.velocity.magnitude >= this.maxspeed;
						if (creepAtTop)
						{
							this.throttleInput = Mathf.MoveTowards(this.throttleInput, 0.05f, Time.deltaTime * 50f);
						}
					}
					bool handOnWheel = this.SteeringwheelInt.m_hand != null;
					if (handOnWheel)
					{
						// A trigger above 0.5 is the throttle. With headroom (below maxspeed and
						// below 99% of MaxRPM, which is 5940 by default), it rises at 1 per second
						// in neutral and at 1/|curGear - 1| per second in gear. That is 1 for
						// reverse and index 2, 1/2 for index 3, 1/3 for index 4 and 1/4 for index
						// 5, so full throttle from 0 takes 4 s in index 5.
						bool throttleSqueezed = this.SteeringwheelInt.m_hand.Input.TriggerFloat > 0.5f;
						if (throttleSqueezed)
						{
							bool roomToAccelerate = this.CarRig.velocity.magnitude < this.maxspeed && this.currentRPM < 0.99f * this.MaxRPM;
							if (roomToAccelerate)
							{
								bool revvingInNeutral = this.curGear == 1;
								if (revvingInNeutral)
								{
									this.throttleInput = Mathf.MoveTowards(this.throttleInput, 1f, Time.deltaTime);
								}
								else
								{
									bool revvingInGear = this.curGear != 1;
									if (revvingInGear)
									{
										this.throttleInput = Mathf.MoveTowards(this.throttleInput, 1f, Time.deltaTime / Mathf.Abs((float)(this.curGear - 1)));
									}
								}
							}
							// Hitting either limit drops the throttle to 0.05 at 50 per second, a
							// near-instant cut.
							bool limiterHit = this.CarRig.velocity.magnitude >= this.maxspeed || this.currentRPM >= 0.99f * this.MaxRPM;
							if (limiterHit)
							{
								this.throttleInput = Mathf.MoveTowards(this.throttleInput, 0.05f, Time.deltaTime * 50f);
							}
						}
						// When the trigger is released, the throttle returns to 0.05: at 1 per
						// second while braking, 5 per second otherwise, and 50 per second at top
						// speed.
						bool throttleUnsqueezed = this.SteeringwheelInt.m_hand.Input.TriggerFloat <= 0.5f;
						if (throttleUnsqueezed)
						{
							bool coastBelowTop = this.CarRig.velocity.magnitude < this.maxspeed;
							if (coastBelowTop)
							{
								bool coastBraking = this.SteeringwheelInt.m_hand.Input.TouchpadAxes.y < -0.5f;
								if (coastBraking)
								{
									this.throttleInput = Mathf.MoveTowards(this.throttleInput, 0.05f, Time.deltaTime);
								}
								else
								{
									bool coastNoBrake = this.SteeringwheelInt.m_hand.Input.TouchpadAxes.y >= -0.5f;
									if (coastNoBrake)
									{
										bool coastInNeutral = this.curGear == 1;
										if (coastInNeutral)
										{
											this.throttleInput = Mathf.MoveTowards(this.throttleInput, 0.05f, Time.deltaTime * 5f);
										}
										else
										{
											bool coastInGear = this.curGear != 1;
											if (coastInGear)
											{
												this.throttleInput = Mathf.MoveTowards(this.throttleInput, 0.05f, Time.deltaTime * 5f);
											}
										}
									}
								}
							}
							bool coastAtTop = this.CarRig.velocity.magnitude >= this.maxspeed;
							if (coastAtTop)
							{
								this.throttleInput = Mathf.MoveTowards(this.throttleInput, 0.05f, Time.deltaTime * 50f);
							}
						}
					}
					// The reverse light is on only for index 0; each other gear index turns it
					// off.
					bool reverseLightOn = this.curGear == 0;
					if (reverseLightOn)
					{
						this.ReverseLight.SetActive(true);
					}
					bool noReverseNeutral = this.curGear == 1;
					if (noReverseNeutral)
					{
						this.ReverseLight.SetActive(false);
					}
					bool noReverseG2 = this.curGear == 2;
					if (noReverseG2)
					{
						this.ReverseLight.SetActive(false);
					}
					bool noReverseG3 = this.curGear == 3;
					if (noReverseG3)
					{
						this.ReverseLight.SetActive(false);
					}
					bool noReverseG4 = this.curGear == 4;
					if (noReverseG4)
					{
						this.ReverseLight.SetActive(false);
					}
					bool noReverseG5 = this.curGear == 5;
					if (noReverseG5)
					{
						this.ReverseLight.SetActive(false);
					}
				}
				else
				{
					bool engineStopped = !this.isEngineOn;
					if (engineStopped)
					{
						// With the engine off, a car moving faster than 1 gets 500000 brake torque
						// on the rear wheels, replacing the brake torque set earlier. All drive
						// values reset and PrevGear becomes -1, so no shift-table entry fires
						// after a restart.
						bool rollingWhileOff = this.CarRig.velocity.magnitude > 1f;
						if (rollingWhileOff)
						{
							this.WheelColLR.brakeTorque = 500000f;
							this.WheelColRR.brakeTorque = 500000f;
						}
						this.WheelColLR.motorTorque = 0f;
						this.WheelColRR.motorTorque = 0f;
						this.curRPMRef = 0f;
						this.wheelTorque = 0f;
						this.PrevGear = -1;
						this.EngineIdle.pitch = 0f;
						this.RPMRef = 0f;
						this.throttleInput = 0f;
						this.currentRPM = 0f;
						this.torque = 0f;
						this.ReverseLight.SetActive(false);
						this.LightTotal.SetActive(false);
						// Starting needs IsIgniting (key past 75) and neutral. The EngineOn clip
						// then starts once, guarded by isIgnited. Losing either condition while
						// the clip plays stops it and clears isIgnited. When the clip ends with
						// isIgnited still set, the engine runs and the idle clip starts, so the
						// key must stay in the crank range for the clip's full length.
						bool crankAsked = this.IsIgniting && this.curGear == 1;
						if (crankAsked)
						{
							bool crankIdleSilent = !this.EngineIdle.isPlaying;
							if (crankIdleSilent)
							{
								bool crankStartSilent = !this.EngineOn.isPlaying;
								if (crankStartSilent)
								{
									bool notYetIgnited = !this.isIgnited;
									if (notYetIgnited)
									{
										this.isIgnited = true;
										this.EngineOn.Play();
									}
								}
							}
						}
						bool crankAborted = !this.IsIgniting || this.curGear != 1;
						if (crankAborted)
						{
							bool abortIdleSilent = !this.EngineIdle.isPlaying;
							if (abortIdleSilent)
							{
								bool startSoundPlaying = this.EngineOn.isPlaying;
								if (startSoundPlaying)
								{
									this.isIgnited = false;
									this.EngineOn.Stop();
								}
							}
						}
						bool ignitionDone = this.isIgnited;
						if (ignitionDone)
						{
							bool doneIdleSilent = !this.EngineIdle.isPlaying;
							if (doneIdleSilent)
							{
								bool startSoundOver = !this.EngineOn.isPlaying;
								if (startSoundOver)
								{
									this.isEngineOn = true;
									this.EngineIdle.Play();
									this.isIgnited = false;
								}
							}
						}
					}
				}
				// The steering wheel mesh is rolled CurSteer * -510 degrees. curSteer follows
				// CurSteer scaled by MaxSteer only while the wheel is held; otherwise it keeps its
				// last value. For example, CurSteer 0.5 gives 17.5 degrees of wheel steer and -255
				// degrees on the mesh.
				this.SteeringWheelGeo.transform.localEulerAngles = new Vector3(0f, 0f, this.SteeringwheelInt.CurSteer * -510f);
				bool steeringHeld = this.SteeringwheelInt.m_hand != null;
				if (steeringHeld)
				{
					this.curSteer = this.MaxSteer * this.SteeringwheelInt.CurSteer;
				}
				// Clamps curSteer to ±MaxSteer (35 degrees by default), whatever CurSteer returns.
				bool steerPastLeft = this.curSteer < -this.MaxSteer;
				if (steerPastLeft)
				{
					this.curSteer = -this.MaxSteer;
				}
				else
				{
					bool steerPastRight = this.curSteer > this.MaxSteer;
					if (steerPastRight)
					{
						this.curSteer = this.MaxSteer;
					}
				}
			}
		}

		public GameObject HBGeo;

		public FVRInteractiveObject grabobjHB;

		/// <summary>
		/// Proxy the handbrake lever aims at. It moves to the hand only while the brake is off and
		/// is confined to local y 0..1.
		/// </summary>
		public GameObject HandRefHB;

		/// <summary>
		/// Raised only with the engine off and the key past 45, and kept only while the key is
		/// beyond 75. The engine-off branch combines it with neutral to crank.
		/// </summary>
		public bool IsIgniting;

		/// <summary>
		/// Its local x angle is read as the ignition position: below 15 off, 45 rest, above 75
		/// crank.
		/// </summary>
		public GameObject IgnitionKeyHole;

		public FVRInteractiveObject IgnitionInt;

		public FIATSteeringWheel SteeringwheelInt;

		/// <summary>
		/// The gear lever grab; its trigger is the clutch.
		/// </summary>
		public FVRInteractiveObject DriveShiftInt;

		/// <summary>
		/// Hand proxy for the gear lever, boxed to the gate; GearGeo chases it.
		/// </summary>
		public GameObject HandRef;

		/// <summary>
		/// True while the gear lever is grabbed. A lever that isn't held is drawn to slot ends or
		/// to the neutral centre.
		/// </summary>
		public bool shiftPressed;

		/// <summary>
		/// Clutch request from the gear lever trigger; it moves clutchInput toward 0.
		/// </summary>
		public bool altPressed;

		public GameObject SteeringWheelGeo;

		public Rigidbody CarRig;

		/// <summary>
		/// Centre-of-mass marker applied in Start.
		/// </summary>
		public Transform CarMassC;

		public GameObject WheelGeoLF;

		public GameObject WheelGeoRF;

		public GameObject WheelGeoLR;

		public GameObject WheelGeoRR;

		/// <summary>
		/// This script sets drive and brake torque only on the rear pair; the front colliders only
		/// receive steering.
		/// </summary>
		public WheelCollider WheelColLF;

		public WheelCollider WheelColRF;

		public WheelCollider WheelColLR;

		public WheelCollider WheelColRR;

		/// <summary>
		/// Its pitch tracks RPM, and whether it is playing also gates the start sequence.
		/// </summary>
		public AudioSource EngineIdle;

		public AudioSource EngineOn;

		public AudioSource EngineOff;

		public AudioSource ShiftGear;

		public AudioSource HandBrakeOn;

		/// <summary>
		/// Also played for clutch events in the gate and when the clutch comes back up after one.
		/// </summary>
		public AudioSource HandBrakeOff;

		/// <summary>
		/// Engine RPM within 0..MaxRPM; it feeds the torque curve, wheel torque, the stall test and
		/// pitch.
		/// </summary>
		public float currentRPM;

		/// <summary>
		/// SmoothDamp velocity for currentRPM.
		/// </summary>
		public float curRPMRef;

		public float curRPMRef2;

		/// <summary>
		/// Equals wheelTorque after a clutch-up frame and 0 with the clutch down; the stall test
		/// reads it.
		/// </summary>
		public float torque;

		public float torqueRef;

		/// <summary>
		/// Split evenly over the rear wheels when the clutch is up and the handbrake off.
		/// </summary>
		public float wheelTorque;

		/// <summary>
		/// Pedal travel, from 1 up to 0 down, moving at 5 per second.
		/// </summary>
		private float clutchInput;

		/// <summary>
		/// Clutch state with hysteresis: down below 0.5 travel, up above 0.75.
		/// </summary>
		public bool isclutchstepped;

		/// <summary>
		/// Throttle in 0..1; it rests at 0.05 while running and is 0 while stopped.
		/// </summary>
		private float throttleInput;

		public GameObject shiftGeo;

		/// <summary>
		/// The point the lever moves through the gate; its local position picks curGear.
		/// </summary>
		public GameObject GearGeo;

		/// <summary>
		/// Markers lit when a slot is pushed without the clutch: Gear1 left forward, Gear2 left
		/// back, Gear3 middle forward, Gear4 middle back, GearR right forward.
		/// </summary>
		public GameObject Gear1Failed;

		public GameObject Gear2Failed;

		public GameObject Gear3Failed;

		public GameObject Gear4Failed;

		public GameObject GearRFailed;

		/// <summary>
		/// Gate columns by local x. Middle's z also marks the cross lane, with slots reaching 1
		/// unit either side.
		/// </summary>
		public GameObject Left;

		public GameObject Right;

		public GameObject Middle;

		public float curSteer;

		public float curSteerRef;

		/// <summary>
		/// Foot brake in 0..1, moving at 5 per second and multiplied by BrakeForce on the rear
		/// wheels.
		/// </summary>
		public float BrakeInput;

		public float curVel;

		public bool isEngineOn;

		/// <summary>
		/// True from the start clip's launch until the engine runs or the start is aborted.
		/// </summary>
		public bool isIgnited;

		/// <summary>
		/// Holds rear brakes at HandBrakeForce or more and blocks drive torque.
		/// </summary>
		public bool isHandBrakeOn;

		public bool isHBToggled;

		/// <summary>
		/// Clutch event latch: set in a slot or neutral with the clutch down and ShiftCD at 0, and
		/// cleared when the clutch lifts.
		/// </summary>
		public bool shifted;

		public float StallCD = 0.1f;

		/// <summary>
		/// RPM ceiling used by both RPM targets. Shifts move it, it recovers toward MaxRPM, and it
		/// is 0 after a stall or while the engine is off.
		/// </summary>
		public float RPMRef;

		/// <summary>
		/// SmoothDamp velocity for RPMRef.
		/// </summary>
		public float RPMRefref;

		/// <summary>
		/// Gear left on the last slot change; -1 at the start, after the shift table has used it,
		/// and while the engine is off.
		/// </summary>
		public int PrevGear = -1;

		/// <summary>
		/// Speed that scales the in-gear RPM target and its smooth time.
		/// </summary>
		public float MaxVel = 75f;

		public float EnginePower = 100f;

		public float MaxRPM = 6000f;

		/// <summary>
		/// Torque against RPM, keyed every 1000 RPM from 1000 to 6000 and peaking at 4000.
		/// </summary>
		public AnimationCurve torqueCurve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(1000f, 80f),
			new Keyframe(2000f, 110f),
			new Keyframe(3000f, 125f),
			new Keyframe(4000f, 130f),
			new Keyframe(5000f, 120f),
			new Keyframe(6000f, 100f)
		});

		public float maxTorque = 250f;

		public float idleRPM = 900f;

		public float finalDriveRatio = 4.1f;

		/// <summary>
		/// Indexed by curGear: 0 is reverse, 1 is neutral, and 2 to 5 are the forward gears, with 2
		/// the lowest.
		/// </summary>
		public float[] gearRatios = new float[]
		{
			-3.8f,
			0f,
			3.75f,
			2.12f,
			1.36f,
			1f
		};

		/// <summary>
		/// Index into gearRatios, starting at 1 (neutral); only the gate code changes it.
		/// </summary>
		public int curGear = 1;

		public float MaxSteer = 35f;

		public GameObject ReverseLight;

		public GameObject BrakeLight;

		public GameObject LightTotal;

		/// <summary>
		/// Top speed at ratio 1; maxspeed eases toward speedlim / |ratio|.
		/// </summary>
		public float speedlim = 200f;

		public float steerMul = 2.5f;

		/// <summary>
		/// World wheel positions, filled each frame from the colliders.
		/// </summary>
		public Vector3 WLFPos;

		public Vector3 WLRPos;

		public Vector3 WRFPos;

		public Vector3 WRRPos;

		public Quaternion WLFRot;

		public Quaternion WLRRot;

		public Quaternion WRFRot;

		public Quaternion WRRRot;

		/// <summary>
		/// Accumulated spin angle per wheel mesh, kept within 0..360.
		/// </summary>
		public float rotLF;

		public float rotLR;

		public float rotRF;

		public float rotRR;

		/// <summary>
		/// Smoothed steer angle for the front meshes.
		/// </summary>
		public float rotLF2;

		public float rotRF2;

		/// <summary>
		/// Current top speed, eased each frame toward the current gear's limit.
		/// </summary>
		public float maxspeed;

		/// <summary>
		/// Impulses applied at a stall, along the body's local up and right axes.
		/// </summary>
		public float upforce;

		public float rotforce;

		/// <summary>
		/// Seconds before another clutch event can register; it starts at 1.
		/// </summary>
		public float ShiftCD = 1f;

		/// <summary>
		/// Rear brake torque at full foot brake; HandBrakeForce is added while the handbrake is on.
		/// </summary>
		public float BrakeForce = 1000f;

		public float HandBrakeForce = 1500f;
	}
}
