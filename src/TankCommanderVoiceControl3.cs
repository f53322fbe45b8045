/*
 * Turns spoken commands into gunner actions for a tank turret. Start registers each phrase in
 * phraseActions and hands the keys to a KeywordRecognizer. A recognized phrase runs its mapped
 * method, which mostly sets flags or the sosigLink target rather than acting directly. Update
 * reads those flags every frame: it paces a two-cannon volley from firecd and cd, turns sightX and
 * sightY toward the target, pushes THC's wheels after them, and applies torque for held or
 * half-second moves. Most commands and all of Update's turret motion need hasCrew; without it the
 * gunner and physics objects are switched off.
 */
using Sodalite.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Windows.Speech;
using FistVR;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using BepInEx;
using UnityEngine.UI;
using OpenScripts2;
using UnityEngine.SceneManagement;
using H3VRUtilitiesVehicles;
using Valve.VR;

namespace PrineRen
{
	public class TankCommanderVoiceControl3 : MonoBehaviour
	{
        /// <summary>
        /// Current target link. The seek and lock commands set it, cancel clears it, and Update
        /// reads it every frame to steer the sights and wheels.
        /// </summary>
        public SosigLink sosigLink;
        public GameObject GunnerGeo;
        public TurretHandCranks THC;
        public GameObject Phys;

        public GameObject PhysCannon;

        /// <summary>
        /// Maps each spoken phrase to its handler. Keys must be unique because Dictionary.Add
        /// throws on a repeat, and the same strings are the recognizer's whole vocabulary.
        /// </summary>
        Dictionary<string, Action> phraseActions = new Dictionary<string, Action>();

        /// <summary>
        /// Created and started in Start, and released in OnDestroy.
        /// </summary>
        private KeywordRecognizer phraseRecognizer;    //キーワード登録用クラス

        public AR15HandleSightFlipper CannonTriggerL;
        public AR15HandleSightFlipper CannonTriggerR;
        public AR15HandleSightFlipper GunnerHatch;
        public AR15HandleSightFlipper PKTTrigger;

        /// <summary>
        /// Seconds left in the current volley. FireCannon2 sets it to 5 and Update counts it down.
        /// </summary>
        public float firecd = 0;
        /// <summary>
        /// Per-cycle clock for the volley. It falls from 0.5, and when it reaches 0 Update fires
        /// CannonR and resets it.
        /// </summary>
        public float cd = 0.5f;

        public GameObject sightX;
        public GameObject sightY;

        public LayerMask LatchingMask;
        public LayerMask BlockingMask;
        public Transform FireArm;

        public AR15HandleSightFlipper Smoke;

        /// <summary>
        /// Gate for most commands and for all turret motion in Update. Only the on-board and
        /// off-board phrases change it.
        /// </summary>
        public bool hasCrew = false;

        /// <summary>
        /// Held turn flags. Once set, Update applies 500-unit torque on every crewed frame until
        /// the opposite command or HoldStop2 clears them.
        /// </summary>
        public bool moveLeft = false;
        public bool moveRight = false;
        public bool moveUp = false;
        public bool moveDown = false;

        /// <summary>
        /// One-shot nudge flags. Each makes Update apply 300-unit torque for about half a second
        /// and then clears itself.
        /// </summary>
        public bool moveLeft2 = false;
        public bool moveRight2 = false;
        public bool moveUp2 = false;
        public bool moveDown2 = false;

        /// <summary>
        /// Countdown shared by the four nudge flags. Each active flag subtracts deltaTime from it,
        /// and whichever flag sees it drop below 0 clears itself and resets it to 0.5.
        /// </summary>
        public float timer = 0.5f;

        /// <summary>
        /// Used by FindTarget. With 15 and 45 the capsule is 15 long with radius 15 * tan(22.5°) ≈
        /// 6.2, and only targets within 45° of FireArm's forward qualify. Within PrecisionAngle it
        /// aims at Links[0].
        /// </summary>
        public float EngageRange = 15;
        public float EngageAngle = 45;
        public float PrecisionAngle = 5;

        public ClosedBoltWeapon CannonL;
        public ClosedBoltWeapon CannonR;

