/*
 * Exercises optic and sight components in scenes built with the Make helpers inherited from
 * OpticsTest, stepping them with Frames and reading back transforms, active flags and recorded
 * draws. Laser tests place guns in the player's hands and check which muzzle the laser copies.
 * Overlay tests share one scope rig and global state through GM.TNH_Manager and Graphics.Draws.
 * Graphics.Draws keeps collecting across frames until cleared, so each count is read against what
 * earlier frames added. The last tests cover the head-mounted sight, per-scope render textures,
 * slider zoom and the muzzle-following attachment camera.
 */
using FistVR;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    public class OpticsScopeTests : OpticsTest
    {
        static FVRFireArm MakeGun(string name, Vector3 muzzleAngles)
        {
            // The muzzle is a child of the gun, and its world angles are set directly, so tests
            // can compare the laser's world angles against it.
            var gun = Make<FVRFireArm>(name);
            gun.MuzzlePos = Make("Muzzle", gun.transform).transform;
            gun.MuzzlePos.eulerAngles = muzzleAngles;
            return gun;
        }

        static ReticleGunDetect MakeLaserSight(out LaserLight laser)
        {
            var mount = Make("LaserMount");
            // The mount is turned 45° so that a laser matching the muzzle in world space is told
            // apart from one that only copies local angles.
            mount.transform.eulerAngles = new Vector3(0f, 45f, 0f);
            var detect = Make<ReticleGunDetect>("Laser", mount.transform);
            // The laser object is the detector's own object, so the detector's transform is the
            // one whose angles are checked.
            detect.laserobj = detect.gameObject;
            detect.laser = laser = detect.gameObject.AddComponent<LaserLight>();
            return detect;
        }

        [Fact]
        public void LaserFollowsTheHeldGunsMuzzleAndTurnsOffWithEmptyHands()
        {
            var player = MakePlayer();
            var detect = MakeLaserSight(out var laser);
            var gun = MakeGun("Gun", new Vector3(10f, 20f, 0f));
            // Hands[1] is the right hand here, since the next test treats Hands[0] as the left.
            gun.BeginInteraction(player.Hands[1]);
            Frames(1);
            Assert.True(laser.IsActive);
            NearAngles(new Vector3(10f, 20f, 0f), detect.transform.eulerAngles);

            gun.MuzzlePos.eulerAngles = new Vector3(350f, 100f, 0f);
            Frames(1);
            NearAngles(new Vector3(350f, 100f, 0f), detect.transform.eulerAngles);

            gun.EndInteraction(player.Hands[1]);
            Frames(1);
            Assert.False(laser.IsActive);
            // Local angles go back to zero on release, so the laser lines up with its 45° mount
            // again.
            NearAngles(Vector3.zero, detect.transform.localEulerAngles);
        }

        [Fact]
        public void LaserTakesTheLeftGunWhenBothHandsHoldGunsKeepsItsStateWhileOnlyAnItemIsHeldAndTakesTheRightGunBesideAnItem()
        {
            var player = MakePlayer();
            var detect = MakeLaserSight(out var laser);
            MakeGun("Left", new Vector3(0f, 30f, 0f)).BeginInteraction(player.Hands[0]);
            MakeGun("Right", new Vector3(0f, 60f, 0f)).BeginInteraction(player.Hands[1]);
            Frames(1);
            // With both hands holding guns the left muzzle wins: 30°, not 60°.
            NearAngles(new Vector3(0f, 30f, 0f), detect.transform.eulerAngles);

            player.Hands[0].m_currentInteractable.EndInteraction(player.Hands[0]);
            player.Hands[1].m_currentInteractable.EndInteraction(player.Hands[1]);
            Make<FVRPhysicalObject>("Item").BeginInteraction(player.Hands[0]);
            Frames(1);
            // Holding only an item keeps the last state: the laser stays on and stays at the left
            // gun's 30°.
            Assert.True(laser.IsActive);
            NearAngles(new Vector3(0f, 30f, 0f), detect.transform.eulerAngles);

            MakeGun("RightAgain", new Vector3(0f, 80f, 0f)).BeginInteraction(player.Hands[1]);
            Frames(1);
            // A right-hand gun beside the left-hand item is followed, so the item doesn't block
            // it.
            NearAngles(new Vector3(0f, 80f, 0f), detect.transform.eulerAngles);

            // A left-hand gun with no muzzle position, beside an item and beside a gun: the laser follows the gun itself.
            player.Hands[0].m_currentInteractable.EndInteraction(player.Hands[0]);
            player.Hands[1].m_currentInteractable.EndInteraction(player.Hands[1]);
            var bare = Make<FVRFireArm>("NoMuzzle");
            bare.transform.eulerAngles = new Vector3(0f, 120f, 0f);
            bare.BeginInteraction(player.Hands[0]);
            Make<FVRPhysicalObject>("Item2").BeginInteraction(player.Hands[1]);
            Frames(1);
            // The bare gun has no MuzzlePos, so the laser copies the gun's own transform, 120°.
            NearAngles(new Vector3(0f, 120f, 0f), detect.transform.eulerAngles);
            player.Hands[1].m_currentInteractable.EndInteraction(player.Hands[1]);
            MakeGun("RightGun", new Vector3(0f, 150f, 0f)).BeginInteraction(player.Hands[1]);
            Frames(1);
            // Once the right hand also holds a gun, the left-hand gun still wins and the angle
            // stays 120°.
            NearAngles(new Vector3(0f, 120f, 0f), detect.transform.eulerAngles);
        }

        /// <summary>A scope whose camera looks along +z from (0,1,0) turned 10° right, 32° wide, on a 512 px canvas, drawing the overlay.</summary>
        static ReticleOverLayOnNV MakeOverlay(out PIPScope scope, out LaserLight laser)
        {
            // The overlay reads GM.TNH_Manager and its hold point, so both are set for it to draw
            // at all.
            var tnh = Make<TNH_Manager>("TNH");
            tnh.CurHoldPoint = Make("HoldPoint");
            GM.TNH_Manager = tnh;
            scope = Make<PIPScope>("Scope");
            scope.scopeCam = Make<Camera>("ScopeCam", scope.transform);
            scope.scopeCam.transform.position = new Vector3(0f, 1f, 0f);
            scope.scopeCam.transform.eulerAngles = new Vector3(0f, 10f, 0f);
            scope.scopeCam.fieldOfView = 32f;
            // PIPScopeCamera wraps the same Camera, so the overlay can measure through it.
            scope.pipScopeCam = scope.scopeCam.gameObject.AddComponent<PIPScopeCamera>();
            scope.pipScopeCam.cam = scope.scopeCam;
            scope.guiCanvas = Make<Canvas>("Canvas", scope.transform);
            scope.guiCanvasSize = new Vector2(512f, 512f);
            laser = Make<LaserLight>("Laser");
            laser.IsActive = true;
            laser.laserDot = Make("Dot").transform;
            var overlay = Make<ReticleOverLayOnNV>("Overlay", scope.transform);
            overlay.uiMaterial = new Material(new Shader());
            overlay.hostileTexture = new Texture2D();
            overlay.laser = laser;
            // The overlay is registered as the scope's only GUI drawer, which is how it gets drawn
            // each frame.
            scope.guiDrawers = new PIPScopeGUIDrawer[] { overlay };
            return overlay;
        }

        static void PutDot(LaserLight laser, float yaw, float pitch, float distance)
        {
            // Places the dot relative to the scope camera: same origin (0,1,0), with yaw added to
            // the camera's 10° turn. In Unity a negative pitch points up.
            laser.laserDot.position = new Vector3(0f, 1f, 0f) + Quaternion.Euler(pitch, 10f + yaw, 0f) * Vector3.forward * distance;
        }

        /// <summary>The icon's centre and size on the canvas, read back from the one draw of the last frame.</summary>
        static void DrawnIcon(out Vector3 centre, out float size)
        {
            // Clearing first leaves only this frame's draw, so Assert.Single doesn't pick up
            // earlier frames.
            Graphics.Draws.Clear();
            Frames(1);
            var draw = Assert.Single(Graphics.Draws);
            Vector3 corner = draw.matrix.MultiplyPoint3x4(Vector3.zero);
            // The draw matrix maps the unit quad to the canvas, so the image of (1,0,0) minus the
            // image of the origin is the icon's width.
            size = draw.matrix.MultiplyPoint3x4(new Vector3(1f, 0f, 0f)).x - corner.x;
            centre = corner + new Vector3(size, size, 0f) * 0.5f;
        }

        [Fact]
        public void ScopeOverlayDrawsTheHostileIconWhereTheLaserDotAppears()
        {
            var overlay = MakeOverlay(out _, out var laser);
            PutDot(laser, 4f, 0f, 20f);
            Frames(1);
            var draw = Assert.Single(Graphics.Draws);
            Assert.Same(PIPScopeGUIUtility.GetQuad(), draw.mesh);
            Assert.Same(overlay.uiMaterial, draw.material);
            Assert.Same(overlay.hostileTexture, draw.material.mainTexture);
            Assert.Equal(overlay.hostileColor, draw.material.color);
            // 512 px over 32° is 16 px a degree; 32 * 25 / 20 m gives a 40 px icon.
            Near(new Vector3(44f, -20f, 0f), draw.matrix.MultiplyPoint3x4(Vector3.zero), 0.01f);
            // The far corner is the first corner plus 40 px on each axis.
            Near(new Vector3(84f, 20f, 0f), draw.matrix.MultiplyPoint3x4(new Vector3(1f, 1f, 0f)), 0.01f);

            PutDot(laser, -2f, -3f, 20f);
            DrawnIcon(out Vector3 centre, out _);
            // At 16 px a degree, −2° yaw gives x = −32. A −3° pitch (upward) gives y = +48.
            Near(new Vector3(-32f, 48f, 0f), centre, 1.01f);
        }

        [Fact]
        public void ScopeOverlayDrawsOnlyInAModeRunWithAnActivePointAndTheLaserOn()
        {
            MakeOverlay(out _, out var laser);
            PutDot(laser, 0f, 0f, 20f);
            // Two failing cases in turn: no manager at all, then a manager with no hold point.
            // Neither adds a draw.
            var tnh = GM.TNH_Manager;
            GM.TNH_Manager = null;
            Frames(1);
            GM.TNH_Manager = tnh;
            tnh.CurHoldPoint = null;
            Frames(1);
            Assert.Empty(Graphics.Draws);

            // An active supply point stands in for a hold point and allows a draw.
            tnh.activeSupplyPoints.Add(2);
            Frames(1);
            Assert.Single(Graphics.Draws);
            tnh.activeSupplyPoints.Clear();
            tnh.TAHReticle = Make("Reticle");
            Frames(1);
            // Draws isn't cleared in this test, so 2 means this frame drew once more, with only
            // TAHReticle set.
            Assert.Equal(2, Graphics.Draws.Count);

            laser.IsActive = false;
            Frames(1);
            // The count stays at 2, so with the laser off nothing was drawn.
            Assert.Equal(2, Graphics.Draws.Count);
        }

        [Fact]
        public void ScopeOverlayIconScalesWithDistanceAndStaysInsideTheCanvasEdgeOrCircle()
        {
            var overlay = MakeOverlay(out var scope, out var laser);
            PutDot(laser, 0f, 0f, 100f);
            DrawnIcon(out _, out float size);
            // Scaling gives 32 × 25 / 100 = 8 px at 100 m, but the size is raised to 16.
            Assert.Equal(16f, size);
            PutDot(laser, 0f, 0f, 5f);
            DrawnIcon(out _, out size);
            // At 5 m, 32 × 25 / 5 = 160 px is capped at 64.
            Assert.Equal(64f, size);
            overlay.scaleWithDistance = false;
            DrawnIcon(out _, out size);
            // With scaling off the icon keeps its 32 px base size.
            Assert.Equal(32f, size);

            // Far off to the side and up: slid back to the inset edge (256 - 16 - 8 = 232 px).
            PutDot(laser, 30f, -25f, 20f);
            DrawnIcon(out Vector3 centre, out _);
            // The larger coordinate sits on the inset square edge, so the icon was clamped along a
            // square boundary.
            Assert.InRange(Mathf.Max(Mathf.Abs(centre.x), Mathf.Abs(centre.y)), 231f, 233f);
            Assert.True(centre.x > 0f && centre.y > 0f);
            // A magnitude past 240 shows the square corner was used, not a 232 px circle.
            Assert.True(centre.magnitude > 240f);

            scope.thermalOverlayCircular = true;
            DrawnIcon(out centre, out _);
            // A circular thermal overlay clamps the centre to a 232 px radius instead.
            Assert.InRange(centre.magnitude, 231f, 233f);
            scope.thermalOverlayCircular = false;
            overlay.forceCircularBorder = true;
            DrawnIcon(out centre, out _);
            // forceCircularBorder gives the same circular clamp without thermal.
            Assert.InRange(centre.magnitude, 231f, 233f);
        }

        [Fact]
        public void ScopeOverlayMeasuresFromTheThermalCameraAndItsOverlayFovWhenThermalIsOn()
        {
            MakeOverlay(out var scope, out var laser);
            var thermal = Make<PIPScopeCamera>("ThermalCam", scope.transform);
            thermal.cam = thermal.gameObject.AddComponent<Camera>();
            thermal.transform.position = new Vector3(0f, 1f, 0f);
            thermal.cam.fieldOfView = 60f;
            thermal.cam.aspect = 16f / 9f;
            // With enableThermal set, angles are measured from this camera and its field of view
            // instead of the scope camera's.
            scope.thermalScopeCam = thermal;
            scope.enableThermal = true;
            // The thermal camera isn't turned, so −10° cancels the scope camera's 10° offset in
            // PutDot.
            PutDot(laser, -10f + 4f, 0f, 20f); // 4° right of the thermal camera's forward
            // 60° tall at 16:9 is about 91.5° wide: 512 / 91.5 = 5.6 px a degree.
            DrawnIcon(out Vector3 centre, out _);
            // 4° × 5.6 px comes to about 22 px.
            Near(new Vector3(22f, 0f, 0f), centre, 1.01f);

            scope.thermalOverlayFOV = 64f;
            DrawnIcon(out centre, out _);
            // An explicit thermalOverlayFOV of 64° overrides the camera: 512 / 64 = 8 px a degree,
            // so 4° gives 32 px.
            Near(new Vector3(32f, 0f, 0f), centre, 1.01f);
        }

        [Fact]
        public void HeadMountedSightShowsWhileItsAttachmentIsMountedAndItsScreenFollowsTheHinge()
        {
            var sight = Make<FVRFireArmAttachment>("Sight");
            var hmd = sight.gameObject.AddComponent<HMDScope>();
            hmd.main = sight;
            hmd.HMDpiece = Make("HMDPiece");
            hmd.HMD = Make("Hinge", hmd.HMDpiece.transform);
            hmd.Screen = Make("Screen", hmd.HMD.transform);
            hmd.Cam = Make("Cam", hmd.HMD.transform);
            Frames(1);
            // Without a mount, the head piece and the screen start hidden.
            Assert.False(hmd.HMDpiece.activeSelf);
            Assert.False(hmd.Screen.activeSelf);

            sight.curMount = Make<FVRFireArmAttachmentMount>("Mount");
            // The hinge's z angle decides the screen: 60° shows it, and 30° below hides screen and
            // camera.
            hmd.HMD.transform.localEulerAngles = new Vector3(0f, 0f, 60f);
            Frames(1);
            Assert.True(hmd.HMDpiece.activeSelf);
            Assert.True(hmd.Screen.activeSelf && hmd.Cam.activeSelf);

            hmd.HMD.transform.localEulerAngles = new Vector3(0f, 0f, 30f);
            Frames(1);
            Assert.False(hmd.Screen.activeSelf || hmd.Cam.activeSelf);
            sight.curMount = null;
            Frames(1);
            // Taking the attachment off its mount hides the whole head piece again.
            Assert.False(hmd.HMDpiece.activeSelf);
        }

        [Fact]
        public void AddScopeRendersItsCameraIntoItsOwnLensMaterialAtStart()
        {
            // Each scope gets its own camera, lens renderer and shader, so the assertions can
            // compare the two.
            AddScope MakeScope(string name)
            {
                var add = Make<AddScope>(name);
                add.cam = Make<Camera>("Cam", add.transform);
                add.mr1 = Make<MeshRenderer>("Lens", add.transform);
                add.shad = new Shader();
                return add;
            }
            var a = MakeScope("ScopeA");
            var b = MakeScope("ScopeB");
            Frames(1);
            Assert.NotNull(a.cam.targetTexture);
            // The camera's render texture becomes the lens material's main texture.
            Assert.Same(a.cam.targetTexture, a.mr1.material.mainTexture);
            Assert.NotSame(a.mr1.material, b.mr1.material);
            // Separate materials and textures per scope, so two scopes never show each other's
            // view.
            Assert.NotSame(a.cam.targetTexture, b.cam.targetTexture);
        }

        [Fact]
        public void SlideScopeZoomsWithTheSliderAngle()
        {
            var slide = Make<SlideScope>("Scope");
            slide.SlideRot = Make("Slider", slide.transform);
            slide.Cam1 = Make<Camera>("Cam", slide.transform);
            slide.SlideRot.transform.localEulerAngles = new Vector3(25f, 0f, 0f);
            Frames(1);
            // The field of view equals the slider's local x angle: 25° gives 25, 8° gives 8.
            Assert.InRange(slide.Cam1.fieldOfView, 24.99f, 25.01f);
            slide.SlideRot.transform.localEulerAngles = new Vector3(8f, 0f, 0f);
            Frames(1);
            Assert.InRange(slide.Cam1.fieldOfView, 7.99f, 8.01f);
        }

        [Fact]
        public void AttachmentCameraLooksAlongTheHostGunsMuzzleAndRestsOffAGun()
        {
            var att = Make<FVRFireArmAttachment>("Camera");
            att.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            var look = att.gameObject.AddComponent<LookWithMuzzle>();
            look.att = att;
            look.camerarot = Make("CameraRot", att.transform);
            var gun = MakeGun("Gun", new Vector3(-5f, 30f, 0f));
            var mount = Make<FVRFireArmAttachmentMount>("Mount", gun.transform);
            mount.MyObject = gun;
            att.curMount = mount;
            Frames(1);
            // The −5° pitch reads back as 355 in Unity's 0–360 Euler range. The camera takes the
            // muzzle's world angles even though the attachment is turned 90°.
            NearAngles(new Vector3(355f, 30f, 0f), look.camerarot.transform.eulerAngles);

            mount.MyObject = Make<FVRPhysicalObject>("Rail");
            Frames(1);
            // A mount whose object isn't a firearm leaves the camera at local zero.
            NearAngles(Vector3.zero, look.camerarot.transform.localEulerAngles);
            // The camera is turned away first so the next check proves that unmounting resets it.
            look.camerarot.transform.localEulerAngles = new Vector3(0f, 40f, 0f);
            att.curMount = null;
            Frames(1);
            NearAngles(Vector3.zero, look.camerarot.transform.localEulerAngles);
        }
    }
}
