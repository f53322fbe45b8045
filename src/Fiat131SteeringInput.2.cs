using System;
using UnityEngine;
using UnityEngine.UI;
using FistVR;

namespace PrineRen
{
  /// <summary>
  /// Turns hand positions on the wheel into steer, throttle and brake values, and writes the
  /// smoothed rotation back into whichever wheel component sits on the same object.
  /// </summary>
  public class Fiat131SteeringInput : MonoBehaviour
  {
    public bool anchoredGrip;
    private float gripAnchor;
    private readonly float[] gripLast = new float[2];
    private readonly float[] gripTravel = new float[2];
    private readonly bool[] gripValid = new bool[2];

    public FVRInteractiveObject master;
    public FVRInteractiveObject[] gripPoints;
    public Transform vehicleFrame;
    public float singleHandSensitivity = 0.55f;
    public float dualHandSensitivity = 0.9f;
    public float maxRotation = 270f;
    public float centreDeadzone = 0.015f;
    public float throttleRiseTime = 0.12f;
    public float throttleFallTime = 0.06f;
    public float releaseReturnSpeed = 120f;
    public float vehicleXAngleOffset = -90f;
    public float returnFullSpeed = 15f;
    public float returnSpeedThreshold = 0.15f;
    public float releasedCounterSteerLimit = 14f;
    public float releasedCounterSteerResponse = 0.28f;
    public float steer;
    public float throttle;
    public float serviceBrake;
    public float rotation;

    private Quaternion restRotation;
    private Vector3 restPosition;
    private FVRViveHand previousFirst;
    private FVRViveHand previousSecond;
    private float lastAngle;
    private float filteredRotation;
    private bool angleValid;
    private bool lastUsedHandLine;
    private SteeringWheel original;
    private FIATSteeringWheel alternate;
    private Rigidbody vehicleBody;

    private void Awake()
    {
      restRotation = transform.localRotation;
      restPosition = transform.localPosition;
      original = GetComponent<SteeringWheel>();
      alternate = GetComponent<FIATSteeringWheel>();
      // An explicit master wins; otherwise the first wheel component found is used as the primary
      // grab.
      if (master == null) master = original != null ? (FVRInteractiveObject)original : alternate;
      if (vehicleFrame == null)
      {
        Fiat131EasyDrive vehicle = GetComponentInParent<Fiat131EasyDrive>();
        if (vehicle != null) vehicleFrame = vehicle.transform;
      }
      if (vehicleFrame != null) vehicleBody = vehicleFrame.GetComponent<Rigidbody>();
    }

    public bool IsHeld => previousFirst != null;
    public float VisualRotation => filteredRotation;

