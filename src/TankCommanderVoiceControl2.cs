/*
 * Turns spoken gunner commands into turret movement, firing toggles and target selection for a
 * tank crewed by a voice-controlled gunner. Start fills a phrase table of English, Russian and
 * Chinese keywords and starts a speech recognizer, and each recognized phrase runs its handler.
 * Handlers set movement flags, flip flags on flipper components, or store a target link chosen by
 * a sphere or capsule overlap from FireArm. Each frame, Update reads that shared state and applies
 * torque to the turret's hand-crank wheels, but only while hasCrew is true. Without crew, the
 * gunner model and the physics objects are switched off instead.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using FistVR;
using OpenScripts2;
using BepInEx.Logging;
using H3VRUtilitiesVehicles;
using System.Linq;
using Valve.VR.InteractionSystem;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Events;
using BepInEx.Configuration;
using HarmonyLib;
using Packer.NetworkingTools;
using UnityEngine.Windows.Speech;
using Sodalite.Api;

namespace PrineRen
{
    /// <summary>
    /// Runs as a Unity component, so Start builds the recognizer once and Update applies the
    /// command flags every frame.
    /// </summary>
    public class TankCommanderVoiceControl2 : MonoBehaviour
    {
        /// <summary>
        /// Current target link, or null when none. Update steers the wheels toward it each frame
        /// while crewed, and CancelTarget, SeekTarget and LockTarget replace it.
        /// </summary>
        public SosigLink sosigLink;
        public GameObject GunnerGeo;
        /// <summary>
        /// Provides the hWheel and vWheel bodies that receive every torque in this class. Each use
        /// checks them for null, so a missing wheel just ignores that axis.
        /// </summary>
        public TurretHandCranks THC;
        public GameObject Phys;
        public GameObject PhysCannon;
        /// <summary>
        /// Created in Start from the phrase table's keys and released in OnDestroy.
        /// </summary>
        KeywordRecognizer phraseRecognizer;
        public AR15HandleSightFlipper CannonTrigger;
        public AR15HandleSightFlipper GunnerHatch;
        public AR15HandleSightFlipper PKTTrigger;
        /// <summary>
        /// Helper transforms that are turned toward the target each frame. Their remaining local
        /// angle tells Update which way to crank, and they are zeroed when there is no target.
        /// </summary>
        public GameObject sightX;
        public GameObject sightY;
        /// <summary>
        /// LatchingMask picks the colliders the target searches consider; BlockingMask picks the
        /// colliders that hide a target from FireArm.
        /// </summary>
        public LayerMask LatchingMask;
        public LayerMask BlockingMask;
        /// <summary>
        /// Origin and forward direction for both target searches and for their line-of-sight
        /// checks.
        /// </summary>
        public Transform FireArm;
        public AR15HandleSightFlipper IR;
        public AR15HandleSightFlipper Smoke;
        /// <summary>
        /// Maps each exact recognized phrase to its handler; several phrases may share one handler.
        /// </summary>
        private Dictionary<string, Action> phraseActions = new Dictionary<string, Action>();
        /// <summary>
        /// Gates nearly every handler and all of Update's torque, so commands other than the held
        /// aim and stop commands do nothing until the gunner boards.
        /// </summary>
        public bool hasCrew = false;
        /// <summary>
        /// Held aim flags: they stay set until the opposite command or HoldStop, and Update applies
        /// 500 units of torque each frame while crewed.
        /// </summary>
        public bool moveLeft = false;
        public bool moveRight = false;
        public bool moveUp = false;
        public bool moveDown = false;
        /// <summary>
        /// Short nudge flags: each runs for one countdown of timer at 300 units of torque, then
        /// clears itself.
        /// </summary>
        public bool moveLeft2 = false;
        public bool moveRight2 = false;
        public bool moveUp2 = false;
        public bool moveDown2 = false;
        /// <summary>
        /// Countdown in seconds shared by all four nudge flags. If two nudges are active together,
        /// each subtracts deltaTime in the same frame, so the countdown runs out about twice as
        /// fast.
        /// </summary>
        public float timer = 0.5f;
        /// <summary>
        /// The capsule in FindTarget reaches this far along FireArm's forward direction, and
        /// EngageAngle also caps the angle a chosen target may have.
        /// </summary>
        public float EngageRange = 15f;
        public float EngageAngle = 45f;
        /// <summary>
        /// Targets within this many degrees of FireArm's forward are aimed at Links[0]; the rest
        /// are aimed at Links[1].
        /// </summary>
        public float PrecisionAngle = 5f;
        /// <summary>
        /// Phys starts inactive so the turret physics stay off until Update sees a crew.
        /// </summary>
        private void Start()
        {
            Phys.SetActive(false);
            phraseActions.Add("Наводчик, введите.", CrewOn);
            phraseActions.Add("Наводчик, уходите.", CrewOff);
            phraseActions.Add("Gunner, on board.", CrewOn);
            phraseActions.Add("Gunner, get in.", CrewOn);
            phraseActions.Add("Gunner, off board.", CrewOff);
            phraseActions.Add("Gunner, bail out.", CrewOff);
            phraseActions.Add("炮手，上车。", CrewOn);
            phraseActions.Add("炮手，下车。", CrewOff);
            phraseActions.Add("炮手，登车。", CrewOn);
            phraseActions.Add("炮手，弃车。", CrewOff);
            phraseActions.Add("Наводчик, слева.", TurnRight2);
            phraseActions.Add("Наводчик, справа.", TurnLeft2);
            phraseActions.Add("Наводчик, вверх.", MoveUp2);
            phraseActions.Add("Наводчик, вниз.", MoveDown2);
            phraseActions.Add("Наводчик, огонь.", FireCannon);
            phraseActions.Add("Наводчик, пулеметный огонь.", FirePKT);
            phraseActions.Add("Наводчик, захват цели.", LockTarget);
            phraseActions.Add("Наводчик, разблокируй.", CancelTarget);
            phraseActions.Add("Наводчик, выходи.", HatchOpen);
            phraseActions.Add("Наводчик, садись.", HatchClose);
            phraseActions.Add("Наводчик, остановись.", HoldStop);

            // Phrases with "keep aiming" or "aim" map to the held handlers, while the bare
            // direction phrases map to the short nudge handlers.
            phraseActions.Add("Gunner, keep aiming upward.", MoveUp);
            phraseActions.Add("Gunner, aim upward.", MoveUp);
            phraseActions.Add("Gunner, upward.", MoveUp2);
            phraseActions.Add("Gunner, keep aiming downward.", MoveDown);
            phraseActions.Add("Gunner, aim downward.", MoveDown);
            phraseActions.Add("Gunner, downward.", MoveDown2);
            // The English "Left" phrases call the TurnRight handlers and the "Right" phrases call
            // the TurnLeft handlers, because moveRight drives positive hWheel torque; the Chinese
            // and Russian phrases map the same way.
            phraseActions.Add("Gunner, keep aiming Left.", TurnRight);
            phraseActions.Add("Gunner, turn Left.", TurnRight);
            phraseActions.Add("Gunner, Left.", TurnRight2);
            phraseActions.Add("Gunner, keep aiming Right.", TurnLeft);
            phraseActions.Add("Gunner, turn Right ward.", TurnLeft);
            phraseActions.Add("Gunner, Right.", TurnLeft2);
            phraseActions.Add("Gunner, fire.", FireCannon);
            phraseActions.Add("Gunner, open fire.", FireCannon);
            phraseActions.Add("Gunner, fire main gun.", FireCannon);
            phraseActions.Add("Gunner, PKT fire.", FirePKT);
            phraseActions.Add("Gunner, PKT open fire.", FirePKT);
            phraseActions.Add("Gunner, fire PKT.", FirePKT);
            phraseActions.Add("Gunner, stop.", HoldStop);
            phraseActions.Add("Gunner, hold position.", HoldStop);
            phraseActions.Add("Gunner, search target.", SeekTarget);
            phraseActions.Add("Gunner, look for target.", SeekTarget);
            phraseActions.Add("Gunner, lock on.", LockTarget);
            phraseActions.Add("Gunner, lock target.", LockTarget);
            phraseActions.Add("Gunner, lock.", LockTarget);
            phraseActions.Add("Gunner, aim target.", LockTarget);
            phraseActions.Add("Gunner, aim.", LockTarget);
            phraseActions.Add("Gunner, cancel target.", CancelTarget);
            phraseActions.Add("Gunner, cancel locking.", CancelTarget);
            phraseActions.Add("Gunner, cancel aiming.", CancelTarget);
            phraseActions.Add("Gunner, cancel.", CancelTarget);

            phraseActions.Add("炮手，向上瞄准。", MoveUp);
            phraseActions.Add("炮手，往上瞄准。", MoveUp);
            phraseActions.Add("炮手，向上。", MoveUp2);
            phraseActions.Add("炮手，向下瞄准。", MoveDown);
            phraseActions.Add("炮手，往下瞄准。", MoveDown);
            phraseActions.Add("炮手，向下。", MoveDown2);
            phraseActions.Add("炮手，向左瞄准。", TurnRight);
            phraseActions.Add("炮手，往左瞄准。", TurnRight);
            phraseActions.Add("炮手，向左。", TurnRight2);
            phraseActions.Add("炮手，向右瞄准。", TurnLeft);
            phraseActions.Add("炮手，往右瞄准。", TurnLeft);
            phraseActions.Add("炮手，向右。", TurnLeft2);
            phraseActions.Add("炮手，开火。", FireCannon);
            phraseActions.Add("炮手，发射。", FireCannon);
            phraseActions.Add("炮手，主炮开火。", FireCannon);
            phraseActions.Add("炮手，机枪开火。", FirePKT);
            phraseActions.Add("炮手，机枪发射。", FirePKT);
            phraseActions.Add("炮手，机枪。", FirePKT);
            phraseActions.Add("炮手，停下。", HoldStop);
            phraseActions.Add("炮手，保持位置。", HoldStop);
            phraseActions.Add("炮手，瞄准目标。", LockTarget);
            phraseActions.Add("炮手，锁定目标。", LockTarget);
            phraseActions.Add("炮手，瞄准。", LockTarget);
            phraseActions.Add("炮手，锁定。", LockTarget);
            phraseActions.Add("炮手，给我瞅紧了对面那个逼。", LockTarget);
            phraseActions.Add("炮手，取消目标。", CancelTarget);
            phraseActions.Add("炮手，放弃目标。", CancelTarget);
            phraseActions.Add("炮手，取消瞄准。", CancelTarget);
            phraseActions.Add("炮手，取消。", CancelTarget);

            phraseActions.Add("Gunner, turn out.", HatchOpen);
            phraseActions.Add("Gunner, open the hatch.", HatchOpen);
            phraseActions.Add("Gunner, turn in.", HatchClose);
            phraseActions.Add("Gunner, close the hatch.", HatchClose);
            phraseActions.Add("Наводчик，высунуться.", HatchOpen);
            phraseActions.Add("Наводчик，открытый люк.", HatchOpen);
            phraseActions.Add("Наводчик，сжиматься назад.", HatchClose);
            phraseActions.Add("Наводчик，закрыть люк.", HatchClose);
            phraseActions.Add("炮手，探出。", HatchOpen);
            phraseActions.Add("炮手，打开舱门。", HatchOpen);
            phraseActions.Add("炮手，缩回。", HatchClose);
            phraseActions.Add("炮手，关闭舱门。", HatchClose);

            phraseActions.Add("Gunner, turn on IR light.", IROn);
            phraseActions.Add("Gunner, turn off IR light.", IROff);
            phraseActions.Add("Gunner, deploy smoke.", FireSmoke);
            phraseActions.Add("炮手，开启红外大灯。", IROn);
            phraseActions.Add("炮手，关闭红外大灯。", IROff);
            phraseActions.Add("Наводчик, Включи свет.", IROn);
            phraseActions.Add("Наводчик, Выключите свет.", IROff);

            // The recognizer is built once from the keys present at this point, so a phrase added
            // to phraseActions after this line is never heard. Dictionary.Add throws on a duplicate key,
            // which would stop Start before the recognizer exists.
            phraseRecognizer = new KeywordRecognizer(phraseActions.Keys.ToArray());
            phraseRecognizer.OnPhraseRecognized += Keyword_OnPhraseRecognized;
            phraseRecognizer.Start();
        }

        /// <summary>
        /// Runs for each phrase the recognizer hears and logs its text before running the handler.
        /// </summary>
        private void Keyword_OnPhraseRecognized(PhraseRecognizedEventArgs args)
        {
            Debug.Log(args.text);
            // Only phrases registered in phraseActions are given to the recognizer, so a recognized text
            // always has an entry; a phrase added to the recognizer some other way would throw
            // KeyNotFoundException here.
            phraseActions[args.text].Invoke();
        }

        public void CrewOn()
        {
            hasCrew = true;
        }

        public void CrewOff()
        {
            hasCrew = false;
        }

        /// <summary>
        /// Sets one held flag and clears its opposite, so up and down are never both set. It does
        /// not check hasCrew, so a flag set while crewless takes effect once the gunner boards.
        /// </summary>
        public void MoveUp()
        {
            moveUp = true;
            moveDown = false;
        }

        public void MoveDown()
        {
            moveUp = false;
            moveDown = true;
        }

        public void TurnLeft()
        {
            moveLeft = true;
            moveRight = false;
        }

        public void TurnRight()
        {
            moveLeft = false;
            moveRight = true;
        }

        /// <summary>
        /// Only starts a nudge when crewed and the matching wheel exists. Calling it again during a
        /// nudge does not reset timer, so the nudge is not lengthened.
        /// </summary>
        public void MoveUp2()
        {
            if (hasCrew && THC.vWheel != null)
            {
                moveUp2 = true;
            }
        }

        public void MoveDown2()
        {
            if (hasCrew && THC.vWheel != null)
            {
                moveDown2 = true;
            }
        }

        public void TurnLeft2()
        {
            if (hasCrew && THC.hWheel != null)
            {
                moveLeft2 = true;
            }
        }

        public void TurnRight2()
        {
            if (hasCrew && THC.hWheel != null)
            {
                moveRight2 = true;
            }
        }

        /// <summary>
        /// Flips the trigger flipper's flag instead of setting it, so each fire phrase reverses the
        /// previous one. FireSmoke and FirePKT work the same way on their own flippers.
        /// </summary>
        public void FireCannon()
        {
            if (hasCrew)
            {
                CannonTrigger.m_isLargeAperture = !CannonTrigger.m_isLargeAperture;
            }
        }

        public void FireSmoke()
        {
            if (hasCrew)
            {
                Smoke.m_isLargeAperture = !Smoke.m_isLargeAperture;
            }
        }

        public void FirePKT()
        {
            if (hasCrew)
            {
                PKTTrigger.m_isLargeAperture = !PKTTrigger.m_isLargeAperture;
            }
        }

        /// <summary>
        /// Clears only the held aim flags. Running nudges and the current target keep going.
        /// </summary>
        public void HoldStop()
        {
            moveUp = false;
            moveDown = false;
            moveLeft = false;
            moveRight = false;
        }

        /// <summary>
        /// Sets fixed flag values, so repeating the open or close phrase changes nothing.
        /// </summary>
        public void HatchOpen()
        {
            if (hasCrew)
            {
                GunnerHatch.m_isLargeAperture = true;
            }
        }

        public void HatchClose()
        {
            if (hasCrew)
            {
                GunnerHatch.m_isLargeAperture = false;
            }
        }

        /// <summary>
        /// SeekTarget searches a wide sphere and LockTarget searches a narrow capsule ahead of
        /// FireArm. Both replace any previous target, with null when nothing qualifies.
        /// </summary>
        public void SeekTarget()
        {
            if (hasCrew)
            {
                sosigLink = SearchTarget();
            }
        }

        public void LockTarget()
        {
            if (hasCrew)
            {
                sosigLink = FindTarget();
            }
        }

        /// <summary>
        /// Only works while crewed; without crew the old target stays stored but Update ignores it.
        /// </summary>
        public void CancelTarget()
        {
            if (hasCrew)
            {
                sosigLink = null;
            }
        }

        /// <summary>
        /// IROn stores false and IROff stores true in the IR flipper's flag; they are fixed values,
        /// not toggles.
        /// </summary>
        public void IROn()
        {
            if (hasCrew)
            {
                IR.m_isLargeAperture = false;
            }
        }

        public void IROff()
        {
            if (hasCrew)
            {
                IR.m_isLargeAperture = true;
            }
        }

        /// <summary>
        /// Runs in a fixed order each frame: target tracking, then the nudges, then the held aim
        /// flags. Their torques add up on the wheel bodies within the same frame.
        /// </summary>
        private void Update()
        {

            // Zeroing the sights while there is no target keeps their angles from going stale.
            if (sosigLink == null)
            {
                sightX.transform.localEulerAngles = new Vector3(
                    0f,
                    0f,
                    0f);
                sightY.transform.localEulerAngles = new Vector3(
                    0f,
                    0f,
                    0f);
            }

            // Switches on the gunner model and, below, the physics objects again every frame while
            // crewed.
            if (hasCrew)
            {
                GunnerGeo.SetActive(true);

                if (sosigLink != null)
                {
                    // After these calls each sight keeps only its own local axis. That value, read
                    // in the 0–360 range Unity reports, gives the side the target lies on.
                    XAxisLookAt(sightX.transform, sosigLink.gameObject.transform.position, Vector3.forward);
                    YAxisLookAt(sightY.transform, sosigLink.gameObject.transform.position, Vector3.forward);

                    // For example, a target 10° to the right gives y = 10 and torque −200, the
                    // same sign the TurnLeft handlers use; a target 10° left gives y = 350 and
                    // +200. At exactly 0 or 180, no torque is added.
                    if (sightY.transform.localEulerAngles.y > 0 && sightY.transform.localEulerAngles.y < 180)
                    {
                        if (THC.hWheel != null)
                        {
                            THC.hWheel.AddRelativeTorque(new Vector3(-200, 0, 0), ForceMode.Force);
                        }
                    }
                    else if (sightY.transform.localEulerAngles.y < 360 && sightY.transform.localEulerAngles.y > 180)
                    {
                        if (THC.hWheel != null)
                        {
                            THC.hWheel.AddRelativeTorque(new Vector3(200, 0, 0), ForceMode.Force);
                        }
                    }

                    // A positive local x below 180 means the target is below the sight, which
                    // gives +200, the same sign as MoveDown. Values above 180 mean it is above,
                    // which gives −200.
                    if (sightX.transform.localEulerAngles.x > 0 && sightX.transform.localEulerAngles.x < 180)
                    {
                        if (THC.vWheel != null)
                        {
                            THC.vWheel.AddRelativeTorque(new Vector3(200, 0, 0), ForceMode.Force);
                        }
                    }
                    else if (sightX.transform.localEulerAngles.x > 180 && sightX.transform.localEulerAngles.x < 360)
                    {
                        if (THC.vWheel != null)
                        {
                            THC.vWheel.AddRelativeTorque(new Vector3(-200, 0, 0), ForceMode.Force);
                        }
                    }
                }

                // At 60 frames per second, a 0.5 s countdown gives about 30 frames of 300 torque.
                // On the frame timer drops below zero, the flag clears and timer resets to 0.5
                // with no torque applied that frame.
                if (moveUp2) 
                { 
                    timer -= Time.deltaTime;
                    if (timer >= 0) 
                    {
                        if (THC.vWheel != null)
                        {
                            THC.vWheel.AddRelativeTorque(new Vector3(-300, 0, 0), ForceMode.Force);
                        }
                    }
                    else if (timer < 0)
                    {
                        moveUp2 = false;
                        timer = 0.5f;
                    }
                }
                if (moveDown2) 
                {
                    timer -= Time.deltaTime;
                    if (timer >= 0)
                    {
                        if (THC.vWheel != null)
                        {
                            THC.vWheel.AddRelativeTorque(new Vector3(300, 0, 0), ForceMode.Force);
                        }
                    }
                    else if (timer < 0)
                    {
                        moveDown2 = false;
                        timer = 0.5f;
                    }
                }
                if (moveLeft2) 
                {
                    timer -= Time.deltaTime;
                    if (timer >= 0)
                    {
                        if (THC.hWheel != null)
                        {
                            THC.hWheel.AddRelativeTorque(new Vector3(-300, 0, 0), ForceMode.Force);
                        }
                    }
                    else if (timer < 0)
                    {
                        moveLeft2 = false;
                        timer = 0.5f;
                    }
                }
                if (moveRight2) 
                {
                    timer -= Time.deltaTime;
                    if (timer >= 0)
                    {
                        if (THC.hWheel != null)
                        {
                            THC.hWheel.AddRelativeTorque(new Vector3(300, 0, 0), ForceMode.Force);
                        }
                    }
                    else if (timer < 0)
                    {
                        moveRight2 = false;
                        timer = 0.5f;
                    }
                }

                // Phys and PhysCannon are re-enabled every crewed frame and disabled every
                // crewless frame, so hasCrew alone decides whether they are active.
                Phys.SetActive(true);
                PhysCannon.SetActive(true);

                // Because of the else-if, up wins if both flags were ever set; MoveUp and MoveDown
                // keep them exclusive anyway.
                if (moveUp)
                {
                    if (THC.vWheel != null)
                    {
                        THC.vWheel.AddRelativeTorque(new Vector3(-500, 0, 0), ForceMode.Force);
                    }
                }
                else if (moveDown)
                {
                    if (THC.vWheel != null)
                    {
                        THC.vWheel.AddRelativeTorque(new Vector3(500, 0, 0), ForceMode.Force);
                    }
                }


                // Horizontal follows the same rule as vertical: negative hWheel torque for
                // moveLeft and positive for moveRight.
                if (moveLeft)
                {
                    if (THC.hWheel != null)
                    {
                        THC.hWheel.AddRelativeTorque(new Vector3(-500, 0, 0), ForceMode.Force);
                    }
                }
                else if (moveRight)
                {
                    if (THC.hWheel != null)
                    {
                        THC.hWheel.AddRelativeTorque(new Vector3(500, 0, 0), ForceMode.Force);
                    }
                }


            }
            else if (hasCrew == false)
            {
                // The flags are left as they are, so held aim and pending nudges resume when crew
                // returns.
                GunnerGeo.SetActive(false);
                Phys.SetActive(false);
                PhysCannon.SetActive(false);
            }
        }

        /// <summary>
        /// Looks for live sosigs within 500 units of FireArm and returns a link on one of them that
        /// has a clear line of sight, or null.
        /// </summary>
        private SosigLink SearchTarget()
        {

            // Each collider hit counts only through its attached Rigidbody, so colliders without
            // one are dropped.
            Collider[] hitColliders = Physics.OverlapSphere(FireArm.transform.position, 500f, LatchingMask.value);
            List<Rigidbody> hitBodies = new List<Rigidbody>();
            for (int i = 0; i < hitColliders.Length; i++)
            {
                // Several colliders can share one Rigidbody. The Contains check keeps each body
                // once, so every sosig body part is examined a single time.
                if (hitColliders[i].attachedRigidbody != null && !hitBodies.Contains(hitColliders[i].attachedRigidbody))
                {
                    hitBodies.Add(hitColliders[i].attachedRigidbody);
                }
            }
            SosigLink chosenLink = null;
            float bestAngle = 360f;
            for (int k = 0; k < hitBodies.Count; k++)
            {
                SosigLink bodyLink = hitBodies[k].GetComponent<SosigLink>();
                // Dead sosigs are skipped. The code reads bodyLink.S without a null check and
                // indexes its Links list, so it assumes each link belongs to a Sosig with at least
                // two links.
                if (bodyLink != null && bodyLink.S.BodyState != Sosig.SosigBodyState.Dead)
                {
                    Vector3 direction = hitBodies[k].transform.position - FireArm.transform.position;
                    float angle = Vector3.Angle(direction, FireArm.transform.forward);
                    Sosig s = bodyLink.S;
                    SosigLink aimLink;
                    if (angle <= 360f)
                    {
                        aimLink = s.Links[0];
                    }
                    else
                    {
                        aimLink = s.Links[1];
                    }
                    // Every later body with a clear line overwrites the choice, so the result is
                    // the last such body in the order OverlapSphere returned.
                    if (!Physics.Linecast(FireArm.transform.position, aimLink.transform.position, BlockingMask.value, QueryTriggerInteraction.Ignore))
                    {
                        chosenLink = aimLink;
                        bestAngle = angle;
                    }
                }
            }
            return chosenLink;
        }

        /// <summary>
        /// Returns the link on the live, visible sosig closest in angle to FireArm's forward
        /// direction, within the capsule ahead of it, or null if none qualifies.
        /// </summary>
        private SosigLink FindTarget()
        {
            // This is the capsule radius that matches the engage cone at its far end: Mathf.Deg2Rad
            // converts degrees to radians, so with range 15 and angle 45, 15 × tan(22.5°) ≈ 6.2.
            float radius = EngageRange * Mathf.Tan(0.5f * EngageAngle * Mathf.Deg2Rad);
            // The capsule runs from FireArm to EngageRange ahead along its forward direction, so
            // bodies behind or beside FireArm beyond the radius are never considered.
            Collider[] hitColliders = Physics.OverlapCapsule(FireArm.transform.position, FireArm.transform.position + FireArm.transform.forward * EngageRange, radius, LatchingMask.value);
            List<Rigidbody> hitBodies = new List<Rigidbody>();
            for (int i = 0; i < hitColliders.Length; i++)
            {
                if (hitColliders[i].attachedRigidbody != null && !hitBodies.Contains(hitColliders[i].attachedRigidbody))
                {
                    hitBodies.Add(hitColliders[i].attachedRigidbody);
                }
            }
            SosigLink chosenLink = null;
            // Starting bestAngle at EngageAngle means only bodies strictly under that angle can be
            // chosen. Each later pick must beat the previous one, so the smallest angle wins.
            float bestAngle = EngageAngle;
            for (int k = 0; k < hitBodies.Count; k++)
            {
                SosigLink bodyLink = hitBodies[k].GetComponent<SosigLink>();
                if (bodyLink != null && bodyLink.S.BodyState != Sosig.SosigBodyState.Dead)
                {
                    Vector3 direction = hitBodies[k].transform.position - FireArm.transform.position;
                    float angle = Vector3.Angle(direction, FireArm.transform.forward);
                    Sosig s = bodyLink.S;
                    SosigLink aimLink;
                    // With PrecisionAngle 5, a body at 3° is aimed at Links[0], a body at 20° at
                    // Links[1], and a body at 50° is rejected by the next check.
                    if (angle <= PrecisionAngle)
                    {
                        aimLink = s.Links[0];
                    }
                    else
                    {
                        aimLink = s.Links[1];
                    }
                    // The line of sight is tested to the chosen aim link, not to the body that was
                    // hit, and trigger colliders never block it.
                    if (angle < bestAngle && !Physics.Linecast(FireArm.transform.position, aimLink.transform.position, BlockingMask.value, QueryTriggerInteraction.Ignore))
                    {
                        chosenLink = aimLink;
                        bestAngle = angle;
                    }
                }
            }
            return chosenLink;
        }

        /// <summary>
        /// Turns tr_self so that directionAxis points at lookPos, then keeps only the local pitch.
        /// YAxisLookAt does the same but keeps only the local yaw.
        /// </summary>
        private void XAxisLookAt(Transform tr_self, Vector3 lookPos, Vector3 directionAxis)
        {
            Quaternion rotation = tr_self.rotation;
            Vector3 toTarget = lookPos - tr_self.position;
            Vector3 aimDir = tr_self.rotation * directionAxis;
            // The cross product gives the axis that carries aimDir toward toTarget. Vector3.Angle
            // gives the unsigned angle in 0–180 degrees, so rotating by it about that axis lines
            // aimDir up with the target in world space.
            Vector3 rotateAxis = Vector3.Cross(aimDir, toTarget).normalized;
            float angle = Vector3.Angle(aimDir, toTarget);
            tr_self.rotation = Quaternion.AngleAxis(angle, rotateAxis) * rotation;
            // Dropping the y and z Euler angles leaves only pitch. For example, a target 10° below
            // forward ends up as local x = 10.
            tr_self.localEulerAngles = new Vector3(tr_self.localEulerAngles.x, 0f, 0f);
        }

        private void YAxisLookAt(Transform tr_self, Vector3 lookPos, Vector3 directionAxis)
        {
            Quaternion rotation = tr_self.rotation;
            Vector3 toTarget = lookPos - tr_self.position;
            Vector3 aimDir = tr_self.rotation * directionAxis;
            Vector3 rotateAxis = Vector3.Cross(aimDir, toTarget).normalized;
            float angle = Vector3.Angle(aimDir, toTarget);
            tr_self.rotation = Quaternion.AngleAxis(angle, rotateAxis) * rotation;
            // Keeps only yaw, so Update can read left and right from the y angle alone.
            tr_self.localEulerAngles = new Vector3(0f, tr_self.localEulerAngles.y, 0f);
        }

        /// <summary>
        /// Depends on Start having created the recognizer; if Start stopped before that,
        /// phraseRecognizer is still null here.
        /// </summary>
        private void OnDestroy()
        {
            phraseRecognizer.Stop();
            // Unsubscribing and disposing release the recognizer itself.
            phraseRecognizer.OnPhraseRecognized -= Keyword_OnPhraseRecognized;
            phraseRecognizer.Dispose();
        }
    }
}
