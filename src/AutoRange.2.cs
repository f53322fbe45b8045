using UnityEngine;
using FistVR;
using PrineRen;
using UnityEngine.UI;

namespace PrineRen

{

	public class AutoRange : MonoBehaviour
	{
		public PIPScopeController scope;
		public GameObject Triggerswitch;
		public int rangenum;
		public float cal;
		public Text text;
		public Transform Direction;
		public LayerMask layerMask;
		
		
		void Start ()
		{
		    
		}
		public void Awake()
		{
			Direction = gameObject.transform;
		}
		public void FixedUpdate()
		{
			RaycastHit raycastHit;
			// A miss leaves the previous range index in place.
			if (!Physics.Raycast(base.transform.position, base.transform.TransformDirection(Vector3.forward), out raycastHit, float.PositiveInfinity, (int)layerMask))
			{
				
			}
			else
			{
				float distance = raycastHit.distance;
                // The distance is divided by 100, reduced by 1, clamped to [0, 29], then
                // truncated. A hit at 450 units gives 3.5, so index 3. Anything under 200 units
                // gives 0.
                cal = distance / 100f - 1f;
				if (cal < 0f)
				{
					cal = 0f;
				}
				else if (cal > 29f)
				{
					cal = 29f;
				}
                rangenum = (int)cal;
				
				// The index is written to the scope only while the switch is past 45 degrees.
				if (Triggerswitch.transform.localEulerAngles.x > 45)
				{
					scope.ZeroDistanceIndex = rangenum;
				}
				
			}
		}
		
	}
}