        void Start()
        {
            // Physics parts start inactive; Update switches them on only while hasCrew is true.
            Phys.SetActive(false);
            phraseActions.Add("Operator, on board.", CrewOn2);
            phraseActions.Add("Operator, get in.", CrewOn2);

            phraseActions.Add("Operator, off board.", CrewOff2);
            phraseActions.Add("Operator, bail out.", CrewOff2);

            phraseActions.Add("Operator, keep aiming upward.", MoveUp2);
            phraseActions.Add("Operator, aim upward.", MoveUp2);

            phraseActions.Add("Operator, upward.", MoveUp22);

            phraseActions.Add("Operator, keep aiming downward.", MoveDown2);
            phraseActions.Add("Operator, aim downward.", MoveDown2);

            phraseActions.Add("Operator, downward.", MoveDown22);

            // Phrases naming Left are bound to the TurnRight handlers, and phrases naming Right to
            // the TurnLeft handlers. The torque signs in Update follow the handler, not the
            // phrase.
            phraseActions.Add("Operator, keep aiming Left.", TurnRight2);
            phraseActions.Add("Operator, turn Left.", TurnRight2);

            phraseActions.Add("Operator, Left.", TurnRight22);

            phraseActions.Add("Operator, keep aiming Right.", TurnLeft2);
            phraseActions.Add("Operator, turn Right ward.", TurnLeft2);

            phraseActions.Add("Operator, Right.", TurnLeft22);

            // FireCannon2 starts a five-second volley rather than a single shot.
            phraseActions.Add("Operator, fire.", FireCannon2);
            phraseActions.Add("Operator, open fire.", FireCannon2);
            phraseActions.Add("Operator, fire main gun.", FireCannon2);

            phraseActions.Add("Operator, PKT fire.", FirePKT2);
            phraseActions.Add("Operator, PKT open fire.", FirePKT2);
            phraseActions.Add("Operator, fire PKT.", FirePKT2);

            phraseActions.Add("Operator, stop.", HoldStop2);
            phraseActions.Add("Operator, hold position.", HoldStop2);

            phraseActions.Add("Operator, search target.", SeekTarget2);
            phraseActions.Add("Operator, look for target.", SeekTarget2);

            phraseActions.Add("Operator, lock on.", LockTarget2);
            phraseActions.Add("Operator, lock target.", LockTarget2);
            phraseActions.Add("Operator, lock.", LockTarget2);
            phraseActions.Add("Operator, aim target.", LockTarget2);
            phraseActions.Add("Operator, aim.", LockTarget2);

            phraseActions.Add("Operator, cancel target.", CancelTarget2);
            phraseActions.Add("Operator, cancel locking.", CancelTarget2);
            phraseActions.Add("Operator, cancel aiming.", CancelTarget2);
            phraseActions.Add("Operator, cancel.", CancelTarget2);

            phraseActions.Add("Operator, turn out.", HatchOpen2);
            phraseActions.Add("Operator, open the hatch.", HatchOpen2);

            phraseActions.Add("Operator, turn in.", HatchClose2);
            phraseActions.Add("Operator, close the hatch.", HatchClose2);

            phraseActions.Add("Operator, deploy smoke.", FireSmoke2);

            // ToArray copies the keys, so every phrase must be added before this line. Phrases
            // added to phraseActions later would never be recognized.
            phraseRecognizer = new KeywordRecognizer(phraseActions.Keys.ToArray());
            phraseRecognizer.OnPhraseRecognized += Keyword_OnPhraseRecognized;
            phraseRecognizer.Start();
        }

        //キーワードを聞き取った時の処理
        private void Keyword_OnPhraseRecognized(PhraseRecognizedEventArgs args)
        {
            Debug.Log(args.text);
            // The recognizer only reports its registered phrases, which are exactly the dictionary
            // keys, so args.text always matches one.
            phraseActions[args.text]();
        }

        /// <summary>
        /// Only flips a flag. On the next frame Update shows or hides GunnerGeo, Phys and
        /// PhysCannon from it.
        /// </summary>
        public void CrewOn2()
		{
            hasCrew = true;
        }
        public void CrewOff2()
        {
            hasCrew = false;
        }

        /// <summary>
        /// Sets a held move and clears its opposite. Unlike the nudges it needs no crew here, but
        /// Update applies it only while hasCrew is true.
        /// </summary>
        public void MoveUp2()
        {
            moveUp = true;
            moveDown = false;
        }

        public void MoveDown2()
        {
            moveUp = false;
            moveDown = true;
        }

