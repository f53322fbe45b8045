using FistVR;
using UnityEngine;

namespace PrineRen
{
public class FireRopeOB2 : MonoBehaviour
{

    public OpenBoltReceiver gun;

    public GameObject trigger;

    // Use this for initialization
    void Start()
    {

	
    }

    // Update is called once per frame
    void Update()
    {

		// Trigger x strictly between 2 and 88 releases the sear. Below 2 or above 88 engages it.
		// Exactly 2 or 88 changes nothing.
		float a = trigger.transform.localEulerAngles.x;

		if (a > 2)
        {
			if (a < 88)
			{
		    	gun.ReleaseSeer();
		    	return;
			}
        }
		if (a < 2) { gun.EngageSeer(); }
		if (a > 88) { gun.EngageSeer(); }

    }
}
}
