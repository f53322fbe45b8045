/*
 * Grabbable handlebar that drives a vehicle controller. While it is held, UpdateInteraction reads
 * the steer wheel's local yaw and converts it through SetRot into vehicle.steer. It also maps the
 * touchpad to braking, or the trigger to throttle with a curve chosen by the drive shift node.
 * While it is released, FixedUpdate walks the stored angle back toward centre and cuts throttle,
 * again through SetRot.
 */
using FistVR;
using System;
using UnityEngine;
using UnityEngine.UI;
using H3VRUtils.Vehicles;

namespace PrineRen
{
    class BikeSteer : FVRPhysicalObject
    {
        public VehicleControl vehicle;
        public VehicleAudioSet audioSet;
        public GameObject steerwheel;
        public float steerr=0;
        public Text rotText;

        public float rot = 0;
        public float rh = 0;
        public float lr = 0;
        public float inlerp = 0;
        public float lerp = 0;

        public float rotAmt;

        public float resetLerpSpeed;
        public float maxRot;
        public bool reverseRot;

        public DriveShift driveshift;

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            // Yaw comes back in 0 to 360, so a left turn shows up as a value above 180, which
            // SetRot handles as its own case.
            rotAmt = steerwheel.transform.localEulerAngles.y;
            SetRot();

            bool touchpadBrake = false;

            if (hand.Input.TouchpadPressed && hand.Input.TouchpadAxes.magnitude > 0.25f) touchpadBrake = true;

            if (touchpadBrake)
            {
                // Reverse accel grows with the square of touchpad deflection: 0.5 gives -0.25 and
                // 1.0 gives -1.
                vehicle.accel = -((float)Math.Pow(hand.Input.TouchpadAxes.magnitude, 2));
                vehicle.brake = true;
            }
            else
            {
                // Node 1 squares the trigger, so a 0.5 pull gives 0.25; node 0 takes the square
                // root, so a 0.25 pull gives 0.5. On any other node, accel and brake keep whatever
                // they last held.
                if (driveshift.currentNode == 1)
                {
                    vehicle.accel = (float)Math.Pow(hand.Input.TriggerFloat, 2);
                    vehicle.brake = false;
                }
                else if (driveshift.currentNode == 0)
                {
                    vehicle.accel = (float)Math.Pow(hand.Input.TriggerFloat, 0.5);
                    vehicle.brake = false;
                }
            }
        }
        private void FixedUpdate()
        {
            // While released, the stored angle steps by resetLerpSpeed each physics step and
            // throttle is cut. Stepping stops once it is within one step of 0.
            // After a left turn (above 180) it steps up toward 360 and stops within one step of it.
            if (m_hand == null)
            {
                float rotContribution = resetLerpSpeed;
                // Angles from just above 0 up to 180 step down, angles above 180 step up toward
                // 360, and zero or negative angles step up. With a step of 3, an angle of 10 goes
                // 7, 4, 1 and then stops.
                if (rotAmt > 0f) rotContribution = -rotContribution;
                if (rotAmt > 180f) rotContribution = resetLerpSpeed;

                if (rotAmt > 180f ? rotAmt < 360f - rotContribution : (rotAmt > rotContribution || rotAmt < -rotContribution))
                {
                    rotAmt += rotContribution;
                    vehicle.accel = 0f;
                    SetRot();
                }
            }
        }


        private void SetRot()
        {
            // Right-side angles give a negative fraction of maxRot, and left-side ones a positive
            // fraction of the distance to 360. With maxRot 45, 30 gives -0.667 and 330 gives
            // 0.667. Nothing clamps the result, so angles past maxRot exceed magnitude 1.
            bool turnedLeft = rotAmt > 180f;

            if (!turnedLeft)
            {
                lerp = Mathf.Abs(rotAmt) / maxRot;
                lerp *= -1f;
            }
            else if (turnedLeft)
            {
                lerp = Mathf.Abs((360f - rotAmt)) / maxRot;
            }

            if (reverseRot) lerp = -lerp;

            if (rotText != null) rotText.text = lerp.ToString();
            vehicle.steer = lerp;
        }
    }
}
