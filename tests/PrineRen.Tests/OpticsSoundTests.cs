/*
 * Drives the ear-protection and music-box components through frames and gunfire, checking the
 * low-pass cutoff, AudioListener.volume and which tracks play. The ear protection is built with
 * its parts hidden and a chambered ClosedBoltWeapon to fire. Shots reach it through the scene
 * settings installed as GM.CurrentSceneSettings.
 */
using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    public class OpticsSoundTests : OpticsTest
    {
        static TacEarPro2 MakeEarPro(out FVRSceneSettings scene, out ClosedBoltWeapon gun)
        {
            scene = GM.CurrentSceneSettings = Make<FVRSceneSettings>("SceneSettings");
            gun = Make<ClosedBoltWeapon>("Gun");
            gun.Chamber = Make<FVRFireArmChamber>("Chamber", gun.transform);
            var ear = Make<TacEarPro2>("EarPro");
            ear.alf = Make<AudioLowPassFilter>("Listener");
            ear.powerswitch = Make("Switch", ear.transform);
            ear.whole = Make("Whole", ear.transform);
            // The parts start hidden, so the first frame must show them according to the switch.
            ear.whole.SetActive(false);
            ear.on = Make("On", ear.whole.transform);
            ear.off = Make("Off", ear.whole.transform);
            return ear;
        }

        static void Shoot(ClosedBoltWeapon gun)
        {
            // The chamber is refilled with an unspent round before each shot, so Fire succeeds
            // every time.
            gun.Chamber.IsFull = true; gun.Chamber.IsSpent = false;
            Assert.True(gun.Fire());
        }

        [Fact]
        public void ShotMufflesTheEarProtectionAndItRecoversWhilePoweredWithTheVolumeBoosted()
        {
            var ear = MakeEarPro(out _, out var gun);
            // A 60° switch angle counts as powered on.
            ear.powerswitch.transform.localEulerAngles = new Vector3(60f, 0f, 0f);
            Frames(1);
            Assert.True(ear.whole.activeSelf && ear.on.activeSelf);
            Assert.False(ear.off.activeSelf);
            // While powered the listener volume is raised to 1.5.
            Assert.Equal(1.5f, AudioListener.volume);

            Shoot(gun);
            // A player shot drops the cutoff to 200 Hz at once.
            Assert.Equal(200f, ear.alf.cutoffFrequency);
            Frames(10);
            // Recovery is gradual: 100 Hz over ten frames. After many frames it reaches the 10000
            // Hz ceiling.
            Assert.Equal(300f, ear.alf.cutoffFrequency);
            Frames(1000);
            Assert.Equal(10000f, ear.alf.cutoffFrequency);
        }

        [Fact]
        public void EarProtectionMufflesSosigShotsLessAndDoesNotRecoverOrBoostWhileOffAndLetsGoWhenDestroyed()
        {
            var ear = MakeEarPro(out var scene, out var gun);
            Frames(1);
            Assert.True(ear.off.activeSelf);
            Assert.False(ear.on.activeSelf);
            // Switched off, the volume stays at 1.
            Assert.Equal(1f, AudioListener.volume);

            scene.OnSosiggunFired(Make<SosigWeapon>("SosigGun"));
            // A sosig shot only drops the cutoff to 400 Hz. A player shot then goes down to 200.
            Assert.Equal(400f, ear.alf.cutoffFrequency);
            Shoot(gun);
            Frames(20);
            // While off there is no recovery, so 20 frames later it is still 200.
            Assert.Equal(200f, ear.alf.cutoffFrequency);

            ear.alf.cutoffFrequency = 10000f;
            Object.Destroy(ear.gameObject);
            Frames(1);
            Shoot(gun);
            // Once the component is destroyed, a shot leaves the cutoff alone.
            Assert.Equal(10000f, ear.alf.cutoffFrequency);
        }

        [Fact]
        public void MusicSwitchPlaysOneRandomTrackThenTheNextWhenItEndsAndOffStopsIt()
        {
            var box = Make<RandomMusic>("Radio");
            box.toggle = Make("Toggle", box.transform);
            box._BGMs = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                var track = Make<AudioSource>("Track" + i, box.transform);
                // Each clip lasts one second, so tracks end during the longer frame runs below.
                track.clip = new AudioClip { length = 1f };
                track.gameObject.SetActive(false);
                box._BGMs[i] = track.gameObject;
            }
            box._MaxNum = 3;
            // Counts tracks that are both active and playing.
            int Playing() { int n = 0; foreach (var t in box._BGMs) if (t.activeSelf && t.GetComponent<AudioSource>().isPlaying) n++; return n; }

            Frames(5);
            // With the toggle at rest, nothing plays.
            Assert.Equal(0, Playing());

            box.toggle.transform.localEulerAngles = new Vector3(60f, 0f, 0f);
            Frames(1);
            // Turning the toggle on starts exactly one track and shows it as _Selected.
            Assert.Equal(1, Playing());
            Assert.True(box._Selected.activeSelf);
            Frames(45);
            Assert.Equal(1, Playing());
            Frames(10);
            // The count stays at one across track endings, so each finished track is replaced by
            // exactly one next one.
            Assert.Equal(1, Playing());

            box.toggle.transform.localEulerAngles = Vector3.zero;
            Frames(1);
            // Turning the toggle back stops playback and hides the selected track.
            Assert.Equal(0, Playing());
            Assert.False(box._Selected.activeSelf);
        }
    }
}
