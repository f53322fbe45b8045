using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using FistVR;
using UnityEngine.UI;

namespace PrineRen
{
    // === Component List ===
    // enginestartsound
    // gunpodtrigger
    // GrabToUnlock
    // SlotFixer
    // Bikehandle
    // moveGC
    // speedlimit
    // FIATSAR

    //Start Sound
    public class enginestartsound : MonoBehaviour
    {

        public GameObject button; //Button
        public GameObject sound; //Sound Object
        public VehicleControl vehicle; //The Car/Vehicle

        private void Start()
        {
        }

        void Update()//Physics code
        {
            // The sound plays only while the button is pushed at least 45 degrees and the engine
            // is not yet on. The else-if is the exact opposite, so one branch runs every frame.
            if (button.transform.localEulerAngles.x >= 45f && vehicle.isOn == false)//If the button is at least pushed 45 degrees and the engine is starting
            {
                sound.SetActive(true);//soundactive = true
            }
            else if (button.transform.localEulerAngles.x < 45f || vehicle.isOn == true)
            {
                 sound.SetActive(false);
            }
        }

    }

    //Gunpod Triggerpull
    public class gunpodtrigger : MonoBehaviour
    {
        public FVRInteractiveObject obj;//Backpack
        public GameObject trigger;//Trigger object                
        private void Start()
        {
        }

        void Update()
        {
            // The angle is written every frame, so the trigger springs back as soon as it is
            // released or the object is let go.
            if (obj.m_hand != null)
            {//If this object is held in hand
                if (obj.m_hand.Input.TriggerPressed)
                {//AND If the hand we're holding it with has the Trigger pressed
                    trigger.transform.localEulerAngles = new Vector3(90, 0, 0);//Turn trigger object (move rotation)
                    //temporarily or when this object isn't grabbed it snaps back to normal. 
                }

                else
                {
                    trigger.transform.localEulerAngles = new Vector3(0, 0, 0);//If the trigger isn't pulled move it back
                }
            }
            else
            {
                trigger.transform.localEulerAngles = new Vector3(0, 0, 0);//If the trigger isn't pulled/not in the player's hand move it back
            }

        }

    }

    //GrabToUnlock

    public class GrabToUnlock : MonoBehaviour
    {
        public Rigidbody rig;
        public Transform Lockpoint;
        public FVRInteractiveObject Grab;
        void Update()
        {
            if (Grab.m_isHeld)//If the object is currently being held
            {
                rig.isKinematic = false;//The rigidboy should not be Kinematic (i.e should react to physics)
            }

            // While not held, the object is re-parented and snapped back every frame. Holding it
            // only makes it non-kinematic and leaves the parent as it is.
            if (Grab.m_isHeld == false)//If the object is currently NOT being held
            {
                rig.isKinematic = true;//The rigidbody should be Kinematic 
                rig.gameObject.transform.SetParent(Lockpoint);
                rig.gameObject.transform.localPosition = new Vector3(0, 0, 0);
                rig.gameObject.transform.localEulerAngles = new Vector3(0, 0, 0);//set position and rotation to those of the lockpoint
            }

        }
    }


    //Slot Fixer
    public class SlotFixer : MonoBehaviour
    {
        public FVRQuickBeltSlot Slot;//QuickBeltSlot you're fixing to a spot
        public Transform FixPos;//Where it should stay
        public string Name;//The name of the item that the check is applied to

        void Update()
        {
            if (Slot.CurObject != null)//If there's an item currently in the slot
            {
                // The name must match the GameObject name exactly, including any suffix Unity adds
                // to instantiated copies.
                if (Slot.CurObject.gameObject.name == Name)//If the name of the current object is the name of the item we're fixing in place
                {
                    if (Slot.CurObject.m_isHeld == false)//and the item isn't currently being held
                    {
                        // World position and rotation are used, so the item follows FixPos even if
                        // the slot moves.
                        Slot.CurObject.transform.position = FixPos.position;
                        Slot.CurObject.transform.eulerAngles = FixPos.eulerAngles; //Set the items position and rotation to that of the FixPos
                    }

                }
                // Any other item is removed from the slot by clearing the links on both sides.
                if (Slot.CurObject.gameObject.name != Name)//if the item in the slot isn't the item we want
                {
                    Slot.CurObject.m_quickbeltSlot = null;
                    Slot.CurObject = null;
                }
            }

        }        
    }

