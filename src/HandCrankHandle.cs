/*
 * Each frame, parents this object to the object named objdragged, if one is found, and then clamps
 * its local Y and Z to ±0.05.
 */
using UnityEngine;

namespace PrineRen
{
public class HandCrankHandle : MonoBehaviour
{

	public string objdragged;

	// Update is called once per frame
	void Update()
	{


		if (GameObject.Find(objdragged) != null)
		{
			gameObject.transform.SetParent(GameObject.Find(objdragged).transform);
		}

		// Any clamp also resets local X to 0; for example, (0.01, 0.08, 0) becomes (0, 0.05, 0).
		if (gameObject.transform.localPosition.y > 0.05f)
		{
			gameObject.transform.localPosition = new Vector3(0, 0.05f, gameObject.transform.localPosition.z);
		}
		else if (gameObject.transform.localPosition.y < -0.05f)
		{
			gameObject.transform.localPosition = new Vector3(0, -0.05f, gameObject.transform.localPosition.z);
		}

		if (gameObject.transform.localPosition.z > 0.05f)
		{
			gameObject.transform.localPosition = new Vector3(0, gameObject.transform.localPosition.y, 0.05f);
		}
		else if (gameObject.transform.localPosition.z < -0.05f)
		{
			gameObject.transform.localPosition = new Vector3(0, gameObject.transform.localPosition.y, -0.05f);
		}
	}

}
}
