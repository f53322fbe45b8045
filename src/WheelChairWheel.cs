/*
 * Drives a wheelchair from the player's hands: slapping near either wheel spins it, and firing a
 * gun held in a hand pushes the chair along the gun's recoil. OnShotFired is subscribed in Awake
 * and removed in OnDestroy. It opens a shared half-second window in cd when the fired gun is in
 * either hand. Update spends that window applying recoil force and checks each hand for slaps.
 * FixedUpdate shows nav only while seat has a hand.
 */
using UnityEngine;
using FistVR;

namespace PrineRen
{
    public class WheelChairWheel : MonoBehaviour
    {
        public AircraftSeat seat;
        public GameObject nav;
        public Vector3 velLinearWorldL;
        public Vector3 velLinearWorldR;
        public Transform slapdirDownL;
        public Transform slapdirDownR;
        public Rigidbody wheelL;
        public Rigidbody wheelR;
        public Rigidbody chair;
        public GameObject L;
        public GameObject L2;
        public GameObject R;
        public GameObject R2;
        /// <summary>
        /// Seconds left in the recoil window; both hands share it, so a shot from one hand also
        /// opens the window for a gun held in the other.
        /// </summary>
        public float cd = 0;

        /// <summary>
        /// Compares the fired gun with the FVRFireArm on each hand's current interactable; a shot
        /// from a gun held by neither hand leaves cd unchanged.
        /// </summary>
        void OnShotFired(FVRFireArm firearm)
        {
            if (GM.CurrentMovementManager.Hands[0].CurrentInteractable != null)
            {
                if ((GM.CurrentMovementManager.Hands[0].CurrentInteractable).gameObject.GetComponent<FVRFireArm>() != null)
                {
                    if ((GM.CurrentMovementManager.Hands[0].CurrentInteractable).gameObject.GetComponent<FVRFireArm>() == firearm)
                    {
                        cd = 0.5f;
                    }
                }
            }
            if (GM.CurrentMovementManager.Hands[1].CurrentInteractable != null)
            {
                if ((GM.CurrentMovementManager.Hands[1].CurrentInteractable).gameObject.GetComponent<FVRFireArm>() != null)
                {
                    if ((GM.CurrentMovementManager.Hands[1].CurrentInteractable).gameObject.GetComponent<FVRFireArm>() == firearm)
                    {
                        cd = 0.5f;
                    }
                }
            }
        }
        void Awake()
        {
            GM.CurrentSceneSettings.ShotFiredEvent += OnShotFired;
        }
        void OnDestroy()
        {
            GM.CurrentSceneSettings.ShotFiredEvent -= OnShotFired;
        }
        void Start()
        {
            
        }
        void FixedUpdate()
        {
            if (seat.hand != null)
            {
                nav.SetActive(true);
            }
            else if (seat.hand == null)
            {
                nav.SetActive(false);
            }
        }
        void Update()
        {
            if (cd < 0)
            {
                cd = 0;
            }
            if (GM.CurrentMovementManager.Hands[0].CurrentInteractable != null)
            {
                if ((GM.CurrentMovementManager.Hands[0].CurrentInteractable).gameObject.GetComponent<FVRFireArm>() != null)
                {
                    // Each hand holding a gun takes its own deltaTime off cd, so with guns in both
                    // hands the 0.5 s window lasts about 0.25 s.
                    if (cd > 0)
                    {
                        cd -= Time.deltaTime;
                        if (seat.hand != null)
                        {
                            // Turning L to the muzzle rotation makes the L-to-L2 offset follow the
                            // barrel. Its length scales the force along with ZLinearPerShot and
                            // 100000, and the force is applied on every frame of the window rather
                            // than once per shot.
                            L.transform.rotation = ((GM.CurrentMovementManager.Hands[0].CurrentInteractable).gameObject.GetComponent<FVRFireArm>().MuzzlePos).transform.rotation;
                            chair.AddForce(100000 * ((GM.CurrentMovementManager.Hands[0].CurrentInteractable).gameObject.GetComponent<FVRFireArm>().RecoilProfile.ZLinearPerShot) * (L.transform.position - L2.transform.position));
                        }
                    }
                }
            }
            if (GM.CurrentMovementManager.Hands[1].CurrentInteractable != null)
            {
                if ((GM.CurrentMovementManager.Hands[1].CurrentInteractable).gameObject.GetComponent<FVRFireArm>() != null)
                {
                    if (cd > 0)
                    {
                        cd -= Time.deltaTime;
                        if (seat.hand != null)
                        {
                            R.transform.rotation = ((GM.CurrentMovementManager.Hands[1].CurrentInteractable).gameObject.GetComponent<FVRFireArm>().MuzzlePos).transform.rotation;
                            chair.AddForce(100000 * ((GM.CurrentMovementManager.Hands[1].CurrentInteractable).gameObject.GetComponent<FVRFireArm>().RecoilProfile.ZLinearPerShot) * (R.transform.position - R2.transform.position));
                        }
                    }
                }
            }
            velLinearWorldL = GM.CurrentMovementManager.Hands[0].Input.VelLinearWorld;
            velLinearWorldR = GM.CurrentMovementManager.Hands[1].Input.VelLinearWorld;

            // A slap counts when the palm is within 0.5 m of slapdirDownL, moves faster than 1.5
            // m/s, and its velocity lies within 45° of that marker's forward; it gives a 1000000
            // impulse about the wheel's local X, and the same test along up spins it the other
            // way.
            if (Vector3.Distance(GM.CurrentMovementManager.Hands[0].PalmTransform.position, slapdirDownL.position) < 0.5f && Vector3.Angle(velLinearWorldL, slapdirDownL.forward) < 45 && velLinearWorldL.magnitude > 1.5f)
            {
                wheelL.AddRelativeTorque(new Vector3(1000000, 0, 0), ForceMode.Impulse);
            }
            if (Vector3.Distance(GM.CurrentMovementManager.Hands[1].PalmTransform.position, slapdirDownR.position) < 0.5f && Vector3.Angle(velLinearWorldR, slapdirDownR.forward) < 45 && velLinearWorldR.magnitude > 1.5f)
            {
                wheelR.AddRelativeTorque(new Vector3(1000000, 0, 0), ForceMode.Impulse);
            }

            // Forward and up are 90° apart and each test needs strictly under 45°, so one hand
            // never triggers both directions in a frame; a velocity in that plane 30° from forward
            // is 60° from up and only spins forward.
            if (Vector3.Distance(GM.CurrentMovementManager.Hands[0].PalmTransform.position, slapdirDownL.position) < 0.5f && Vector3.Angle(velLinearWorldL, slapdirDownL.up) < 45 && velLinearWorldL.magnitude > 1.5f)
            {
                wheelL.AddRelativeTorque(new Vector3(-1000000, 0, 0), ForceMode.Impulse);
            }
            if (Vector3.Distance(GM.CurrentMovementManager.Hands[1].PalmTransform.position, slapdirDownR.position) < 0.5f && Vector3.Angle(velLinearWorldR, slapdirDownR.up) < 45 && velLinearWorldR.magnitude > 1.5f)
            {
                wheelR.AddRelativeTorque(new Vector3(-1000000, 0, 0), ForceMode.Impulse);
            }
        }
    }
}