    //Bike's Handlebar
    public class Bikehandle : MonoBehaviour
    {
        public GameObject fakebikeh;//Problem: This block would rotate at a slow speed for reasons (Min/Max Position are -30/30 by default). 
        public GameObject realbikeh;//This creates a secondary invisible object to act upon. This is the visual handlebar/input.
        public ConstantForce forceR; //Constant relative force applied to the rear wheel
        public ConstantForce forceF;//Same but for the front wheel
        public float forcesize;//The size of the force being applied. Higher/lower values = larger/smaller forces.

        void Update()
        {
            // Only the Y angle is copied, so the hidden object's X and Z stay zero. Unity reports
            // localEulerAngles in 0..360, so a turn of -20 degrees reads as 340 in the checks
            // below.
            fakebikeh.transform.localEulerAngles = new Vector3(0, realbikeh.transform.localEulerAngles.y, 0);//Takes the primary/visual rotation of the handlebar object
            //and copies it to the invisible object. Since it's based on the visual handlebar, whether it comes from a VR player or Keyboard input this will still work.

            if (fakebikeh.transform.localEulerAngles.y >= 2.5f & fakebikeh.transform.localEulerAngles.y <= 35f)
            {
                forceF.relativeForce = new Vector3(forcesize, 0, 0);
                forceR.relativeForce = new Vector3(forcesize, 0, 0);
            }//if the rotation is positive, apply a positive constant force to both wheels. The numbers passed are because the force is relative and we're applying it to the X axis.
            //Since the force is constant, this causes the bike to swerve to the left as the forces are being applied. 
            //The reason there's such a range for the local angles to take effect of is to stop the forces from being applied when the handlebar is in roughly the same position as default.

            if (fakebikeh.transform.localEulerAngles.y <= 357.5f & fakebikeh.transform.localEulerAngles.y >= 325f)
            {
                forceF.relativeForce = new Vector3(-forcesize, 0, 0);
                forceR.relativeForce = new Vector3(-forcesize, 0, 0);
            }//Same but for the negative rotations

            // Readings between 35 and 325 match neither band above and return here too, so both
            // forces keep whatever value they were last given.
            if (fakebikeh.transform.localEulerAngles.y >= 2.5f & fakebikeh.transform.localEulerAngles.y <= 357.5f)
            {
                return; //If the angle of the handlebar is between 2.5 and 357.5 degrees then just return, don't do anything
            }
            else
            {
                // Only the dead zone below 2.5 or above 357.5 clears the forces.
                forceF.relativeForce = new Vector3(0, 0, 0);
                forceR.relativeForce = new Vector3(0, 0, 0);
            }//If the angle of the handlebar is less than 2.5 or more than 357.5 then apply a force of 0 to both wheels
             //This fixes the issue of VR users getting their hands into that 2.5-35 & 325-357.5 range and the bike being permanently stuck swerving.


        }

    }

    //GC Centre of Gravity Move
    public class moveGC : MonoBehaviour
    {
        public VehicleControl vc;
        public GameObject trackinghead;
        private float leanX;

        void Update()
        {
            if (vc.isOn == true)
            {
                // Lean is capped at 0.2 either way. Example: a head at x = 0.3 sets the centre X
                // to 0.2.
                if (trackinghead.transform.localPosition.x > 0.15f)//If the players head moves to the right
                {
                    leanX = trackinghead.transform.localPosition.x;
                    if (leanX > 0.2f) { leanX = 0.2f; }
                    vc.carSetting.shiftCentre = (new Vector3(leanX, 0.25f, 0.3f));//Set the shift centre to the position
                }
                if (trackinghead.transform.localPosition.x < -0.15f)//If the players head moves to the left
                {
                    leanX = trackinghead.transform.localPosition.x;
                    if (leanX < -0.2f) { leanX = -0.2f; }
                    vc.carSetting.shiftCentre = (new Vector3(leanX, 0.25f, 0.3f));//Set the shift centre to the position
                }
            }


            // A head at exactly 0.15 or -0.15 fits neither lean check nor the centred range, so it
            // returns and keeps the last centre. With the engine off, the centre is always reset.
            if (vc.isOn == true)
            {
                if (!(trackinghead.transform.localPosition.x > -0.15f & trackinghead.transform.localPosition.x < 0.15f))//If the players head is leaning to either side
                {
                    return;//Keep the shifted centre
                }
            }
            // This value must match the Y and Z used in the lean branches, or leaning would also
            // move the centre vertically and lengthwise.
            vc.carSetting.shiftCentre = (new Vector3(0, 0.25f, 0.3f));//set the shift centre back to default


        }

    }


