/*
 * Adjusts a night-vision helmet for a large gear piece found by the name Gearbig. Each physics
 * step, while no reference is held, it searches for that object. Once found, it applies one
 * fitting: it moves and scales main, scales nvg, and optionally angles and shrinks the arms and
 * tightens the rear clip of both scopes. When the reference becomes null again, as Unity reports
 * for a destroyed object, the fitting is undone. onhead makes each change apply only once per
 * transition.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class bighelmet : MonoBehaviour
    {
        public GameObject main;
        public GameObject l;
        public GameObject r;
        public GameObject nvg;
        public PIPScope caml;
        public PIPScope camr;
        public GameObject gearb;
        public Vector3 movepos;
        public Vector3 scale;
        public Vector3 scaleNVG;
        public bool onhead = false;
        public bool shouldChangeNVGArm = true;
        public void FixedUpdate()
        {
            if (gearb!=null)
            {
                if (!onhead)
                {
                    if (shouldChangeNVGArm)
                    {
                        // The arms turn 10 degrees in opposite directions about z, with x and y
                        // zeroed. The revert subtracts the same amounts, so a pair of transitions
                        // returns z to where it started.
                        l.transform.localEulerAngles = new Vector3(0, 0, l.transform.localEulerAngles.z + 10f);
                        r.transform.localEulerAngles = new Vector3(0, 0, r.transform.localEulerAngles.z - 10f);
                        caml.cameraClipRearLens = 0.05f;
                        camr.cameraClipRearLens = 0.05f;
                        l.transform.localScale = new Vector3(0.5f, 0.5f, 1); 
                        r.transform.localScale = new Vector3(0.5f, 0.5f, 1); 
                    }
                    nvg.gameObject.transform.localScale = scaleNVG;
                    main.gameObject.transform.localPosition = movepos;
                    main.transform.localScale = scale;
                    onhead = true;
                }
            }
            else if (gearb==null)
            {
                // GameObject.Find runs every step while nothing is held and only finds active
                // objects. If it succeeds, the fitting applies on the next step.
                gearb = GameObject.Find("Gearbig");
                if (onhead)
                {
                    if (shouldChangeNVGArm)
                    {
                        l.transform.localEulerAngles = new Vector3(0, 0, l.transform.localEulerAngles.z - 10f);
                        r.transform.localEulerAngles = new Vector3(0, 0, r.transform.localEulerAngles.z + 10f);
                        l.transform.localScale = new Vector3(1, 1, 1);
                        r.transform.localScale = new Vector3(1, 1, 1);
                        caml.cameraClipRearLens = 0.011f;
                        camr.cameraClipRearLens = 0.011f;
                    }
                    nvg.gameObject.transform.localScale = new Vector3(1, 1, 1);
                    main.transform.localScale = new Vector3(1, 1, 1);
                    main.gameObject.transform.localPosition = new Vector3(0, 0, 0);
                    onhead = false;

                }
            }
        }
    }

}