        public void TurnLeft2()
        {
            moveLeft = true;
            moveRight = false;
        }

        public void TurnRight2()
        {
            moveLeft = false;
            moveRight = true;
        }

        /// <summary>
        /// Nudges need crew and the matching wheel. They only arm a flag, and Update spends timer
        /// on it.
        /// </summary>
        public void MoveUp22()
        {
            if (hasCrew && THC.vWheel != null)
            {
                moveUp2 = true;
            }
        }

        public void MoveDown22()
        {
            if (hasCrew && THC.vWheel != null)
            {
                moveDown2 = true;
            }
        }

        public void TurnLeft22()
        {
            if (hasCrew && THC.hWheel != null)
            {
                moveLeft2 = true;
            }
        }

        public void TurnRight22()
        {
            if (hasCrew && THC.hWheel != null)
            {
                moveRight2 = true;
            }
        }

        /// <summary>
        /// Fires CannonL at once and arms firecd. Update then keeps firing both cannons until
        /// firecd reaches 0.
        /// </summary>
        public void FireCannon2()
        {
            if (hasCrew)
            {
                firecd = 5;
                CannonL.Fire();
            }
        }

        /// <summary>
        /// Toggles the smoke flipper's aperture flag, so a second command restores its previous
        /// state.
        /// </summary>
        public void FireSmoke2()
		{
            if (hasCrew)
            {
                Smoke.m_isLargeAperture = !Smoke.m_isLargeAperture;
            }
        }

        /// <summary>
        /// Toggles rather than sets, so the next PKT command reverts the flipper's flag.
        /// </summary>
        public void FirePKT2()
        {
            if (hasCrew)
            {
                PKTTrigger.m_isLargeAperture = !PKTTrigger.m_isLargeAperture;
            }
        }

        /// <summary>
        /// Clears only the held moves; an armed nudge keeps running until its timer lapses.
        /// </summary>
        public void HoldStop2()
        {
            moveUp = false;
            moveDown = false;
            moveLeft = false;
            moveRight = false;
        }

        public void HatchOpen2()
        {
            if (hasCrew)
            {
                GunnerHatch.m_isLargeAperture = true;
            }
        }

        public void HatchClose2()
        {
            if (hasCrew)
            {
                GunnerHatch.m_isLargeAperture = false;
            }
        }

        /// <summary>
        /// Seek scans a 500-radius sphere, while lock uses the narrower FindTarget cone. Either can
        /// set sosigLink to null when nothing qualifies.
        /// </summary>
        public void SeekTarget2()
        {
            if (hasCrew)
            {
                sosigLink = SearchTarget();
            }
        }

        public void LockTarget2()
        {
            if (hasCrew)
            {
                sosigLink = FindTarget();
            }
        }

        public void CancelTarget2()
        {
            if (hasCrew)
            {
                // With sosigLink null, Update zeroes both sights on the next frame.
                sosigLink = null;
            }
        }

