using UnityEngine;

namespace PrineRen
{
public class SmokeOnRotate : MonoBehaviour
{
	//rot 넣는 곳

	public GameObject rot;

	public ParticleSystem PS;
    // Use this for initialization
    void Start()
    {

    }


    // Update is called once per frame
    void Update()
    {
	// Above 45 degrees, Play is called every frame. At 45 or below, Stop is called every frame.
	if (rot.transform.localEulerAngles.x > 45)
        {
			PS.Play();
        }
		else if (rot.transform.localEulerAngles.x <= 45)
        {
			PS.Stop();
        }

}
}
}
