/*
 * Listens for spoken driver orders in Russian, English and Chinese and turns each one into a state
 * change on a tank. Start builds a table from phrase to method and starts a KeywordRecognizer.
 * Each recognized phrase runs one method, which either writes the m_isLargeAperture field of an
 * AR15HandleSightFlipper (engine, gear, hatch, light) or changes the crew, movement and steering
 * fields. Update reads those fields every frame and writes local Z offsets onto two marker objects
 * found by name, while a countdown in para lets one-shot orders override the steady state for a
 * few seconds. Engine, one-shot, hatch and light orders wait on hasCrew, and so does all of
 * Update's output.
 */
using BepInEx;
using FistVR;
using H3VRUtilitiesVehicles;
using HarmonyLib;
using OpenScripts2;
using Sodalite.Api;
using Sodalite.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Windows.Speech;

namespace PrineRen
{
    /// <summary>
    /// The recognizer callback only changes fields, and Update turns those fields into gear and
    /// marker positions. The crew flag decides whether any of it shows.
    /// </summary>
    public class TankCommanderVoiceControl : MonoBehaviour
    {
        public GameObject DriverGeo;
        public GameObject Phys;
        /// <summary>
        /// Update looks these names up with GameObject.Find every frame while the crew is aboard.
        /// Active objects with these exact names must exist then, because Find returns null
        /// otherwise and the localPosition write would throw.
        /// </summary>
        public string geol = "SphereL(Clone)";
        public string geor = "SphereR(Clone)";
        KeywordRecognizer phraseRecognizer;
        /// <summary>
        /// Maps each exact phrase text to the order it triggers, with several phrasings and
        /// languages sharing one method.
        /// </summary>
        Dictionary<string, Action> phraseActions = new Dictionary<string, Action>();
        // Start is called before the first frame update
        void Start()
        {
            // Hides the physics object before the crew boards. From then on Update keeps it and
            // DriverGeo in step with hasCrew every frame.
            Phys.SetActive(false);
            phraseActions.Add("Водитель, введите.", CrewOn);
            phraseActions.Add("Водитель, уходите.", CrewOff);
            phraseActions.Add("Driver, on board.", CrewOn);
            phraseActions.Add("Driver, get in.", CrewOn);
            phraseActions.Add("Driver, off board.", CrewOff);
            phraseActions.Add("Driver, bail out.", CrewOff);
            phraseActions.Add("驾驶员，上车。", CrewOn);
            phraseActions.Add("驾驶员，登车。.", CrewOn);
            phraseActions.Add("驾驶员，下车。", CrewOff);
            phraseActions.Add("驾驶员，弃车。", CrewOff);
            phraseActions.Add("Водитель, запусти двигатель.", EngineOn);
            phraseActions.Add("Водитель, выключите двигатель.", EngineOff);
            phraseActions.Add("Водитель, вперед.", MoveFore);
            phraseActions.Add("Водитель, подай назад.", MoveRear);
            phraseActions.Add("Водитель, слева.", TurnLeft);
            phraseActions.Add("Водитель, справа.", TurnRight);
            phraseActions.Add("Водитель, впереди.", GoStraight);
            phraseActions.Add("Водитель, остановись.", HoldStop);
            phraseActions.Add("Водитель, выходи.", HatchOpen);
            phraseActions.Add("Водитель, садись.", HatchClose);
            phraseActions.Add("Driver, turn on the engine.", EngineOn);
            phraseActions.Add("Driver, start the engine.", EngineOn);
            phraseActions.Add("Driver, turn off the engine.", EngineOff);
            phraseActions.Add("Driver, stop the engine.", EngineOff);
            phraseActions.Add("驾驶员，启动引擎。", EngineOn);
            phraseActions.Add("驾驶员，引擎启动。", EngineOn);
            phraseActions.Add("驾驶员，关闭引擎。", EngineOff);
            phraseActions.Add("驾驶员，引擎关闭。", EngineOff);
            phraseActions.Add("Driver, keep moving forward.", MoveFore);
            phraseActions.Add("Driver, move forward.", MoveFore);
            phraseActions.Add("Driver, forward.", MoveFore2);
            phraseActions.Add("Driver, keep moving rearward.", MoveRear);
            phraseActions.Add("Driver, move backward.", MoveRear);
            phraseActions.Add("Driver, backward.", MoveRear);
            phraseActions.Add("Driver, keep turning Left.", TurnLeft);
            phraseActions.Add("Driver, turn Left.", TurnLeft);
            phraseActions.Add("Driver, Left.", TurnLeft2);
            phraseActions.Add("Driver, keep turning Right.", TurnRight);
            phraseActions.Add("Driver, turn Right.", TurnRight);
            phraseActions.Add("Driver, Right.", TurnRight2);
            phraseActions.Add("Driver, move straight.", GoStraight);
            phraseActions.Add("Driver, stop.", HoldStop);
            phraseActions.Add("Driver, hold position.", HoldStop);
            phraseActions.Add("驾驶员，保持前进。", MoveFore);
            phraseActions.Add("驾驶员，向前保持。", MoveFore);
            phraseActions.Add("驾驶员，前进。", MoveFore2);
            phraseActions.Add("驾驶员，后退。", MoveRear);
            phraseActions.Add("驾驶员，倒车。", MoveRear);
            phraseActions.Add("驾驶员，后撤。", MoveRear);
            phraseActions.Add("驾驶员，保持左转。", TurnLeft);
            phraseActions.Add("驾驶员，向左保持。", TurnLeft);
            phraseActions.Add("驾驶员，左转。", TurnLeft2);
            phraseActions.Add("驾驶员，保持右转。", TurnRight);
            phraseActions.Add("驾驶员，向右保持。", TurnRight);
            phraseActions.Add("驾驶员，右转。", TurnRight2);
            phraseActions.Add("驾驶员，直行。", GoStraight);
            phraseActions.Add("驾驶员，停下。", HoldStop);
            phraseActions.Add("驾驶员，停车。", HoldStop);
            phraseActions.Add("Driver, turn out.", HatchOpen);
            phraseActions.Add("Driver, open the hatch.", HatchOpen);
            phraseActions.Add("Driver, turn in.", HatchClose);
            phraseActions.Add("Driver, close the hatch.", HatchClose);
            phraseActions.Add("Driver, turn on the head light.", LightOn);
            phraseActions.Add("Driver, turn off the head light.", LightOff);
            phraseActions.Add("Водитель，высунуться.", HatchOpen);
            phraseActions.Add("Водитель，открытый люк.", HatchOpen);
            phraseActions.Add("Водитель，сжиматься назад.", HatchClose);
            phraseActions.Add("Водитель，закрыть люк.", HatchClose);
            phraseActions.Add("驾驶员，探出。", HatchOpen);
            phraseActions.Add("驾驶员，打开舱门。", HatchOpen);
            phraseActions.Add("驾驶员，缩回。", HatchClose);
            phraseActions.Add("驾驶员，关闭舱门。", HatchClose);
            // KeywordRecognizer only reports phrases passed here, so every recognized text is a
            // key in phraseActions. Dictionary.Add throws on a repeated phrase, so each phrase listed above
            // must be unique.
            phraseRecognizer = new KeywordRecognizer(phraseActions.Keys.ToArray());
            phraseRecognizer.OnPhraseRecognized += Keyword_OnPhraseRecognized;
            phraseRecognizer.Start();
        }