    //Generic Speedometer Needle
    //Controls a needle based on the vehicle's speed
    public class speedlimit : MonoBehaviour
    {
        public HingeJoint joint;
        public float limit;
        public VehicleControl vehicle;
        public GameObject needle;
        public bool isImperial;
        public float maxSpeed;
        public Vector3 needleNoSpeed;
        public Vector3 needleMaxSpeed;

        public void Update()
        {
            float horizontalSpeed = Mathf.Abs(vehicle.speed);
            if (isImperial)
                horizontalSpeed *= 0.6213712f;
            // InverseLerp clamps to 0..1, so speeds above maxSpeed pin the needle at
            // needleMaxSpeed. Example: maxSpeed 200 and speed 100 give frac 0.5.
            float frac = Mathf.InverseLerp(0, maxSpeed, horizontalSpeed);
            // The Euler vectors are blended per component with no wrap-around, so the two end
            // angles must be written on the same side of 0/360.
            needle.transform.localEulerAngles = Vector3.Lerp(needleNoSpeed, needleMaxSpeed, frac);
            JointLimits limits = joint.limits;
            // The limits are rebuilt every frame from the angle just written, which Unity reads
            // back in the 0..360 range.
            limits.min = needle.transform.localEulerAngles.x - limit;
            limits.max = needle.transform.localEulerAngles.x + limit;
            joint.limits = limits;
        }
    }

    public class FIATSAR : MonoBehaviour
    {
        public Rigidbody RIG; // Reference to the Rigidbody to calculate speed
        public FSO125P Vehicle; // Reference to the Vehicle to read the RPM
        [Header("RPM Digits (Text)")]
        public UnityEngine.UI.Text rpmThousands;
        public UnityEngine.UI.Text rpmHundreds;
        public UnityEngine.UI.Text rpmTens;
        public UnityEngine.UI.Text rpmOnes;

        [Header("Speed Needle (Transform)")]
        public Transform speedNeedle;

        // Pivot local-X calibration
        public float minX = 0f;
        public float maxX = 180f;

        // Speed calibration (km/h)
        public float minSpeed = 0f;
        public float maxSpeed = 180f;

        void Update()
        {
            // --- RPM DIGIT DISPLAY (e.g. 4000 -> 4 0 0 0) ---
            int rpm = Mathf.RoundToInt(Vehicle.currentRPM);
            // The cap is 8200 when the vehicle has a Fiat131EasyDrive and 7000 otherwise. Either
            // way the thousands digit stays a single digit.
            rpm = Mathf.Clamp(rpm, 0, Vehicle.GetComponent<Fiat131EasyDrive>() != null ? 8200 : 7000);

            // Example: 4726 splits into 4, 7, 2 and 6.
            int thousands = rpm / 1000;
            int hundreds = (rpm % 1000) / 100;
            int tens = (rpm % 100) / 10;
            int ones = (rpm % 10);

            if (rpmThousands != null) rpmThousands.text = thousands.ToString();
            if (rpmHundreds != null) rpmHundreds.text = hundreds.ToString();
            if (rpmTens != null) rpmTens.text = tens.ToString();
            if (rpmOnes != null) rpmOnes.text = ones.ToString();

            // --- SPEED NEEDLE (PIVOT POSITION) ---
            if (speedNeedle != null)
            {
                // 3.6 turns m/s into km/h, and the other vehicles use 2.7 instead. The magnitude
                // includes vertical motion.
                float currentSpeed = RIG.velocity.magnitude * (Vehicle.GetComponent<Fiat131EasyDrive>() != null ? 3.6f : 2.7f);
                // Normalize input speed → 0..1
                float t = Mathf.InverseLerp(minSpeed, maxSpeed, currentSpeed);

                // Interpolate raw X
                float targetX = Mathf.Lerp(minX, maxX, t);

                // Write to pivot-local X
                Vector3 lp = speedNeedle.localPosition;
                lp.x = targetX;
                speedNeedle.localPosition = lp;
            }
        }
    }
}
