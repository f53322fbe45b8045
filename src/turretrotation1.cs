/*
 * Drives a turret and open-bolt gun from a hand object found by name. Each frame Update locks
 * rigcomt to rigcomtlock and looks up the turret parts and the hand by name. It parents the hand
 * under handb and, on the first find, joins it to rigcomt with a spring. The clamped hand offset
 * then sets yaw and pitch, with seat and hatch angles choosing between free aiming and easing yaw
 * back to zero.
 */
using UnityEngine;
using FistVR;
using BepInEx;
using BepInEx.Configuration;


namespace PrineRen
{
    public class turretrotation1 : MonoBehaviour
    {
        public GameObject seatrot;
        public GameObject hatch;

        public GameObject turretX;
        public GameObject turretY;
        public GameObject trigger;

        public float lowlimit = 2.0f;
        public float highlimit = 52.0f;

        public float rotX = 180.0f;
        public float rotY = 10.0f;

        public FistVR.OpenBoltReceiver gun;

        public GameObject followhands;

        private void Start()
        {
        }

        public string handb;
        public string handid;
        public string X;
        public string Y;
        public SpringJoint SJ;

        public Rigidbody rigcomt;
        public Transform rigcomtlock;

        void Update()
        {
            rigcomt.isKinematic = false;
            rigcomt.useGravity = false;

            rigcomt.gameObject.transform.localEulerAngles = rigcomtlock.transform.localEulerAngles;
            rigcomt.gameObject.transform.localPosition = rigcomtlock.transform.localPosition;

            turretX = GameObject.Find(X);
            turretY = GameObject.Find(Y);

            if (GameObject.Find(handid) != null) {
            followhands = GameObject.Find(handid);
                followhands.transform.SetParent(GameObject.Find(handb).transform);

                // The joint is added only once, because SJ keeps it; zero min and max distance
                // make the spring pull the hand toward rigcomt.
                if (SJ == null)
                {                
                    followhands.transform.localPosition = new Vector3(0, 0.027f, 0);
                    SJ = followhands.AddComponent(typeof(SpringJoint)) as SpringJoint;
                    SJ.connectedBody = rigcomt;
                    SJ.spring = 2500f;
                    SJ.damper = 10f;
                    SJ.tolerance = 0f;
                    SJ.maxDistance = 0f;
                    SJ.minDistance = 0f;
                }

                hx = followhands.transform.localPosition.x;
                hz = 0;
                // The clamp is written back to the hand below, which caps free yaw at 1500 × 0.1 =
                // 150 degrees per second.
                if (hx > 0.1f)
                {
                    hx = 0.1f;
                }
                else if (hx < -0.1f)
                {
                    hx = -0.1f;
                }

                // With hatch and seat both past 45 the hand moves vertically within 0.002..0.052;
                // otherwise it is held at 0.027, where the joint was placed.
                if (hatch.transform.localEulerAngles.x > 45 && seatrot.transform.localEulerAngles.x > 45)     
                    { 
                    hy = followhands.transform.localPosition.y;
                    if(hy > 0.052f)
                    {
                        hy = 0.052f;
                    }
                    else if (hy < 0.002f)
                    {
                        hy = 0.002f;
                    }
                    }
                else if (hatch.transform.localEulerAngles.x < 45 || seatrot.transform.localEulerAngles.x < 45)
                    {
                        hy = 0.027f;
                    }
                followhands.transform.localPosition = new Vector3(hx, hy, hz);
            }

            // At exactly 2 or 88 degrees neither branch runs, so the sear is left as it was.
            if (trigger.transform.localEulerAngles.x > 2 && trigger.transform.localEulerAngles.x < 88)
                {
                   gun.ReleaseSeer();
                }
            else if (trigger.transform.localEulerAngles.x < 2 || trigger.transform.localEulerAngles.x > 88)
                {
                    gun.EngageSeer();
                }

            // Seat below 45 with hatch above 45 eases yaw back to 0 over about one second.
            if (seatrot.transform.localEulerAngles.x < 45 && hatch.transform.localEulerAngles.x > 45)
                {
                turretX.transform.localEulerAngles = new Vector3(0, Mathf.SmoothDampAngle(turretX.transform.localEulerAngles.y, 0, ref refx, 1), 0);
            }
            else if (seatrot.transform.localEulerAngles.x > 45 || hatch.transform.localEulerAngles.x < 45)
                {
                 turretX.transform.localEulerAngles = new Vector3(0, turretX.transform.localEulerAngles.y + (1500 * followhands.transform.localPosition.x * Time.deltaTime ), 0);
                }

            // Target pitch is 1000 times the hand's y, so 0.027 gives 27 degrees, eased over two
            // seconds; only the applied angle is clamped, yrot is not.
            yrot = Mathf.SmoothDamp(yrot, followhands.transform.localPosition.y * 1000, ref refy, 2);
            turretY.transform.localEulerAngles = new Vector3(0, 0, yrot);

            if (turretY.transform.localEulerAngles.z > highlimit)
            {
                turretY.transform.localEulerAngles = new Vector3(0, 0, highlimit);
            }
            else if (turretY.transform.localEulerAngles.z < lowlimit)
            {
                turretY.transform.localEulerAngles = new Vector3(0, 0, lowlimit);
            }
        }

        /// <summary>
        /// These values persist between frames; refx and refy are the velocities the SmoothDamp
        /// calls update by reference.
        /// </summary>
        public float hx = 0;
        public float hy = 0;
        public float hz = 0;
        public float refx = 0;
        public float refy = 0;

        public float xrot = 0;
        public float yrot = 0;


    }
}
