/*
 * Each physics step casts a ray forward from this object against layerMask and turns the hit
 * distance into a range index from 0 to 29. When the switch is turned past 45 degrees, it writes
 * that index as the scope's zero distance; with no hit, nothing changes.
 */
using FistVR;
using UnityEngine;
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
        void Start()
        {

        }

        //找到Direction组件

        public void Awake()

        {
            Direction = gameObject.transform;

        }

        public void FixedUpdate()
        {
            {

                {

                    RaycastHit raycastHit;
                    if (!Physics.Raycast(transform.position, transform.TransformDirection(Vector3.forward), out raycastHit, float.PositiveInfinity, layerMask)) return;
                    var distance = raycastHit.distance;
                    // Every 100 units past the first 100 adds one step. A 450 hit gives 3.5, which
                    // truncates to index 3, and anything under 100 gives 0.
                    cal = distance / 100 - 1;
                    if (cal < 0)
                    {
                        cal = 0;
                    }
                    else if (cal > 29)
                    {
                        cal = 29;
                    }
                    rangenum = (int)cal;
                    // localEulerAngles.x is reported in 0 to 360, so a switch tilted back to 300
                    // also counts as past 45.
                    if (Triggerswitch.transform.localEulerAngles.x > 45)
                    {
                        scope.ZeroDistanceIndex = rangenum;
                    }

                }


            }
        }
    }

}
