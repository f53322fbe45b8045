/*
 * Links an AircraftSeat to the seated pose: when a HeadSensor enters, its seatanimation is stored
 * and is marked seated while seat.isplayerrotated holds. Once that flag drops, it is unmarked and
 * the link is cleared, so a head has to enter again before the next seating.
 */
using UnityEngine;
using FistVR;

namespace PrineRen
{
    public class seatdetect : MonoBehaviour
    {
        public AircraftSeat seat;
        public bool isHead = false;
        public seatanimation sa = null;
        public GameObject head = null;
        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.name == "HeadSensor")
            {
                isHead = true;
                head = other.gameObject;
                sa = head.GetComponent<seatanimation>();
            }
        }
        void Update()
        {
            if (seat.isplayerrotated && isHead && head != null && sa != null)
            {
                sa.is_seated = true;
            }
            if (!(seat.isplayerrotated))
            {
                isHead = false;
                if (sa != null)
                {
                    sa.is_seated = false;
                }
                head = null;
                sa = null;
            }
        }
    }
}
