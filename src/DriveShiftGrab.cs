/*
 * Turns a hand-dragged marker into gear state each frame, and a second dragged marker into a
 * latched brake flag. HandRef is kept on an H-shaped track of two outer rails joined by a middle
 * crossbar. Its position is bucketed into gear numbers written to VC.currentGear, VC.NeutralGear
 * and DR.currentNode, and six indicator objects are toggled to match. Update does nothing while an
 * enabled Fiat131EasyDrive sits on the same object, hands over to UpdateFiat131Shift when
 * VC.useFiat131Physics is set, and otherwise runs its own clamp-and-snap logic. Both paths aim the
 * lever meshes at their markers, and the helpers from EnforceHLimits down test or snap points
 * against the same track layout.
 */
using FistVR;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PrineRen
{
	public class DriveShiftGrab : MonoBehaviour
	{
		public VehicleControl VC;

		public FVRInteractiveObject grabobj;

		public GameObject DRGeo;

		public GameObject HBGeo;

		public DriveShift DR;

		public GameObject HandRef;

		public FVRInteractiveObject grabobjHB;

		public GameObject HandRefHB;

		public ParkingBrakeClick HB;

		public GameObject click;

		public GameObject down;

		public GameObject gear1;

		public GameObject gear2;

		public GameObject gear3;

		public GameObject gear4;

		public GameObject gear5;

		public GameObject gear6;

		/// <summary>
		/// Velocity state for Vector3.SmoothDamp; every release-spring call in Update shares this
		/// one vector across frames.
		/// </summary>
		public Vector3 handrefref;

		/// <summary>
		/// These bounds feed only EnforceHLimits, IsOnValidHPath and CanMoveTo; Update and
		/// UpdateFiat131Shift clamp with the literal ranges 0..2 and 0..1 instead.
		/// </summary>
		[Header("H档位限制设置")]
		public float minX = 0f;

		public float maxX = 2f;

		public float minZ = 0f;

		public float maxZ = 1f;

		private Vector3 currentPosition;

		private Vector3 targetPosition;

		/// <summary>
		/// Four corner slots of the track; GetCurrentGear reports a match as its index plus one, so
		/// (2,0,0) reads as 2.
		/// </summary>
		private Vector3[] gearPositions = new Vector3[]
		{
			new Vector3(0f, 0f, 0f),
			new Vector3(2f, 0f, 0f),
			new Vector3(0f, 0f, 1f),
			new Vector3(2f, 0f, 1f)
		};

		/// <summary>
		/// Read in consecutive pairs (0-1, 2-3, and so on), giving five segments that
		/// FindNearestValidPosition projects onto; the even length keeps i + 1 in range.
		/// </summary>
		private Vector3[] validPathways = new Vector3[]
		{
			new Vector3(0f, 0f, 0f),
			new Vector3(0f, 0f, 1f),
			new Vector3(2f, 0f, 0f),
			new Vector3(2f, 0f, 1f),
			new Vector3(0f, 0f, 0f),
			new Vector3(1f, 0f, 0f),
			new Vector3(2f, 0f, 0f),
			new Vector3(0f, 0f, 1f),
			new Vector3(1f, 0f, 1f),
			new Vector3(2f, 0f, 1f)
		};

		private bool isInGear = true;

		private void Update()
		{
			// Looked up every frame, so enabling or disabling that component switches this script
			// off or on without any other call.
			Fiat131EasyDrive fiat131EasyDrive = GetComponent<Fiat131EasyDrive>();
			if ((fiat131EasyDrive != null) && fiat131EasyDrive.enabled)
			{
				return;
			}
			if (VC.useFiat131Physics)
			{
				UpdateFiat131Shift();
				return;
			}
			// Hard clamp each frame before any input is read: the marker stays within x 0..2, z
			// 0..1 and y 0, and the second marker within y 0..1.
			HandRef.transform.localPosition = new Vector3(Mathf.Clamp(HandRef.transform.localPosition.x, 0f, 2f), 0f, Mathf.Clamp(HandRef.transform.localPosition.z, 0f, 1f));
			HandRefHB.transform.localPosition = new Vector3(0f, Mathf.Clamp(HandRefHB.transform.localPosition.y, 0f, 1f), 0f);
			if (grabobj.m_isHeld)
			{
				// The lever only follows the hand while the trigger is past 0.75; otherwise it
				// holds still even though it is grabbed.
				if (grabobj.m_hand.Input.TriggerFloat > 0.75f)
				{
					// Moving 5% of the remaining gap per frame gives a lag whose speed depends on
					// frame rate.
					HandRef.transform.position = Vector3.Lerp(HandRef.transform.position, grabobj.m_hand.gameObject.transform.position, 0.05f);
					// The Lerp ran after the clamp above, so the marker can leave 0..2 or 0..1
					// again and is pulled back here.
					if (HandRef.transform.localPosition.x > 2f)
					{
						HandRef.transform.localPosition = new Vector3(2f, 0f, HandRef.transform.localPosition.z);
					}
					else if (HandRef.transform.localPosition.x < 0f)
					{
						HandRef.transform.localPosition = new Vector3(0f, 0f, HandRef.transform.localPosition.z);
					}
					if (HandRef.transform.localPosition.z > 1f)
					{
						HandRef.transform.localPosition = new Vector3(HandRef.transform.localPosition.x, 0f, 1f);
					}
					else if (HandRef.transform.localPosition.z < 0f)
					{
						HandRef.transform.localPosition = new Vector3(HandRef.transform.localPosition.x, 0f, 0f);
					}
					// Outer rails (x within 0.2 of either end) allow the full z range; anywhere
					// between them, the next block holds z to the crossbar band 0.4..0.6.
					if (HandRef.transform.localPosition.x >= 0f && HandRef.transform.localPosition.x <= 0.2f)
					{
						if (HandRef.transform.localPosition.z < 0f)
						{
							HandRef.transform.localPosition = new Vector3(HandRef.transform.localPosition.x, 0f, 0f);
						}
						if (HandRef.transform.localPosition.z > 1f)
						{
							HandRef.transform.localPosition = new Vector3(HandRef.transform.localPosition.x, 0f, 1f);
						}
					}
					if (HandRef.transform.localPosition.x > 0.2f && HandRef.transform.localPosition.x < 1.8f)
					{
						if (HandRef.transform.localPosition.z < 0.4f)
						{
							HandRef.transform.localPosition = new Vector3(HandRef.transform.localPosition.x, 0f, 0.4f);
						}
						if (HandRef.transform.localPosition.z > 0.6f)
						{
							HandRef.transform.localPosition = new Vector3(HandRef.transform.localPosition.x, 0f, 0.6f);
						}
					}
					if (HandRef.transform.localPosition.x >= 1.8f && HandRef.transform.localPosition.x <= 2f)
					{
						if (HandRef.transform.localPosition.z < 0f)
						{
							HandRef.transform.localPosition = new Vector3(HandRef.transform.localPosition.x, 0f, 0f);
						}
						if (HandRef.transform.localPosition.z > 1f)
						{
							HandRef.transform.localPosition = new Vector3(HandRef.transform.localPosition.x, 0f, 1f);
						}
					}
					// Outside the crossbar band, x is pinned to a slot: left of 0.5 it is capped
					// at 0.2, right of 1.5 it is raised to at least 1.8, so the lever cannot cut
					// diagonally across.
					if ((HandRef.transform.localPosition.z > 0.6f || HandRef.transform.localPosition.z < 0.4f) && HandRef.transform.localPosition.x >= 0f && HandRef.transform.localPosition.x <= 0.5f)
					{
						if (HandRef.transform.localPosition.x < 0f)
						{
							HandRef.transform.localPosition = new Vector3(0f, 0f, HandRef.transform.localPosition.z);
						}
						if (HandRef.transform.localPosition.x > 0.2f)
						{
							HandRef.transform.localPosition = new Vector3(0.2f, 0f, HandRef.transform.localPosition.z);
						}
					}
					if ((HandRef.transform.localPosition.z > 0.6f || HandRef.transform.localPosition.z < 0.4f) && HandRef.transform.localPosition.x > 0.5f && HandRef.transform.localPosition.x < 1.5f)
					{
						if (HandRef.transform.localPosition.x < 0.8f)
						{
							HandRef.transform.localPosition = new Vector3(0.8f, 0f, HandRef.transform.localPosition.z);
						}
						if (HandRef.transform.localPosition.x > 1.2f)
						{
							HandRef.transform.localPosition = new Vector3(1.2f, 0f, HandRef.transform.localPosition.z);
						}
					}
					if ((HandRef.transform.localPosition.z > 0.6f || HandRef.transform.localPosition.z < 0.4f) && HandRef.transform.localPosition.x >= 1.5f && HandRef.transform.localPosition.x <= 2f)
					{
						if (HandRef.transform.localPosition.x < 1.8f)
						{
							HandRef.transform.localPosition = new Vector3(1.8f, 0f, HandRef.transform.localPosition.z);
						}
						if (HandRef.transform.localPosition.x > 2f)
						{
							HandRef.transform.localPosition = new Vector3(2f, 0f, HandRef.transform.localPosition.z);
						}
					}
					if (HandRef.transform.localPosition.z <= 0.6f || HandRef.transform.localPosition.z >= 0.4f)
					{
						if (HandRef.transform.localPosition.x < 0f)
						{
							HandRef.transform.localPosition = new Vector3(0f, 0f, HandRef.transform.localPosition.z);
						}
						if (HandRef.transform.localPosition.x > 2f)
						{
							HandRef.transform.localPosition = new Vector3(2f, 0f, HandRef.transform.localPosition.z);
						}
					}
				}
			}
			else if (!grabobj.m_isHeld)
			{
				// On release the marker springs over 0.1 s to the nearest end of the crossbar: x
				// at least 1.5 goes to 2, at most 0.5 goes to 0.
				if (HandRef.transform.localPosition.x >= 1.5f)
				{
					HandRef.transform.localPosition = Vector3.SmoothDamp(HandRef.transform.localPosition, new Vector3(2f, 0f, HandRef.transform.localPosition.z), ref handrefref, 0.1f);
				}
				if (HandRef.transform.localPosition.x <= 0.5f)
				{
					HandRef.transform.localPosition = Vector3.SmoothDamp(HandRef.transform.localPosition, new Vector3(0f, 0f, HandRef.transform.localPosition.z), ref handrefref, 0.1f);
				}
				// A lever let go in the middle springs to the crossbar centre (1, 0, 0.5).
				if (HandRef.transform.localPosition.x > 0.5f && HandRef.transform.localPosition.x < 1.5f)
				{
					HandRef.transform.localPosition = Vector3.SmoothDamp(HandRef.transform.localPosition, new Vector3(1f, 0f, 0.5f), ref handrefref, 0.1f);
				}
				// On an outer rail, z springs to whichever end is closer, splitting at 0.5; for
				// example z 0.6 goes to 1.
				if (HandRef.transform.localPosition.x <= 0.5f || HandRef.transform.localPosition.x >= 1.5f)
				{
					if (HandRef.transform.localPosition.z >= 0.5f)
					{
						HandRef.transform.localPosition = Vector3.SmoothDamp(HandRef.transform.localPosition, new Vector3(HandRef.transform.localPosition.x, 0f, 1f), ref handrefref, 0.1f);
					}
					if (HandRef.transform.localPosition.z < 0.5f)
					{
						HandRef.transform.localPosition = Vector3.SmoothDamp(HandRef.transform.localPosition, new Vector3(HandRef.transform.localPosition.x, 0f, 0f), ref handrefref, 0.1f);
					}
				}
			}
			// Corner buckets: z above 0.75 with x above 1.75 gives 4, with x at most 0.25 gives 2;
			// z below 0.25 gives 0 or 3 on the same x split. Between buckets nothing is written,
			// so the last gear persists.
			if (HandRef.transform.localPosition.z > 0.75)
			{
				if (HandRef.transform.localPosition.x > 1.75)
				{
					DR.currentNode = 4;
					VC.currentGear = 4;
					VC.NeutralGear = false;
					gear1.SetActive(false);
					gear2.SetActive(false);
					gear3.SetActive(false);
					gear4.SetActive(false);
					gear5.SetActive(true);
					gear6.SetActive(false);
				}
				if (HandRef.transform.localPosition.x <= 0.25f)
				{
					DR.currentNode = 2;
					VC.currentGear = 2;
					VC.NeutralGear = false;
					gear1.SetActive(true);
					gear2.SetActive(false);
					gear3.SetActive(false);
					gear4.SetActive(false);
					gear5.SetActive(false);
					gear6.SetActive(false);
				}
			}
			if (HandRef.transform.localPosition.z < 0.25)
			{
				if (HandRef.transform.localPosition.x > 1.75)
				{
					DR.currentNode = 0;
					VC.currentGear = 0;
					VC.NeutralGear = false;
					gear1.SetActive(false);
					gear2.SetActive(false);
					gear3.SetActive(false);
					gear4.SetActive(false);
					gear5.SetActive(false);
					gear6.SetActive(true);
				}
				if (HandRef.transform.localPosition.x <= 0.25f)
				{
					DR.currentNode = 3;
					VC.currentGear = 3;
					VC.NeutralGear = false;
					gear1.SetActive(false);
					gear2.SetActive(true);
					gear3.SetActive(false);
					gear4.SetActive(false);
					gear5.SetActive(false);
					gear6.SetActive(false);
				}
			}
			// Only this centre band sets NeutralGear; for example x 1.0 gives node and gear 1
			// whatever z is.
			if (HandRef.transform.localPosition.x > 0.75f && HandRef.transform.localPosition.x < 1.25f)
			{
				DR.currentNode = 1;
				VC.currentGear = 1;
				VC.NeutralGear = true;
				gear1.SetActive(false);
				gear2.SetActive(false);
				gear3.SetActive(true);
				gear4.SetActive(false);
				gear5.SetActive(false);
				gear6.SetActive(false);
			}
			// The shift mesh keeps its roll at zero, and the brake mesh only pitches.
			AxisLookAt(DRGeo.transform, HandRef.transform.position, Vector3.forward);
			AxisLookAtY(HBGeo.transform, HandRefHB.transform.position, Vector3.forward);
			// Latch for the second lever: a trigger press or dropping it below 0.25 releases the
			// latch, and while released the marker follows the hand. Raising it above 0.75 with
			// the trigger let up latches it again.
			if (grabobjHB.m_isHeld)
			{
				if (grabobjHB.m_hand.Input.TriggerFloat > 0.75f || HandRefHB.transform.localPosition.y < 0.25f)
				{
					HB.isOn = false;
				}
				if (!HB.isOn)
				{
					HandRefHB.transform.position = grabobjHB.m_hand.gameObject.transform.position;
				}
				if (HandRefHB.transform.localPosition.y > 0.75f && grabobjHB.m_hand.Input.TriggerFloat <= 0.75f)
				{
					HB.isOn = true;
				}
			}
			// Only the latched state writes VC.brake here; unlatching leaves VC.brake as it was.
			if (HB.isOn)
			{
				VC.brake = true;
				down.SetActive(false);
				click.SetActive(true);
				return;
			}
			if (!HB.isOn)
			{
				down.SetActive(true);
				click.SetActive(false);
			}
		}

		/// <summary>
		/// Alternative shifting used when VC.useFiat131Physics is set. It has no rail or crossbar
		/// constraint: the marker is only boxed to x 0..2, z 0..1, and the slot is chosen from
		/// thirds of x. The brake flag is written every frame in both states.
		/// </summary>
		private void UpdateFiat131Shift()
		{
			if (grabobj.m_isHeld && grabobj.m_hand.Input.TriggerFloat > 0.75f)
			{
				HandRef.transform.position = Vector3.Lerp(HandRef.transform.position, grabobj.m_hand.transform.position, 0.05f);
			}
			Vector3 handPos = HandRef.transform.localPosition;
			handPos.x = Mathf.Clamp(handPos.x, 0f, 2f);
			handPos.y = 0f;
			handPos.z = Mathf.Clamp(handPos.z, 0f, 1f);
			HandRef.transform.localPosition = handPos;
			// -2 marks neutral; any z between 0.25 and 0.75 keeps it.
			int selected = -2;
			if (handPos.z > 0.75f)
			{
				// For example x 1.0 with z 0.9 selects 3. The right top slot gives 5 only under
				// rally physics and is neutral otherwise.
				selected = ((handPos.x < 0.5f) ? 1 : ((handPos.x < 1.5f) ? 3 : (VC.useFiat131RallyPhysics ? 5 : -2)));
			}
			else if (handPos.z < 0.25f)
			{
				selected = ((handPos.x < 0.5f) ? 2 : ((handPos.x < 1.5f) ? 4 : 0));
			}
			// Selecting 0, shown as "R" below, is refused above speed 2 and treated as neutral.
			if (selected == 0 && VC.speed > 2f)
			{
				selected = -2;
			}
			// Neutral is stored as gear 0 plus NeutralGear true, so gear 0 alone does not tell
			// neutral from 0.
			int gear = (selected >= 0) ? selected : 0;
			bool neutral = selected < 0;
			// The shift sound plays once per change, not every frame the lever rests in a slot.
			if (VC.currentGear != gear || VC.NeutralGear != neutral)
			{
				if (VC.carSounds.switchGear != null)
				{
					VC.carSounds.switchGear.Play();
				}
				VC.currentGear = gear;
				VC.NeutralGear = neutral;
			}
			// Rally mode stores the node as selected + 1, so 4 gives 5. Otherwise slots 3 and 4
			// both give node 4, and neutral always gives 1.
			DR.currentNode = (VC.useFiat131RallyPhysics ? (neutral ? 1 : ((selected != 0) ? (selected + 1) : 0)) : (neutral ? 1 : ((selected == 0) ? 0 : ((selected == 1) ? 2 : ((selected == 2) ? 3 : 4)))));
			gear1.SetActive(selected == 1);
			gear2.SetActive(selected == 2);
			gear3.SetActive(neutral);
			gear4.SetActive(selected == 3);
			gear5.SetActive(selected == 4);
			gear6.SetActive(selected == 0);
			if (VC.useFiat131RallyPhysics && DR.gearText != null)
			{
				DR.gearText.text = (neutral ? "N" : ((selected == 0) ? "R" : selected.ToString()));
			}
			AxisLookAt(DRGeo.transform, HandRef.transform.position, Vector3.forward);
			// Same latch rules as in Update, but VC.brake follows the latch both ways and the mesh
			// is aimed after the marker has moved.
			HandRefHB.transform.localPosition = new Vector3(0f, Mathf.Clamp01(HandRefHB.transform.localPosition.y), 0f);
			if (grabobjHB.m_isHeld)
			{
				if (grabobjHB.m_hand.Input.TriggerFloat > 0.75f || HandRefHB.transform.localPosition.y < 0.25f)
				{
					HB.isOn = false;
				}
				if (!HB.isOn)
				{
					HandRefHB.transform.position = grabobjHB.m_hand.transform.position;
				}
				if (HandRefHB.transform.localPosition.y > 0.75f && grabobjHB.m_hand.Input.TriggerFloat <= 0.75f)
				{
					HB.isOn = true;
				}
			}
			VC.brake = HB.isOn;
			down.SetActive(!HB.isOn);
			click.SetActive(HB.isOn);
			AxisLookAtY(HBGeo.transform, HandRefHB.transform.position, Vector3.forward);
		}

		/// <summary>
		/// Rotates tr_self about the axis Cross(pointing, toLook) by the angle between them, so the
		/// directionAxis side faces lookPos, then zeroes local roll. If the two directions are
		/// parallel the angle is 0 and no turn results.
		/// </summary>
		private void AxisLookAt(Transform tr_self, Vector3 lookPos, Vector3 directionAxis)
		{
			Quaternion rotation = tr_self.rotation;
			Vector3 toLook = lookPos - tr_self.position;
			Vector3 pointing = tr_self.rotation * directionAxis;
			Vector3 axis = Vector3.Cross(pointing, toLook).normalized;
			float angle = Vector3.Angle(pointing, toLook);
			tr_self.rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			tr_self.localEulerAngles = new Vector3(tr_self.localEulerAngles.x, tr_self.localEulerAngles.y, 0f);
		}

		/// <summary>
		/// Same aim, but it keeps only local x, so the mesh swings in pitch alone.
		/// </summary>
		private void AxisLookAtY(Transform tr_self, Vector3 lookPos, Vector3 directionAxis)
		{
			Quaternion rotation = tr_self.rotation;
			Vector3 toLook = lookPos - tr_self.position;
			Vector3 pointing = tr_self.rotation * directionAxis;
			Vector3 axis = Vector3.Cross(pointing, toLook).normalized;
			float angle = Vector3.Angle(pointing, toLook);
			tr_self.rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			tr_self.localEulerAngles = new Vector3(tr_self.localEulerAngles.x, 0f, 0f);
		}

		/// <summary>
		/// Boxes currentPosition into the min/max bounds, moves it onto the nearest track segment
		/// when IsOnValidHPath rejects it, then writes the result to both HandRef and
		/// currentPosition.
		/// </summary>
		private void EnforceHLimits()
		{
			Vector3 vector = this.currentPosition;
			vector.x = Mathf.Clamp(vector.x, this.minX, this.maxX);
			vector.z = Mathf.Clamp(vector.z, this.minZ, this.maxZ);
			vector.y = 0f;
			if (!this.IsOnValidHPath(vector))
			{
				vector = this.FindNearestValidPosition(vector);
			}
			this.HandRef.transform.localPosition = vector;
			this.currentPosition = vector;
		}

		/// <summary>
		/// Accepts any z within minZ..maxZ on the outer rails; everywhere else it accepts only the
		/// crossbar band. For example (1, 0, 0.5) passes and (1, 0, 0.8) fails.
		/// </summary>
		private bool IsOnValidHPath(Vector3 position)
		{
			if ((position.x >= 0f && position.x <= 0.2f) || (position.x >= 1.8f && position.x <= 2f))
			{
				return position.z >= this.minZ && position.z <= this.maxZ;
			}
			return position.z <= 0.6f && position.z >= 0.4f && (position.x >= this.minX && position.x <= this.maxX);
		}

		/// <summary>
		/// Strict less-than means that on equal distances the earlier segment wins.
		/// </summary>
		private Vector3 FindNearestValidPosition(Vector3 invalidPosition)
		{
			Vector3 result = invalidPosition;
			float nearestDistance = float.MaxValue;
			for (int i = 0; i < this.validPathways.Length; i += 2)
			{
				Vector3 lineStart = this.validPathways[i];
				Vector3 lineEnd = this.validPathways[i + 1];
				Vector3 nearestPointOnLine = this.GetNearestPointOnLine(lineStart, lineEnd, invalidPosition);
				float distance = Vector3.Distance(invalidPosition, nearestPointOnLine);
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					result = nearestPointOnLine;
				}
			}
			return result;
		}

		/// <summary>
		/// Projects onto the segment and clamps to its ends. For example the segment
		/// (0,0,0)-(0,0,1) and the point (0.3,0,1.4) give 1.4, clamped to 1, so the result is
		/// (0,0,1). A zero-length segment returns lineStart.
		/// </summary>
		private Vector3 GetNearestPointOnLine(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
		{
			Vector3 lineDir = (lineEnd - lineStart).normalized;
			float maxDistance = Vector3.Distance(lineStart, lineEnd);
			float projection = Vector3.Dot(point - lineStart, lineDir);
			projection = Mathf.Clamp(projection, 0f, maxDistance);
			return lineStart + lineDir * projection;
		}

		/// <summary>
		/// Tests this object's own local position, not HandRef's. Within 0.1 of a corner it returns
		/// that corner's index plus one, and otherwise 0.
		/// </summary>
		public int GetCurrentGear()
		{
			for (int i = 0; i < this.gearPositions.Length; i++)
			{
				if (Vector3.Distance(base.transform.localPosition, this.gearPositions[i]) < 0.1f)
				{
					return i + 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Moves this object's own transform to the closest of the four corners; ties keep the
		/// earlier entry.
		/// </summary>
		public void SnapToNearestGear()
		{
			Vector3 localPosition = base.transform.localPosition;
			Vector3 vector = this.gearPositions[0];
			float nearestDistance = Vector3.Distance(localPosition, vector);
			for (int i = 1; i < this.gearPositions.Length; i++)
			{
				float distance = Vector3.Distance(localPosition, this.gearPositions[i]);
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					vector = this.gearPositions[i];
				}
			}
			base.transform.localPosition = vector;
		}

		/// <summary>
		/// The target is clamped before the test, so an out-of-range target is judged at its
		/// clamped point: (5, 0, 0.5) becomes (2, 0, 0.5) and passes.
		/// </summary>
		public bool CanMoveTo(Vector3 targetPos)
		{
			targetPos.y = 0f;
			targetPos.x = Mathf.Clamp(targetPos.x, this.minX, this.maxX);
			targetPos.z = Mathf.Clamp(targetPos.z, this.minZ, this.maxZ);
			return this.IsOnValidHPath(targetPos);
		}
	}
}
