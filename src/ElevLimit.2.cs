using UnityEngine;
using FistVR;
using UnityEngine.UI;

namespace PrineRen

{

	public class ElevLimit : MonoBehaviour
	{
        public GameObject MG;
		void Start ()
		{
		    
		}
		
		void Update ()
		{
			// Keeps z in [2, 88]. Whenever it clamps, x and y are reset to 0.
			if(MG.transform.localEulerAngles.z < 2f)
			{
				MG.transform.localEulerAngles = new Vector3(0,0,2);
			}
			else if(MG.transform.localEulerAngles.z > 88f)
			{
				MG.transform.localEulerAngles = new Vector3(0,0,88);
			}
		}
		
	}
}
