using UnityEngine;
using FistVR;
using PrineRen;

namespace PrineRen

{
	public class OnlyOne : MonoBehaviour
	{
        /// <summary>
        /// If another FVRPhysicalObject has this GameObject's name, this copy destroys itself, so
        /// the copy that already existed survives.
        /// </summary>
        void OnEnable()
        {
        	int count = 0;
            foreach (FVRPhysicalObject q in FindObjectsOfType<FVRPhysicalObject>())
            {
                count++;
                if(q.gameObject.name == gameObject.name)
                {
                    if(q.gameObject == gameObject)
                    {

                    }
                    else if (q.gameObject != gameObject)
                    {
                        Destroy(gameObject);
                    }
                }

                
            }
        }
			
		
		
		
		void Update ()
		{

		}
		
		
		

	}
}
