/*
 * Aims a turret from two handwheels or two control handles, and ejects a shell when an ejector
 * lever swings open. Each frame it looks up wheels, handles and mounts by name, parents each wheel
 * to its body and hinges it there once, then reads the wheel's spin in its own axes. Spin on the
 * vertical wheel tilts vMount within limits while a round is chambered; spin on the horizontal
 * wheel turns hMount. An idle wheel hands control to its handle, and an empty chamber eases
 * elevation back to about 8 degrees.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class TurretHandCranks : MonoBehaviour
    {
        /// <summary>
        /// Shell object spawned at shelleject when ejector's z angle passes 44 degrees.
        /// </summary>
        public FVRObject shell;
        public Transform shelleject;
        public GameObject ejector;

        /// <summary>
        /// Bodies the horizontal and vertical wheels are parented and hinged to.
        /// </summary>
        public Rigidbody bh;
        public Rigidbody bv;

        /// <summary>
        /// Names found with GameObject.Find each frame; a name that finds nothing leaves the last
        /// reference in place.
        /// </summary>
        public string whid;

        public string wvid;

        public string hMountid;

        public string vMountid;

        public GameObject hch;
        public GameObject hcv;

        public HingeJoint hh;
        public HingeJoint hv;

        public FVRFireArmChamber chamber;

        public Rigidbody hWheel;
        public Rigidbody vWheel;

        public GameObject hMount;
        public GameObject vMount;

        public GameObject audioh;
        public GameObject audiov;

        /// <summary>
        /// Wheel angular velocity in the wheel's own axes; only x, the spin about its axle, drives
        /// aiming.
        /// </summary>
        public Vector3 v_localAngleVelo;
        public Vector3 h_localAngleVelo;

        public JointSpring jsX;
        public JointSpring jsY;

        public string hghid;
        public string hgvid;

        public GameObject hgh;
        public GameObject hgv;

        public Transform anh;
        public Transform anv;

        public Transform anvl;
        public Transform anvr;

        public Transform anhl;
        public Transform anhr;

        public Transform contX;
        public Transform contY;

        /// <summary>
        /// Latch that makes each opening of the ejector spawn one shell.
        /// </summary>
        public bool ejected = false;

        /// <summary>
        /// Gain on elevation: degrees per second for each radian per second of wheel spin.
        /// </summary>
        public float speedV = 10;

        public float speedH = 10;

        private void Awake()
        {
            // JointSpring is a struct, so these values are copied into each hinge when it is
            // created.
            jsX.spring = 0;
            jsX.damper = 10;

            jsY.spring = 0;
            jsY.damper = 10;
        }

        private void Update()
        {
            if (GameObject.Find(hghid) != null)
            {
                hgh = GameObject.Find(hghid);
            }

            if (GameObject.Find(hgvid) != null)
            {
                hgv = GameObject.Find(hgvid);
            }

            if (GameObject.Find(hMountid) != null)
            {
                hMount = GameObject.Find(hMountid);
            }

            if (GameObject.Find(vMountid) != null)
            {
                vMount = GameObject.Find(vMountid);
            }

            // A wheel is adopted only while hch is null: it is parented to bh and its rotation
            // zeroed.
            if ( hch == null && GameObject.Find(whid) != null)
            {
                hch = GameObject.Find(whid);
                hch.transform.SetParent(bh.transform);
                hch.transform.localEulerAngles = new Vector3(0, 0, 0);
            }

            if  (hch != null)
            {
                // Positions are zeroed every frame, pinning wheels and handles to their parents'
                // origins.
                hch.transform.localPosition = new Vector3(0, 0, 0);
            }

            if (hcv != null)
            {
                hcv.transform.localPosition = new Vector3(0, 0, 0);
            }

            if (contX != null)
            {
                contX.transform.localPosition = new Vector3(0, 0, 0);
            }

            if (contY != null)
            {
                contY.transform.localPosition = new Vector3(0, 0, 0);
            }

            if (hcv == null && GameObject.Find(wvid) != null && bv != null)
            {
                hcv = GameObject.Find(wvid);
                hcv.transform.SetParent(bv.transform);
                hcv.transform.localEulerAngles = new Vector3(0, 0, 0);
            }

            // The parent is set again every frame, so the wheel stays under bh whatever moved it.
            if (hch != null)
            {
                if (bh != null)
                {
                    hch.transform.SetParent(bh.transform);
                }

                if (hch.GetComponent<Rigidbody>() != null)
                {
                    hWheel = hch.GetComponent<Rigidbody>();
                    // InverseTransformVector turns world angular velocity into wheel axes, so x
                    // means axle spin however the turret is oriented.
                    h_localAngleVelo = hWheel.transform.InverseTransformVector(hWheel.angularVelocity);
                }
            }

            if (hcv != null)
            {
                if (bv != null)
                {
                    hcv.transform.SetParent(bv.transform);
                }

                if (hcv.GetComponent<Rigidbody>() != null)
                {
                    vWheel = hcv.GetComponent<Rigidbody>();
                    v_localAngleVelo = vWheel.transform.InverseTransformVector(vWheel.angularVelocity);
                }
            }

            // Each hinge is added only once. After that, hh and hv are no longer null.
            // A wheel not found yet waits for its hinge.
            if (hch != null)
            if (hh == null && bh != null)
            {
                hh = hch.AddComponent<HingeJoint>();
                hh.connectedBody = bh;
                // Both anchors sit at the origins, and auto-configuration is off so the connected
                // anchor stays at bh's origin.
                hh.autoConfigureConnectedAnchor = false;
                hh.connectedAnchor = new Vector3(0, 0, 0);
                hh.anchor = new Vector3(0, 0, 0);
                hh.useSpring = false;
                hh.spring = jsX;
            }


            if (hcv != null)
            if (hv == null && bv != null)
            {
                hv = hcv.AddComponent<HingeJoint>();
                hv.connectedBody = bv;
                hv.autoConfigureConnectedAnchor = false;
                hv.connectedAnchor = new Vector3(0, 0, 0);
                hv.anchor = new Vector3(0, 0, 0);
                hv.useSpring = false;
                hv.spring = jsY;
            }

            // The latch gives hysteresis: a swing past 44 fires once and re-arms only below 35, so
            // a lever between 35 and 44 cannot fire again.
            if (!ejected)
            if (ejector.transform.localEulerAngles.z > 44)
            {
                if (shell != null)
                {
                    GameObject shellObject = Instantiate(shell.GetGameObject(), shelleject.transform.position, shelleject.transform.rotation);
                    Rigidbody shellBody = shellObject.GetComponent<Rigidbody>();
                    // VelocityChange ignores mass: the shell gets 10 m/s along its own z axis.
                    shellBody.AddRelativeForce(new Vector3(0, 0, 10), ForceMode.VelocityChange);
                }

                ejected = true;
            }

            if (ejector.transform.localEulerAngles.z < 35)
            {
                ejected = false;
            }

            // With an empty chamber, elevation moves toward 8 degrees at 10 degrees per second,
            // with a dead band from 7.9 to 8.1; from 12 and a 0.02 s frame it becomes 11.8.
            if (!chamber.IsFull)
            {
                if (vMount.transform.localEulerAngles.z > 8.1f)
                {
                    vMount.transform.localEulerAngles = new Vector3(0, 0, vMount.transform.localEulerAngles.z - (10 * Time.deltaTime));
                }
                else if (vMount.transform.localEulerAngles.z < 7.9f)
                {
                    vMount.transform.localEulerAngles = new Vector3(0, 0, vMount.transform.localEulerAngles.z + (10 * Time.deltaTime));
                }
            }
            else if (chamber.IsFull)
            {
                // Spin under 0.01 rad/s either way counts as idle, and the handle takes over
                // below.
                if (v_localAngleVelo.x >= 0.01f || v_localAngleVelo.x <= -0.01f)
                {
                    audiov.SetActive(true);
                    // localEulerAngles reads back in 0 to 360, so these limits clamp elevation to
                    // 0.5 to 15 degrees while the wheel is turning.
                    // A reading above 180 is an angle below 0, so it meets the lower limit.
                    if (vMount.transform.localEulerAngles.z > 15.0f && vMount.transform.localEulerAngles.z < 180f)
                    {
                        vMount.transform.localEulerAngles = new Vector3(0, 0, 15f);
                        vMount.transform.Rotate(0 * Time.deltaTime, 0, 0);
                    }
                    else if (vMount.transform.localEulerAngles.z < 0.5f || vMount.transform.localEulerAngles.z > 180f)
                    {
                        vMount.transform.localEulerAngles = new Vector3(0, 0, 0.5f);
                        vMount.transform.Rotate(0 * Time.deltaTime, 0, 0);
                    }
                    else
                    {
                        // The minus sign makes positive axle spin lower the mount: 2 rad/s with
                        // speedV 10 over 0.02 s turns it -0.4 degrees.
                        vMount.transform.Rotate(new Vector3(0, 0, v_localAngleVelo.x * -speedV * Time.deltaTime));
                    }
                }
                if (v_localAngleVelo.x < 0.01f && v_localAngleVelo.x > -0.01f)
                {
                    if (contX != null)
                    {

                        // Outside the neutral band from 25 to 35 the handle drives elevation at (x
                        // - 30) times -0.05 degrees per second: x = 50 gives -1, x = 10 gives +1.
                        // Readings of 2 or below and 58 or above do nothing.
                        if (contX.transform.localEulerAngles.x >= 35)
                        if (contX.transform.localEulerAngles.x < 58)
                        {
                            audiov.SetActive(true);
                            vMount.transform.Rotate(new Vector3(0, 0, ((contX.transform.localEulerAngles.x - 30) * -0.05f) * Time.deltaTime));
                        }

                        if (contX.transform.localEulerAngles.x <= 25)
                        if (contX.transform.localEulerAngles.x > 2)
                        {
                            audiov.SetActive(true);
                            vMount.transform.Rotate(new Vector3(0, 0, ((contX.transform.localEulerAngles.x - 30) * -0.05f) * Time.deltaTime));
                        }

                        if (contX.transform.localEulerAngles.x < 35)
                        if (contX.transform.localEulerAngles.x > 25)
                        {
                            // Sound switches off only in the neutral band or with no handle;
                            // stopping the wheel alone leaves it playing.
                            audiov.SetActive(false);
                        }
                    }
                    else if (contX == null)
                    {
                        audiov.SetActive(false);
                    }
                }
            }

            if (h_localAngleVelo.x >= 0.01f || h_localAngleVelo.x <= -0.01f)
            {
                audioh.SetActive(true);
                // Traverse is spin times speedH times -2: 1 rad/s at speedH 10 turns hMount -20
                // degrees per second.
                hMount.transform.Rotate(new Vector3(0, h_localAngleVelo.x * speedH * -2f * Time.deltaTime, 0));

            }

            if (h_localAngleVelo.x < 0.01f && h_localAngleVelo.x > -0.01f)
            {
                if (contY != null)
                {
                    // Same neutral band as elevation, but ten times the gain: y = 50 gives +10
                    // degrees/s, and y = 10 gives -10.
                    // A reading above 180 is the handle pushed past 0, not far forward: no turn.
                    if (contY.transform.localEulerAngles.y >= 35)
                    if (contY.transform.localEulerAngles.y < 180)
                    {
                        audioh.SetActive(true);
                        hMount.transform.Rotate(new Vector3(0, ((contY.transform.localEulerAngles.y - 30) * 0.5f) * Time.deltaTime, 0));
                    }
                    // A reading of 0 still turns: (0 - 30) times 0.5 gives -15 degrees per second.
                    if (contY.transform.localEulerAngles.y <= 25)
                    {
                        audioh.SetActive(true);
                        hMount.transform.Rotate(new Vector3(0, ((contY.transform.localEulerAngles.y - 30) * 0.5f) * Time.deltaTime, 0));
                    }

                    // Only the neutral band silences the sound; readings above 180 leave it as it
                    // was.
                    if (contY.transform.localEulerAngles.y < 35)
                        if (contY.transform.localEulerAngles.y > 25)
                        {
                            audioh.SetActive(false);
                        }
                }
                else if (contY == null)
                {
                    audioh.SetActive(false);
                }
            }
        }
    }
}
