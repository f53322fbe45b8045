using UnityEngine;
using PrineRen;

namespace PrineRen

{

	public class HandCrankHandle : MonoBehaviour 
	{
        public string objdragged;
		
		void Update()
		{
            // Re-parents to the object named objdragged every frame it can be found, doing two
            // scene searches per frame.
            if(GameObject.Find(objdragged) != null)
            {
                gameObject.transform.SetParent(GameObject.Find(objdragged).transform);
            }
			// Keeps y and z within ±0.05 in local space. x is set to 0 only on frames where a
			// clamp happens.
			if (transform.localPosition.y > 0.05f)
			{
				transform.localPosition = new Vector3(0, 0.05f, transform.localPosition.z);
			}
			else if (transform.localPosition.y < -0.05f)
			{
				transform.localPosition = new Vector3(0, -0.05f, transform.localPosition.z);
			}
			if (transform.localPosition.z > 0.05f)
			{
				transform.localPosition = new Vector3(0, transform.localPosition.y, 0.05f);
			}
			else if (transform.localPosition.z < -0.05f)
			{
				transform.localPosition = new Vector3(0, transform.localPosition.y, -0.05f);
			}
		}
		
	}
}
