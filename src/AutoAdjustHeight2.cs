/*
 * While the player is seated, shifts the seat-height object for a limited time so the tracked head
 * marker converges on a reference point, and resets everything when the player leaves the seat.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class AutoAdjustHeight2 : MonoBehaviour
    {
        public GameObject headpos;
        public GameObject headposref;
        public GameObject seatheight;
        public AircraftSeat acs;
        public float lasttime = 5;
        public float speedmul = 5;
        void Start()
        {
                
        }

        // Update is called once per frame
        void Update()
        {
            if (acs.is_inseat)
            {
                if (lasttime > 0)
                {
                    // Counts down frame time. The shift runs only while this is above zero, so
                    // with the default of 5 it stops about five seconds after sitting.
                    lasttime -= Time.deltaTime;
                    headpos.transform.position = GM.CurrentPlayerBody.Head.gameObject.transform.position;
                    // Each axis moves by the reference-minus-head local offset times speedmul
                    // times frame time. An offset of 0.2 with speedmul 5 at a 0.02 s frame moves
                    // it 0.02 that frame.
                    seatheight.transform.localPosition = new Vector3(
                        seatheight.transform.localPosition.x + (headposref.transform.localPosition.x - headpos.transform.localPosition.x) * speedmul * Time.deltaTime,
                        seatheight.transform.localPosition.y + (headposref.transform.localPosition.y - headpos.transform.localPosition.y) * speedmul * Time.deltaTime,
                        seatheight.transform.localPosition.z + (headposref.transform.localPosition.z - headpos.transform.localPosition.z) * speedmul * Time.deltaTime);
                }


            }
            else
            {
                // Rearms the timer and clears both offsets so the next sit starts the adjustment
                // from zero.
                lasttime = 5;
                headpos.transform.localPosition = new Vector3(0, 0, 0);
                seatheight.transform.localPosition = new Vector3(0, 0, 0);

            }
        }
    }
}
