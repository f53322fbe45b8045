using UnityEngine;

namespace PrineRen
{
	public class LockExceptXAxis : MonoBehaviour
	{

	// Update is called once per frame
	void Update()
	{
		// Zeroes y and z every frame, so the object can turn only about its local x axis.
		gameObject.transform.localEulerAngles = new Vector3(gameObject.transform.localEulerAngles.x, 0, 0);


	}
}
}