        private void Keyword_OnPhraseRecognized(PhraseRecognizedEventArgs args)
        {
            // Logs the recognized text before its action runs.
            Debug.Log(args.text);
            phraseActions[args.text].Invoke();
        }
        /// <summary>
        /// Directly gates the engine, hatch, light and one-shot orders, and gates all of Update's
        /// output. Movement and steering flags can still be set without a crew and take effect once
        /// the crew is aboard.
        /// </summary>
        public bool hasCrew = false;
        public void CrewOn()
        {
            hasCrew = true;
        }
        public void CrewOff()
        {
            // Leaves the movement and steering flags as they are, so a crew that boards again
            // resumes the last ordered motion.
            hasCrew = false;
        }

        public bool engineOn = false;
        public AR15HandleSightFlipper EngineSwitch;
        /// <summary>
        /// EngineOn writes false and EngineOff writes true to the switch's field. Without a crew,
        /// either order is ignored.
        /// </summary>
        public void EngineOn()
        {
            if (hasCrew)
            {
                EngineSwitch.m_isLargeAperture = false;
            }
        }
        public void EngineOff()
        {
            if (hasCrew)
            {
                EngineSwitch.m_isLargeAperture = true;
            }
        }
        public bool moveForward = false;
        public bool moveRearward = false;
        public bool turnLeft = false;
        public bool turnRight = false;
        /// <summary>
        /// Written by the one-shot orders and by Update. Forward and standing states set it true,
        /// and the rearward state sets it false.
        /// </summary>
        public AR15HandleSightFlipper Gear;
        /// <summary>
        /// Clears the paired flag so forward and rearward are never both true. TurnLeft and
        /// TurnRight keep the same rule for steering, which lets Update's branches cover every
        /// combination these setters produce.
        /// </summary>
        public void MoveFore()
        {
            moveForward = true;
            moveRearward = false;
        }