    private void LateUpdate()
    {
      transform.localPosition = restPosition;
      // The wheel is re-oriented every frame from the vehicle frame, so any rotation applied
      // elsewhere is overwritten here and the steering angle lives only in the rotation fields.
      Quaternion gripFrame = vehicleFrame != null ?
        vehicleFrame.rotation * Quaternion.Euler(vehicleXAngleOffset, 0f, 0f) :
        (transform.parent != null ? transform.parent.rotation * restRotation : restRotation);
      transform.rotation = gripFrame;
      if (gripPoints != null)
        foreach (FVRInteractiveObject point in gripPoints)
          if (point != null) point.transform.rotation = gripFrame;
      FVRViveHand first = master != null ? master.m_hand : null;
      FVRViveHand second = null;
      // The second hand is the first grip-point hand that differs from the first, so one hand
      // holding two points still counts as a single hand.
      if (gripPoints != null)
        foreach (FVRInteractiveObject point in gripPoints)
        {
          if (point == null || !point.isActiveAndEnabled || point.m_hand == null) continue;
          if (first == null) first = point.m_hand;
          else if (point.m_hand != first) { second = point.m_hand; break; }
        }
      // A change of hand set drops angle history, so a regrab never turns into a jump; in anchored
      // mode travel restarts from the current visual rotation.
      if (first != previousFirst || second != previousSecond)
      {
        angleValid = false;
        if (anchoredGrip) { gripAnchor = filteredRotation; rotation = filteredRotation; }
        gripValid[0] = gripValid[1] = false;
        gripTravel[0] = gripTravel[1] = 0f;
      }
      previousFirst = first; previousSecond = second;
      if (first != null && anchoredGrip)
      {
        // Each hand's continuous grip travel. T and -T on two hands sum to zero
        // even with hand-size asymmetry; only the mean is wheel rotation.
        float sum = 0f; int count = 0;
        for (int i = 0; i < 2; i++)
        {
          FVRViveHand hand = i == 0 ? first : second;
          if (hand == null) continue;
          Vector3 local = Quaternion.Inverse(gripFrame) * (hand.transform.position - transform.position);
          Vector2 offset = new Vector2(local.x, local.z);
          // Inside the dead zone the angle is unstable, so the hand keeps its last travel instead
          // of adding a new sample.
          if (offset.sqrMagnitude <= centreDeadzone * centreDeadzone)
          {
            if (gripValid[i]) { sum += gripTravel[i]; count++; }
            continue;
          }
          float current = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
          if (gripValid[i]) gripTravel[i] = VehicleInteractionMath.GripTravel(gripTravel[i], gripLast[i], current);
          gripLast[i] = current;
          gripValid[i] = true;
          sum += gripTravel[i];
          count++;
        }
        if (count > 0) rotation = VehicleInteractionMath.GripRotation(gripAnchor, sum, 0f, count, maxRotation);
      }
      else if (first != null)
      {
        Vector3 pivot = second != null ? (first.transform.position + second.transform.position) * 0.5f : first.transform.position;
        // A grip wheel can be deliberately small while its grab points stay
        // realistically spaced. Normalizing the rest frame keeps the same
        // max-lock grip angle instead of over-rotating the compact wheel.
        float scale = Mathf.Max(0.001f, transform.lossyScale.x);
        Vector3 local = (Quaternion.Inverse(gripFrame) * (pivot - transform.position)) / scale;
        // When the midpoint crosses the deliberately small central dead band,
        // use the line joining the two hands instead of freezing at the
        // previous rotation. This is essential for twisting through 9↔3 o'clock.
        bool useHandLine = second != null && new Vector2(local.x, local.z).sqrMagnitude <= centreDeadzone * centreDeadzone;
        if (useHandLine) { local = (Quaternion.Inverse(gripFrame) * (second.transform.position - first.transform.position)) / scale; }
        if (useHandLine != lastUsedHandLine) angleValid = false;
        lastUsedHandLine = useHandLine;
        Vector2 offset = new Vector2(local.x, local.z);
        if (offset.sqrMagnitude > centreDeadzone * centreDeadzone)
        {
          float raw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
          if (angleValid)
          {
            // The per-frame delta is capped at 25 degrees and deltas under 0.15 are ignored, which
            // filters tracking jumps and jitter.
            float raw_delta = Mathf.Clamp(Mathf.DeltaAngle(lastAngle, raw), -25f, 25f);
            if (Mathf.Abs(raw_delta) > 0.15f)
              rotation = Mathf.Clamp(rotation - raw_delta * (second != null ? dualHandSensitivity : singleHandSensitivity),
                                     -maxRotation, maxRotation);
          }
          lastAngle = raw;
          angleValid = true;
        }
        else angleValid = false;
      }
      else
      {
        // A released wheel returns toward straight ahead, or counter-steers a
        // slide, only while the car is still moving.
        angleValid = false;
        float speed = vehicleBody != null ? vehicleBody.velocity.magnitude : 0f;
        if (speed > returnSpeedThreshold)
        {
          // Only runs when speed is above the threshold, which requires vehicleBody and so
          // vehicleFrame to exist.
          Vector3 vehicleVelocity = vehicleFrame.InverseTransformDirection(vehicleBody.velocity);
          // The forward term is held at 3 or more so slip does not blow up near standstill; at 0
          // forward and 3 sideways it gives 45 degrees.
          float slipDegrees =
            Mathf.Atan2(vehicleVelocity.x, Mathf.Max(3f, Mathf.Abs(vehicleVelocity.z))) * Mathf.Rad2Deg;
          float counterSteer = VehicleInteractionMath.ReleasedCounterSteer(
            slipDegrees, vehicleVelocity.z, releasedCounterSteerLimit);
          // The counter-steer needed for full lock falls from 34 degrees when stopped to 20
          // degrees at 35 or more, so the wheel answers harder at speed.
          float released = Mathf.Lerp(34f, 20f, Mathf.Clamp01(speed / 35f));
          float counter = Mathf.Clamp(counterSteer / released, -1f, 1f);
          float releasedTarget = -Mathf.Sign(counter) * Mathf.Pow(Mathf.Abs(counter), 0.8f) * maxRotation;
          if (Mathf.Abs(counterSteer) > 0.1f)
            rotation = VehicleInteractionMath.SmoothInput(rotation, releasedTarget, Time.deltaTime,
              releasedCounterSteerResponse, releasedCounterSteerResponse);
          else rotation = Mathf.MoveTowards(rotation, 0f,
            VehicleInteractionMath.ReturnRate(speed, releaseReturnSpeed, returnFullSpeed, returnSpeedThreshold) * Time.deltaTime);
        }
      }
      // A 0.035 s time constant both ways smooths the displayed and driven rotation; raw rotation
      // stays as the target.
      filteredRotation = VehicleInteractionMath.SmoothInput(filteredRotation, rotation, Time.deltaTime, 0.035f, 0.035f);
      float normalized = -filteredRotation / Mathf.Max(1f, maxRotation);
      // The 1.25 exponent softens the centre: half lock gives about 0.42 steer.
      steer = Mathf.Sign(normalized) * Mathf.Pow(Mathf.Abs(normalized), 1.25f);

      float newThrottle = first != null ? first.Input.TriggerFloat : 0f;
      if (second != null) newThrottle = Mathf.Max(newThrottle, second.Input.TriggerFloat);
      serviceBrake = Brake(first);
      if (second != null) serviceBrake = Mathf.Max(serviceBrake, Brake(second));
      // Any brake input cancels the throttle, so both triggers can never drive at once.
      if (serviceBrake > 0f) newThrottle = 0f;
      throttle = VehicleInteractionMath.SmoothInput(throttle, Mathf.Clamp01(newThrottle), Time.deltaTime,
                                                    throttleRiseTime, throttleFallTime);
      if (original != null) { original.rotAmt = filteredRotation; original.lerp = steer; }
      if (alternate != null) { alternate.rotAmt = filteredRotation; alternate.CurSteer = steer; }
    }

