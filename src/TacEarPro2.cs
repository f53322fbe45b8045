/*
 * Simulates powered hearing protection: a shot in the scene drops a low-pass filter's cutoff to
 * muffle sound, and player firearm shots cut deeper than sosig shots. Each frame Denoise reads a
 * power switch's rotation. When the switch is on, it raises listener volume and ramps the cutoff
 * back toward alfMax; when it is off, it restores normal volume.
 */
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace PrineRen
{
    public class TacEarPro2 : MonoBehaviour
    {
        public GameObject powerswitch;
        public AudioLowPassFilter alf;
        public GameObject on;
        public GameObject off;
        public GameObject whole;
        public float alfMax = 10000f;
        public float alfMin = 200f;
        public float alfHalfMin = 400f;
        public float alfIncRate = 10f;
        public float soundvolumeNorm = 1f;
        public float soundvolumeInc = 1.5f;
        public Transform PlugPort;

        /// <summary>
        /// The cutoff drops whatever the switch position, but it only recovers while the switch is
        /// on.
        /// </summary>
        private void OnShotFired(FVRFireArm firearm)
        {
            alf.cutoffFrequency = alfMin;
        }

        private void OnSosigGunFired(SosigWeapon sosigWeapon)
        {
            alf.cutoffFrequency = alfHalfMin;
        }

        /// <summary>
        /// These subscriptions are removed in OnDestroy so the scene settings events stop calling
        /// into a destroyed component.
        /// </summary>
        private void Awake()
        {
            GM.CurrentSceneSettings.ShotFiredEvent += OnShotFired;
            GM.CurrentSceneSettings.SosiggunFiredEvent += OnSosigGunFired;
        }

        private void Denoise()
        {
            whole.SetActive(true);
            // The switch counts as on when its local x rotation is at least 45 degrees, and the
            // two checks split every angle between on and off.
            if (powerswitch.transform.localEulerAngles.x >= 45f)
            {
                on.SetActive(true);
                off.SetActive(false);
                // AudioListener.volume is global, so this affects every sound in the scene.
                AudioListener.volume = soundvolumeInc;
                if (alf.cutoffFrequency != alfMax)
                {
                    // The ramp runs once per frame, so its speed depends on frame rate: from 200
                    // at 10 per frame it takes 980 frames, about 11 seconds at 90 fps. The clamp
                    // below catches any overshoot.
                    alf.cutoffFrequency += alfIncRate;
                }
                if (alf.cutoffFrequency > alfMax)
                {
                    alf.cutoffFrequency = alfMax;
                }
            }
            if (powerswitch.transform.localEulerAngles.x < 45f)
            {
                on.SetActive(false);
                off.SetActive(true);
                AudioListener.volume = soundvolumeNorm;
            }
        }

        private void Update()
        {
            Denoise();
        }

        private void OnDestroy()
        {
            GM.CurrentSceneSettings.ShotFiredEvent -= OnShotFired;
            GM.CurrentSceneSettings.SosiggunFiredEvent -= OnSosigGunFired;
        }
    }
}
