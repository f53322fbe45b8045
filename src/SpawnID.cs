/*
 * Spawns the assembly's parts in Awake and holds them together every frame. A part is instantiated
 * from its FVRObject only when GameObject.Find returns nothing for its id name and, for most
 * parts, only when its anchor object is found; otherwise the existing one is used. Awake keeps the
 * cv and ch clones and joins them to the rig with joints. Update, which runs only while
 * bmptswitch.isBMPT is false, reparents those clones, gives each handle a crank joint once, and
 * snaps the turret and cannon to their anchors; the turret is stored in t for BMPTSwtich.
 */
using UnityEngine;
using FistVR;


namespace PrineRen
{
	public class SpawnID : MonoBehaviour
	{

		public FVRObject turret;
		public FVRObject cannon;
		public FVRObject wh; //HORIZONTAL ROTATE WHEEL
		public FVRObject wv; //VERTICAL ROTATE WHEEL
		public string bh;
		public string bv;



		/// <summary>
		/// Set by Update to the object named turretid; BMPTSwtich.FixedUpdate hides it in BMPT mode
		/// and shows it otherwise.
		/// </summary>
		public GameObject t;
		public GameObject g;

		public string whid;
		public string wvid;
		public string turretid;
		public string cannonid;

		public string turretposid;
		public string cannonposid;


		public string chid;
		public string cvid;
		public FVRObject ch;
		public FVRObject cv;
		public string chhid;
		public string cvhid;

		/// <summary>
		/// Names of the object whose Rigidbody holds the ConfigurableJoints (rigcontLOW) and of the
		/// object that receives the SpringJoints (rigcontUP); both must exist when a cable part is
		/// spawned, because the result of Find is dereferenced.
		/// </summary>
		public string rigcontLOW;
		public string rigcontUP;

		/// <summary>
		/// These hold only the clones made in Awake, so Update reparents only parts spawned by this
		/// component.
		/// </summary>
		public GameObject chobj;
		public GameObject cvobj;


		public FVRObject hhandle;
		public string hposid;

		public string hcrankid;
		public string hhandleid;
		public GameObject hhandleobj;
		public Rigidbody hrig;
		public ConfigurableJoint hcj;


		public FVRObject
		    hand;
		public string handb;
		public string handid;


		public FVRObject
		    vhandle;
		public string vposid;

		public string vcrankid;
		public string vhandleid;
		public GameObject vhandleobj;
		public Rigidbody vrig;
		public ConfigurableJoint vcj;


		public string
		    lsb;
		public string
		    rsb;
		public string stl;
		public string str;
		public FVRObject ls;
		public FVRObject rs;

		
		public BMPTSwtich bmptswitch;
	

