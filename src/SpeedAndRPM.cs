/*
 * Each frame reads engine RPM and speed from the assigned VehicleControl, shows the RPM as four
 * separate digit texts and slides a needle along its local X axis; without a vehicle it does
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PrineRen
{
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
        public Transform speedNeedle;      // assign the child transform that represents the needle
        public float minX = 0f;            // local X at speed = minSpeed
        public float maxX = 180f;           // local X at speed = maxSpeed
        public float minSpeed = 0f;
        public float maxSpeed = 180f;
        void Update()
        {
            if (vehicle == null) return;

            // --- RPM Digits ---
            int rpmValue = Mathf.RoundToInt(vehicle.motorRPM);
            // Clamping keeps the value within four digits; 6472, for example, shows as 6, 4, 7 and
            // 2.
            rpmValue = Mathf.Clamp(rpmValue, 0, 9999);

            int thousands = rpmValue / 1000;
            int hundreds = (rpmValue % 1000) / 100;
            int tens = (rpmValue % 100) / 10;
            int ones = rpmValue % 10;

            if (rpmThousands != null) rpmThousands.text = thousands.ToString();
            if (rpmHundreds != null) rpmHundreds.text = hundreds.ToString();
            if (rpmTens != null) rpmTens.text = tens.ToString();
            if (rpmOnes != null) rpmOnes.text = ones.ToString();

            // --- Speed Needle ---
            if (speedNeedle != null)
            {
                float speed = vehicle.speed;
                // InverseLerp clamps to 0..1, so speeds outside minSpeed..maxSpeed pin the needle
                // at the nearer end.
                float t = Mathf.InverseLerp(minSpeed, maxSpeed, speed);
                float xPos = Mathf.Lerp(minX, maxX, t);

                Vector3 pos = speedNeedle.localPosition;
                pos.x = xPos;
                speedNeedle.localPosition = pos;
            }
        }
    }
}
