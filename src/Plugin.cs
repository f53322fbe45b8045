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
    /// Spawns the vehicle's loose parts at named anchor objects and ties them to the hull, then
    /// keeps them aligned every frame. All lookups use GameObject.Find, which matches active
    /// objects by name only.
    /// </summary>
    public class SpawnID : MonoBehaviour
    {

        public FVRObject turret;
        public FVRObject cannon;
        public FVRObject wh;
        public FVRObject wv;

        public string bh;
        public string bv;
        /// <summary>
        /// Each part is spawned only when no object with its id name exists yet, so a second
        /// instance of this component or a reload does not duplicate parts. Every branch also needs
        /// its anchor object to exist; otherwise that part is skipped.
        /// </summary>
        private void Awake()
        {

            if (GameObject.Find(stl) == null && GameObject.Find(lsb) != null)
            {
                Instantiate(ls.GetGameObject(), GameObject.Find(lsb).transform.position, GameObject.Find(lsb).transform.rotation);
            }
            if (GameObject.Find(str) == null && GameObject.Find(rsb) != null)
            {
                Instantiate(rs.GetGameObject(), GameObject.Find(rsb).transform.position, GameObject.Find(rsb).transform.rotation);
            }

            if (GameObject.Find(handid) == null)
            {
                // The hand object is spawned as a child of this object and has no anchor check.
                Instantiate(hand.GetGameObject(), gameObject.transform);
            }

            if (GameObject.Find(turretid) == null && GameObject.Find(turretposid) != null)
            {
                Instantiate(turret.GetGameObject(), GameObject.Find(turretposid).transform.position, GameObject.Find(turretposid).transform.rotation);

            }
            if (GameObject.Find(cannonid) == null && GameObject.Find(cannonposid) != null)
            {
                Instantiate(cannon.GetGameObject(), GameObject.Find(cannonposid).transform.position, GameObject.Find(cannonposid).transform.rotation);
            }
            if (GameObject.Find(whid) == null && GameObject.Find(bh) != null)
            {

                Instantiate(wh.GetGameObject(), GameObject.Find(bh).transform.position, GameObject.Find(bh).transform.rotation);
            }
            if (GameObject.Find(wvid) == null && GameObject.Find(bv) != null)
            {
                Instantiate(wv.GetGameObject(), GameObject.Find(bv).transform.position, GameObject.Find(bv).transform.rotation);
            }

            // The hhandle and vhandle copies are spawned as children of their anchors. Unlike the
            // other parts, they do not check for an existing copy first.
            if (GameObject.Find(hposid) != null && GameObject.Find(hposid) != null)
            {
                Instantiate(hhandle.GetGameObject(), GameObject.Find(hposid).transform);
            }
            if (GameObject.Find(vposid) != null && GameObject.Find(vposid) != null)
            {
                Instantiate(vhandle.GetGameObject(), GameObject.Find(vposid).transform);
            }
            if (GameObject.Find(cvid) == null && GameObject.Find(cvhid) != null)
            {
                // The cv crank is pinned in position to the lower rig body but free to rotate. It
                // also hangs from the upper rig by a spring of 50 with damper 10. rigcontLOW and
                // rigcontUP must both exist here, or Find returns null and this step throws.
                cvobj = Instantiate(cv.GetGameObject(), GameObject.Find(cvhid).transform.position, GameObject.Find(cvhid).transform.rotation);
                var cvcj = cvobj.AddComponent<ConfigurableJoint>();
                cvcj.connectedBody = GameObject.Find(rigcontLOW).gameObject.GetComponent<Rigidbody>();
                cvcj.autoConfigureConnectedAnchor = false;
                // The anchors of the cv and ch cranks differ mainly in the sign of x, about -0.146
                // and 0.154, placing the two cranks on opposite sides of the same rig bodies.
                cvcj.connectedAnchor = new Vector3(-0.1459999f, -0.01984214f, 0.02967263f);
                cvcj.xMotion = ConfigurableJointMotion.Locked;
                cvcj.yMotion = ConfigurableJointMotion.Locked;
                cvcj.zMotion = ConfigurableJointMotion.Locked;
                cvcj.angularXMotion = ConfigurableJointMotion.Free;
                cvcj.angularYMotion = ConfigurableJointMotion.Free;
                cvcj.angularZMotion = ConfigurableJointMotion.Free;
                // A new SpringJoint is added to the upper rig each time this branch runs, so the
                // upper rig carries one spring per crank.
                var SJ = GameObject.Find(rigcontUP).AddComponent<SpringJoint>();
                SJ.connectedBody = cvobj.GetComponent<Rigidbody>();
                SJ.autoConfigureConnectedAnchor = false;
                SJ.connectedAnchor = new Vector3(0.146f, 1.008082f, -0.0372493f);
                SJ.spring = 50;
                SJ.damper = 10;
            }
            // Same setup as the cv crank, on the other side.
            if (GameObject.Find(chid) == null && GameObject.Find(chhid) != null)
            {
                chobj = Instantiate(ch.GetGameObject(), GameObject.Find(chhid).transform.position, GameObject.Find(chhid).transform.rotation);
                var chcj = chobj.AddComponent<ConfigurableJoint>();
                chcj.connectedBody = GameObject.Find(rigcontLOW).gameObject.GetComponent<Rigidbody>();
                chcj.autoConfigureConnectedAnchor = false;
                chcj.connectedAnchor = new Vector3(0.154f, -0.01984214f, 0.02967263f);
                chcj.xMotion = ConfigurableJointMotion.Locked;
                chcj.yMotion = ConfigurableJointMotion.Locked;
                chcj.zMotion = ConfigurableJointMotion.Locked;
                chcj.angularXMotion = ConfigurableJointMotion.Free;
                chcj.angularYMotion = ConfigurableJointMotion.Free;
                chcj.angularZMotion = ConfigurableJointMotion.Free;
                var SJ2 = GameObject.Find(rigcontUP).AddComponent<SpringJoint>();
                SJ2.connectedBody = chobj.GetComponent<Rigidbody>();
                SJ2.autoConfigureConnectedAnchor = false;
                SJ2.connectedAnchor = new Vector3(-0.1539999f, 1.008082f, -0.0372493f);
                SJ2.spring = 50;
                SJ2.damper = 10;
            }
        }
        public string whid;
        public string wvid;
        public string turretid;
        public string cannonid;
        public string turretposid;
        public string cannonposid;
        public string chid;
        public string cvid;
        public FVRObject ch;
        public FVRObject cv;
        public string chhid;
        public string cvhid;
        public string rigcontLOW;
        public string rigcontUP;
        public GameObject chobj;
        public GameObject cvobj;

        public FVRObject hhandle;

        public string hposid;
        public string hcrankid;
        public string hhandleid;

        public GameObject hhandleobj;
        public Rigidbody hrig;
        public ConfigurableJoint hcj;
        public FVRObject hand;
        public string handb;
        public string handid;

        public FVRObject vhandle;

        public string vposid;
        public string vcrankid;
        public string vhandleid;

        public GameObject vhandleobj;
        public Rigidbody vrig;
        public ConfigurableJoint vcj;

        public string lsb;
        public string rsb;
        public string stl;
        public string str;
        public FVRObject ls;
        public FVRObject rs;

        public BMPTSwtich bmptswitch;
        /// <summary>
        /// Runs only while bmptswitch.isBMPT is false; bmptswitch must be assigned, or this throws
        /// every frame.
        /// </summary>
        private void Update()
        {
            // The handle objects are found by name once and then cached, because their joints
            // below are attached to them.
            if (bmptswitch.isBMPT == false)
            {
                if (hhandleobj == null && GameObject.Find(hhandleid) != null)
                {
                    hhandleobj = GameObject.Find(hhandleid);
                }
                if (vhandleobj == null && GameObject.Find(vhandleid) != null)
                {
                    vhandleobj = GameObject.Find(vhandleid);
                }
                // The cranks are reparented to their anchors each frame. Only the local x rotation
                // is kept, so a crank can only spin about one axis relative to its anchor.
                if (cvobj != null && GameObject.Find(cvhid) != null)
                {
                    cvobj.transform.SetParent(GameObject.Find(cvhid).transform);
                    cvobj.transform.localEulerAngles = new Vector3(cvobj.transform.localEulerAngles.x, 0, 0);
                }
                if (chobj != null && GameObject.Find(chhid) != null)
                {
                    chobj.transform.SetParent(GameObject.Find(chhid).transform);
                    chobj.transform.localEulerAngles = new Vector3(chobj.transform.localEulerAngles.x, 0, 0);
                }
                // The joint is created once, when the crank body first appears, and hcj then stays
                // non-null. hhandleobj must already be cached by the lookup above, which runs
                // earlier in the same frame.
                if (hcj == null && GameObject.Find(hcrankid) != null)
                {
                    // The handle is locked in position to the crank at the given anchor but free
                    // to rotate, so it follows the crank as it turns.
                    hcj = hhandleobj.AddComponent<ConfigurableJoint>();
                    hcj.connectedBody = GameObject.Find(hcrankid).GetComponent<Rigidbody>();
                    hcj.autoConfigureConnectedAnchor = false;
                    hcj.connectedAnchor = new Vector3(0.03125001f, -0.0155f, 0);
                    hcj.anchor = new Vector3(0, 0, 0);
                    hcj.xMotion = ConfigurableJointMotion.Locked;
                    hcj.yMotion = ConfigurableJointMotion.Locked;
                    hcj.zMotion = ConfigurableJointMotion.Locked;
                    hcj.angularXMotion = ConfigurableJointMotion.Free;
                    hcj.angularYMotion = ConfigurableJointMotion.Free;
                    hcj.angularZMotion = ConfigurableJointMotion.Free;
                }
                if (vcj == null && GameObject.Find(vcrankid) != null)
                {
                    vcj = vhandleobj.AddComponent<ConfigurableJoint>();
                    vcj.connectedBody = GameObject.Find(vcrankid).GetComponent<Rigidbody>();
                    vcj.autoConfigureConnectedAnchor = false;
                    vcj.connectedAnchor = new Vector3(0.002583335f, -0.006749998f, 0);
                    vcj.anchor = new Vector3(0, 0, 0);
                    vcj.xMotion = ConfigurableJointMotion.Locked;
                    vcj.yMotion = ConfigurableJointMotion.Locked;
                    vcj.zMotion = ConfigurableJointMotion.Locked;
                    vcj.angularXMotion = ConfigurableJointMotion.Free;
                    vcj.angularYMotion = ConfigurableJointMotion.Free;
                    vcj.angularZMotion = ConfigurableJointMotion.Free;
                }
                // The handles become physics-driven only while their spawn anchors exist.
                if (hhandleobj != null && GameObject.Find(hposid) != null)
                {
                    hhandleobj.GetComponent<Rigidbody>().isKinematic = false;
                }
                if (vhandleobj != null && GameObject.Find(vposid) != null)
                {
                    vhandleobj.GetComponent<Rigidbody>().isKinematic = false;
                }
                // The turret is snapped to its anchor every frame, keeping only its yaw, so it can
                // traverse but not drift or tilt. The cannon is handled only while a turret is
                // present.
                if (GameObject.Find(turretid) != null)
                {
                    t = GameObject.Find(turretid);
                    // turretposid must resolve whenever the turret exists, or this line throws.
                    t.transform.SetParent(GameObject.Find(turretposid).transform);
                    t.transform.localPosition = new Vector3(0, 0, 0);
                    t.transform.localEulerAngles = new Vector3(0, t.transform.localEulerAngles.y, 0);


                    if (GameObject.Find(cannonid) != null)
                    {
                        g = GameObject.Find(cannonid);
                        g.transform.SetParent(GameObject.Find(cannonposid).transform);
                        g.transform.localPosition = new Vector3(0, 0, 0);
                        // Elevation is the local z angle, clamped to the range 0.5 to 15 degrees.
                        // For example 20 becomes 15 and 0.2 becomes 0.5. Local x and y are reset
                        // to 0.
                        float para = g.transform.localEulerAngles.z;
                        if (para > 15)
                        {
                            para = 15;
                        }
                        else if (para < 0.5f)
                        {
                            para = 0.5f;
                        }
                        g.transform.localEulerAngles = new Vector3(0, 0, para);
                    }
                }
            }

        }
        public GameObject t;
        public GameObject g;
    }
    /// <summary>
    /// Maps spoken phrases in Russian, English and Chinese to driver orders. Movement is applied by
    /// shifting two named marker objects forward along local z.
    /// </summary>
    public class TankCommanderVoiceControl : MonoBehaviour
    {
        public GameObject DriverGeo;
        public GameObject Phys;
        public string geol = "SphereL(Clone)";
        public string geor = "SphereR(Clone)";
        KeywordRecognizer keyword;
        Dictionary<string, Action> dic = new Dictionary<string, Action>();
        // Start is called before the first frame update
        void Start()
        {
            // The physics object stays off until a driver is aboard; Update turns it on and off
            // with hasCrew.
            Phys.SetActive(false);
            dic.Add("Водитель, введите.", CrewOn);
            dic.Add("Водитель, уходите.", CrewOff);
            dic.Add("Driver, on board.", CrewOn);
            dic.Add("Driver, get in.", CrewOn);
            dic.Add("Driver, off board.", CrewOff);
            dic.Add("Driver, bail out.", CrewOff);
            dic.Add("驾驶员，上车。", CrewOn);
            dic.Add("驾驶员，登车。.", CrewOn);
            dic.Add("驾驶员，下车。", CrewOff);
            dic.Add("驾驶员，弃车。", CrewOff);
            dic.Add("Водитель, запусти двигатель.", EngineOn);
            dic.Add("Водитель, выключите двигатель.", EngineOff);
            dic.Add("Водитель, вперед.", MoveFore);
            dic.Add("Водитель, подай назад.", MoveRear);
            dic.Add("Водитель, слева.", TurnLeft);
            dic.Add("Водитель, справа.", TurnRight);
            dic.Add("Водитель, впереди.", GoStraight);
            dic.Add("Водитель, остановись.", HoldStop);
            dic.Add("Водитель, выходи.", HatchOpen);
            dic.Add("Водитель, садись.", HatchClose);
            dic.Add("Driver, turn on the engine.", EngineOn);
            dic.Add("Driver, start the engine.", EngineOn);
            dic.Add("Driver, turn off the engine.", EngineOff);
            dic.Add("Driver, stop the engine.", EngineOff);
            dic.Add("驾驶员，启动引擎。", EngineOn);
            dic.Add("驾驶员，引擎启动。", EngineOn);
            dic.Add("驾驶员，关闭引擎。", EngineOff);
            dic.Add("驾驶员，引擎关闭。", EngineOff);
            dic.Add("Driver, keep moving forward.", MoveFore);
            dic.Add("Driver, move forward.", MoveFore);
            dic.Add("Driver, forward.", MoveFore2);
            dic.Add("Driver, keep moving rearward.", MoveRear);
            dic.Add("Driver, move backward.", MoveRear);
            dic.Add("Driver, backward.", MoveRear);
            dic.Add("Driver, keep turning Left.", TurnLeft);
            dic.Add("Driver, turn Left.", TurnLeft);
            dic.Add("Driver, Left.", TurnLeft2);
            dic.Add("Driver, keep turning Right.", TurnRight);
            dic.Add("Driver, turn Right.", TurnRight);
            dic.Add("Driver, Right.", TurnRight2);
            dic.Add("Driver, move straight.", GoStraight);
            dic.Add("Driver, stop.", HoldStop);
            dic.Add("Driver, hold position.", HoldStop);
            dic.Add("驾驶员，保持前进。", MoveFore);
            dic.Add("驾驶员，向前保持。", MoveFore);
            dic.Add("驾驶员，前进。", MoveFore2);
            dic.Add("驾驶员，后退。", MoveRear);
            dic.Add("驾驶员，倒车。", MoveRear);
            dic.Add("驾驶员，后撤。", MoveRear);
            dic.Add("驾驶员，保持左转。", TurnLeft);
            dic.Add("驾驶员，向左保持。", TurnLeft);
            dic.Add("驾驶员，左转。", TurnLeft2);
            dic.Add("驾驶员，保持右转。", TurnRight);
            dic.Add("驾驶员，向右保持。", TurnRight);
            dic.Add("驾驶员，右转。", TurnRight2);
            dic.Add("驾驶员，直行。", GoStraight);
            dic.Add("驾驶员，停下。", HoldStop);
            dic.Add("驾驶员，停车。", HoldStop);
            dic.Add("Driver, turn out.", HatchOpen);
            dic.Add("Driver, open the hatch.", HatchOpen);
            dic.Add("Driver, turn in.", HatchClose);
            dic.Add("Driver, close the hatch.", HatchClose);
            dic.Add("Driver, turn on the head light.", LightOn);
            dic.Add("Driver, turn off the head light.", LightOff);
            dic.Add("Водитель，высунуться.", HatchOpen);
            dic.Add("Водитель，открытый люк.", HatchOpen);
            dic.Add("Водитель，сжиматься назад.", HatchClose);
            dic.Add("Водитель，закрыть люк.", HatchClose);
            dic.Add("驾驶员，探出。", HatchOpen);
            dic.Add("驾驶员，打开舱门。", HatchOpen);
            dic.Add("驾驶员，缩回。", HatchClose);
            dic.Add("驾驶员，关闭舱门。", HatchClose);
            // KeywordRecognizer only reports phrases passed here, so every recognized text is a
            // key in dic. Dictionary.Add throws on a repeated phrase, so each phrase listed above
            // must be unique.
            keyword = new KeywordRecognizer(dic.Keys.ToArray());
            keyword.OnPhraseRecognized += Keyword_OnPhraseRecognized;
            keyword.Start();
        }

        /// <summary>
        /// The recognized text is logged, then used as a key to run the matching order.
        /// </summary>
        private void Keyword_OnPhraseRecognized(PhraseRecognizedEventArgs args)
        {
            Debug.Log(args.text);
            dic[args.text].Invoke();
        }
        public bool hasCrew = false;
        public void CrewOn()
        {
            hasCrew = true;
        }
        public void CrewOff()
        {
            hasCrew = false;
        }

        public bool engineOn = false;
        public AR15HandleSightFlipper EngineSwitch;
        /// <summary>
        /// EngineOn, EngineOff, the hatch, the light and the one-shot moves do nothing without a
        /// crew. The steering flags set by MoveFore, TurnLeft and the like are stored even without
        /// a crew, and take effect once one boards.
        /// </summary>
        public void EngineOn()
        {
            if (hasCrew)
            {
                // The engine, gear, hatch and light are driven by the m_isLargeAperture flag of a
                // flipper. For the engine and the light, false means on; for the hatch, true means
                // open.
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
        public AR15HandleSightFlipper Gear;
        /// <summary>
        /// Forward and rearward exclude each other, as do left and right, so the last order wins.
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
        /// One-shot orders: they set the gear and raise a flag that Update consumes on the next
        /// frame.
        /// </summary>
        public void MoveFore2()
        {
            if (hasCrew)
            {
                Gear.m_isLargeAperture = true;
                fore = true;
            }
        }

        public void TurnLeft2()
        {
            if (hasCrew)
            {
                Gear.m_isLargeAperture = true;
                l = true;
            }
        }

        public void TurnRight2()
        {
            if (hasCrew)
            {
                Gear.m_isLargeAperture = true;
                r = true;
            }
        }

        public void GoStraight()
        {
            turnLeft = false;
            turnRight = false;
        }

        /// <summary>
        /// Clears all movement and steering flags, which makes Update set both markers to 0.
        /// </summary>
        public void HoldStop()
        {
            moveForward = false;
            moveRearward = false;
            turnLeft = false;
            turnRight = false;
        }

        public AR15HandleSightFlipper DriverHatch;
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

                // fore and l are cleared once applied. r is not, so its offsets are set again
                // every frame until the steady state below overrides them.
                if (fore)
                {
                    float para = 5;
                    para -= Time.deltaTime;
                    if (para > 0)
                    {
                        // geol and geor must name existing objects, or Find returns null and this
                        // throws.
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.2f);

                        fore = false;
                    }
                }
                if (l)
                {
                    float para = 5;
                    para -= Time.deltaTime;
                    if (para > 0)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.1f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                        l = false;
                    }
                }
                if (r)
                {
                    float para = 5;
                    para -= Time.deltaTime;
                    if (para > 0)
                    {
                        GameObject.Find(geol).transform.transform.localPosition = new Vector3(0, 0, 0.2f);
                        GameObject.Find(geor).transform.transform.localPosition = new Vector3(0, 0, 0.1f);
                    }
                }


                DriverGeo.SetActive(true);
                Phys.SetActive(true);
                // The steady state below runs after the one-shot moves, so in the same frame it
                // overrides their marker offsets.
                if (moveForward)
                {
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
                    // In reverse, the side that gets 0.1 is the opposite of the one used going
                    // forward. Turning left backs off the right marker, and turning right backs
                    // off the left one.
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
                    // When stopped, a turn gets 0.1 on one marker and 0 on the other, to pivot in
                    // place. The pivot side is the opposite of the forward case.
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
                DriverGeo.SetActive(false);
                Phys.SetActive(false);
            }
        }


        /// <summary>
        /// Stops recognition when this object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            keyword.Stop();
        }
    }
}
