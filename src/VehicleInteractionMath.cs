/*
 * Stateless helpers shared by the vehicle scripts: starter and clutch checks, parking and reverse
 * guards, first-gear and rally torque shaping, drift throttle and steering terms, released-wheel
 * counter-steer and return rates, and a gear gate with lookup. They also provide a
 * frame-rate-independent smoothing filter; angles are in degrees and most results are clamped.
 */
using System;

namespace PrineRen
{
    public static class VehicleInteractionMath
    {
        /// <summary>
        /// Reports done 0.15 s before the clip ends at the given pitch: a 2 s clip at pitch 1.25
        /// lasts 1.6 s, so it is done from 1.45 s; a zero-length clip never finishes.
        /// </summary>
        public static bool RallyStarterFinished(float elapsed,float clipLength,float pitch)
            => clipLength>0f && elapsed>=Math.Max(0f,clipLength/Math.Max(0.01f,Math.Abs(pitch))-0.15f);
        public static bool RallyClutch(bool held,float trigger) => held && trigger>0.25f;
        /// <summary>
        /// Keeps the latch only when nearly stopped with the trigger released, and only if it was
        /// already locked or the car has been stopped for 0.15 s.
        /// </summary>
        public static bool ParkingReleaseBlocked(bool latched,float stoppedTime,
            bool previouslyLocked,float speed,float trigger)
            => latched && speed<0.5f && trigger<=0.25f
                && (previouslyLocked || stoppedTime>=0.15f);
        public static float GripTravel(float travel,float previous,float current)
        {
            float delta=(current-previous)%360f; if (delta>180f) delta-=360f;
            if (delta<-180f) delta+=360f; return travel+delta;
        }
        /// <summary>
        /// With one hand the second travel is ignored; otherwise both are summed and averaged, and
        /// a hand count below 1 divides by 1.
        /// </summary>
        public static float GripRotation(float anchor,float firstTravel,float secondTravel,
            int hands,float limit)
            => Clamp(anchor-(firstTravel+(hands<=1?0f:secondTravel))/Math.Max(1,hands),
                -limit,limit);
        /// <summary>
        /// Zero outside a drift or while a held wheel brakes; otherwise demand never drops below
        /// its previous value, within 0..1.
        /// </summary>
        public static float DriftMaintenanceDemand(float previous,float request,bool drifting,bool held,float brake)
        {
            if (!drifting || (held && brake>0.05f)) return 0f;
            return Clamp(Math.Max(previous,request),0f,1f);
        }
        public static float FirstGearSpeedScale(int gear,float speedKmh)
            => gear!=1?1f:Clamp((60f-speedKmh)/3f,0f,1f);
        public static float FirstGearTorque(float rpm,float throttle)
            => Math.Max(RallyTorque(rpm),180f+46f*Clamp(throttle,0f,1f))*1.35f;
        public static float DriveRevLimit(int gear,float signedCoupled,float maxRPM,float roadRPM)
        {
            // First gear is never limited. Otherwise the limit fades from 1 to 0 as coupled RPM
            // climbs from maxRPM-500 to maxRPM+700, and at least 0.15 is kept while road RPM is
            // under 85 percent of maxRPM.
            if (gear==1) return 1f;
            float shiftLimiter=signedCoupled>0f?Clamp((maxRPM+700f-signedCoupled)/1200f,0f,1f):1f;
            return roadRPM<maxRPM*0.85f?Math.Max(0.15f,shiftLimiter):shiftLimiter;
        }
        /// <summary>
        /// A request for 0 becomes -2 while a non-zero gear is engaged above 1.5 forward speed; -2
        /// is also what SelectGear returns for the cross band.
        /// </summary>
        public static int GuardReverse(int requested,int engaged,float forwardSpeed)
            => requested==0 && engaged!=0 && forwardSpeed>1.5f ? -2 : requested;
        // Restore a regulated share only during a controlled 8-36 degree angle with modest rotation
        // rate while the player has actually asked for drive.
        public static float ManagedDriftThrottle(float request,float scale,float angle,float rate,bool active)
        {
            request=Clamp(request,0f,1f);
            float managed=request*Clamp(scale,0f,1f);
            // Example: at 13 degrees the bonus is 0.42 times 0.5 times the scale; it reaches the
            // full 0.42 between 18 and 24 degrees, and the rate signed by the angle must stay
            // below 12.
            if (active && request>0.1f && Math.Abs(angle)>8f && Math.Abs(angle)<36f
                && Math.Sign(angle)*rate<12f)
            {
                managed += 0.42f*Clamp((Math.Abs(angle)-8f)/10f,0f,1f)
                    *Clamp((36f-Math.Abs(angle))/12f,0f,1f)*Clamp(scale,0f,1f);
            }
            return Clamp(managed,0f,1f);
        }
        public static float StableDriftYaw(float speed,float steerDegrees,
            float wheelbase,float angle)
        {
            // The catch regime grows from 8 to 26 degrees; at full regime the steer-based yaw
            // keeps only 30 percent and a damping of 0.045 per degree opposes the angle.
            float catchRegime=Clamp((Math.Abs(angle)-8f)/18f,0f,1f);
            // Kinematic yaw rate, speed times tan(steer) over wheelbase, with the wheelbase
            // floored at 1.
            float steerTarget=Clamp(speed*(float)Math.Tan(steerDegrees*Math.PI/180.0)
                /Math.Max(1f,wheelbase),-1.4f,1.4f);
            float yawDamping=angle*0.045f*catchRegime;
            return Clamp(steerTarget*(1f-0.7f*catchRegime)-yawDamping,-1.4f,1.4f);
        }
        private static float Clamp(float x,float min,float max)=>Math.Max(min,Math.Min(max,x));
        /// <summary>
        /// Scales throttle from 1 down to minimum by the worst of four weighted losses: slip past
        /// 22 degrees, outward rotation, wheel slip and yaw error; rotation and yaw error count
        /// only once slip exceeds 8 degrees.
        /// </summary>
        public static float DriftThrottleScale(float slipAngle,float outwardRate,
            float wheelSlip,float yawError,float minimum)
        {
            float angle=Clamp((Math.Abs(slipAngle)-22f)/28f,0f,1f);
            float rotation=Clamp((outwardRate-8f)/65f,0f,1f)
                *Clamp((Math.Abs(slipAngle)-8f)/14f,0f,1f);
            float traction=Clamp((wheelSlip-0.65f)/1.5f,0f,1f);
            float error=Clamp((yawError-0.6f)/1.4f,0f,1f)
                *Clamp((Math.Abs(slipAngle)-8f)/14f,0f,1f);
            float loss=Math.Max(angle,Math.Max(rotation*0.75f,Math.Max(traction*0.25f,
                error*0.65f)));
            return 1f-(1f-Clamp(minimum,0f,1f))*loss;
        }
        public static float DriftSteeringCorrection(float slipAngle,float slipRate,float limit)
        {
            // Authority ramps from 8 to 22 degrees of slip; the slip rate is capped at plus or
            // minus 60 before weighting.
            float authority=Clamp((Math.Abs(slipAngle)-8f)/14f,0f,1f);
            return Clamp((slipAngle*0.45f+Clamp(slipRate,-60f,60f)*0.05f)
                *authority,-limit,limit);
        }
        /// <summary>
        /// Example: speed 7.575 with threshold 0.15 and full speed 15 gives half of maxRate.
        /// </summary>
        public static float ReturnRate(float speed,float maxRate,float fullSpeed,float threshold)
            => speed<=threshold ? 0f
                : maxRate*Clamp((speed-threshold)/Math.Max(.01f,fullSpeed-threshold),0f,1f);
        /// <summary>
        /// Zero at forward speed 3 or below; the 0.55 gain fades in from 4 to 15 degrees of slip,
        /// so 10 degrees gives about 3 before the limit.
        /// </summary>
        public static float ReleasedCounterSteer(float slipAngle,float forwardSpeed,float limit)
        {
            if (forwardSpeed<=3f) return 0f;
            float catchRegime=Clamp((Math.Abs(slipAngle)-4f)/11f,0f,1f);
            return Clamp(slipAngle*0.55f,-limit,limit)*catchRegime;
        }
        /// <summary>
        /// Unlike RallyStarterFinished, also waits for playback to stop and allows no early margin.
        /// </summary>
        public static bool StarterFinished(bool playing,float elapsed,float clipLength,float pitch)
            => clipLength>0f && !playing && elapsed>=clipLength/Math.Max(0.01f,Math.Abs(pitch));
        public static UnityEngine.Vector3 ProjectGate(UnityEngine.Vector3 current,
            UnityEngine.Vector3 desired,bool reverseAtTop)
            => ProjectGate(current, desired, reverseAtTop, 0.18f, 0.1f);
        /// <summary>
        /// Limits a desired shifter position on a grid of lanes (x 0..2) and rows (z 0..1) like an
        /// H-gate. Lanes change only inside the central cross band, 0.4..0.6 by default, and
        /// leaving the band into a row needs lane alignment within tolerance, else the row is held
        /// at 0.5. Near lane 2 only the side chosen by reverseAtTop is open.
        /// </summary>
        public static UnityEngine.Vector3 ProjectGate(UnityEngine.Vector3 current,
            UnityEngine.Vector3 desired,bool reverseAtTop,float laneTolerance,
            float crossHalfWidth)
        {
            laneTolerance=Clamp(laneTolerance,.05f,.4f);
            float low=.5f-Clamp(crossHalfWidth,.05f,.2f), high=1f-low;
            float nextLane=Clamp(desired.x,0,2), nextRow=Clamp(desired.z,0,1);
            int currentLane=(int)Math.Round(Clamp(current.x,0f,2f));
            int movingTo=(int)Math.Round(nextLane);
            bool crossing=current.z>=low && current.z<=high;
            if (!crossing)
            {
                // While another lane is requested, a row move heading into the band from either
                // side stops at 0.5, where a later call can change lane.
                nextLane=currentLane; if (Math.Abs(desired.x-currentLane)>laneTolerance)
                    nextRow=current.z>high && nextRow<high || current.z<low && nextRow>low ? .5f : nextRow;
            }
            else if (nextRow<low || nextRow>high)
            {
                if (Math.Abs(nextLane-movingTo)>laneTolerance || Math.Abs(current.x-movingTo)>laneTolerance)
                    nextRow=.5f; else nextLane=movingTo;
            }
            if (nextLane>2-laneTolerance) nextRow=reverseAtTop?Math.Max(nextRow,low):Math.Min(nextRow,high);
            return new UnityEngine.Vector3(nextLane,0,nextRow);
        }
        public static int SelectGear(UnityEngine.Vector3 p, bool reverseAtTop)
            => SelectGear(p,reverseAtTop,.18f);
        /// <summary>
        /// Off-lane or mid-band positions give -2. Lanes 0 and 1 map to gears 1 to 4 with odd gears
        /// above 0.75, so lane 1 below 0.25 is 4; lane 2 gives 0 only on the side reverseAtTop
        /// picks.
        /// </summary>
        public static int SelectGear(UnityEngine.Vector3 p, bool reverseAtTop,float laneTolerance)
        {
            int lane=(int)Math.Round(Clamp(p.x,0,2));
            if (Math.Abs(p.x-lane)>Clamp(laneTolerance,.05f,.4f) ||
                (p.z>=.25f && p.z<=.75f)) return -2;
            if (lane==2) return reverseAtTop?(p.z>.75f?0:-2):(p.z<.25f?0:-2);
            return lane*2+(p.z>.75f?1:2);
        }
        // Continuous drift engagement with Hermite easing and 10-24 degree regime bounds.
        public static float DriftEngagement(float angle)
        {
            // Smoothstep over 10..24 degrees; 17 degrees gives 0.5.
            float linear=Clamp((Math.Abs(angle)-10f)/14f,0f,1f);
            return linear*linear*(3f-2f*linear);
        }
        public static float HairpinExitDemand(int gear,float speedKmh,float slipAngle,float outwardRate,
            float wheelSlip,float throttle,bool canDrive)
        {
            // Applies only in first gear with throttle over 0.1; each factor fades to 0 at 55
            // km/h, 38 degrees of slip, outward rate 12 and wheel slip 1.2.
            if (!canDrive || gear!=1 || throttle<=.1f) return 0f;
            return Clamp((55f-speedKmh)/20f,0f,1f)
                *Clamp((38f-Math.Abs(slipAngle))/18f,0f,1f)
                *Clamp((12f-outwardRate)/12f,0f,1f)*Clamp((1.2f-wheelSlip)/.7f,0f,1f);
        }
        public static float InputRotation(float input,float degrees)
            => Clamp(input,0f,1f)*Clamp(degrees,-10f,10f);
        /// <summary>
        /// An empty or null expected scene always hides; the match is exact and case-sensitive.
        /// </summary>
        public static bool CoDriverVisible(string vehicleScene,string expectedScene)
            => !string.IsNullOrEmpty(expectedScene) && string.Equals(vehicleScene,
                expectedScene,StringComparison.Ordinal);
        // An elapsed-time, first-order lag. Unlike a speed-scaled ratio, its response is independent
        // of frame rate; a 0.1 s rise reaches about 95 percent in 0.3 s.
        public static float SmoothInput(float current,float target,float dt,float rise,float fall)
        {
            // Rise applies when moving up and fall otherwise; negative dt counts as 0 and the time
            // is floored at 1 ms, and with dt equal to the time the gap closes by about 63
            // percent.
            float time=target>current?rise:fall;
            return current+(target-current)*(1f-(float)Math.Exp(-Math.Max(0,dt)/Math.Max(.001f,time)));
        }
        /// <summary>
        /// RPM breakpoints paired by index with the torque values below, so the two arrays must
        /// stay the same length.
        /// </summary>
        private static readonly float[] RallyRpms={1200,2000,3000,4000,5000,5600,6000,6500,
            7000,7500,8200};
        private static readonly float[] RallyTorques={85,120,160,190,215,226,226,224,220,210.703f,170};
        /// <summary>
        /// Piecewise-linear lookup: 2500 rpm lies halfway between 2000 and 3000 and gives 140;
        /// below the first breakpoint the ratio clamps to give 85, and above the last the result is
        /// 170.
        /// </summary>
        public static float RallyTorque(float rpm)
        {
            for (int i=1;i<RallyRpms.Length;i++) if (rpm<=RallyRpms[i])
                return RallyTorques[i-1]+(RallyTorques[i]-RallyTorques[i-1])
                    *Clamp((rpm-RallyRpms[i-1])/(RallyRpms[i]-RallyRpms[i-1]),0,1);
            return RallyTorques[RallyTorques.Length-1];
        }
        public static float StallDelay(bool on,bool clutchReleased,int gear,float rpm,
            float idleRPM,float demandedTorque,float coupled,float maxRpm,bool handbrake,
            bool downshift)
        {
            // Returns 0 when the engine is off, the clutch is released or the gear is below 0.
            // Otherwise an over-revving downshift gives 0.4. When RPM and coupled RPM are below 70
            // and 80 percent of idle, torque over 60 gives 1.2 with the handbrake; in gear 2 or
            // above it gives 0.9, or 1.8 for lower torque.
            if (!on || clutchReleased || gear<0) return 0f;
            if (downshift && gear>0 && coupled>maxRpm*1.12f) return 0.4f;
            if (rpm>=idleRPM*0.7f || coupled>=idleRPM*0.8f) return 0f;
            if (handbrake && demandedTorque>60f) return 1.2f;
            return gear>=2 ? (demandedTorque>60f ? .9f : 1.8f) : 0f;
        }
    }
}