		/// <summary>
		/// Runs once, before Start; GameObject.Find sees only active objects, so an inactive
		/// existing part counts as absent.
		/// </summary>
		private void Awake()
		{
			if (GameObject.Find(stl) == null)
			{
				if (GameObject.Find(lsb) != null)
				{
					GameObject.Instantiate(ls.GetGameObject(), GameObject.Find(lsb).transform.position, GameObject.Find(lsb).transform.rotation);
				}
			}

			if (GameObject.Find(str) == null)
			{
				if (GameObject.Find(rsb) != null)
				{
					GameObject.Instantiate(rs.GetGameObject(), GameObject.Find(rsb).transform.position, GameObject.Find(rsb).transform.rotation);
				}

			}


			if (GameObject.Find(handid) == null)
			{
				// Unlike the other parts, this one needs no anchor: it is parented to this object
				// and keeps the prefab's local placement.
				GameObject.Instantiate(hand.GetGameObject(), gameObject.transform);
			}



			if (GameObject.Find(turretid) == null)
			{
				if (GameObject.Find(turretposid) != null)
				{
					GameObject.Instantiate(turret.GetGameObject(), GameObject.Find(turretposid).transform.position, GameObject.Find(turretposid).transform.rotation);
				}
			}



			if (GameObject.Find(cannonid) == null)
			{
				if (GameObject.Find(cannonposid) != null)
				{
					GameObject.Instantiate(cannon.GetGameObject(), GameObject.Find(cannonposid).transform.position, GameObject.Find(cannonposid).transform.rotation);

				}

			}


			if (GameObject.Find(whid) == null)
			{
				if (GameObject.Find(bh) != null)
				{
					GameObject.Instantiate(wh.GetGameObject(), GameObject.Find(bh).transform.position, GameObject.Find(bh).transform.rotation);

				}

			}


			if (GameObject.Find(wvid) == null)
			{
				if (GameObject.Find(bv) != null)
				{
					GameObject.Instantiate(wv.GetGameObject(), GameObject.Find(bv).transform.position, GameObject.Find(bv).transform.rotation);

				}
			}



			// Handle Instantiate
			if (GameObject.Find(hhandleid) == null)
			{
				if (GameObject.Find(hposid) != null)
				{
					// Handles are parented to their anchors; Update later joins each one to its
					// crank.
					GameObject.Instantiate(hhandle.GetGameObject(), GameObject.Find(hposid).transform);
				}
			}
			// Vcrank Instantiate
			if (GameObject.Find(vhandleid) == null)
			{
				if (GameObject.Find(vposid) != null)
				{
					GameObject.Instantiate(vhandle.GetGameObject(), GameObject.Find(vposid).transform);

				}
			}



			if (GameObject.Find(cvid) == null)
			{
				if (GameObject.Find(cvhid) != null)
				{
					cvobj = GameObject.Instantiate(cv.GetGameObject(), GameObject.Find(cvhid).transform.position, GameObject.Find(cvhid).transform.rotation);
					// Locking linear motion and freeing all rotation makes a ball joint: the
					// clone's origin is held at connectedAnchor, given in rigcontLOW's local
					// space.
					ConfigurableJoint cj = cvobj.AddComponent<ConfigurableJoint>();
					cj.connectedBody = GameObject.Find(rigcontLOW).GetComponent<Rigidbody>();
					cj.autoConfigureConnectedAnchor = false;
					cj.connectedAnchor = new Vector3(-0.1459999f, -0.01984214f, 0.02967263f);
					cj.xMotion = ConfigurableJointMotion.Locked;
					cj.yMotion = ConfigurableJointMotion.Locked;
					cj.zMotion = ConfigurableJointMotion.Locked;
					cj.angularXMotion = ConfigurableJointMotion.Free;
					cj.angularYMotion = ConfigurableJointMotion.Free;
					cj.angularZMotion = ConfigurableJointMotion.Free;

					GameObject cablecont = GameObject.Find(rigcontUP);
					// The SpringJoint goes on the rigcontUP object and pulls toward
					// connectedAnchor in the clone's local space, with spring 50 and damper 10.
					SpringJoint cableSpring = cablecont.AddComponent<SpringJoint>();
					cableSpring.connectedBody = cvobj.GetComponent<Rigidbody>();
					cableSpring.autoConfigureConnectedAnchor = false;
					cableSpring.connectedAnchor = new Vector3(0.146f, 1.008082f, -0.0372493f);
					cableSpring.spring = 50;
					cableSpring.damper = 10;

				}
			}


			if (GameObject.Find(chid) == null)
			{
				if (GameObject.Find(chhid) != null)
				{
					// Same setup as the cv block, with its own connected anchors.
					chobj = GameObject.Instantiate(ch.GetGameObject(), GameObject.Find(chhid).transform.position, GameObject.Find(chhid).transform.rotation);
					ConfigurableJoint cj = chobj.AddComponent<ConfigurableJoint>();
					cj.connectedBody = GameObject.Find(rigcontLOW).GetComponent<Rigidbody>();
					cj.autoConfigureConnectedAnchor = false;
					cj.connectedAnchor = new Vector3(0.154f, -0.01984214f, 0.02967263f);
					cj.xMotion = ConfigurableJointMotion.Locked;
					cj.yMotion = ConfigurableJointMotion.Locked;
					cj.zMotion = ConfigurableJointMotion.Locked;
					cj.angularXMotion = ConfigurableJointMotion.Free;
					cj.angularYMotion = ConfigurableJointMotion.Free;
					cj.angularZMotion = ConfigurableJointMotion.Free;


					GameObject cablecont = GameObject.Find(rigcontUP);
					SpringJoint cableSpring = cablecont.AddComponent<SpringJoint>();
					cableSpring.connectedBody = chobj.GetComponent<Rigidbody>();
					cableSpring.autoConfigureConnectedAnchor = false;
					cableSpring.connectedAnchor = new Vector3(-0.1539999f, 1.008082f, -0.0372493f);
					cableSpring.spring = 50;
					cableSpring.damper = 10;


				}
			}


		}