        public void MoveRear()
        {
            moveForward = false;
            moveRearward = true;
        }

        public void TurnLeft()
        {
            turnLeft = true;
            turnRight = false;
        }

        public void TurnRight()
        {
            turnLeft = false;
            turnRight = true;
        }
        public bool fore = false;
        public bool l = false;
        public bool r = false;
        /// <summary>
        /// Seconds left in a one-shot move. Update subtracts Time.deltaTime on each frame with a
        /// crew, so it drifts below zero when idle, and only a value above zero means a move is
        /// running.
        /// </summary>
        public float para = 0;
        /// <summary>
        /// One-shot orders: they set the gear, raise a flag and set para to 5. Update holds the
        /// flag's marker offsets until para has counted down, then clears the flag.
        /// </summary>
        public void MoveFore2()
        {
            if (hasCrew)
            {
                Gear.m_isLargeAperture = true;
                fore = true;
                para = 5;
            }
        }

        public void TurnLeft2()
        {
            if (hasCrew)
            {
                Gear.m_isLargeAperture = true;
                l = true;
                para = 5;
            }
        }

        public void TurnRight2()
        {
            if (hasCrew)
            {
                Gear.m_isLargeAperture = true;
                r = true;
                para = 5;
            }
        }

        /// <summary>
        /// Clears only steering. The forward or rearward flag stays set, so a moving tank keeps
        /// going straight.
        /// </summary>
        public void GoStraight()
        {
            turnLeft = false;
            turnRight = false;
        }

        /// <summary>
        /// Clears all movement and steering flags, which makes Update set both markers to 0.
        /// It also ends a running one-shot move.
        /// </summary>
        public void HoldStop()
        {
            // With para at 0, the next Update subtracts deltaTime, finds para not above 0 and
            // clears whichever one-shot flag is set. It then runs the standing branch, which sets
            // the gear flag true and puts both markers at 0.
            para = 0;
            moveForward = false;
            moveRearward = false;
            turnLeft = false;
            turnRight = false;
        }

