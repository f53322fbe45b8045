/*
 * Drives a WheelCollider car from a steering input component, running on either an FSO125P
 * component or a VehicleControl and DriveShiftGrab pair. Start collects the wheels, meshes and
 * lever transforms from whichever is present, tunes suspension and centre of mass, and sets ready;
 * until then every update returns early. Update moves the hand-dragged shifter through the gate
 * and picks a gear, and also runs ignition and the handbrake. FixedUpdate turns gear, throttle and
 * engine RPM into wheel torque, brakes, tyre friction and assist torques, or hands the whole step
 * to Simulate131 when simulate131 is set. When optionalH3MP is set, a bridge component is added; a
 * remote copy then skips local input and physics and renders from received Fiat131NetworkState
 * snapshots.
 */
namespace PrineRen {
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using FistVR;

/// <summary>
/// Public fields are inspector tuning; several are read on only one path (default,
/// controllableRally or simulate131), so changing one affects only the mode that reads it.
/// </summary>
public class Fiat131EasyDrive : MonoBehaviour {
    public float finalDrive = 5.125f, maxRPM = 8200;
    public float idleRPM = 1200;
    /// <summary>
    /// Indexed by gear: index 0 is reverse (negative, so reverse torque comes out negative) and 1
    /// to 4 are forward. The index is clamped into the array, so a selection past the end reuses
    /// the last ratio. First gear overall is 2.654 * 5.125 = 13.60.
    /// </summary>
    public float[] ratios = {-2.671f, 2.654f, 1.895f, 1.568f, 1.244f};
    /// <summary>
    /// Start disables the component when steering is null. The handbrake angle runs from
    /// handbrakeMaxAngle at zero pull to handbrakeMinAngle at full pull.
    /// </summary>
    public Fiat131SteeringInput steering; public float handbrakeMinAngle = 0, handbrakeMaxAngle = 40;
    public float counterSteerAssist = 0.3f, uprightAssist = 4;
    public bool driftStabilityAssist = true;
    public bool controllableRally = false;
    /// <summary>
    /// Start logs an error and disables the component if simulate131 is set but no FSO125P is
    /// present.
    /// </summary>
    [Header("131 Abarth simulation (opt-in, FSO125P only)")]
    public bool simulate131 = false;
    [Range(0f, 1f)] public float driftAssistStrength = 1f;
    public float ignitionIdleRiseTime = 1.5f;
    public float minimumDriftThrottleScale = 0.18f, maxDriftSteeringCorrection = 8;
    /// <summary>
    /// Read only by Start and Simulate131: mass, flywheel inertia for the engine-speed integration,
    /// clutch torque limit in Nm, and the RPM and time below which a running engine stalls.
    /// </summary>
    public float rallyMass = 1080f, engineInertia = 0.28f, clutchCapacity = 320f, stallRPM = 650f, stallDelaySeconds = 0.3f;
    public float throttleLimitAttack = 0.1f, throttleLimitRecovery = 0.35f, steeringAssistResponse = 0.15f;
    public float frontSpring = 30000f, rearSpring = 28000f, frontDamper = 2800f, rearDamper = 2600f;
    public float frontAntiRoll = 3500f, rearAntiRoll = 2200f, rearLongitudinalGrip = 1.12f, rearLateralGrip = 1.1f, rearSlidingGrip = 0.8f;
    public float powerSlipLateralLoss = 0f;
    public float lateralGripMultiplier = 1f;
    public float stabilityThrottleScale = 1f;
    public float secondGearThrottleExponent = 1f;
    public float secondGearThrottleRise = 0.08f;
    public float firstGearGripRelease = 0.12f;
    public float secondGearSlideSupport = 0.1f;
    public float secondGearMinimumPower = 0.78f;
    public float brakeTorqueTotal = 4200f, frontBrakeBias = 0.62f, handbrakeTorque = 2200f;
    public float differentialPreload = 45f, differentialPowerLock = 0.35f, differentialCoastLock = 0.18f;
    public float dragArea = 0.85f, rollingResistance = 0.018f;
    public bool optionalH3MP;
    /// <summary>
    /// Created only by InitializeNetwork; a null network means the car runs purely locally.
    /// </summary>
    Fiat131H3MPBridge network; Fiat131NetworkState networkState;
    public Rigidbody[] networkDynamicBodies = new Rigidbody[0];
    /// <summary>
    /// Parallel arrays filled by InitializeNetwork; networkInterpolation holds each body's original
    /// interpolation so local authority can restore it.
    /// </summary>
    Transform[] networkPoses; Rigidbody[] networkBodies; RigidbodyInterpolation[] networkInterpolation; FVRInteractiveObject[] networkInteractions;
    /// <summary>
    /// Hash of the synced transform hierarchy, sent with every snapshot so both ends can tell
    /// whether their pose arrays line up.
    /// </summary>
    int networkLayout;
    public AudioClip surfaceSound;
    /// <summary>
    /// State for the tyre-scrub and landing sound driven by UpdateSurfaceAudio; OnDisable clears
    /// it.
    /// </summary>
    AudioSource surfaceAudio; bool surfaceInitialized, surfaceGrounded; float surfaceAirTime, surfaceFallSpeed, surfaceImpact, nextSurfaceProbe;
    /// <summary>
    /// Reusable buffer for remote ground raycasts; hits beyond 16 are dropped.
    /// </summary>
    readonly RaycastHit[] surfaceHits = new RaycastHit[16];
    public float rpmRiseRate = 2400f, rpmFallRate = 4200f;
    [Header("Shifter gate")] public float gateWidthScale = 1f, gateDepthScale = 1f;
    /// <summary>
    /// Stay at 1 unless controllableRally is set, in which case Start clamps the scales into 1 to
    /// 1.6.
    /// </summary>
    float gateVisualWidth = 1f, gateVisualDepth = 1f;
    public float gateLaneTolerance = 0.18f; public float gateCrossHalfWidth = 0.1f;
    float lowGearInitiation, lowGearRecovery, nextLowGearDiagnostic;
    bool limiterCut;
    [Range(-10f,10f)] public float inputRotationDegrees = -10f;
    public float inputAnimationTime = 0.08f;
    public float pointTransitionTime = 0.12f;
    [Header("Input animation (relative local X, maximum 10 degrees)")]
    public Transform throttleInputTransform, brakeInputTransform, shifterGripTransform;
    public Transform throttlePositionTransform, pointA, pointB;
    public GameObject CoDriver;
    [Header("Scene passenger")]
    public string SceneString = "";
    float ignitionStartedAt;
    Quaternion throttleRest, brakeRest, gripRest;
    float throttlePose, brakePose, gripPose;
    float powerSlipBlend;
    [Header("Hairpin exit")]
    [Range(0f, .5f)] public float firstGearExitTorqueBoost = .25f;
    float pointBlend, hairpinUntil, hairpinExit;
    bool parkingReleaseRequired;
    float stoppedBrakeTime;
    public float requestedThrottle, appliedThrottle, stabilitySteeringCorrection;
    /// <summary>
    /// Per-wheel brake pressure multiplier from 0 to 1, used only for the controllableRally
    /// anti-lock step.
    /// </summary>
    readonly float[] absPressure = {1, 1, 1, 1};
    float previousSlipAngle, filteredSlipRate, driftThrottleDemand, downshiftCheckUntil;
    bool stabilityWasActive;
    public bool lowGearDriftTuning, lowGearDiagnostics;
    public GameObject headlightEffect;
    public GameObject tailLightRoot, lightPowerRoot;
    public Transform headlightSwitch;
    public HingeJoint impactHood;
    public float hoodImpactGain = .012f;
    VehicleControl vehicle; FSO125P fso; DriveShiftGrab shift; TurnOnEngine ignition; Rigidbody body;
    WheelCollider[] wheels; Transform[] meshes; Quaternion[] meshOffsets; FVRInteractiveObject lever, handbrake; Transform reference, visual, hbReference, hbVisual;
    /// <summary>
    /// gate holds the shifter in normalised space: x from 0 to 2 across three lanes, z from 0 to 1
    /// along the slot, with (1, 0, 0.5) as centre neutral. min/max map that space onto the lever's
    /// local position.
    /// </summary>
    float wheelbase = 2.673f; Vector3 gate = new Vector3(1, 0, 0.5f); float minX = 0, maxX = 2, minZ = 0, maxZ = 1;
    bool reverseAtTop, dragging, hbDragging, brakeLatched, hbMomentary;
    float clutch = 1, rearGrip = 0.86f, audibleRPM;
    Vector3 dragHandStart, dragLeverStart, hbHandStart, hbLeverStart;
    /// <summary>
    /// Any negative gear is neutral, 0 is reverse, 1 and up are forward; -2 just starts the car in
    /// neutral.
    /// </summary>
    int gear = -2; float engineRPM, shiftUntil, stallTimer, starterTimer; bool ready;
    /// <summary>
    /// Outside simulate131 the gate rules come from VehicleInteractionMath.ProjectGate. The
    /// simulate131 branch treats z between crossMin and crossMax as the cross plane where x can
    /// move freely; outside it the lever is locked to a lane. With the default half width 0.1 the
    /// plane is 0.4 to 0.6. Example: current (1, 0.5), target (1.1, 0.9): targetLane 1, both
    /// offsets within 0.18, so the result is (1, 0, 0.9).
    /// </summary>
    Vector3 ProjectShifterGate(Vector3 current, Vector3 target) {
        if (!simulate131) return VehicleInteractionMath.ProjectGate(current, target, reverseAtTop,
            controllableRally ? gateLaneTolerance : .18f, controllableRally ? gateCrossHalfWidth : .1f);
        float crossMin = .5f - Mathf.Clamp(gateCrossHalfWidth, .05f, .2f), crossMax = 1 - crossMin;
        float x = Mathf.Clamp(target.x, 0, 2), z = Mathf.Clamp01(target.z);
        int currentLane = Mathf.RoundToInt(current.x), targetLane = Mathf.RoundToInt(x);
        // Already in a slot: x stays on the current lane. A sideways pull past the tolerance that
        // also brings z back across the plane edge snaps z to 0.5, dropping the lever into the
        // cross plane.
        if (current.z < crossMin || current.z > crossMax) {
            x = currentLane;
            if (Mathf.Abs(target.x - currentLane) > gateLaneTolerance &&
                (current.z > crossMax && z < crossMax || current.z < crossMin && z > crossMin)) z = .5f;
        } else if (z < crossMin || z > crossMax) {
            float outerLaneAlignment = Mathf.Abs(current.x - targetLane);
            if (Mathf.Abs(x - targetLane) > gateLaneTolerance || outerLaneAlignment > gateLaneTolerance) z = .5f; else x = targetLane;
        }
        return new Vector3(x, 0, z);
    }
    /// <summary>
    /// Turns gate into a lever rotation, halving x so the lanes span 0 to 1. The visual scales
    /// widen the swing around the centre: at centre neutral the FSO pose is identity and the other
    /// pose is (5, 0, -5) whatever the scales are.
    /// </summary>
    Quaternion ShifterPose() => fso == null
        ? Quaternion.Euler(5 + (Mathf.Lerp(10, 0, gate.z) - 5) * gateVisualDepth, 0,
            -5 + (-Mathf.Lerp(20, -10, gate.x * .5f) + 5) * gateVisualWidth)
        : Quaternion.Euler(Mathf.Lerp(10, -10, gate.z) * gateVisualDepth,
            Mathf.Lerp(15, -15, gate.x * .5f) * gateVisualWidth, 0);
    /// <summary>
    /// Inverse of Denormalized. Example: minX -0.1, maxX 0.1, local x 0 gives InverseLerp 0.5,
    /// times 2 = lane 1.
    /// </summary>
    Vector3 Normalized(Vector3 p) => new Vector3(Mathf.InverseLerp(minX, maxX, p.x) * 2, 0, Mathf.InverseLerp(minZ, maxZ, p.z));
    Vector3 Denormalized(Vector3 p) => new Vector3(Mathf.Lerp(minX, maxX, p.x * .5f), 0, Mathf.Lerp(minZ, maxZ, p.z));
    /// <summary>
    /// Rest rotations are stored before anything else so UpdateInputAnimation can rotate relative
    /// to them; the throttle marker starts on pointA.
    /// </summary>
    void Start() {
        if (throttleInputTransform) throttleRest = throttleInputTransform.localRotation;
        if (brakeInputTransform) brakeRest = brakeInputTransform.localRotation;
        if (shifterGripTransform) gripRest = shifterGripTransform.localRotation;
        if (throttlePositionTransform && pointA) throttlePositionTransform.position = pointA.position;
        UpdateCoDriver();
        body = GetComponent<Rigidbody>(); vehicle = GetComponent<VehicleControl>(); fso = GetComponent<FSO125P>();
        if (simulate131 && fso == null) { Debug.LogError("131 simulation requires FSO125P.", this); enabled = false; return; }
        shift = GetComponent<DriveShiftGrab>(); ignition = GetComponent<TurnOnEngine>();
        // Wheel order is right-front, left-front, right-rear, left-rear. Every later loop depends
        // on indices 0 and 1 being front and 2 and 3 being rear.
        if (fso != null) {
            wheels = new[]{fso.WheelColRF,fso.WheelColLF,fso.WheelColRR,fso.WheelColLR};
            meshes = new[]{fso.WheelGeoRF.transform,fso.WheelGeoLF.transform,fso.WheelGeoRR.transform,fso.WheelGeoLR.transform};
            lever = fso.DriveShiftInt; reference = fso.GearGeo.transform; visual = fso.shiftGeo.transform;
            handbrake = fso.grabobjHB; hbReference = fso.HandRefHB.transform; hbVisual = fso.HBGeo.transform;
            minX = fso.Left.transform.localPosition.x; maxX = fso.Right.transform.localPosition.x;
            // The z range is centred on the Middle marker and spans 2 units, so the Middle
            // position normalises to z 0.5.
            minZ = fso.Middle.transform.localPosition.z - 1; maxZ = minZ + 2; reverseAtTop = true;
            brakeLatched = fso.isHandBrakeOn;
        } else {
            // Each mesh is paired with the wheel collider nearest to it by squared distance,
            // searched over all child colliders.
            var source = vehicle.carWheels.wheels; meshes = new[]{source.frontRight,source.frontLeft,source.backRight,source.backLeft}; wheels = new WheelCollider[4];
            var all = GetComponentsInChildren<WheelCollider>();
            for (int i = 0; i < 4; i++) { float best = float.PositiveInfinity; foreach (var w in all) { float d = (w.transform.position - meshes[i].position).sqrMagnitude; if (d < best) { wheels[i] = w; best = d; } } }
            lever = shift.grabobj; reference = shift.HandRef.transform; visual = shift.DRGeo.transform;
            handbrake = shift.grabobjHB; hbReference = shift.HandRefHB.transform; hbVisual = shift.HBGeo.transform; brakeLatched = shift.HB.isOn;
        }
        if (body == null || steering == null || wheels == null) { enabled = false; return; }
        Vector3 com = Vector3.zero; meshOffsets = new Quaternion[4];
        // The mesh's rotation relative to its collider at start; later poses apply GetWorldPose
        // rotation times this offset so the mesh keeps its authored orientation.
        for (int i = 0; i < 4; i++) if (wheels[i] != null) meshOffsets[i] = Quaternion.Inverse(wheels[i].transform.rotation) * meshes[i].rotation;
        // Baseline setup for each wheel: substeps, radius, mass, travel and spring. The wheel
        // centres are summed in body space for the centre of mass. Any null wheel disables the
        // component.
        foreach (var w in wheels) { if (w == null) { enabled = false; return; } w.ConfigureVehicleSubsteps(5, 12, 15); w.center = Vector3.zero; w.radius = .32f; w.mass = 16; w.suspensionDistance = .24f; var spring = w.suspensionSpring; spring.spring = 32000; spring.damper = 2600; w.suspensionSpring = spring; com += transform.InverseTransformPoint(w.transform.TransformPoint(w.center)); w.forceAppPointDistance = .1f; }
        // The average of the four wheel centres, raised 0.06 m.
        body.centerOfMass = com * .25f + new Vector3(0, .06f, 0);
        // Distance along local z from right-front to right-rear; the yaw targets divide by it,
        // with a floor of 1.
        wheelbase = Mathf.Abs(transform.InverseTransformPoint(wheels[0].transform.position).z - transform.InverseTransformPoint(wheels[2].transform.position).z);
        body.drag = 0; body.angularDrag = .3f;
        // simulate131 overrides the baseline: rally mass, low angular drag, centre of mass 53% of
        // the way from the rear axle to the front axle and 0.18 m up, and per-axle springs and
        // dampers with target position 0.5.
        if (simulate131) {
            body.mass = rallyMass;
            body.angularDrag = .05f;
            gameObject.AddComponent<Fiat131PlayerCollisionFilter>();
            // Doppler is turned off on every child AudioSource, inactive ones included.
            foreach (var source in GetComponentsInChildren<AudioSource>(true)) source.dopplerLevel = 0;
            if (fso.EngineIdle) fso.EngineIdle.loop = true;
            Vector3 front = (wheels[0].transform.position + wheels[1].transform.position) * .5f;
            Vector3 rear = (wheels[2].transform.position + wheels[3].transform.position) * .5f;
            body.centerOfMass = transform.InverseTransformPoint(Vector3.Lerp(rear, front, .53f)) + new Vector3(0, .18f, 0);
            for (int i = 0; i < 4; i++) {
                var spring = wheels[i].suspensionSpring;
                spring.spring = i >= 2 ? rearSpring : frontSpring;
                spring.damper = i >= 2 ? rearDamper : frontDamper;
                spring.targetPosition = .5f;
                wheels[i].suspensionSpring = spring;
                wheels[i].suspensionDistance = .26f;
                wheels[i].wheelDampingRate = .35f;
            }
        }
        if (controllableRally) {
            // Limit widening to 60% of each travel axis.
            gateVisualWidth = Mathf.Clamp(gateWidthScale, 1f, 1.6f);
            gateVisualDepth = Mathf.Clamp(gateDepthScale, 1f, 1.6f);
            // Each range grows about its own centre. Example: x from -0.1 to 0.1 at scale 1.3
            // becomes -0.13 to 0.13, so the hand must move further for the same gate value.
            float centreX = (minX + maxX) * .5f, centreZ = (minZ + maxZ) * .5f;
            float halfX = (maxX - minX) * .5f * gateVisualWidth, halfZ = (maxZ - minZ) * .5f * gateVisualDepth;
            minX = centreX - halfX; maxX = centreX + halfX; minZ = centreZ - halfZ; maxZ = centreZ + halfZ;
        }
        // The lever's starting position is projected from centre neutral and written back, so play
        // always begins on a legal gate point.
        gate = Normalized(reference.localPosition);
        // controllableRally always uses the gate layout with reverse at the bottom, even on an
        // FSO125P.
        if (controllableRally) reverseAtTop = false;
        gate = ProjectShifterGate(new Vector3(1, 0, .5f), gate); reference.localPosition = Denormalized(gate);
        ready = true;
        // Network setup runs last because it reads meshes and needs the FSO125P component.
        if (optionalH3MP && fso != null) InitializeNetwork();
    }
    void Update() {
        if (!ready) return;
        // A remote copy takes gear, gate and lever state from NetworkRender instead.
        if (network != null && network.Remote) return;
        var hand = lever ? lever.m_hand : null; if (hand == null && shift != null && shift.DR != null) hand = shift.DR.m_hand;
        bool active = hand != null;
        // On the first frame of a grab, the hand and lever positions are recorded; after that the
        // lever follows the hand's offset, so it does not jump to the hand. Each target is
        // projected from the previous frame's gate, so the gate rules always apply to the move
        // from where the lever was.
        if (active) { var p = reference.parent.InverseTransformPoint(hand.transform.position); if (!dragging) { dragHandStart = p; dragLeverStart = reference.localPosition; } var target = dragLeverStart + p - dragHandStart; gate = ProjectShifterGate(gate, Normalized(target)); reference.localPosition = Denormalized(gate); }
        dragging = active; int selected = VehicleInteractionMath.SelectGear(gate, reverseAtTop,
            controllableRally ? gateLaneTolerance : .18f);
        // simulate131 adds a fifth-gear slot: right lane (within tolerance of x 2) and deep (z
        // above 0.75).
        if (simulate131 && Mathf.Abs(gate.x - 2f) <= gateLaneTolerance && gate.z > .75f) selected = 5;
        // A released lever that selects no gear snaps back to centre neutral.
        if (!active && selected < 0) { gate = new Vector3(1, 0, .5f); reference.localPosition = Denormalized(gate); }
        // The guard gets forward speed along local z so it can refuse reverse while rolling.
        selected = VehicleInteractionMath.GuardReverse(selected, gear, transform.InverseTransformDirection(body.velocity).z);
        if (selected != gear) {
            // A downshift between forward gears from above first opens a 0.8 s window, which the
            // default path passes to StallDelay; any other change closes it.
            if (gear > 1 && selected > 0 && selected < gear) downshiftCheckUntil = Time.time + .8f; else downshiftCheckUntil = 0;
            stallTimer = 0;
            // shiftUntil gives a 0.12 s shift window in which the clutch opens and, on the default
            // path, RPM is not tied to the wheels.
            gear = selected; shiftUntil = Time.time + .12f; PlayOneShot(fso ? fso.ShiftGear : vehicle.carSounds.switchGear);
        }
        if (fso == null) {
            // For the legacy controller, reverse and neutral both report currentGear 0, and
            // NeutralGear tells them apart. The node index is 0 for reverse, 1 for neutral and
            // gear+1 for forward gears.
            visual.localRotation = ShifterPose(); vehicle.currentGear = gear >= 0 ? gear : 0; vehicle.NeutralGear = gear < 0; shift.DR.currentNode = gear >= 0 ? (gear != 0 ? gear + 1 : 0) : 1;
            if (shift.DR.gearText) shift.DR.gearText.text = gear >= 0 ? (gear != 0 ? gear.ToString() : "R") : "N";
            shift.gear1.SetActive(gear == 1); shift.gear2.SetActive(gear == 2); shift.gear3.SetActive(gear < 0); shift.gear4.SetActive(gear == 3); shift.gear5.SetActive(gear == 4); shift.gear6.SetActive(gear == 0);
            UpdateLegacyIgnition();
        } else {
            // Same node mapping as the legacy path. The failed-gear markers are always hidden,
            // because gate projection replaces their role.
            fso.curGear = gear >= 0 ? (gear != 0 ? gear + 1 : 0) : 1; fso.shiftPressed = active; fso.altPressed = active; fso.Gear1Failed.SetActive(false); fso.Gear2Failed.SetActive(false); fso.Gear3Failed.SetActive(false); fso.Gear4Failed.SetActive(false); fso.GearRFailed.SetActive(false);
            visual.localRotation = ShifterPose(); UpdateIgnition();
        }
        UpdateHandbrake();
    }
    void UpdateHandbrake() {
        bool before = brakeLatched;
        // Grabbing the handbrake in simulate131 above 0.5 m/s switches it to momentary mode: it
        // brakes only while held, and the lever springs back down when let go.
        if (simulate131 && handbrake != null && handbrake.m_hand != null && body.velocity.magnitude > .5f) hbMomentary = true;
        if (hbMomentary) { parkingReleaseRequired = false; stoppedBrakeTime = 0; }
        if (controllableRally && !hbMomentary) {
            // Counts time spent latched and nearly stationary, below 0.2 m/s; any movement or
            // release resets it to 0.
            stoppedBrakeTime = brakeLatched && body.velocity.magnitude < .2f ? stoppedBrakeTime + Time.deltaTime : 0;
            parkingReleaseRequired = VehicleInteractionMath.ParkingReleaseBlocked(brakeLatched,
                stoppedBrakeTime, parkingReleaseRequired, body.velocity.magnitude,
                handbrake != null && handbrake.m_hand != null ? handbrake.m_hand.Input.TriggerFloat : 0);
        }
        bool hand = handbrake != null && handbrake.m_hand != null;
        if (hand) {
            var p = hbReference.parent.InverseTransformPoint(handbrake.m_hand.transform.position);
            if (!hbDragging) { hbHandStart = p; hbLeverStart = hbReference.localPosition; }
            var target = hbLeverStart + p - hbHandStart;
            // While release is blocked and the trigger is at most 0.25, the lever can be pulled up
            // but not pushed down. The drag origin is re-anchored every frame, so pushing down
            // does not build up a hidden offset.
            if (controllableRally && !hbMomentary && parkingReleaseRequired &&
                handbrake.m_hand.Input.TriggerFloat <= .25f) {
                target.y = Mathf.Max(hbReference.localPosition.y, target.y);
                hbHandStart = p;
                hbLeverStart = new Vector3(0, Mathf.Clamp01(target.y), 0);
            } else if (controllableRally && handbrake.m_hand.Input.TriggerFloat > .25f) {
                parkingReleaseRequired = false; stoppedBrakeTime = 0;
            }
            hbReference.localPosition = new Vector3(0, Mathf.Clamp01(target.y), 0);
            // Hysteresis: below 0.25 unlatches, above 0.75 latches, and between them the previous
            // state holds. A lever at 0.5 stays latched if it was latched.
            if (hbReference.localPosition.y < .25f) brakeLatched = false; else if (hbReference.localPosition.y > .75f) brakeLatched = true;
        } else if (fso == null) brakeLatched = shift.HB.isOn;
        if (hbMomentary) {
            // When released, the lever slides down at 6 units per second, about 1/6 s from full
            // pull. Momentary mode ends once it reaches the bottom.
            if (!hand) hbReference.localPosition = new Vector3(0,
                Mathf.MoveTowards(hbReference.localPosition.y, 0, Time.deltaTime * 6), 0);
            // In momentary mode the brake holds only while a hand holds the lever above 0.15.
            brakeLatched = hand && hbReference.localPosition.y > .15f;
            if (!hand && hbReference.localPosition.y <= .001f) hbMomentary = false;
        }
        hbDragging = hand;
        if (!brakeLatched) { parkingReleaseRequired = false; stoppedBrakeTime = 0; }
        // A sound plays only on a change of state. On the legacy path it plays only while a hand
        // holds the lever.
        if (before != brakeLatched) {
            if (fso != null) PlayOneShot(brakeLatched ? fso.HandBrakeOn : fso.HandBrakeOff);
            else if (hand && shift.HB.audioSet != null) SM.PlayGenericSound(brakeLatched ? shift.HB.audioSet.HandbrakeUp : shift.HB.audioSet.HandbrakeDown, hbVisual.position);
        }
        // Pull 0 gives handbrakeMaxAngle and pull 1 gives handbrakeMinAngle; the clamp keeps the
        // angle between the two.
        float pull = Mathf.Clamp01(hbReference.localPosition.y), angle = Mathf.Clamp(Mathf.Lerp(handbrakeMaxAngle, handbrakeMinAngle, pull), handbrakeMinAngle, handbrakeMaxAngle);
        hbVisual.localRotation = Quaternion.Euler(angle, 0, 0);
        if (fso != null) fso.isHandBrakeOn = brakeLatched;
        else { shift.HB.isOn = brakeLatched; vehicle.brake = brakeLatched; shift.HB.transform.localRotation = Quaternion.Euler(angle, 0, 0); shift.down.SetActive(!brakeLatched); shift.click.SetActive(brakeLatched); }
    }
    void UpdateIgnition() {
        // DeltaAngle maps the key's euler x into -180..180, so a small backward turn reads as
        // negative and not near 360.
        float angle = Mathf.DeltaAngle(0, fso.IgnitionKeyHole.transform.localEulerAngles.x);
        bool keyTurned = angle > 75;
        fso.IsIgniting = keyTurned;
        // Turning the key back below 15 degrees shuts a running engine off.
        if (angle < 15 && fso.isEngineOn) StopEngine();
        if (!fso.isEngineOn) {
            // Cranking starts only in neutral, when not already cranking, and only if a starter
            // clip exists.
            if (keyTurned && gear < 0 && !fso.isIgnited && fso.EngineOn != null && fso.EngineOn.clip != null) {
                fso.EngineOn.enabled = true; fso.EngineOn.loop = false; fso.EngineOn.Play(); starterTimer = 0; fso.isIgnited = true;
            }
            if (fso.isIgnited) {
                // Cranking aborts if the key returns below 15 or a gear is engaged. Otherwise the
                // timer runs until StarterCompleted reports the starter is done.
                if (angle < 15 || gear >= 0) { fso.EngineOn.Stop(); starterTimer = 0; fso.isIgnited = false; }
                else { starterTimer += Time.deltaTime; if (StarterCompleted(fso.EngineOn, starterTimer)) { fso.isEngineOn = true; fso.isIgnited = false; engineRPM = simulate131 ? 0f
                        : controllableRally ? 0 : idleRPM; ignitionStartedAt = Time.time;
                    limiterCut = false; stallTimer = 0;
                    if (fso.EngineIdle != null) fso.EngineIdle.Play(); } }
            }
        } else starterTimer = 0;
        // A released key springs back toward 45 degrees at 150 degrees per second. Between 15 and
        // 45 it stays where it was left.
        if (fso.IgnitionInt.m_hand == null && angle > 45) fso.IgnitionKeyHole.transform.localRotation = Quaternion.Euler(Mathf.MoveTowards(angle, 45, 150 * Time.deltaTime), 0, 0);
    }
    /// <summary>
    /// Without a clip this returns false, so cranking never finishes. Rally mode uses elapsed time
    /// alone; the other mode also passes whether the sound is still playing.
    /// </summary>
    bool StarterCompleted(AudioSource sound, float elapsed) {
        if (sound == null || sound.clip == null) return false;
        return controllableRally
            ? VehicleInteractionMath.RallyStarterFinished(elapsed, sound.clip.length, sound.pitch)
            : VehicleInteractionMath.StarterFinished(sound.isPlaying, elapsed, sound.clip.length, sound.pitch); }
    void UpdateLegacyIgnition() {
        // Raw euler x is compared here, so any reading above 45 counts as turned.
        if (ignition == null) return; bool keyTurned = ignition.engineswitch.transform.localEulerAngles.x > 45;
        // Turning the key off, or selecting a gear while not yet running, resets cranking. The off
        // sound plays only if the engine was running or cranking.
        if (!keyTurned || (!vehicle.isOn && gear >= 0)) {
            if (ignition.ignited || vehicle.isOn) { if (ignition.audioon) ignition.audioon.Stop(); PlayOneShot(ignition.audiooff); }
            ignition.ignited = false; vehicle.isOn = false; starterTimer = 0;
        } else {
            if (!vehicle.isOn && !ignition.ignited && ignition.audioon != null && ignition.audioon.clip != null) {
                ignition.audioon.enabled = true; ignition.audioon.loop = false; ignition.audioon.Play(); ignition.ignited = true; starterTimer = 0;
            }
            if (!vehicle.isOn && ignition.ignited) { starterTimer += Time.deltaTime; if (StarterCompleted(ignition.audioon, starterTimer)) { vehicle.isOn = true; engineRPM = controllableRally ? 0 : idleRPM; } }
        }
    }
    /// <summary>
    /// Used only on FSO125P paths. punish adds an upward impulse and a pitch impulse from fso's
    /// upforce and rotforce, which the stall checks request.
    /// </summary>
    void StopEngine(bool punish = false) { fso.isEngineOn = false; fso.isIgnited = false; engineRPM = 0; stallTimer = 0; if (fso.EngineIdle) fso.EngineIdle.Stop(); if (fso.EngineOff) fso.EngineOff.Play(); if (punish) { body.AddRelativeForce(Vector3.up * fso.upforce, ForceMode.Impulse); body.AddRelativeTorque(Vector3.right * fso.rotforce, ForceMode.Impulse); } }
    void FixedUpdate() {
        if (!ready) return;
        if (network != null && network.Remote) return;
        // simulate131 replaces this whole step; Simulate131 does its own displays.
        if (simulate131) { Simulate131(); return; }
        float dt = Time.fixedDeltaTime, speed = body.velocity.magnitude;
        float throttle = steering.throttle, brake = steering.serviceBrake;
        requestedThrottle = throttle;
        bool on = fso != null ? fso.isEngineOn : vehicle.isOn, neutral = gear < 0;
        float ratio = neutral ? 0 : ratios[Mathf.Clamp(gear, 0, ratios.Length - 1)] * finalDrive;
        // Average rear wheel RPM times the overall ratio gives the engine speed the wheels imply.
        // Example: 500 rpm in first (13.60) gives 6800.
        float rearRPM = (wheels[2].rpm + wheels[3].rpm) * .5f * ratio, driven = Mathf.Abs(rearRPM);
        bool shifting = Time.time < shiftUntil;
        // Free revving goes to Lerp(idle, max, throttle): at throttle 0.5 that is 1200 + 0.5*7000
        // = 4700. In gear the target is the wheel speed, and idleEngaged at 0.5 is 1200 + 900 =
        // 2100.
        float idleEngaged = idleRPM + throttle * 1800, targetRPM = neutral || shifting ? Mathf.Lerp(idleRPM, maxRPM, throttle) : driven;
        if (!brakeLatched && gear >= 0 && gear <= 2) { // Prevent neutral/creep launches from confusing stall and revv behaviour.
            if (transform.InverseTransformDirection(body.velocity).z * (gear != 0 ? 1 : -1) < 4) targetRPM = Mathf.Max(targetRPM, idleEngaged);
        }
        if (controllableRally) {
            // controllableRally keeps a running engine at idle, or idleEngaged in gear, whatever
            // the wheels do.
            if (on) targetRPM = Mathf.Max(targetRPM, neutral || shifting ? idleRPM : idleEngaged);
        }
        if (!on) targetRPM = 0;
        // The target is capped at maxRPM + 500 (8700 by default). The default path moves 9000
        // rpm/s either way; controllableRally uses the separate rise and fall rates.
        engineRPM = Mathf.MoveTowards(engineRPM, Mathf.Clamp(targetRPM, 0, maxRPM + 500),
            (controllableRally ? (targetRPM > engineRPM ? rpmRiseRate : rpmFallRate) : 9000) * dt);
        if (fso != null) {
            // The torque passed in is RallyTorque at the current RPM times the larger of pedal and
            // applied throttle.
            float stallDelay = VehicleInteractionMath.StallDelay(on, shifting, gear, engineRPM,
                idleRPM, VehicleInteractionMath.RallyTorque(engineRPM) *
                    Mathf.Max(throttle, appliedThrottle), driven, maxRPM, brakeLatched,
                Time.time < downshiftCheckUntil);
            if (controllableRally) stallDelay = 0;
            // The stall timer runs only while StallDelay reports a positive delay; once it passes
            // that delay, the engine stops with the punish impulse.
            stallTimer = stallDelay > 0 ? stallTimer + dt : 0;
            fso.StallCD = Mathf.Max(0, stallDelay - stallTimer);
            if (stallDelay > 0 && stallTimer > stallDelay) { StopEngine(true); on = false; }
            fso.currentRPM = engineRPM; fso.RPMRef = engineRPM; fso.curVel = speed; fso.isclutchstepped = shifting; fso.ShiftCD = Mathf.Max(0, shiftUntil - Time.time); fso.curSteer = steering.steer * 34;
        } else { vehicle.motorRPM = engineRPM; vehicle.speed = speed * 3.6f; vehicle.steer = steering.steer; vehicle.accel = brake > 0 ? -brake : throttle; }
        // Opens during a shift and closes at 8 per second, so it is fully engaged again about
        // 0.125 s after opening.
        clutch = Mathf.MoveTowards(clutch, shifting ? 0 : 1, dt * 8);
        Vector3 velocity = transform.InverseTransformDirection(body.velocity);
        // Body slip angle with forward speed floored at 3 m/s, so creeping does not produce huge
        // angles. Example: lateral 2, forward 10 gives about 11.3 degrees; lateral 1, forward 0.5
        // gives about 18.4 and not 63.
        float slip = Mathf.Atan2(velocity.x, Mathf.Max(3, Mathf.Abs(velocity.z))) * Mathf.Rad2Deg;
        // Steering lock shrinks from 34 degrees at rest to 20 at 35 m/s; at 17.5 m/s it is 27.
        float maxSteer = Mathf.Lerp(34, 20, Mathf.Clamp01(speed / 35));
        // Counts grounded wheels and keeps the largest rear forward slip, which the drift helpers
        // read as wheelspin.
        int grounded = 0; float worstSlip = 0; for (int i = 0; i < 4; i++) if (wheels[i].GetGroundHit(out WheelHit hit)) { grounded++; if (i >= 2) worstSlip = Mathf.Max(worstSlip, Mathf.Abs(hit.forwardSlip)); }
        // The drift assist works only when driving forward above 4 m/s in a forward gear, with at
        // least two wheels down and no service brake, handbrake or shift in progress.
        bool assistCanHelp = driftStabilityAssist && on && gear > 0 && !neutral && !shifting && !brakeLatched
            && grounded >= 2 && velocity.z > 4 && brake < .05f;
        // Slip rate in degrees per second, clamped to ±120. It is computed only when the assist
        // was also active on the previous step, so a stale previousSlipAngle is never differenced.
        float rawSlipRate = assistCanHelp && stabilityWasActive
            ? Mathf.Clamp(Mathf.DeltaAngle(previousSlipAngle, slip) / Mathf.Max(.001f, dt), -120, 120) : 0;
        filteredSlipRate = VehicleInteractionMath.SmoothInput(filteredSlipRate, rawSlipRate, dt, .12f, .12f);
        previousSlipAngle = slip; stabilityWasActive = assistCanHelp;
        float driftEngagement = controllableRally ? VehicleInteractionMath.DriftEngagement(slip) : 1;
        float assistStrength = Mathf.Clamp01(driftAssistStrength) * driftEngagement;
        // A low-speed slide (below 18 m/s, above 18 degrees of slip, moving forward) opens a 1.5 s
        // hairpin window.
        if (controllableRally && grounded >= 2 && velocity.z > 2 && speed < 18 && Mathf.Abs(slip) > 18) hairpinUntil = Time.time + 1.5f;
        float targetHairpinExit = controllableRally && Time.time < hairpinUntil
            ? VehicleInteractionMath.HairpinExitDemand(gear, speed * 3.6f, slip, Mathf.Sign(slip) * filteredSlipRate,
                worstSlip, requestedThrottle, on && !neutral && !shifting && !brakeLatched && brake < .05f && grounded >= 2 && velocity.z > 2) : 0;
        hairpinExit = VehicleInteractionMath.SmoothInput(hairpinExit, targetHairpinExit, dt, .18f, .06f);
        float targetScale = 1, correction = 0;
        if (assistCanHelp) {
            float yaw = transform.InverseTransformDirection(body.angularVelocity).y;
            // Kinematic yaw rate v * tan(steer) / wheelbase, clamped to ±1.4 rad/s. Example: 10
            // m/s at 20 degrees with wheelbase 2.673 gives 1.36.
            float naturalYaw = Mathf.Clamp(velocity.z * Mathf.Tan(steering.steer * maxSteer * Mathf.Deg2Rad)
                / Mathf.Max(1, wheelbase), -1.4f, 1.4f);
            targetScale = VehicleInteractionMath.DriftThrottleScale(slip, Mathf.Sign(slip) * filteredSlipRate,
                worstSlip, Mathf.Abs(yaw - naturalYaw), minimumDriftThrottleScale);
            // Steering correction is computed only while the wheel is held.
            if (steering.IsHeld) correction = VehicleInteractionMath.DriftSteeringCorrection(
                slip, filteredSlipRate, maxDriftSteeringCorrection);
        }
        correction *= assistStrength;
        stabilityThrottleScale = VehicleInteractionMath.SmoothInput(
            stabilityThrottleScale, targetScale, dt, throttleLimitRecovery, throttleLimitAttack);
        stabilitySteeringCorrection = VehicleInteractionMath.SmoothInput(
            stabilitySteeringCorrection, correction, dt, steeringAssistResponse, steeringAssistResponse);
        bool driftMaintenanceZone = assistCanHelp && Mathf.Abs(slip) > 8;
        // controllableRally never adds drift maintenance throttle.
        driftThrottleDemand = controllableRally ? 0f : VehicleInteractionMath.DriftMaintenanceDemand(
            driftThrottleDemand, requestedThrottle, driftMaintenanceZone, steering.IsHeld, brake);
        float managedThrottle = VehicleInteractionMath.ManagedDriftThrottle(
            Mathf.Max(requestedThrottle, driftThrottleDemand), stabilityThrottleScale, slip,
            filteredSlipRate, assistCanHelp);
        // assistStrength 0 leaves the raw pedal; 1 uses the fully managed value.
        managedThrottle = Mathf.Lerp(requestedThrottle, managedThrottle, assistStrength);
        // In a hairpin exit, rally mode never cuts throttle below 90% of the pedal times the exit
        // factor.
        if (controllableRally) managedThrottle = Mathf.Max(managedThrottle, requestedThrottle * .9f * hairpinExit);
        appliedThrottle = VehicleInteractionMath.SmoothInput(
            appliedThrottle, managedThrottle, dt, .14f, .07f);
        throttle = appliedThrottle;
        // Zeroed with the engine off, and coupledTorque is also gated by on, so no drive torque
        // leaks.
        if (!on) appliedThrottle = 0;
        if (vehicle != null) vehicle.accel = brake > 0 ? -brake : appliedThrottle;
        // Outside rally mode, first gear under throttle forces RPM up toward Lerp(idle, 7500,
        // throttle) at 16000 rpm/s and never pulls it down. At throttle 0.6 the target is 4980.
        if (!controllableRally && on && gear == 1 && !shifting && throttle > .1f && !brakeLatched) {
            float load = Mathf.Lerp(idleRPM, 7500, throttle);
            engineRPM = Mathf.MoveTowards(engineRPM, Mathf.Max(engineRPM, load), 16000 * dt);
            if (fso != null) { fso.currentRPM = engineRPM; fso.RPMRef = engineRPM; }
            else vehicle.motorRPM = engineRPM;
        }
        float engineTorque = gear == 1
            ? VehicleInteractionMath.FirstGearTorque(engineRPM, throttle)
            : VehicleInteractionMath.RallyTorque(engineRPM);
        // Below idle, rally torque scales with RPM: at 600 rpm against idle 1200 it is halved. In
        // first gear hairpinExit can add up to +50%.
        if (controllableRally) engineTorque *= Mathf.Clamp01(engineRPM / idleRPM) *
            (1 + Mathf.Clamp(firstGearExitTorqueBoost, 0, .5f) * (gear == 1 ? hairpinExit : 0));
        if (vehicle != null) vehicle.curTorque = engineTorque;
        // Engine speed implied by road speed with the fixed 0.32 m radius. Example: 10 m/s is
        // 31.25 rad/s, about 298 wheel rpm, about 4060 engine rpm in first.
        float roadRPM = Mathf.Abs(velocity.z) / .32f * 60f / (2f * Mathf.PI)
            * Mathf.Abs(ratio);
        float revLimiter = VehicleInteractionMath.DriveRevLimit(
            gear, rearRPM, maxRPM, roadRPM);
        // Wheel torque = engine torque * ratio * 0.88 * throttle * clutch * rev limit factor. The
        // ratio's sign makes reverse push backward.
        float coupledTorque = on && !neutral && !brakeLatched ? engineTorque * ratio * .88f * appliedThrottle * clutch * revLimiter : 0;
        float horizontalKmh = Vector3.ProjectOnPlane(
            body.velocity, Vector3.up).magnitude * 3.6f;
        coupledTorque *= VehicleInteractionMath.FirstGearSpeedScale(gear, horizontalKmh);
        // Hard speed cut: 205 km/h in forward gears and 45 km/h in reverse.
        if (speed * 3.6f > (gear != 0 ? 205 : 45)) coupledTorque = 0;
        // A limited-slip split that moves torque to the slower rear wheel, capped at 20% of drive
        // torque. Example: 1000 Nm with wheel 3 at 300 rpm and wheel 2 at 200 gives 120, so wheel
        // 2 gets 620 and wheel 3 gets 380.
        float diffLock = Mathf.Clamp((wheels[3].rpm - wheels[2].rpm) * 1.2f,
            -Mathf.Abs(coupledTorque) * .2f, Mathf.Abs(coupledTorque) * .2f);
        wheels[2].motorTorque = coupledTorque * .5f + diffLock; wheels[3].motorTorque = coupledTorque * .5f - diffLock;
        wheels[0].motorTorque = wheels[1].motorTorque = 0;
        // With the assist on, steering correction comes from the smoothed drift correction;
        // without it, a plain counter-steer of slip * counterSteerAssist is limited to ±10 degrees
        // while held above 3 m/s.
        float steer = driftStabilityAssist ? stabilitySteeringCorrection
            : (steering.IsHeld && velocity.z > 3 ? Mathf.Clamp(slip * counterSteerAssist, -10, 10) : 0);
        if (controllableRally) steer *= driftStabilityAssist ? driftEngagement : 0;
        float steerAngle = Mathf.Clamp(steering.steer * maxSteer + steer, -38, 38);
        wheels[0].steerAngle = wheels[1].steerAngle = steerAngle;
        bool sliding = speed > 5 && (brakeLatched || (Mathf.Abs(steering.steer) > .3f && throttle > .5f) || Mathf.Abs(slip) > 12);
        // A sliding rear grip rises from 0.8 at 20 degrees of slip to 0.98 at 45; at 32.5 degrees
        // it is 0.89. A rally handbrake turn above 4 m/s drops it to 0.6.
        float targetGrip = controllableRally && brakeLatched && speed > 4 ? .6f
            : sliding ? Mathf.Lerp(.8f, .98f, Mathf.Clamp01((Mathf.Abs(slip) - 20) / 25)) : .96f;
        if (controllableRally && !brakeLatched) targetGrip = Mathf.Lerp(targetGrip, Mathf.Max(targetGrip, .96f), hairpinExit);
        rearGrip = Mathf.MoveTowards(rearGrip, targetGrip, dt * 1.5f);
        int contacts = 0; Vector3 normal = Vector3.zero;
        for (int i = 0; i < 4; i++) {
            // Per wheel: the service brake gives 2400 Nm per wheel at full pedal, times 0.6 at the
            // front and 0.4 at the rear. The handbrake adds 1500 at the rear.
            wheels[i].brakeTorque = brake * 2400 * (i >= 2 ? .4f : .6f) + (brakeLatched && i >= 2 ? 1500 : 0);
            // Engine braking off throttle in gear: 14 * |ratio| * 0.44, about 84 Nm per rear wheel
            // in first.
            if (!neutral && (!controllableRally || on && !shifting) && i >= 2 && throttle < .01f && speed > 1)
                wheels[i].brakeTorque += 14 * Mathf.Abs(ratio) * .44f;
            if (controllableRally) {
                if (wheels[i].GetGroundHit(out WheelHit contact)) {
                    float groundSpeed = Mathf.Abs(Vector3.Dot(body.GetPointVelocity(contact.point), contact.forwardDir));
                    float wheelSpeed = Mathf.Abs(wheels[i].rpm) * 2 * Mathf.PI * wheels[i].radius / 60;
                    // A wheel counts as locking when its surface speed is below 82% of the ground
                    // speed at the contact. Pressure then drops at 30 per second and recovers at
                    // 4.
                    bool locking = groundSpeed > .4f && wheelSpeed < groundSpeed * .82f;
                    absPressure[i] = Mathf.MoveTowards(absPressure[i], locking ? 0 : 1, dt * (locking ? 30 : 4));
                    wheels[i].brakeTorque *= absPressure[i];
                }
                // Applied after the anti-lock step, so the rally handbrake always holds the rear
                // wheels at 4500 Nm.
                if (brakeLatched && i >= 2) wheels[i].brakeTorque = 4500;
            }
            var friction = wheels[i].forwardFriction;
            friction.extremumSlip = .35f; friction.extremumValue = 1; friction.asymptoteSlip = .8f; friction.asymptoteValue = .75f; friction.stiffness = 1;
            wheels[i].forwardFriction = friction;
            // The sideways curve reuses the forward struct, so it inherits the extremum and
            // asymptote values and changes only the slips and stiffness.
            friction.extremumSlip = .2f; friction.asymptoteSlip = .5f; friction.stiffness = i >= 2 ? rearGrip : 1.05f;
            wheels[i].sidewaysFriction = friction;
            if (wheels[i].GetGroundHit(out WheelHit ground)) { contacts++; normal += ground.normal; }
            wheels[i].GetWorldPose(out Vector3 position, out Quaternion rotation);
            meshes[i].position = position; meshes[i].rotation = rotation * meshOffsets[i];
        }
        if (speed > .01f) {
            // Aero drag plus rolling resistance (2.5% of weight when grounded). The force is
            // capped at mass*speed/dt so it can stop the car in one step but never reverse it. At
            // 20 m/s the aero term is 208 N.
            float resistance = .520625f * speed * speed + (contacts > 0 ? .025f * body.mass * Physics.gravity.magnitude : 0);
            body.AddForce(-body.velocity.normalized * Mathf.Min(resistance, body.mass * speed / dt));
        }
        if (contacts >= 2) {
            Vector3 up = normal.normalized;
            // Righting torque is applied only while tilt from the averaged ground normal is below
            // about 69.5 degrees (dot 0.35). Spin not about the normal is damped, and the result
            // is clamped at 4 rad/s².
            if (Vector3.Dot(transform.up, up) > .35f) {
                Vector3 axis = Vector3.Cross(transform.up, up);
                Vector3 spin = body.angularVelocity - Vector3.Project(body.angularVelocity, up);
                body.AddTorque(Vector3.ClampMagnitude(axis * uprightAssist - spin * 2.2f, 4), ForceMode.Acceleration);
            }
            if (velocity.z > 3) {
                float targetYaw = Mathf.Clamp(velocity.z * Mathf.Tan(steerAngle * Mathf.Deg2Rad) / Mathf.Max(1, wheelbase), -1.4f, 1.4f);
                float yawRate = transform.InverseTransformDirection(body.angularVelocity).y;
                if (driftStabilityAssist && Mathf.Abs(slip) > 8) targetYaw = VehicleInteractionMath.StableDriftYaw(velocity.z, steering.steer * maxSteer, wheelbase, slip);
                // In rally mode the yaw assist is full up to 38 degrees of slip and fades to 0.15
                // by 70, letting big slides rotate.
                float yawAssist = controllableRally ? Mathf.Lerp(1, .15f, Mathf.InverseLerp(38, 70, Mathf.Abs(slip))) : 1;
                if (controllableRally && brakeLatched) yawAssist = .15f;
                if (controllableRally) yawAssist *= driftStabilityAssist ? assistStrength : 0; else if (sliding) yawAssist *= assistStrength;
                // Yaw error gain is 2.2 while sliding and 0.7 otherwise, clamped to ±2.5 rad/s²
                // before scaling.
                body.AddRelativeTorque(Vector3.up * Mathf.Clamp((targetYaw - yawRate) * (sliding ? 2.2f : .7f), -2.5f, 2.5f) * yawAssist, ForceMode.Acceleration);
            }
            AntiRoll(wheels[0], wheels[1]); AntiRoll(wheels[2], wheels[3]);
        }
        UpdateDisplays(on, neutral, brake);
    }
    void Simulate131() {
        float dt = Time.fixedDeltaTime, speed = body.velocity.magnitude;
        bool on = fso.isEngineOn, neutral = gear < 0;
        float ratio = neutral ? 0 : ratios[Mathf.Clamp(gear, 0, ratios.Length - 1)] * finalDrive;
        // The pedal is clamped to 0..1 here, unlike the default path.
        requestedThrottle = Mathf.Clamp01(steering.throttle);
        Vector3 velocity = transform.InverseTransformDirection(body.velocity);
        float slip = Mathf.Atan2(velocity.x, Mathf.Max(3, Mathf.Abs(velocity.z))) * Mathf.Rad2Deg;
        float initiation = lowGearDriftTuning ? Fiat131LowGearBalance.Initiation(gear, velocity.z, requestedThrottle, steering.steer, on, brakeLatched) : 0;
        float recovery = lowGearDriftTuning ? Fiat131LowGearBalance.Recovery(gear, velocity.z, slip, on, brakeLatched) : 0;
        lowGearInitiation = VehicleInteractionMath.SmoothInput(lowGearInitiation, initiation, dt, .2f, .25f);
        lowGearRecovery = VehicleInteractionMath.SmoothInput(lowGearRecovery, recovery, dt, .18f, .3f);
        float demand = requestedThrottle;
        // Second-gear recovery can trim demand toward secondGearMinimumPower, which is clamped to
        // 0.5..1.
        if (lowGearDriftTuning && gear == 2) demand *= Mathf.Lerp(1, Mathf.Clamp(secondGearMinimumPower, .5f, 1), lowGearRecovery);
        // The 0.02 s smoothing stands in for throttle response; with the engine off applied
        // throttle is forced to 0.
        appliedThrottle = on ? VehicleInteractionMath.SmoothInput(appliedThrottle, demand, dt, .02f, .02f) : 0;
        stabilityThrottleScale = 1; stabilitySteeringCorrection = 0;
        // A held momentary handbrake also opens the clutch, so the engine is not dragged down.
        bool momentaryBrake = hbMomentary && brakeLatched;
        bool disengaged = neutral || Time.time < shiftUntil || momentaryBrake;
        // The clutch re-engages at 6 per second when moving, and at 2 per second (about 0.5 s)
        // when nearly stopped.
        float engageRate = Mathf.Abs(velocity.z) > 2 ? 6 : 2;
        clutch = disengaged ? 0 : Mathf.MoveTowards(clutch, 1, dt * engageRate);
        float engineSpeed = engineRPM * Mathf.PI / 30;
        float drivenSpeed = (wheels[2].rpm + wheels[3].rpm) * .5f * ratio * Mathf.PI / 30;
        // Rev limiter hysteresis: fuel is cut at maxRPM and restored below maxRPM - 250 (7950 by
        // default).
        if (engineRPM >= maxRPM) limiterCut = true; else if (engineRPM < maxRPM - 250) limiterCut = false;
        // Internal friction in Nm grows with RPM: 21 at 3000.
        float friction = 12 + engineRPM * .003f;
        float curve = Mathf.Max(0, fso.torqueCurve.Evaluate(engineRPM));
        if (gear == 1 && !disengaged && !brakeLatched) {
            // The boost band is 0 below 800 rpm, full from 1600 to 4500, and gone by 6000; the
            // boost is capped at 30%.
            float exitBand = Mathf.InverseLerp(800, 1600, engineRPM) * (1 - Mathf.InverseLerp(4500, 6000, engineRPM));
            curve *= 1 + Mathf.Clamp(firstGearExitTorqueBoost, 0, .3f) * exitBand;
        }
        float combustion = on && !limiterCut ? (curve + friction) * appliedThrottle : 0;
        if (on && !limiterCut && appliedThrottle < .1f) {
            // Idle governor below 10% throttle: the target rises from 0 to idleRPM over
            // ignitionIdleRiseTime after start. Torque is friction plus 0.12 per rpm of error,
            // clamped to 0..65. Example: 0.75 s into 1.5 the target is 600; at 400 rpm that gives
            // 13.2 + 24 = 37.2 Nm.
            float idleTarget = idleRPM * Mathf.Clamp01((Time.time - ignitionStartedAt) / Mathf.Max(.01f, ignitionIdleRiseTime));
            combustion = Mathf.Max(combustion, Mathf.Clamp(friction + (idleTarget - engineRPM) * .12f, 0, 65));
        }
        float capacity = clutchCapacity * clutch;
        float net = combustion - friction;
        // The clutch passes the torque that would match engine speed to driveline speed in one
        // step (inertia * speed difference / dt) plus net torque, limited by capacity. A closed
        // clutch syncs the two, and an overloaded one slips at capacity.
        float coupling = disengaged ? 0 : Mathf.Clamp(net + (engineSpeed - drivenSpeed) * Mathf.Max(.05f, engineInertia) / Mathf.Max(dt, .001f), -capacity, capacity);
        // Engine speed is integrated from what the clutch does not pass and is floored at 0, so
        // the engine never runs backward.
        engineSpeed = Mathf.Max(0, engineSpeed + (net - coupling) / Mathf.Max(.05f, engineInertia) * dt);
        engineRPM = engineSpeed * 30 / Mathf.PI;
        // The stall timer only runs in gear with the clutch engaging; neutral or a shift resets
        // it.
        stallTimer = on && !disengaged && engineRPM < stallRPM ? stallTimer + dt : 0;
        if (stallTimer >= stallDelaySeconds) { StopEngine(true); on = false; appliedThrottle = 0; }
        float axle = coupling * ratio * .88f;
        // The differential lock limit is preload plus a share of axle torque, using power lock
        // above 5% throttle and coast lock otherwise.
        float lockLimit = differentialPreload + Mathf.Abs(axle) * (appliedThrottle > .05f ? differentialPowerLock : differentialCoastLock) * .5f;
        float diffLock = Mathf.Clamp((wheels[3].rpm - wheels[2].rpm) * 1.5f, -lockLimit, lockLimit);
        wheels[0].motorTorque = wheels[1].motorTorque = 0;
        wheels[2].motorTorque = axle * .5f + diffLock; wheels[3].motorTorque = axle * .5f - diffLock;
        float rearSlip = 0; int rearContacts = 0;
        for (int i = 2; i < 4; i++) if (wheels[i].GetGroundHit(out WheelHit hit)) { rearSlip += Mathf.Abs(hit.forwardSlip); rearContacts++; }
        // Average rear forward slip maps to wheelspin: 0 at 0.12, 1 at 0.55.
        float wheelspin = rearContacts > 0 ? Mathf.InverseLerp(.12f, .55f, rearSlip / rearContacts) : 0;
        float power = on && gear > 0 && !brakeLatched ? Mathf.InverseLerp(.25f, .8f, appliedThrottle) * clutch : 0;
        // Power-slip grip loss is full below 8 m/s and falls to a quarter by 18 m/s.
        float lowSpeed = Mathf.Lerp(1, .25f, Mathf.InverseLerp(8, 18, speed));
        powerSlipBlend = VehicleInteractionMath.SmoothInput(powerSlipBlend, wheelspin * power * lowSpeed, dt, .18f, .25f);
        float lateral = rearLateralGrip * (1 - Mathf.Clamp(powerSlipLateralLoss, 0, .25f) * powerSlipBlend);
        float release = lowGearDriftTuning ? Mathf.Clamp(firstGearGripRelease, 0, .2f) * lowGearInitiation : 0;
        float support = lowGearDriftTuning ? Mathf.Clamp(secondGearSlideSupport, 0, .2f) * lowGearRecovery : 0;
        // First-gear release and second-gear support shift rear lateral grip, each limited to 20%.
        lateral *= 1 - release + support;
        float longitudinal = rearLongitudinalGrip * (1 - release);
        float sliding = Mathf.Min(.95f, rearSlidingGrip + support);
        float steerAngle = steering.steer * fso.MaxSteer;
        wheels[0].steerAngle = wheels[1].steerAngle = steerAngle;
        int contacts = 0;
        for (int i = 0; i < 4; i++) {
            // Per wheel: full pedal gives front 4200 * 0.62 * 0.5 = 1302 Nm and rear 798 Nm. The
            // handbrake adds its torque plus the wheel's current drive torque, so the engine
            // cannot overpower it.
            wheels[i].brakeTorque = Mathf.Clamp01(steering.serviceBrake) * brakeTorqueTotal * (i >= 2 ? 1 - frontBrakeBias : frontBrakeBias) * .5f
                + (i >= 2 && brakeLatched ? handbrakeTorque + Mathf.Abs(wheels[i].motorTorque) : 0);
            var tyre = wheels[i].forwardFriction;
            tyre.extremumSlip = .18f; tyre.extremumValue = 1; tyre.asymptoteSlip = .65f; tyre.asymptoteValue = i >= 2 ? rearSlidingGrip : .72f; tyre.stiffness = i >= 2 ? longitudinal : 1;
            wheels[i].forwardFriction = tyre;
            tyre.extremumSlip = i >= 2 ? .18f : .16f; tyre.asymptoteSlip = i >= 2 ? .55f : .5f; tyre.asymptoteValue = i >= 2 ? sliding : .7f;
            tyre.stiffness = (i >= 2 ? lateral : 1.02f) * lateralGripMultiplier;
            wheels[i].sidewaysFriction = tyre;
            if (wheels[i].GetGroundHit(out WheelHit ground)) contacts++;
            wheels[i].GetWorldPose(out Vector3 position, out Quaternion rotation);
            meshes[i].position = position; meshes[i].rotation = rotation * meshOffsets[i];
        }
        if (speed > .01f) {
            // 0.6125 is half the standard sea-level air density (1.225 kg/m³). The force has the
            // same cap as the default path, so it never reverses the car.
            float resistance = .6125f * dragArea * speed * speed + (contacts > 0 ? rollingResistance * body.mass * Physics.gravity.magnitude : 0);
            body.AddForce(-body.velocity.normalized * Mathf.Min(resistance, body.mass * speed / dt));
        }
        RallyAntiRoll(wheels[0], wheels[1], frontAntiRoll); RallyAntiRoll(wheels[2], wheels[3], rearAntiRoll);
        fso.currentRPM = engineRPM; fso.RPMRef = engineRPM; fso.curVel = speed; fso.isclutchstepped = disengaged;
        fso.ShiftCD = Mathf.Max(0, shiftUntil - Time.time); fso.StallCD = on ? Mathf.Max(0, stallDelaySeconds - stallTimer) : 0; fso.curSteer = steerAngle;
        UpdateDisplays(on, neutral, steering.serviceBrake);
        // Written after UpdateDisplays, which would otherwise leave the summed wheel torque in
        // these fields.
        fso.torque = combustion - friction; fso.wheelTorque = axle;
        // Logged at most every 0.5 s of unscaled time, only in gears 1 and 2 above 25% pedal.
        if (lowGearDiagnostics && gear >= 1 && gear <= 2 && requestedThrottle > .25f && Time.unscaledTime >= nextLowGearDiagnostic) {
            nextLowGearDiagnostic = Time.unscaledTime + .5f;
            Debug.Log(string.Format(CultureInfo.InvariantCulture,
                "[FIAT131 low gear] gear={0} kmh={1:F1} rpm={2:F0} clutch={3:F2} pedal={4:F2} applied={5:F2} couplingNm={6:F0} axleNm={7:F0} rearRPM={8:F0}/{9:F0} forwardSlip={10:F3} bodySlipDeg={11:F1} initiation={12:F2} recovery={13:F2} rearLat={14:F3} rearLong={15:F3} limiter={16}",
                gear, speed * 3.6f, engineRPM, clutch, requestedThrottle, appliedThrottle, coupling, axle, wheels[2].rpm, wheels[3].rpm,
                rearContacts > 0 ? rearSlip / rearContacts : 0f, slip, lowGearInitiation, lowGearRecovery, lateral, longitudinal, limiterCut), this);
        }
    }
    /// <summary>
    /// Travel is 0 when fully compressed and 1 when fully extended; an airborne wheel counts as 1,
    /// so the grounded side still gets a force. Example: left 0.3, right 0.7, rate 3500: left is
    /// pushed up by 1400 N and right down by 1400.
    /// </summary>
    void RallyAntiRoll(WheelCollider right, WheelCollider left, float rate) {
        bool rightGrounded = right.GetGroundHit(out WheelHit rightHit), leftGrounded = left.GetGroundHit(out WheelHit leftHit);
        float rightTravel = rightGrounded ? Mathf.Clamp01((-right.transform.InverseTransformPoint(rightHit.point).y - right.radius) / right.suspensionDistance) : 1;
        float leftTravel = leftGrounded ? Mathf.Clamp01((-left.transform.InverseTransformPoint(leftHit.point).y - left.radius) / left.suspensionDistance) : 1;
        float force = (leftTravel - rightTravel) * rate;
        if (leftGrounded) body.AddForceAtPosition(left.transform.up * -force, left.transform.position);
        if (rightGrounded) body.AddForceAtPosition(right.transform.up * force, right.transform.position);
    }
    /// <summary>
    /// Default-path version: acts only when both wheels touch the ground, uses a fixed rate of
    /// 4500, and clamps the force to ±2000 N.
    /// </summary>
    void AntiRoll(WheelCollider right, WheelCollider left) {
        if (!right.GetGroundHit(out WheelHit rightHit) || !left.GetGroundHit(out WheelHit leftHit)) return;
        float rightTravel = (-right.transform.InverseTransformPoint(rightHit.point).y - right.radius) / right.suspensionDistance;
        float leftTravel = (-left.transform.InverseTransformPoint(leftHit.point).y - left.radius) / left.suspensionDistance;
        float force = Mathf.Clamp((leftTravel - rightTravel) * 4500, -2000, 2000);
        body.AddForceAtPosition(left.transform.up * -force, left.transform.position);
        body.AddForceAtPosition(right.transform.up * force, right.transform.position);
    }
    void UpdateDisplays(bool on, bool neutral, float brake) {
        if (fso != null) {
            // Runs before Simulate131 writes its own torque values; on the default path these
            // summed rear torques remain.
            fso.wheelTorque = wheels[2].motorTorque + wheels[3].motorTorque; fso.torque = fso.wheelTorque;
            fso.SteeringWheelGeo.transform.localRotation = Quaternion.Euler(0, 0, steering.VisualRotation);
            fso.ReverseLight.SetActive(on && gear == 0); fso.BrakeLight.SetActive(on && brake > .05f);
            // Exponential smoothing with a 0.1 s time constant. simulate131 pitches from this
            // smoothed value, so per-step RPM jitter does not warble the idle loop.
            audibleRPM = Mathf.Lerp(audibleRPM, engineRPM, 1 - Mathf.Exp(-Time.deltaTime / .1f));
            // Pitch runs from 0.8 at 0 rpm to 2 at maxRPM.
            if (fso.EngineIdle) fso.EngineIdle.pitch = on ? Mathf.Lerp(.8f, 2, (simulate131 ? audibleRPM : engineRPM) / maxRPM) : 0;
        } else {
            if (vehicle.carSetting.carSteer) vehicle.carSetting.carSteer.localRotation = Quaternion.Euler(0, 0, steering.VisualRotation);
            foreach (var light in vehicle.carLights.brakeLights) if (light) { light.enabled = on && brake > .05f; light.intensity = 8; }
            foreach (var light in vehicle.carLights.reverseLights) if (light) { light.enabled = on && gear == 0; light.intensity = 8; }
            var sounds = vehicle.carSounds;
            if (sounds.IdleEngine) sounds.IdleEngine.volume = on ? 1 : 0;
            if (sounds.HighEngine) { sounds.HighEngine.volume = appliedThrottle; sounds.HighEngine.pitch = Mathf.Lerp(1, 2, engineRPM / maxRPM); }
            if (sounds.LowEngine) sounds.LowEngine.volume = on ? .3f : 0;
        }
    }
    void PlayOneShot(AudioSource sound) {
        if (sound == null || sound.clip == null) return;
        // Volume is raised to at least 0.5 before playing.
        sound.enabled = true; sound.volume = Mathf.Max(sound.volume, .5f); sound.PlayOneShot(sound.clip);
    }
    void LateUpdate() {
        // Runs before the ready check, so the co-driver is shown or hidden even if Start disabled
        // the car.
        UpdateCoDriver();
        if (!ready) return;
        if (network != null && network.Remote) NetworkRender();
        if (simulate131) UpdateSurfaceAudio();
        visual.localRotation = ShifterPose();
        UpdateInputAnimation();
        bool on = fso != null ? fso.isEngineOn : vehicle.isOn;
        // Headlights count as on once the switch's local euler x reaches 45 degrees; lights or
        // engine power the light root.
        bool lights = headlightSwitch != null && headlightSwitch.localEulerAngles.x >= 45;
        if (lightPowerRoot) lightPowerRoot.SetActive(on || lights);
        if (headlightEffect) headlightEffect.SetActive(lights);
        if (tailLightRoot) tailLightRoot.SetActive(on);
        if (fso != null) {
            fso.BrakeLight.SetActive(on && steering.serviceBrake > .05f);
            fso.ReverseLight.SetActive(on && gear == 0);
            // Every child Light is forced on at intensity 8 each frame, so only the parents'
            // SetActive decides what is seen.
            foreach (var light in fso.BrakeLight.GetComponentsInChildren<Light>(true)) { light.enabled = true; light.intensity = 8; }
            foreach (var light in fso.ReverseLight.GetComponentsInChildren<Light>(true)) { light.enabled = true; light.intensity = 8; }
        }
    }
    void UpdateSurfaceAudio() {
        if (surfaceSound == null || body == null || wheels == null) return;
        // The loop source is created on first use, 3D with no Doppler, routed to the idle engine's
        // mixer group when there is one.
        if (surfaceAudio == null) {
            surfaceAudio = gameObject.AddComponent<AudioSource>();
            surfaceAudio.playOnAwake = false; surfaceAudio.loop = true; surfaceAudio.clip = surfaceSound;
            surfaceAudio.spatialBlend = 1; surfaceAudio.dopplerLevel = 0; surfaceAudio.minDistance = 2; surfaceAudio.maxDistance = 35; surfaceAudio.volume = 0;
            if (fso != null && fso.EngineIdle != null) surfaceAudio.outputAudioMixerGroup = fso.EngineIdle.outputAudioMixerGroup;
        }
        bool remote = network != null && network.Remote;
        Vector3 velocity = remote && networkState != null ? networkState.velocity : body.velocity;
        bool grounded = surfaceGrounded;
        // The local copy checks isGrounded every frame. A remote copy, whose wheel colliders are
        // disabled, raycasts at most every 0.04 s and keeps the last result in between.
        if (!remote || Time.time >= nextSurfaceProbe) {
            nextSurfaceProbe = Time.time + .04f;
            grounded = false;
            foreach (var w in wheels) {
                if (w == null) continue;
                if (!remote) { if (w.isGrounded) { grounded = true; break; } }
                else {
                    Vector3 origin = w.transform.TransformPoint(w.center);
                    // The ray reaches radius plus suspension travel plus 0.08 m, skips layer 2
                    // (Unity's Ignore Raycast layer) and triggers, and ignores the car's own
                    // colliders.
                    int count = Physics.RaycastNonAlloc(origin, -w.transform.up, surfaceHits, w.radius + w.suspensionDistance + .08f, ~(1 << 2), QueryTriggerInteraction.Ignore);
                    for (int i = 0; i < count; i++) {
                        var other = surfaceHits[i].collider;
                        if (other != null && !other.transform.IsChildOf(transform)) { grounded = true; break; }
                    }
                    if (grounded) break;
                }
            }
        }
        float dt = Time.deltaTime;
        if (!surfaceInitialized) { surfaceInitialized = true; surfaceGrounded = grounded; }
        if (!grounded) { surfaceAirTime += dt; surfaceFallSpeed = Mathf.Max(surfaceFallSpeed, -velocity.y); }
        else {
            // A landing after more than 0.12 s airborne, falling faster than 1.5 m/s, sets impact
            // volume from 0.4 to 1. Example: 4.25 m/s gives 0.7.
            if (!surfaceGrounded && surfaceAirTime > .12f && surfaceFallSpeed > 1.5f) surfaceImpact = Mathf.Lerp(.4f, 1, Mathf.InverseLerp(1.5f, 7, surfaceFallSpeed));
            surfaceAirTime = 0; surfaceFallSpeed = 0;
        }
        surfaceGrounded = grounded;
        Vector3 local = transform.InverseTransformDirection(velocity);
        float planar = new Vector2(local.x, local.z).magnitude;
        // Scrub volume rises with sideways speed from 0.4 to 8 m/s, up to 0.65; skid adds up to
        // 0.48 with locked brakes.
        float scrub = grounded ? Mathf.InverseLerp(.4f, 8, Mathf.Abs(local.x)) * .65f : 0;
        bool locked = remote ? networkState != null && networkState.brakesLocked : BrakesLocked();
        float skid = grounded && locked ? Mathf.InverseLerp(.5f, 12, planar) * .48f : 0;
        float target = Mathf.Max(surfaceImpact, Mathf.Max(scrub, skid));
        surfaceAudio.volume = VehicleInteractionMath.SmoothInput(surfaceAudio.volume, target, dt, .025f, .08f);
        // Impact fades at 3 per second. The source stops only once both the target and the actual
        // volume are near zero.
        surfaceImpact = Mathf.MoveTowards(surfaceImpact, 0, dt * 3);
        if (target > .005f && !surfaceAudio.isPlaying) surfaceAudio.Play();
        else if (target <= .005f && surfaceAudio.volume < .005f && surfaceAudio.isPlaying) surfaceAudio.Stop();
    }
    bool BrakesLocked() {
        if (wheels == null || body == null) return false;
        foreach (var w in wheels) {
            // Only wheels with more than 1 Nm of brake torque and a ground hit are checked.
            if (w == null || w.brakeTorque <= 1) continue;
            if (!w.GetGroundHit(out WheelHit hit)) continue;
            Vector3 pointVelocity = body.GetPointVelocity(hit.point);
            // Speed is taken relative to a moving rigidbody ground, so riding on a moving platform
            // does not count as skidding.
            if (hit.collider != null && hit.collider.attachedRigidbody != null) pointVelocity -= hit.collider.attachedRigidbody.GetPointVelocity(hit.point);
            float groundSpeed = Mathf.Abs(Vector3.Dot(pointVelocity, hit.forwardDir));
            float wheelSpeed = Mathf.Abs(w.rpm) * w.radius * Mathf.PI / 30;
            // Locked means sliding faster than 1.5 m/s while the tyre surface moves below 0.5 m/s
            // and below 12% of ground speed. Example: 10 m/s ground, 0.4 m/s wheel is locked.
            if (groundSpeed > 1.5f && wheelSpeed < .5f && wheelSpeed < groundSpeed * .12f) return true;
        }
        return false;
    }
    void OnDisable() {
        // Silences and resets the surface sound so re-enabling does not replay a stale landing.
        if (surfaceAudio != null) { surfaceAudio.Stop(); surfaceAudio.volume = 0; }
        surfaceInitialized = false;
        surfaceAirTime = surfaceFallSpeed = surfaceImpact = nextSurfaceProbe = 0;
    }
    void UpdateCoDriver() {
        if (CoDriver == null) return;
        bool visible = VehicleInteractionMath.CoDriverVisible(gameObject.scene.name, SceneString);
        if (CoDriver.activeSelf != visible) CoDriver.SetActive(visible);
    }
    void UpdateInputAnimation() {
        float dt = Time.deltaTime;
        throttlePose = VehicleInteractionMath.SmoothInput(throttlePose, steering.throttle, dt, inputAnimationTime, inputAnimationTime);
        brakePose = VehicleInteractionMath.SmoothInput(brakePose, steering.serviceBrake, dt, inputAnimationTime, inputAnimationTime);
        gripPose = VehicleInteractionMath.SmoothInput(gripPose, dragging ? 1 : 0, dt, inputAnimationTime, inputAnimationTime);
        if (throttleInputTransform) throttleInputTransform.localRotation = throttleRest * Quaternion.Euler(VehicleInteractionMath.InputRotation(throttlePose, inputRotationDegrees), 0, 0);
        if (brakeInputTransform) brakeInputTransform.localRotation = brakeRest * Quaternion.Euler(VehicleInteractionMath.InputRotation(brakePose, inputRotationDegrees), 0, 0);
        if (shifterGripTransform) shifterGripTransform.localRotation = gripRest * Quaternion.Euler(VehicleInteractionMath.InputRotation(gripPose, inputRotationDegrees), 0, 0);
        // The throttle marker travels the whole A to B range in pointTransitionTime once the pedal
        // is above 0.02.
        pointBlend = Mathf.MoveTowards(pointBlend, steering.throttle > .02f ? 1 : 0, dt / Mathf.Max(.001f, pointTransitionTime));
        if (throttlePositionTransform && pointA && pointB) throttlePositionTransform.position = Vector3.Lerp(pointA.position, pointB.position, pointBlend);
    }
    public bool NetworkReady => ready;
    public int NetworkLayout => networkLayout;
    /// <summary>
    /// Valid only after InitializeNetwork has filled networkPoses.
    /// </summary>
    public int NetworkPoseCount => networkPoses.Length;
    public bool NetworkLocalInteraction {
        get {
            // True when any interactive child is held here, letting the bridge see local
            // interaction.
            if (networkInteractions != null)
                foreach (var interaction in networkInteractions) if (interaction != null && interaction.m_hand != null) return true;
            return false;
        }
    }
    void InitializeNetwork() {
        networkBodies = GetComponentsInChildren<Rigidbody>(true);
        networkInterpolation = new RigidbodyInterpolation[networkBodies.Length];
        // Original interpolation modes are saved so local authority can restore them.
        for (int i = 0; i < networkBodies.Length; i++) networkInterpolation[i] = networkBodies[i].interpolation;
        networkInteractions = GetComponentsInChildren<FVRInteractiveObject>(true);
        // Pose order is wheel meshes first, then every other child rigidbody except the main body,
        // with no duplicates; both ends must build the same order.
        var poses = new List<Transform>(meshes);
        foreach (var rb in networkBodies) if (rb != body && !poses.Contains(rb.transform)) poses.Add(rb.transform);
        networkPoses = poses.ToArray();
        networkLayout = 17;
        foreach (var pose in networkPoses) {
            string path = "";
            // Each path is built from the pose up to the car root as "siblingIndex:name/" segments
            // and folded into a 31-based hash starting at 17. Any hierarchy difference changes
            // networkLayout.
            for (var t = pose; t != null && t != transform; t = t.parent) path = t.GetSiblingIndex() + ":" + t.name + "/" + path;
            foreach (char c in path) networkLayout = networkLayout * 31 + c;
        }
        // The bridge is added only after all arrays exist, since Initialize receives this
        // component.
        network = gameObject.AddComponent<Fiat131H3MPBridge>();
        network.Initialize(this);
    }
    public void NetworkPhysicsMode(bool local) {
        foreach (var rb in networkBodies) {
            if (rb == null) continue;
            bool dynamic = System.Array.IndexOf(networkDynamicBodies, rb) >= 0;
            // Under local authority, only bodies listed in networkDynamicBodies are simulated;
            // every other one, the main body included unless listed, stays kinematic. Remote makes
            // all kinematic.
            rb.isKinematic = !local || !dynamic;
            int index = System.Array.IndexOf(networkBodies, rb);
            rb.interpolation = local ? networkInterpolation[index] : RigidbodyInterpolation.None;
        }
        foreach (var w in wheels) if (w != null) {
            // Remote copies disable the wheel colliders and clear their torques so they apply no
            // forces.
            w.enabled = local;
            if (!local) { w.motorTorque = 0; w.brakeTorque = 0; }
        }
    }
    public void NetworkAuthority(bool local, Fiat131NetworkState state, bool disconnect) {
        NetworkPhysicsMode(local);
        steering.networkRemote = !local;
        if (!local) return;
        // Taking over resumes from the last received snapshot: scalars, velocities and every
        // synced pose.
        if (state != null) {
            NetworkApplyScalars(state);
            body.velocity = state.velocity; body.angularVelocity = state.angularVelocity;
            for (int i = 0; i < networkPoses.Length; i++) if (networkPoses[i] != null) {
                networkPoses[i].localPosition = state.positions[i]; networkPoses[i].localRotation = state.rotations[i];
            }
        }
        // Momentary handbrake mode is carried over when the previous owner was holding it while
        // moving.
        hbMomentary = simulate131 && state != null && state.handbrake && state.speed > .5f;
        // Drag flags are cleared so the next grab re-anchors the hand and does not use an offset
        // from before the handover.
        dragging = false; hbDragging = false; stallTimer = 0; downshiftCheckUntil = 0;
        steering.NetworkResume();
        body.WakeUp();
    }
    public Fiat131NetworkState NetworkCapture(bool occupied) {
        // Requires the FSO125P path. Shift time and ignition age are sent as relative times
        // clamped to 0..2 s and 0..30 s, so the receiver can re-base them on its own clock.
        var state = new Fiat131NetworkState {
            layout = networkLayout, gear = gear, engine = fso.isEngineOn, starting = fso.isIgnited,
            handbrake = brakeLatched, gripping = dragging, occupied = occupied, brakesLocked = BrakesLocked(),
            rpm = engineRPM, clutch = clutch, throttle = steering.throttle, brake = steering.serviceBrake,
            steer = steering.steer, rotation = steering.VisualRotation,
            hbPull = Mathf.Clamp01(hbReference.localPosition.y),
            keyAngle = Mathf.DeltaAngle(0, fso.IgnitionKeyHole.transform.localEulerAngles.x),
            lightAngle = headlightSwitch != null ? Mathf.DeltaAngle(0, headlightSwitch.localEulerAngles.x) : 0,
            shiftTime = Mathf.Clamp(shiftUntil - Time.time, 0, 2),
            ignitionAge = Mathf.Clamp(Time.time - ignitionStartedAt, 0, 30),
            speed = body.velocity.magnitude, gate = gate, velocity = body.velocity, angularVelocity = body.angularVelocity,
            positions = new Vector3[networkPoses.Length], rotations = new Quaternion[networkPoses.Length]
        };
        for (int i = 0; i < networkPoses.Length; i++) {
            state.positions[i] = networkPoses[i] != null ? networkPoses[i].localPosition : Vector3.zero;
            state.rotations[i] = networkPoses[i] != null ? networkPoses[i].localRotation : Quaternion.identity;
        }
        return state;
    }
    public void NetworkReceive(Fiat131NetworkState state) {
        // One-shot sounds come from comparing with the previous snapshot, so the first snapshot
        // plays none.
        if (networkState != null) {
            if (state.gear != networkState.gear) PlayOneShot(fso.ShiftGear);
            if (state.handbrake != networkState.handbrake) PlayOneShot(state.handbrake ? fso.HandBrakeOn : fso.HandBrakeOff);
            if (state.starting && !networkState.starting) PlayOneShot(fso.EngineOn);
            if (!state.engine && networkState.engine) PlayOneShot(fso.EngineOff);
        }
        networkState = state;
    }
    void NetworkApplyScalars(Fiat131NetworkState s) {
        gear = s.gear; gate = s.gate; engineRPM = s.rpm; clutch = s.clutch; brakeLatched = s.handbrake; dragging = s.gripping;
        // Relative times are turned back into absolute times on the local clock.
        shiftUntil = Time.time + s.shiftTime; ignitionStartedAt = Time.time - s.ignitionAge;
        fso.isEngineOn = s.engine; fso.isIgnited = s.starting; fso.isHandBrakeOn = s.handbrake;
        fso.curGear = gear >= 0 ? (gear != 0 ? gear + 1 : 0) : 1;
        fso.currentRPM = s.rpm; fso.RPMRef = s.rpm; fso.curVel = s.speed; fso.isclutchstepped = s.clutch < .05f;
        fso.curSteer = s.steer * fso.MaxSteer;
        // Applied throttle follows the pedal only while the snapshot reports the engine running.
        requestedThrottle = s.throttle; appliedThrottle = s.engine ? s.throttle : 0;
        steering.NetworkSet(s.rotation, s.steer, s.throttle, s.brake);
        reference.localPosition = Denormalized(gate);
        hbReference.localPosition = new Vector3(0, s.hbPull, 0);
        hbVisual.localRotation = Quaternion.Euler(Mathf.Lerp(handbrakeMaxAngle, handbrakeMinAngle, s.hbPull), 0, 0);
        fso.IgnitionKeyHole.transform.localRotation = Quaternion.Euler(s.keyAngle, 0, 0);
        if (headlightSwitch != null) headlightSwitch.localRotation = Quaternion.Euler(s.lightAngle, 0, 0);
        if (fso.EngineIdle != null) {
            if (s.engine && !fso.EngineIdle.isPlaying) fso.EngineIdle.Play();
            if (!s.engine && fso.EngineIdle.isPlaying) fso.EngineIdle.Stop();
        }
        if (!s.starting && fso.EngineOn != null && fso.EngineOn.isPlaying) fso.EngineOn.Stop();
    }
    void NetworkRender() {
        if (networkState == null) return;
        NetworkApplyScalars(networkState);
        // Frame-rate independent blend: at 60 fps about 22% of the gap closes per frame.
        float blend = 1 - Mathf.Exp(-15 * Time.deltaTime);
        for (int i = 0; i < networkPoses.Length; i++) if (networkPoses[i] != null) {
            networkPoses[i].localPosition = Vector3.Lerp(networkPoses[i].localPosition, networkState.positions[i], blend);
            networkPoses[i].localRotation = Quaternion.Slerp(networkPoses[i].localRotation, networkState.rotations[i], blend);
        }
        UpdateDisplays(networkState.engine, gear < 0, networkState.brake);
    }
    void OnCollisionEnter(Collision collision) {
        // Impacts below 3 m/s relative speed are ignored, and so is a remote copy.
        if (!ready || impactHood == null || collision.relativeVelocity.magnitude < 3) return;
        if (network != null && network.Remote) return;
        var hood = impactHood.GetComponent<Rigidbody>();
        if (hood == null || hood.isKinematic) return;
        // Hinge kick from impulse times gain, capped at 25. Example: a 1000 Ns impulse gives 12,
        // applied about the hinge axis in world space.
        float strength = Mathf.Clamp(collision.impulse.magnitude * hoodImpactGain, 0, 25);
        hood.WakeUp();
        hood.AddTorque(impactHood.transform.TransformDirection(impactHood.axis) * strength, ForceMode.Impulse);
    }
}
}
