/*
 * Moves the player's body model between a standing pose and a seated pose in a vehicle seat.
 * OnTriggerStay records a collider named VehicleSeat as the seat and sets is_seated, which
 * seatdetect may also set or clear; OnTriggerExit clears it. Each FixedUpdate first copies hand,
 * root and sensor positions from their targets. Then it either attaches body and hands to the seat
 * with clamped offsets or, when not seated, returns them under head and handsbase.
 */
using UnityEngine;
using FistVR;


namespace PrineRen
{
    public class seatanimation : MonoBehaviour
    {
        public bool is_seated = false;
        public GameObject seatbody;
        public GameObject seatgeo;
        public GameObject normalbody;
        Collider seat;
        /// <summary>
        /// Transform of the current seat; its child 0 and child 1 are where the left and right feet
        /// go, so a seat needs at least two children.
        /// </summary>
        GameObject sitpos;
        public GameObject head;
        public GameObject headrot;
        public GameObject headGEO;
        public GameObject lockpos;
        public GameObject lowerbody;
        public GameObject helmetreal;
        public GameObject helmetseat;
        public GameObject leftfootsit;
        public GameObject rightfootsit;
        public GameObject hands;
        public GameObject handsbase;
        public GameObject handL;
        public GameObject handR;
        public GameObject handLGeo;
        public GameObject handRGeo;
        public GameObject handLpos;
        public GameObject handRpos;
        public GameObject rootreal;
        public GameObject rootreallock;
        public GameObject rootgeo;
        public GameObject rootgeolock;
        public GameObject sensor;
        void Start()
        {
            
        }
        void OnTriggerStay(Collider other)
        {
            if (other.gameObject.name == "VehicleSeat")
            {
                is_seated = true;
                seat = other;
                sitpos = seat.gameObject;
            }
        }
        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.name == "VehicleSeat")
            {
                is_seated = false;
            }
        }
        void FixedUpdate()
        {
            seatbody.transform.position = head.transform.position;
            // Hands are reset to their targets before the seated branch clamps them, so each step
            // starts from the tracked position and clamping does not build up across steps.
            handL.transform.position = handLpos.transform.position;
            handR.transform.position = handRpos.transform.position;
            handL.transform.eulerAngles = handLpos.transform.eulerAngles;
            handR.transform.eulerAngles = handRpos.transform.eulerAngles;
            handLGeo.transform.position = handL.transform.position;
            handRGeo.transform.position = handR.transform.position;
            rootreal.transform.localPosition = rootreallock.transform.localPosition;
            rootgeo.transform.localPosition = rootgeolock.transform.localPosition;
            // The sensor follows seatbody, which sits at the head when standing and at the clamped
            // seat offset when seated.
            sensor.transform.position = seatbody.transform.position;
            // Seated by seatdetect before this trigger has found its seat, the pose waits for it.
            if (is_seated && seat != null)
            {
                sitpos = seat.gameObject;
                seatgeo.SetActive(true);
                normalbody.SetActive(false);
                helmetreal.SetActive(false);
                helmetseat.SetActive(true);
                seatbody.transform.parent = sitpos.transform;
                handL.transform.parent = sitpos.transform;
                handR.transform.parent = sitpos.transform;
                hands.transform.parent = sitpos.transform;
                // The hands holder and the clamped offsets are in the seat's local space; for
                // example a seatbody local Y of 450 becomes 435 and an X of -20 becomes -10,
                // keeping the body inside a small box relative to the seat.
                hands.transform.localPosition = new Vector3(0, 375, 0);
                float seatX = Mathf.Clamp(seatbody.transform.localPosition.x, -10, 10);
                float seatY = Mathf.Clamp(seatbody.transform.localPosition.y, 400, 435);
                float seatZ = Mathf.Clamp(seatbody.transform.localPosition.z, -75, -55);
                float handLX = Mathf.Clamp(handL.transform.localPosition.x, -50, 45);
                float handLY = Mathf.Clamp(handL.transform.localPosition.y, 300, 460);
                float handLZ = Mathf.Clamp(handL.transform.localPosition.z, -80, 10);
                float handRX = Mathf.Clamp(handR.transform.localPosition.x, -45, 50);
                float handRY = Mathf.Clamp(handR.transform.localPosition.y, 300, 460);
                float handRZ = Mathf.Clamp(handR.transform.localPosition.z, -80, 10);
                seatbody.transform.localPosition = new Vector3(seatX, seatY, seatZ);
                headGEO.transform.eulerAngles = headrot.transform.eulerAngles;
                // lockpos takes pitch and roll from the seat but yaw from headrot, so only turning
                // the head sideways changes it.
                lockpos.transform.eulerAngles = new Vector3(sitpos.transform.eulerAngles.x, headrot.transform.eulerAngles.y, sitpos.transform.eulerAngles.z);
                handL.transform.localPosition = new Vector3(handLX, handLY, handLZ);
                handR.transform.localPosition = new Vector3(handRX, handRY, handRZ);
                seatbody.transform.eulerAngles = new Vector3(sitpos.transform.eulerAngles.x, sitpos.transform.eulerAngles.y, sitpos.transform.eulerAngles.z);
                lowerbody.transform.eulerAngles = new Vector3(sitpos.transform.eulerAngles.x, sitpos.transform.eulerAngles.y, sitpos.transform.eulerAngles.z);
                rightfootsit.transform.position = sitpos.transform.GetChild(1).position;
                leftfootsit.transform.position = sitpos.transform.GetChild(0).position;
            }
            // Runs on every step while not seated, clearing seat so a seat found earlier is not
            // reused, and re-zeroing seatbody and hands under head and handsbase.
            if (is_seated == false)
            {
                seat = null;
                sitpos = null;
                seatgeo.SetActive(false);
                normalbody.SetActive(true);
                helmetreal.SetActive(true);
                helmetseat.SetActive(false);
                seatbody.transform.parent = head.transform;
                seatbody.transform.localEulerAngles = new Vector3(0, 0, 0);
                seatbody.transform.localPosition = new Vector3(0, 0, 0);
                handL.transform.parent = hands.transform;
                handR.transform.parent = hands.transform;
                hands.transform.parent = handsbase.transform;
                hands.transform.localEulerAngles = new Vector3(0, 0, 0);
                hands.transform.localPosition = new Vector3(0, 0, 0);
            }
        }
    }
}