        public AR15HandleSightFlipper DriverHatch;
        /// <summary>
        /// HatchOpen writes true and HatchClose writes false, and both are ignored without a crew.
        /// </summary>
        public void HatchOpen()
        {
            if (hasCrew)
            {
                DriverHatch.m_isLargeAperture = true;
            }
        }
        public void HatchClose()
        {
            if (hasCrew)
            {
                DriverHatch.m_isLargeAperture = false;
            }
        }
        public AR15HandleSightFlipper Light;
        /// <summary>
        /// LightOn writes false and LightOff writes true, the reverse of the hatch pair.
        /// </summary>
        public void LightOn()
        {
            if (hasCrew)
            {
                Light.m_isLargeAperture = false;
            }
        }
        public void LightOff()
        {
            if (hasCrew)
            {
                Light.m_isLargeAperture = true;
            }
        }
        // Update is called once per frame
        void Update()
        {
            if (hasCrew)
            {

                // A one-shot move's offsets stand until para has counted down, then its flag
                // clears.
                para -= Time.deltaTime;
                // The blocks run in the order fore, l, r, so if more than one flag is set, the
                // later block writes the markers last. For example, MoveFore2 followed by
                // TurnLeft2 within five seconds leaves fore and l both set and resets para to 5.
                // The markers then end each frame at 0.1 (left) and 0.2 (right).
                if (fore)
                {
                    if (para > 0)
                    {
                        // Both markers at 0.2 is the straight-ahead pattern, the same one the
                        // steady forward state uses.
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                    }
                    else
                    {
                        fore = false;
                    }
                }
                // Left puts the left marker at 0.1 and the right at 0.2, and the r block mirrors
                // it.
                if (l)
                {
                    if (para > 0)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.1f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                    }
                    else
                    {
                        l = false;
                    }
                }
                if (r)
                {
                    if (para > 0)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.1f);
                    }
                    else
                    {
                        r = false;
                    }
                }


                // Shown again on every frame with a crew, which undoes the hiding done while
                // hasCrew was false.
                DriverGeo.SetActive(true);
                Phys.SetActive(true);
                // At 50 frames per second, para drops by 0.02 each frame. An order that set 5
                // therefore holds the one-shot offsets for about 250 frames before this steady
                // state takes over again.
                if (para > 0)
                {
                    // The steady state below waits while a one-shot move runs.
                }
                else if (moveForward)
                {
                    // With no turn, both markers sit at 0.2. A turn lowers one marker to 0.1:
                    // turnRight lowers geor and turnLeft lowers geol.
                    Gear.m_isLargeAperture = true;
                    if (turnLeft == false && turnRight == false)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                    }
                    else if (turnLeft == false && turnRight == true)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.1f);
                    }
                    else if (turnLeft == true && turnRight == false)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.1f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                    }
                }
                else if (moveRearward)
                {
                    // When rearward, the turn mapping is mirrored: turnLeft lowers geor to 0.1 and
                    // turnRight lowers geol. With no turn, both markers stay at 0.2, so only the
                    // gear flag differs from forward.
                    Gear.m_isLargeAperture = false;
                    if (turnLeft == false && turnRight == false)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                    }
                    else if (turnLeft == true && turnRight == false)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.1f);
                    }
                    else if (turnLeft == false && turnRight == true)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.1f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                    }
                }
                else if (moveForward == false && moveRearward == false)
                {
                    // With no turn, both markers are set to 0. A turn in place raises one marker
                    // to 0.1 and leaves the other at 0: turnRight raises geol and turnLeft raises
                    // geor.
                    Gear.m_isLargeAperture = true;
                    if (turnLeft == false && turnRight == false)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0);
                    }
                    else if (turnLeft == false && turnRight == true)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.1f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0);
                    }
                    else if (turnLeft == true && turnRight == false)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.1f);
                    }
                }

            }
            else if (hasCrew == false)
            {
                // Without a crew, the driver and physics objects hide and para stops counting
                // down. Marker positions and the gear flag keep their last values.
                DriverGeo.SetActive(false);
                Phys.SetActive(false);
            }
        }


        /// <summary>
        /// Stops the recognizer, detaches the handler and disposes of it. Start must have run
        /// first, since phraseRecognizer is only created there.
        /// </summary>
        private void OnDestroy()
        {
            phraseRecognizer.Stop();
            phraseRecognizer.OnPhraseRecognized -= Keyword_OnPhraseRecognized;
            phraseRecognizer.Dispose();
        }
    }
}
