using UnityEngine;

namespace PrineRen
{
public class ElevLimit : MonoBehaviour
{

    public GameObject MG;

    // Use this for initialization
    void Start()
    {

	
    }

    // Update is called once per frame
    void Update()
    {

	// Keeps MG's local z rotation between 2 and 88 degrees. Whenever a clamp applies, x and y are
	// reset to 0.
	float elevation = MG.transform.localEulerAngles.z;
	// A reading above 180 is an angle below 0, so it meets the lower limit.
	if (elevation > 180) { elevation -= 360; }
		if (elevation < 2)
		{
			MG.transform.localEulerAngles = new Vector3(0, 0, 2);
		}
		else if (elevation > 88)
        {
			MG.transform.localEulerAngles = new Vector3(0, 0, 88);
        }

    }
}
}
