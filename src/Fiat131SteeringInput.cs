/*
 * Turns VR hand positions around the steering wheel hub into a wheel angle, a shaped steer value,
 * a throttle from the trigger and a brake from the touchpad. It then writes the angle and steer to
 * whichever SteeringWheel or FIATSteeringWheel is on the same object. Each LateUpdate re-pins the
 * wheel to the vehicle frame and finds up to two distinct holding hands. It then either adds up
 * per-hand travel against an anchor (anchoredGrip) or tracks frame-to-frame angle changes; with no
 * hand it counter-steers from the body's sideways slip or eases the wheel back. The raw rotation
 * is lagged into filteredRotation, which drives steer; NetworkSet and NetworkResume let remote
 * state overwrite the values and later hand control back to local input.
 */
using System;
using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class Fiat131SteeringInput : MonoBehaviour
    {
        public bool anchoredGrip;
        [NonSerialized]
        public bool networkRemote;
        /// <summary>
        /// Wheel angle captured whenever the hand set or any hand's validity changes; anchored mode
        /// subtracts the averaged travel from it.
        /// </summary>
        private float gripAnchor;
        public FVRInteractiveObject master;
        public FVRInteractiveObject[] gripPoints;
        public Transform vehicleFrame;
        /// <summary>
        /// Output of roughly -1..1 with the opposite sign to the wheel angle, curved by a 1.25
        /// power in LateUpdate.
        /// </summary>
        public float steer;
        public float throttle;
        public float serviceBrake;
        public float rotation;
        public float singleHandSensitivity = 0.55f;
        public float dualHandSensitivity   = 0.9f;
        public float maxRotation            = 270f;

        // Client-only copies from server state; writes both visual and physical values directly.
        public void NetworkSet(float wheelRotation, float input, float gas, float brake)
        {
            // Setting filteredRotation too skips the 0.035 s lag, so VisualRotation reports the
            // received angle at once.
            rotation = filteredRotation = wheelRotation;
            steer = input;
            throttle = gas;
            serviceBrake = brake;
        }
        /// <summary>
        /// Clearing the remote flag and every hand baseline makes the next LateUpdate treat the
        /// hands as newly changed, so tracking starts fresh instead of jumping from stale angles.
        /// </summary>
        public void NetworkResume()
        {
            networkRemote = false;
            previousFirst = previousSecond=null;
            angleValid=false;
            gripValid[0]=gripValid[1]=false;
        }
        public float centreDeadzone        = 0.015f;
        public float throttleRiseTime      = 0.12f;
        public float throttleFallTime      = 0.06f;
        public float releaseReturnSpeed    = 120f;
        public float vehicleXAngleOffset   = -90f;

        // Disabled by default, so existing vehicles retain the plain release return.
        public bool speedSensitiveReturn;
        public float returnFullSpeed       = 15f;
        public float returnSpeedThreshold  = 0.15f;

        public float releasedCounterSteerLimit = 14f;
        public float releasedCounterSteerResponse = 0.28f;
        public float releasedCounterSteerGain = 1f;
        public float releasedCounterSteerRateMultiplier = 1f;

        // ----- internals ---------------------------------------------------------------------
        private readonly float[] gripLast=new float[2], gripTravel=new float[2];
        private readonly bool[] gripValid=new bool[2];
        private readonly float[] gripRadius=new float[2], gripAngle=new float[2];
        private Quaternion restRotation;
        private Vector3    restPosition;
        private FVRViveHand previousFirst, previousSecond;
        private float lastAngle;
        private float filteredRotation;
        private bool  angleValid;
        /// <summary>
        /// Whether the previous frame measured the direction between the two hands rather than from
        /// the hub to their midpoint; a switch between the two resets the angle baseline.
        /// </summary>
        private bool  lastUsedHandLine;
        private SteeringWheel   steeringWheel;
        private FIATSteeringWheel fiatWheel;
        private Rigidbody vehicleBody;
        /// <summary>
        /// Gathered only in Awake and only if speedSensitiveReturn is already set then; with no
        /// list, UpdateSpeedSensitiveReturn finds no grounded wheel and leaves rotation unchanged.
        /// </summary>
        private WheelCollider[] returnWheels;
        private void Awake()
        {
            restRotation = transform.localRotation;
            restPosition = transform.localPosition;
            steeringWheel = GetComponent<SteeringWheel>();
            fiatWheel     = GetComponent<FIATSteeringWheel>();

            // The wheel component on this object becomes the primary grab point when none is
            // assigned; its hand always counts as the first hand.
            if (master==null)
                master=steeringWheel!=null?(FVRInteractiveObject)steeringWheel:fiatWheel;
            if (vehicleFrame == null)
            {
                Fiat131EasyDrive drive=GetComponentInParent<Fiat131EasyDrive>();
                if (drive!=null) vehicleFrame=drive.transform;
            }
            if (vehicleFrame!=null) vehicleBody=vehicleFrame.GetComponent<Rigidbody>();
            if (speedSensitiveReturn && vehicleFrame != null)
                returnWheels = vehicleFrame.GetComponentsInChildren<WheelCollider>();
        }
        public bool IsHeld=>previousFirst!=null;
        public float VisualRotation=>filteredRotation;

        private void LateUpdate()
        {
            // While remote state drives the wheel, the transform and inputs are left exactly as
            // NetworkSet wrote them.
            if (networkRemote) return;
            transform.localPosition = restPosition;

            // The orientation is rebuilt every frame from the vehicle frame tilted by
            // vehicleXAngleOffset about X, or else from the parent and the rest pose, so grabbing
            // cannot drag the wheel off its mount; the grips get the same rotation so all hands
            // are measured in one frame.
            Quaternion wheelWorldRotation = vehicleFrame != null
                ? vehicleFrame.rotation * Quaternion.Euler(vehicleXAngleOffset, 0f, 0f)
                : transform.parent != null ? transform.parent.rotation * restRotation : restRotation;
            transform.rotation = wheelWorldRotation;
            if (gripPoints != null)
                foreach (FVRInteractiveObject grip in gripPoints)
                    if (grip!=null) grip.transform.rotation=wheelWorldRotation;

            // The first hand is the master's, or else the first grip's; the second is the first
            // grip held by a different hand, so one hand on two grips counts once.
            FVRViveHand first=master!=null?master.m_hand:null;
            FVRViveHand second=null;
            if (gripPoints!=null)
                foreach (FVRInteractiveObject grip in gripPoints)
                {
                    if (grip==null || !grip.isActiveAndEnabled || grip.m_hand==null) continue;
                    if (first==null) first=grip.m_hand;
                    else if (grip.m_hand!=first) { second=grip.m_hand; break; }
                }
            // A hand joining, leaving or swapping drops every baseline; anchored mode also snaps
            // the anchor and target to the angle now shown, so a new grip continues from what the
            // player sees.
            if (first!=previousFirst || second!=previousSecond)
            {
                angleValid=false;
                if (anchoredGrip)
                {
                    gripAnchor=filteredRotation; rotation=filteredRotation;
                }
                gripValid[0]=gripValid[1]=false;
                gripTravel[0]=gripTravel[1]=0f;
            }
            previousFirst=first; previousSecond=second;
            if (first!=null && anchoredGrip)
            {
                bool changed=false;
                // Hands nearer the hub than this radius (at least 0.035) give no usable angle.
                float radius=Mathf.Max(0.035f,centreDeadzone);
                for (int index=0;index<2;index++)
                {
                    FVRViveHand hand=index==0?first:second;
                    bool wasValid=gripValid[index];
                    if (hand==null) { gripValid[index]=false; }
                    else
                    {
                        Vector3 local=Quaternion.Inverse(wheelWorldRotation)*
                            (hand.transform.position-transform.position);
                        gripRadius[index]=new Vector2(local.x,local.z).magnitude;
                        gripAngle[index]=Mathf.Atan2(local.x,local.z)*Mathf.Rad2Deg;
                        // Hysteresis: a hand must be 0.01 beyond the inner radius to become valid
                        // but stays valid down to it, so hovering at the edge does not flicker.
                        bool valid=Fiat131InputMath.ValidRadius(gripRadius[index],radius,wasValid);
                        gripValid[index]=valid;
                    }
                    if (wasValid!=gripValid[index]) changed=true;
                }
                // When any hand gains or loses validity, the current rotation becomes the new
                // anchor and travel restarts; that frame adds no delta because gripLast may be
                // stale.
                if (changed)
                {
                    gripAnchor=rotation;
                    gripTravel[0]=gripTravel[1]=0f;
                }
                float travel=0f; int validHands=0;
                for (int index=0;index<2;index++)
                {
                    if (!gripValid[index]) continue;
                    if (!changed) gripTravel[index]+=Fiat131InputMath.SafeDelta(
                        gripLast[index],gripAngle[index],gripRadius[index],radius,Time.deltaTime);
                    gripLast[index]=gripAngle[index];
                    travel+=gripTravel[index]; validHands++;
                }
                // The summed travel is divided by the number of valid hands, so two hands each
                // turning 20 degrees move the wheel 20 degrees, not 40, clamped to plus or minus
                // maxRotation.
                if (validHands>0) rotation=VehicleInteractionMath.GripRotation(
                    gripAnchor,travel,0f,validHands,maxRotation);
            }
            else if (first!=null)
            {
                Vector3 center=second!=null ? (first.transform.position+second.transform.position)*0.5f
                    : first.transform.position;
                float innerRadius=Mathf.Max(0.035f,centreDeadzone);
                Vector3 local=Quaternion.Inverse(wheelWorldRotation)*
                    (center-transform.position);
                // Two hands on opposite sides put their midpoint near the hub, where its angle is
                // meaningless, so the direction from the first hand to the second is used instead.
                bool currentLine=second!=null && new Vector2(local.x,local.z).sqrMagnitude<=innerRadius*innerRadius;
                if (currentLine)
                    local=Quaternion.Inverse(wheelWorldRotation)*
                        (second.transform.position-first.transform.position);
                if (currentLine!=lastUsedHandLine) angleValid=false;
                lastUsedHandLine=currentLine;
                float radius=new Vector2(local.x,local.z).magnitude;
                if (Fiat131InputMath.ValidRadius(radius,innerRadius,angleValid))
                {
                    float angle=Mathf.Atan2(local.x,local.z)*Mathf.Rad2Deg;
                    if (angleValid)
                    {
                        float delta=Fiat131InputMath.SafeDelta(lastAngle,angle,radius,innerRadius,Time.deltaTime);
                        // Changes of 0.15 degrees or less are ignored as jitter; the negated delta
                        // is scaled by the one- or two-hand sensitivity.
                        if (Mathf.Abs(delta)>0.15f) rotation=Mathf.Clamp(rotation-delta*(second!=null?
                            dualHandSensitivity:singleHandSensitivity),-maxRotation,maxRotation);
                    }
                    lastAngle=angle; angleValid=true;
                }
                else angleValid=false;
            }
            else
            {
                angleValid=false;
                float speed=vehicleBody!=null?vehicleBody.velocity.magnitude:0f;
                // With speedSensitiveReturn off, nothing moves at or below returnSpeedThreshold,
                // so a released wheel on a parked car stays where it was left.
                if (speedSensitiveReturn)
                    UpdateSpeedSensitiveReturn();
                else if (speed > returnSpeedThreshold)
                {
                    Vector3 localVelocity=vehicleFrame.InverseTransformDirection(vehicleBody.velocity);
                    // Sideways slip angle of the body, with forward speed floored at 3 so slow
                    // sideways creep cannot give large angles.
                    float observed=Mathf.Atan2(localVelocity.x,Mathf.Max(3f,
                        Mathf.Abs(localVelocity.z)))*Mathf.Rad2Deg;
                    float slip=VehicleInteractionMath.ReleasedCounterSteer(
                        observed,localVelocity.z,releasedCounterSteerLimit);
                    // The slip needed for full lock falls from 34 to 20 degrees as speed rises to
                    // 35. For example, at speed 17.5 it is 27, so a slip of 10 gives demand 0.37,
                    // which becomes 0.45 after the 0.8 power, a target of about -122 degrees with
                    // maxRotation 270.
                    float reference=Mathf.Lerp(34f,20f,Mathf.Clamp01(speed/35f));
                    float demand=Mathf.Clamp(slip/reference,-1f,1f);
                    float releasedTarget=-Mathf.Sign(demand)*Mathf.Pow(
                        Mathf.Abs(demand),0.8f)*maxRotation;
                    // Only a real counter-steer request drives the wheel toward the target;
                    // otherwise it returns to centre at a rate that grows with speed through
                    // ReturnRate.
                    if (Mathf.Abs(slip) > 0.1f)
                        rotation=VehicleInteractionMath.SmoothInput(rotation,releasedTarget,
                            Time.deltaTime,releasedCounterSteerResponse,releasedCounterSteerResponse);
                    else rotation=Mathf.MoveTowards(rotation,0f,
                        VehicleInteractionMath.ReturnRate(speed,releaseReturnSpeed,
                        returnFullSpeed,returnSpeedThreshold)*Time.deltaTime);
                }
            }

            // A 0.035 s lag on every path smooths the shown angle; steer and the wheel components
            // read this filtered value, not rotation.
            filteredRotation=VehicleInteractionMath.SmoothInput(filteredRotation,rotation,
                Time.deltaTime,0.035f,0.035f);
            float normalized=-filteredRotation/Mathf.Max(1f,maxRotation);
            // Example: filteredRotation 135 with maxRotation 270 gives normalized -0.5 and steer
            // about -0.42; the power softens small angles near centre.
            steer=Mathf.Sign(normalized)*Mathf.Pow(Mathf.Abs(normalized),1.25f);

            float trigger=first!=null?first.Input.TriggerFloat:0f;
            if (second!=null) trigger=Mathf.Max(trigger,second.Input.TriggerFloat);
            // Either hand's touchpad can brake, and any brake at all cancels the throttle before
            // the trigger curve is applied.
            serviceBrake=Brake(first);
            if (second!=null) serviceBrake=Mathf.Max(serviceBrake,Brake(second));
            if (serviceBrake>0f) trigger=0f;
            trigger=Fiat131InputMath.Throttle(trigger);
            throttle=VehicleInteractionMath.SmoothInput(throttle,trigger,Time.deltaTime,0.015f,0.015f);
            // Both wheel component types receive the same values, so either one may be present.
            if (steeringWheel!=null) { steeringWheel.rotAmt=filteredRotation; steeringWheel.lerp=steer; }
            if (fiatWheel!=null) { fiatWheel.rotAmt=filteredRotation; fiatWheel.CurSteer=steer; }
        }

        /// <summary>
        /// With at least one wheel grounded and planar speed above the threshold, blends a
        /// counter-steer target with a speed-limited return. The target is smoothed with a response
        /// time that shortens as speed and counter-steer need grow, and each frame's step is capped
        /// at effectiveRate degrees per second.
        /// </summary>
        private void UpdateSpeedSensitiveReturn()
        {
            if (vehicleBody==null || vehicleFrame==null) return;
            bool grounded=false;
            if (returnWheels!=null)
                foreach (WheelCollider wheel in returnWheels)
                    if (wheel!=null && wheel.isGrounded) { grounded=true; break; }
            if (!grounded) return;
            Vector3 local=vehicleFrame.InverseTransformDirection(vehicleBody.velocity);
            float planarSpeed=new Vector2(local.x,local.z).magnitude;
            if (planarSpeed <= returnSpeedThreshold) return;
            float t=Mathf.Clamp01((planarSpeed-returnSpeedThreshold)/
                Mathf.Max(0.01f,returnFullSpeed-returnSpeedThreshold));
            // Example with defaults: planar speed 3.86 gives t 0.25, whose square root is 0.5, so
            // the wheel turns at most 60 of the 120 degrees per second.
            float effectiveRate = releaseReturnSpeed * Mathf.Sqrt(t);

            float slip=Mathf.Atan2(local.x,Mathf.Max(3f,Mathf.Abs(local.z)))*Mathf.Rad2Deg;
            float counter = VehicleInteractionMath.ReleasedCounterSteer(slip,local.z,releasedCounterSteerLimit);
            counter = Mathf.Clamp(counter * releasedCounterSteerGain,
                -releasedCounterSteerLimit,releasedCounterSteerLimit);
            // A counter-steer of 8 degrees or more fully applies
            // releasedCounterSteerRateMultiplier and pulls the response time fully to
            // releasedCounterSteerResponse.
            float catchWeight = Mathf.Clamp01(Mathf.Abs(counter) / 8f);
            effectiveRate *= Mathf.Lerp(1f,releasedCounterSteerRateMultiplier,catchWeight);

            // Uses a fixed 34-degree reference, unlike the speed-scaled one in LateUpdate; with no
            // slip the target is 0, so the wheel centres.
            float demand = Mathf.Clamp(counter/34f,-1f,1f);
            float target=-Mathf.Sign(demand)*Mathf.Pow(Mathf.Abs(demand),0.8f)*maxRotation;
            // Leave the regime-shaping power law intact, but filter the released input response.
            float responseTime = Mathf.Lerp(0.65f,Mathf.Max(0.08f,releasedCounterSteerResponse),
                Mathf.Sqrt(t));
            responseTime = Mathf.Lerp(responseTime,Mathf.Max(0.08f,releasedCounterSteerResponse),catchWeight);
            float released=VehicleInteractionMath.SmoothInput(rotation,target,
                Time.deltaTime,responseTime,responseTime);
            rotation = Mathf.MoveTowards(rotation,released,effectiveRate*Time.deltaTime);
        }
        /// <summary>
        /// Pulling the touchpad back past -0.3 brakes, rising linearly to full at -1; a y of -0.65,
        /// for example, gives 0.5.
        /// </summary>
        private float Brake(FVRViveHand hand)
        {
            if (hand==null) return 0f;
            float forward=hand.Input.TouchpadAxes.y;
            return forward>=-0.3f?0f:Mathf.Clamp01((-forward-0.3f)/0.7f);
        }

        /// <summary>
        /// Zeroes outputs and drops hand tracking so re-enabling starts without stale throttle,
        /// brake or angle baselines.
        /// </summary>
        private void OnDisable() { throttle=0f; serviceBrake=0f; angleValid=false;
            previousFirst=previousSecond=null; }
    }
    internal static class Fiat131InputMath
    {
        /// <summary>
        /// Clamps the trigger to 0..1 and raises it to 1.6, giving finer control early in the pull:
        /// half a pull yields about 0.33.
        /// </summary>
        public static float Throttle(float trigger)
            => (float)Math.Pow(Math.Max(0,Math.Min(1,trigger)),1.6);
        public static bool ValidRadius(float radius,float inner,bool wasValid)
            => radius>(wasValid?inner:inner+0.01f);
        /// <summary>
        /// Returns a signed angle change in degrees, wrapped to plus or minus 180 and faded near
        /// the hub. Frames with zero, negative or over 0.1 s of elapsed time return 0, as do jumps
        /// beyond 60 degrees or beyond 1440 degrees per second times dt (16 degrees at 90 fps).
        /// </summary>
        public static float SafeDelta(float previous,float current,float radius,float inner,float dt)
        {
            if (dt<=0f || dt>0.1f) return 0f;
            float delta=(current-previous)%360f;
            if (delta>180f) delta-=360f; if (delta<-180f) delta+=360f;
            if (Math.Abs(delta)>Math.Min(60f,1440f*dt)) return 0f;
            // Weight rises from 0 at the inner radius to 1 at 0.035 beyond it, so a hand 0.0175
            // outside counts half.
            float weight=Math.Max(0,Math.Min(1,(radius-inner)/0.035f));
            return delta*weight;
        }
    }
}