    private float Brake(FVRViveHand hand)
    {
      if (hand == null) return 0f;
      float down = hand.Input.TouchpadAxes.y;
      // Pulls below -0.3 map linearly onto 0..1, so -0.65 gives 0.5 and -1 gives 1.
      return down >= -0.3f ? 0f : Mathf.Clamp01((-down - 0.3f) / 0.7f);
    }

    private void OnDisable()
    {
      // Clears outputs and hand history so re-enabling neither keeps driving nor jumps to a stale
      // angle.
      throttle = 0f;
      serviceBrake = 0f;
      angleValid = false;
      previousFirst = previousSecond = null;
    }
  }

  // Grabbing any replacement grip point redirects it to the hidden primary
  // grabbable, while the grip component keeps sole ownership of the steering.
  public class SWGrab : FVRInteractiveObject
  {
    public FVRInteractiveObject SW;
    public void Update()
    {
      Fiat131SteeringInput input = SW != null ? SW.GetComponent<Fiat131SteeringInput>() : null;
      // While the steering input is active it handles the grip points itself, so the redirect only
      // runs without it.
      if (input != null && input.enabled)
        return;
      if(m_hand != null)
        {
        FVRViveHand tempHand = m_hand;
        ForceBreakInteraction();
        tempHand.ForceSetInteractable(SW);
        SW.BeginInteraction(tempHand);
        }
    }
  }
  /// <summary>
  /// Drives the dashboard: four single RPM digits and a needle that slides on local X in proportion
  /// to speed.
  /// </summary>
  public class SpeedAndRPM : MonoBehaviour
    {
        [Header("Vehicle Reference")]
        public VehicleControl vehicle;

        [Header("RPM Digits (Text)")]
        public Text rpmThousands;
        public Text rpmHundreds;
        public Text rpmTens;
        public Text rpmOnes;

        [Header("Speed Needle (Transform)")]
        public Transform speedNeedle;

        // local X position limits
        public float minX = 0f;
        public float maxX = 180f;

        // speed limits (km/h)
        public float minSpeed = 0f;
        public float maxSpeed = 180f;