		// Update is called once per frame
		void Update()
		{
			// While BMPT mode is on, none of this runs, so the turret and cannon are not snapped
			// or clamped.
			if (!bmptswitch.isBMPT)
			{ 
				// Handles may appear after Awake, so they are looked up each frame until found and
				// then cached.
				if (hhandleobj == null)
				{
					if (GameObject.Find(hhandleid) != null)
					{
						hhandleobj = GameObject.Find(hhandleid);


					}
				}


				if (vhandleobj == null)
				{
					if (GameObject.Find(vhandleid) != null)
					{
						vhandleobj = GameObject.Find(vhandleid);
					}

				}

				//ch,cv parenting obj
				if (cvobj != null)
				{
					if (GameObject.Find(cvhid) != null)
					{
						// Reparenting every frame keeps the clone under its anchor, and zeroing
						// local Y and Z leaves it turning only about its local X axis.
						cvobj.transform.SetParent(GameObject.Find(cvhid).transform);
						cvobj.transform.localEulerAngles = new Vector3(cvobj.transform.localEulerAngles.x, 0, 0);
					}
				}

				if (chobj != null)
				{
					if (GameObject.Find(chhid) != null)
					{
						chobj.transform.SetParent(GameObject.Find(chhid).transform);
						chobj.transform.localEulerAngles = new Vector3(chobj.transform.localEulerAngles.x, 0, 0);
					}
				}



				if (hcj == null)
				{
					if (GameObject.Find(hcrankid) != null)
					{
						// Needs hhandleobj to have been found above. The joint pins the handle's
						// origin to connectedAnchor on the crank's Rigidbody with rotation free,
						// and once hcj is set no second joint is added.
						hcj = hhandleobj.AddComponent<ConfigurableJoint>();
						hcj.connectedBody = GameObject.Find(hcrankid).GetComponent<Rigidbody>();
						hcj.autoConfigureConnectedAnchor = false;

						hcj.connectedAnchor = new Vector3(0.03125001f, -0.0155f, 0);
						hcj.anchor = new Vector3(0f, 0f, 0f);
						hcj.xMotion = ConfigurableJointMotion.Locked;
						hcj.yMotion = ConfigurableJointMotion.Locked;
						hcj.zMotion = ConfigurableJointMotion.Locked;
						hcj.angularXMotion = ConfigurableJointMotion.Free;
						hcj.angularYMotion = ConfigurableJointMotion.Free;
						hcj.angularZMotion = ConfigurableJointMotion.Free;
					}
				}

				if (vcj == null)
				{
					if (GameObject.Find(vcrankid) != null)
					{
						vcj = vhandleobj.AddComponent<ConfigurableJoint>();
						vcj.connectedBody = GameObject.Find(vcrankid).GetComponent<Rigidbody>();
						vcj.autoConfigureConnectedAnchor = false;

						vcj.connectedAnchor = new Vector3(0.002583335f, -0.006749998f, 0);
						vcj.anchor = new Vector3(0f, 0f, 0f);
						vcj.xMotion = ConfigurableJointMotion.Locked;
						vcj.yMotion = ConfigurableJointMotion.Locked;
						vcj.zMotion = ConfigurableJointMotion.Locked;
						vcj.angularXMotion = ConfigurableJointMotion.Free;
						vcj.angularYMotion = ConfigurableJointMotion.Free;
						vcj.angularZMotion = ConfigurableJointMotion.Free;


					}
				}



				if (hhandleobj != null)
				{
					if (GameObject.Find(hposid) != null)
					{
						// Kept non-kinematic while the anchor exists, so the handle stays under
						// physics and its joint can act.
						hhandleobj.GetComponent<Rigidbody>().isKinematic = false;

					}

				}

				if (vhandleobj != null)
				{
					if (GameObject.Find(vposid) != null)
					{
						vhandleobj.GetComponent<Rigidbody>().isKinematic = false;

					}

				}


				if (GameObject.Find(turretid) != null)
				{
					t = GameObject.Find(turretid);
					// turretposid must name an existing object here. The turret snaps to the
					// anchor's origin and keeps only its local yaw.
					t.transform.SetParent(GameObject.Find(turretposid).transform);
					t.transform.localPosition = new Vector3(0, 0, 0);
					t.transform.localEulerAngles = new Vector3(0, t.transform.localEulerAngles.y, 0);


					if (GameObject.Find(cannonid) != null)
					{
						g = GameObject.Find(cannonid);
						g.transform.SetParent(GameObject.Find(cannonposid).transform);
						g.transform.localPosition = new Vector3(0, 0, 0);
						// Elevation about local Z is clamped to 0.5–15 degrees; for example, a
						// reading of 359 becomes -1 and is raised to 0.5, 20 becomes 15, and 10 is
						// kept.
						float cannonAngle = g.transform.localEulerAngles.z;
						// A reading above 180 is an angle below 0, so it meets the lower limit.
						if (cannonAngle > 180) { cannonAngle -= 360; }
						if (cannonAngle > 15) { cannonAngle = 15; }
						else if (cannonAngle < 0.5f) { cannonAngle = 0.5f; }
						g.transform.localEulerAngles = new Vector3(0, 0, cannonAngle);
					}


				}
			}

		}

	}

}