        void Update()
		{
            // Volley pacing. After FireCannon2, cd falls from 0.5. From 0.25 down, CannonL.Fire()
            // is called every frame; at 0, CannonR fires and cd returns to 0.5. Five seconds
            // therefore give about ten CannonR shots.
            if (firecd > 0)
			{
                firecd -= Time.deltaTime;
                cd -= Time.deltaTime;
                
                if (cd <= 0.25)
				{
                    CannonL.Fire();
                }

                if (cd <= 0)
				{
                    CannonR.Fire();
                    cd = 0.5f;
				}
            }
            else if (firecd <= 0)
			{
                // Outside a volley the cycle stays at 0.5, so the next volley starts its pacing
                // fresh.
                cd = 0.5f;
			}

            // No target: reset both sights to their rest pose, even without crew.
            if (sosigLink == null)
			{
                sightX.transform.localEulerAngles = new Vector3(0, 0, 0);
                sightY.transform.localEulerAngles = new Vector3(0, 0, 0);
            }
            if (hasCrew)
            {
                GunnerGeo.SetActive(true);

                if (sosigLink != null)
				{
                    // Each sight is turned to face the target and reduced to one axis: sightX
                    // keeps pitch and sightY keeps yaw.
                    XAxisLookAt(sightX.transform, sosigLink.gameObject.transform.position, Vector3.forward);
                    YAxisLookAt(sightY.transform, sosigLink.gameObject.transform.position, Vector3.forward);

                    // localEulerAngles run from 0 to 360, so 0–180 and 180–360 give the sign of
                    // the yaw offset. A 200-unit torque each frame turns hWheel toward the target;
                    // exactly 0 or 180 applies none.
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

                    // The same test on pitch drives vWheel, with torque signs opposite to the yaw
                    // case.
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

                    // The nudge torques below add to the tracking torque above in the same frame.
                    if (moveUp2 == true)
                {
                    // Example: with timer at 0.5 and 60 fps, about 30 frames of -300 torque are
                    // applied. Then timer goes negative, the flag clears and timer resets.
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

                if (moveDown2 == true)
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

                if (moveLeft2 == true)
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

                if (moveRight2 == true)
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

                // Reactivated on every crewed frame; the matching deactivation is in the no-crew
                // branch.
                Phys.SetActive(true);
                PhysCannon.SetActive(true);

                // Held moves use 500-unit torque, stronger than the nudges' 300.
                if (moveUp == true)
                {
                    if (THC.vWheel != null)
					{
                        THC.vWheel.AddRelativeTorque(new Vector3(-500, 0, 0), ForceMode.Force);
                    }
                }
                else if (moveDown == true)
                {
                    if (THC.vWheel != null)
                    {
                        THC.vWheel.AddRelativeTorque(new Vector3(500, 0, 0), ForceMode.Force);
                    }
                }

                if (moveLeft == true)
                {
                    if (THC.hWheel != null)
                    {
                        THC.hWheel.AddRelativeTorque(new Vector3(-500, 0, 0), ForceMode.Force);
                    }
                }
                else if (moveRight == true)
                {
                    if (THC.hWheel != null)
                    {
                        THC.hWheel.AddRelativeTorque(new Vector3(500, 0, 0), ForceMode.Force);
                    }
                }
            }
            else if (hasCrew == false)
            {
                GunnerGeo.SetActive(false);
                Phys.SetActive(false);
                PhysCannon.SetActive(false);
            }
        }
        /// <summary>
        /// Scans every collider on LatchingMask within 500 of FireArm, whatever the facing. Each
        /// live Sosig with a clear line from FireArm overwrites target, so the returned link is the
        /// last one found in the overlap results, or null.
        /// </summary>
        SosigLink SearchTarget()
		{
            Collider[] colliders = Physics.OverlapSphere(FireArm.transform.position, 500, LatchingMask);
            List<Rigidbody> uniqueRbs = new List<Rigidbody>();

            for (int i = 0; i < colliders.Length; i++)
            {
                // A body has several colliders; deduplicating by rigidbody tests each body once.
                if (colliders[i].attachedRigidbody != null && !uniqueRbs.Contains(colliders[i].attachedRigidbody))
                {
                    uniqueRbs.Add(colliders[i].attachedRigidbody);
                }
            }

            SosigLink target = null;
            float targetAngle = 360;

            for (int i = 0; i < uniqueRbs.Count; i++)
            {
                SosigLink link = uniqueRbs[i].GetComponent<SosigLink>();
                if (link != null)
                {
                    if (link.S.BodyState != Sosig.SosigBodyState.Dead)
                    {
                        //We have a valid NPC to attack, now check to see if we're looking at them.
                        Vector3 dirToNPC = uniqueRbs[i].transform.position - FireArm.transform.position;
                        float angle = Vector3.Angle(dirToNPC, FireArm.transform.forward);
                        Sosig npc = link.S;
                        SosigLink aimLink;

                        if (angle > 360)
                        {
                            aimLink = npc.Links[1];
                        }
                        else
                        {
                            aimLink = npc.Links[0];
                        }

                        // Any BlockingMask hit between FireArm and the link disqualifies it;
                        // trigger colliders are ignored.
                        if (!Physics.Linecast(FireArm.transform.position, aimLink.transform.position, BlockingMask, QueryTriggerInteraction.Ignore))
                        {
                            target = aimLink;
                            targetAngle = angle;
                        }
                    }
                }
            }

            return target;
        }
        /// <summary>
        /// The capsule approximates a cone of EngageAngle around FireArm's forward, reaching
        /// EngageRange. Among live, unobstructed Sosigs it keeps the one with the smallest angle
        /// below EngageAngle. It aims at Links[0] within PrecisionAngle and at Links[1] otherwise.
        /// </summary>
        SosigLink FindTarget()
        {
            float EdgeRadius = EngageRange * Mathf.Tan(0.5f * EngageAngle * Mathf.Deg2Rad);
            Collider[] colliders = Physics.OverlapCapsule(FireArm.transform.position, FireArm.transform.position + FireArm.transform.forward * EngageRange, EdgeRadius, LatchingMask);
            List<Rigidbody> uniqueRbs = new List<Rigidbody>();

            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].attachedRigidbody != null && !uniqueRbs.Contains(colliders[i].attachedRigidbody))
                {
                    uniqueRbs.Add(colliders[i].attachedRigidbody);
                }
            }

