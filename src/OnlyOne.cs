/*
 * On enable, destroys its own GameObject when another active FVRPhysicalObject's GameObject has
 * the same name.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
public class OnlyOne : MonoBehaviour
{
    // Use this for initialization
    void OnEnable()
    {
	foreach (Object o in FindObjectsOfType(typeof(FVRPhysicalObject)))
	{
	    FVRPhysicalObject physObj = (FVRPhysicalObject) o;
	    if (physObj.gameObject.name == gameObject.name)
	    {
		if (physObj.gameObject == gameObject)
		{

		}
		else if (physObj.gameObject != gameObject)
		{
		    // Destroy is deferred, so the loop keeps running.
		    Destroy(gameObject);
		}
	    }

	}
    }

    // Update is called once per frame
    void Update()
    {

    }
}
}
