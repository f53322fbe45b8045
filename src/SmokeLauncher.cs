/*
 * Plays all four particle systems once per trigger pull, when the trigger's local X angle enters
 * 2–88 degrees.
 */
using UnityEngine;

namespace PrineRen
{
public class SmokeLauncher : MonoBehaviour
{

    public GameObject trigger;
    public ParticleSystem PS1;
	public ParticleSystem PS2;
	public ParticleSystem PS3;
	public ParticleSystem PS4;


    // Use this for initialization
    void Start()
    {

	
    }
    public bool shoot = false;



    // Update is called once per frame
    void Update()
    {

	float triggerAngle = trigger.transform.localEulerAngles.x;

	if (triggerAngle > 2)
        {
			if (triggerAngle < 88)
			{
		    	// shoot latches so the systems play only once; it clears only when the angle goes
		    	// below 2 or above 88.
		    	if (!shoot)
                {
			    	PS1.Play();
					PS2.Play();
					PS3.Play();
					PS4.Play();
			    	shoot = true;
				}
		    	return;
			}
        }
		if (triggerAngle < 2) { shoot = false; }
		if (triggerAngle > 88) { shoot = false; }

    }
}
}
