using UnityEngine;
using FistVR;
using PrineRen;

namespace PrineRen

{

	public class AutoAdjustHeight2 : MonoBehaviour
	{
        public GameObject headpos;
		public GameObject headposref;
		public GameObject seatheight;
		public AircraftSeat acs;
		public float lasttime = 5f;
		public float speedmul = 5f;
		
		
		void Start ()
		{
		    
		}
		void Update ()
		{
			// For the first 5 seconds in the seat, each frame moves the seat by the
			// head-to-reference offset times speedmul times deltaTime. For example, an offset of
			// 0.1, speedmul 5 and a 0.011 s frame give about 0.0055 per frame.
			if (acs.is_inseat)
			{
				if (lasttime > 0f)
				{
				
					lasttime =  lasttime - Time.deltaTime;
					headpos.transform.position = GM.CurrentPlayerBody.Head.gameObject.transform.position;
					seatheight.transform.localPosition = new Vector3(seatheight.transform.localPosition.x + (headposref.transform.localPosition.x - headpos.transform.localPosition.x) * speedmul * Time.deltaTime
																   ,seatheight.transform.localPosition.y + (headposref.transform.localPosition.y - headpos.transform.localPosition.y) * speedmul * Time.deltaTime
																   ,seatheight.transform.localPosition.z + (headposref.transform.localPosition.z - headpos.transform.localPosition.z) * speedmul * Time.deltaTime);
				}
				else
				{

				}
			}
			else
			{
				// Leaving the seat resets the timer and the offsets, so the next entry adjusts
				// again.
				lasttime = 5f;
				headpos.transform.localPosition = new Vector3(0,0,0);
				seatheight.transform.localPosition = new Vector3(0,0,0);
			}
		}
	}
}