            SosigLink target = null;
            float targetAngle = EngageAngle;

            for (int i = 0; i < uniqueRbs.Count; i++)
            {
                SosigLink link = uniqueRbs[i].GetComponent<SosigLink>();
                if (link != null)
                {
                    if (link.S.BodyState != Sosig.SosigBodyState.Dead)
                    {
                        //We have a valid NPC to attack, now check to see if we're looking at them.
                        Vector3 dirToNPC = uniqueRbs[i].transform.position - FireArm.transform.position;
                        // The angle is measured to the hit rigidbody, not to the chosen aimLink.
                        float angle = Vector3.Angle(dirToNPC, FireArm.transform.forward);
                        Sosig npc = link.S;
                        SosigLink aimLink;

                        if (angle > PrecisionAngle)
                        {
                            //Target is outside of precision cone, target their body instead of their head
                            aimLink = npc.Links[1];
                        }
                        else
                        {
                            //If we're in the precision cone, target their head
                            aimLink = npc.Links[0];
                        }

                        // Because targetAngle starts at EngageAngle, a candidate at 45° or more is
                        // never taken even if the capsule reached it. On a tie the earlier
                        // candidate is kept.
                        if (angle < targetAngle && !Physics.Linecast(FireArm.transform.position, aimLink.transform.position, BlockingMask, QueryTriggerInteraction.Ignore))
                        {
                            target = aimLink;
                            targetAngle = angle;
                        }
                    }
                }
            }

            return target;
        }

        /// <summary>
        /// Turns tr_self so that directionAxis points at lookPos along the shortest arc, then keeps
        /// only the local pitch. YAxisLookAt does the same and keeps only the yaw. If toTarget is parallel
        /// to aimDir the cross product is zero and the rotation does nothing.
        /// </summary>
        void XAxisLookAt(Transform tr_self, Vector3 lookPos, Vector3 directionAxis)
        {
            var startRotation = tr_self.rotation;
            var toTarget = lookPos - tr_self.position;

            // aimDir is directionAxis expressed in world space.
            var aimDir = tr_self.rotation * directionAxis;

            var axis = Vector3.Cross(aimDir, toTarget).normalized;
            var theta = Vector3.Angle(aimDir, toTarget);

            // Pre-multiplying applies the shortest-arc turn in world space on top of the current
            // rotation.
            tr_self.rotation = Quaternion.AngleAxis(theta, axis) * startRotation;

            // Zeroing local y and z leaves a pure pitch. Update reads this x value in Unity's
            // 0–360 form.
            tr_self.localEulerAngles = new Vector3(tr_self.localEulerAngles.x, 0, 0);
        }

        void YAxisLookAt(Transform tr_self, Vector3 lookPos, Vector3 directionAxis)
        {
            var startRotation = tr_self.rotation;
            var toTarget = lookPos - tr_self.position;

            var aimDir = tr_self.rotation * directionAxis;

            var axis = Vector3.Cross(aimDir, toTarget).normalized;
            var theta = Vector3.Angle(aimDir, toTarget);

            tr_self.rotation = Quaternion.AngleAxis(theta, axis) * startRotation;

            // Keeps only local yaw, so sightY pivots about its parent's y axis.
            tr_self.localEulerAngles = new Vector3(0, tr_self.localEulerAngles.y, 0);
        }

        private void OnDestroy()
        {
            //これを入れないと、Playモードを抜けてもMicが生きているので注意！
            phraseRecognizer.Stop();
            // Runs in the reverse order of Start: stop listening, detach the handler, then release
            // the recognizer.
            phraseRecognizer.OnPhraseRecognized -= Keyword_OnPhraseRecognized;
            phraseRecognizer.Dispose();
        }
    }
}