        void Update()
        {
            if (vehicle == null) return;

            // ---------------------
            // RPM DIGITS HANDLING
            // ---------------------

            int rpm = Mathf.RoundToInt(vehicle.motorRPM);
            // Clamped to four digits, so the thousands digit never exceeds 9.
            rpm = Mathf.Clamp(rpm, 0, 9999); // max 9999 RPM

            int thousands = rpm / 1000;
            int hundreds = (rpm % 1000) / 100;
            int tens     = (rpm % 100) / 10;
            int ones     = rpm % 10;

            if (rpmThousands != null) rpmThousands.text = thousands.ToString();
            if (rpmHundreds  != null) rpmHundreds.text  = hundreds.ToString();
            if (rpmTens      != null) rpmTens.text      = tens.ToString();
            if (rpmOnes      != null) rpmOnes.text      = ones.ToString();

            // ---------------------
            // SPEED NEEDLE HANDLING
            // ---------------------

            if (speedNeedle != null)
            {
                float speed = vehicle.speed;                  // km/h from VehicleControl
                // InverseLerp clamps, so speeds outside the range pin the needle at minX or maxX.
                float t = Mathf.InverseLerp(minSpeed, maxSpeed, speed); // 0–1

                float newX = Mathf.Lerp(minX, maxX, t);       // interpolate X

                Vector3 pos = speedNeedle.localPosition;
                pos.x = newX;                                 // move only on X axis
                speedNeedle.localPosition = pos;
            }
        }
    }
  public static class VehicleInteractionMath {
    private static readonly float[] RallyRpms =
      { 1200f, 2000f, 3000f, 4000f, 5000f, 5600f, 6000f, 6500f, 7000f, 7500f, 8200f };
    private static readonly float[] RallyTorques =
      { 85f, 120f, 160f, 190f, 215f, 226f, 226f, 224f, 220f, 210.703f, 170f };
    public static bool RallyStarterFinished(float elapsed, float clipLength, float pitch) {
      // Finishes 0.15 s before the clip ends at its pitch; a 2 s clip at pitch 2 is done after
      // 0.85 s.
      return clipLength > 0f && elapsed >= Math.Max(0f, clipLength / Math.Max(0.01f, Math.Abs(pitch)) - 0.15f);
    }
    public static bool RallyClutch(bool held, float trigger) {
      return held && trigger > 0.25f;
    }
    public static bool ParkingReleaseBlocked(bool latched, float stoppedTime, bool previouslyLocked, float speed, float trigger) {
      return latched && speed < 0.5f && trigger <= 0.25f && (previouslyLocked || stoppedTime >= 0.15f);
    }
    public static float GripTravel(float travel, float previous, float current) {
      // Continuous travel prevents 359->0 from becoming a one-frame lock flip.
      float delta = (current - previous) % 360f;
      // Wraps the step into -180..180, so going from 359 to 1 adds +2 instead of -358.
      if (delta > 180f) delta -= 360f; if (delta < -180f) delta += 360f;
      return travel + delta;
    }
    public static float GripRotation(float anchor, float firstTravel, float secondTravel, int hands, float limit) {
      // Hand travel is averaged, so opposite travel on two hands cancels; one hand ignores
      // secondTravel.
      return Clamp(anchor - (firstTravel + (hands <= 1 ? 0f : secondTravel)) / Math.Max(1, hands), -limit, limit);
    }
    public static float DriftMaintenanceDemand(float previous, float request, bool drifting, bool held, float brake) {
      if (!drifting || (held && brake > 0.05f)) return 0f;
      return Clamp(Math.Max(previous, request), 0f, 1f);
    }
    public static float FirstGearSpeedScale(int gear, float speedKmh) {
      // Fades first-gear drive out between 57 and 60 km/h; other gears are not scaled.
      return gear != 1 ? 1f : Clamp((60f - speedKmh) / 3f, 0f, 1f);
    }
    public static float FirstGearTorque(float rpm, float throttle) {
      return Math.Max(RallyTorque(rpm), 180f + 46f * Clamp(throttle, 0f, 1f)) * 1.35f;
    }
    public static float DriveRevLimit(int gear, float signedCoupled, float maxRPM, float roadRPM) {
      if (gear == 1) return 1f;
      // Full drive up to maxRPM-500, falling to zero at maxRPM+700 coupled RPM.
      float earlyShift = signedCoupled > 0f ? Clamp((maxRPM + 700f - signedCoupled) / 1200f, 0f, 1f) : 1f;
      if (roadRPM < maxRPM * 0.85f) return Math.Max(0.15f, earlyShift);
      return earlyShift;
    }
    public static int GuardReverse(int requested, int engaged, float forwardSpeed) {
      // Asking for reverse while moving forward faster than 1.5 gives neutral, -2.
      return requested == 0 && engaged != 0 && forwardSpeed > 1.5f ? -2 : requested;
    }
    public static float ManagedDriftThrottle(float request, float scale, float angle, float rate, bool active) {
      request = Clamp(request, 0f, 1f); float result = request * Clamp(scale, 0f, 1f);
      // The extra 0.42 assist peaks around 18 to 24 degrees of slip and only while slip is not
      // growing outward at 12 or more.
      if (active && request > 0.1f && Math.Abs(angle) > 8f && Math.Abs(angle) < 36f &&
          Math.Sign(angle) * rate < 12f) result += 0.42f * Clamp((Math.Abs(angle) - 8f) / 10f, 0f, 1f) *
          Clamp((36f - Math.Abs(angle)) / 12f, 0f, 1f) * Clamp(scale, 0f, 1f);
      return Clamp(result, 0f, 1f);
    }
    public static float StableDriftYaw(float speed, float steerDegrees, float wheelbase, float angle) {
      float gate = Clamp((Math.Abs(angle) - 8f) / 18f, 0f, 1f);
      float steer = Clamp(speed * (float)Math.Tan(steerDegrees * Math.PI / 180d) / Math.Max(1f, wheelbase), -1.4f, 1.4f);
      return Clamp(steer * (1f - 0.7f * gate) - angle * 0.045f * gate, -1.4f, 1.4f);
    }
    private static float Clamp(float x, float min, float max) { return Math.Max(min, Math.Min(max, x)); }
    public static float DriftThrottleScale(float slipAngle, float outwardRate, float wheelSlip, float yawError, float minimum) {
      float angle = Clamp((Math.Abs(slipAngle) - 22f) / 28f, 0f, 1f);
      float trend = Clamp((Math.Abs(slipAngle) - 8f) / 14f, 0f, 1f);
      float outward = Clamp((outwardRate - 8f) / 65f, 0f, 1f) * trend;
      float slip = Clamp((wheelSlip - 0.65f) / 1.5f, 0f, 1f);
      float route = Clamp((yawError - 0.6f) / 1.4f, 0f, 1f) * trend;
      float reduction = Math.Max(angle, Math.Max(outward * 0.75f, Math.Max(slip * 0.25f, route * 0.65f)));
      return 1f - (1f - Clamp(minimum, 0f, 1f)) * reduction;
    }
    public static float DriftSteeringCorrection(float slipAngle, float slipRate, float limit) {
      float trend = Clamp((Math.Abs(slipAngle) - 8f) / 14f, 0f, 1f);
      return Clamp((slipAngle * 0.45f + Clamp(slipRate, -60f, 60f) * 0.05f) * trend, -limit, limit);
    }
    public static float ReturnRate(float speed, float maxRate, float fullSpeed, float threshold) {
      return speed <= threshold ? 0f : maxRate * Clamp((speed - threshold) / Math.Max(0.01f, fullSpeed - threshold), 0f, 1f);
    }
    public static float ReleasedCounterSteer(float slipAngle, float forwardSpeed, float limit) {
      if (forwardSpeed <= 3f) return 0f;
      float gate = Clamp((Math.Abs(slipAngle) - 4f) / 11f, 0f, 1f);
      return Clamp(slipAngle * 0.55f, -limit, limit) * gate;
    }
    public static bool StarterFinished(bool playing, float elapsed, float clipLength, float pitch) {
      return clipLength > 0 && !playing && elapsed >= clipLength / Math.Max(0.01f, Math.Abs(pitch));
    }
    public static Vector3 ProjectGate(Vector3 current, Vector3 desired, bool reverseAtTop) {
      return ProjectGate(current, desired, reverseAtTop, 0.18f, 0.1f);
    }
    public static Vector3 ProjectGate(Vector3 current, Vector3 desired, bool reverseAtTop,
                                      float laneTolerance, float crossHalfWidth) {
      laneTolerance = Clamp(laneTolerance, 0.05f, 0.4f);
      // Default cross half-width 0.1 gives a cross row from z 0.4 to 0.6.
      float topGate = 0.50f - Clamp(crossHalfWidth, 0.05f, 0.2f);
      float topForward = 1f - topGate;
      float x = Clamp(desired.x, 0f, 2f);
      float z = Clamp(desired.z, 0f, 1f);
      int currentGear = (int)Math.Round(Clamp(current.x, 0f, 2f));
      int desiredGear = (int)Math.Round(x);
      bool inTopRow = current.z >= topGate && current.z <= topForward;
      if (!inTopRow) {
        // Outside the cross row the stick stays in its own lane; leaving the
        // lane sideways while crossing the row snaps back to its centre.
        x = currentGear;
        if (Math.Abs(desired.x - currentGear) > laneTolerance &&
            ((current.z > topForward && z < topForward) || (current.z < topGate && z > topGate)))
          z = 0.5f;
      } else if (z < topGate || z > topForward) {
        // Entering a lane from the cross row requires both the current and the
        // desired position to agree on the same lane.
        if (Math.Abs(x - desiredGear) > laneTolerance || Math.Abs(current.x - desiredGear) > laneTolerance) z = 0.5f;
        else x = desiredGear;
      }
      // The far lane holds only one gear, so the stick stays on the half where reverse sits.
      if (x > 2f - laneTolerance) z = reverseAtTop ? Math.Max(z, topGate) : Math.Min(z, topForward);
      return new Vector3(x, 0f, z);
    }
    public static int SelectGear(Vector3 p, bool reverseAtTop) {
      return SelectGear(p, reverseAtTop, 0.18f);
    }
    public static int SelectGear(Vector3 p, bool reverseAtTop, float laneTolerance) {
      int lane = (int)Math.Round(Clamp(p.x, 0f, 2f));
      // Gear -2 means neutral: off-lane, or within the middle band 0.25 to 0.75.
      if (Math.Abs(p.x - lane) > Clamp(laneTolerance, 0.05f, 0.4f) || p.z >= 0.25f && p.z <= 0.75f) return -2;
      if (lane == 2) return (reverseAtTop ? p.z > 0.75f : p.z < 0.25f) ? 0 : -2;
      // Lanes 0 and 1 give gears 1/2 and 3/4, top first.
      return lane * 2 + (p.z > 0.75f ? 1 : 2);
    }
    public static float DriftEngagement(float angle) {
      float t = Clamp((Math.Abs(angle) - 10f) / 14f, 0f, 1f);
      // Smoothstep from 10 to 24 degrees of slip, with zero slope at both ends.
      return t * t * (3f - 2f * t);
    }
    public static float HairpinExitDemand(int gear, float speedKmh, float slipAngle, float outwardRate, float wheelSlip, float throttle, bool canDrive) {
      if (!canDrive || gear != 1 || throttle <= 0.1f) return 0f;
      return Clamp((55f - speedKmh) / 20f, 0f, 1f) * Clamp((38f - Math.Abs(slipAngle)) / 18f, 0f, 1f) *
             Clamp((12f - outwardRate) / 12f, 0f, 1f) * Clamp((1.2f - wheelSlip) / 0.7f, 0f, 1f);
    }
    public static float InputRotation(float input, float degrees) {
      return Clamp(input, 0f, 1f) * Clamp(degrees, -10f, 10f);
    }
    public static bool CoDriverVisible(string vehicleScene, string expectedScene) {
      return !String.IsNullOrEmpty(expectedScene) && String.Equals(vehicleScene, expectedScene, StringComparison.Ordinal);
    }
    public static float SmoothInput(float current, float target, float dt, float rise, float fall) {
      float time = target > current ? rise : fall;
      // Exponential approach independent of frame rate: dt equal to the time constant covers about
      // 63 percent of the gap.
      return current + (target - current) * (1f - (float)Math.Exp(-Math.Max(0f, dt) / Math.Max(0.001f, time)));
    }
    public static float RallyTorque(float rpm) {
      // Piecewise-linear torque curve; below 1200 it returns the first value, above 8200 the last.
      for (int i = 1; i < RallyRpms.Length; i++)
        if (rpm <= RallyRpms[i]) return RallyTorques[i - 1] + (RallyTorques[i] - RallyTorques[i - 1]) * Clamp((rpm - RallyRpms[i - 1]) / (RallyRpms[i] - RallyRpms[i - 1]), 0f, 1f);
      return RallyTorques[RallyTorques.Length - 1];
    }
    public static float StallDelay(bool on, bool clutchReleased, int gear, float rpm, float idleRPM,
                                   float demandedTorque, float coupled, float maxRpm,
                                   bool handbrake, bool downshift) {
      if (!on || clutchReleased || gear < 0) return 0f;
      // An over-revving downshift stalls quickly; the later branches need the engine below idle.
      if (downshift && gear > 0 && coupled > maxRpm * 1.12f) return 0.4f;
      if (!(rpm < idleRPM * 0.7f && coupled < idleRPM * 0.8f)) return 0f;
      if (handbrake && demandedTorque > 60f) return 1.2f;
      if (gear >= 2) return demandedTorque > 60f ? 0.9f : 1.8f;
      return 0f;
    }
  }
}
