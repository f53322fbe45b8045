/*
 * Checks the shared encode/decode and math rules behind vehicle networking and driving. Byte
 * arrays from Fiat131NetworkState and Fiat131SeatPose are encoded, round-tripped, then patched at
 * fixed offsets to show which fields the decoders validate. Fiat131RemoteMotion is fed timed
 * samples to check delayed interpolation. The pure functions on Fiat131LowGearBalance and
 * VehicleInteractionMath are checked case by case.
 */
using System;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    public class SharedRulesTests
    {
        static Fiat131NetworkState State(int poses)
        {
            // A layout of 7 must match the layout passed to TryDecode. The arrays are sized to the
            // pose count, which TryDecode also checks.
            var s = new Fiat131NetworkState
            {
                layout = 7, gear = 3, engine = true, handbrake = true, brakesLocked = true, rpm = 4200f, clutch = 0.5f,
                throttle = 0.8f, steer = -0.3f, rotation = 120f, speed = 88f, gate = new Vector3(1f, 0f, 1f),
                velocity = new Vector3(0f, 0f, 24f), positions = new Vector3[poses], rotations = new Quaternion[poses]
            };
            // Each pose differs, so a decode that mixes up indices would fail.
            for (int i = 0; i < poses; i++) { s.positions[i] = new Vector3(i, 1f, 2f); s.rotations[i] = Quaternion.Euler(0f, 30f * i, 0f); }
            return s;
        }

        static byte[] Patch(byte[] bytes, int offset, float value)
        {
            // Patches a copy, so each test case starts from the unaltered encoding.
            var copy = (byte[])bytes.Clone();
            BitConverter.GetBytes(value).CopyTo(copy, offset);
            return copy;
        }

        [Fact]
        public void NetworkStateRoundTripsThroughTryDecode()
        {
            byte[] bytes = State(2).Encode();
            // 96 header bytes plus 28 per pose: 12 for a Vector3 and 16 for a Quaternion.
            Assert.Equal(96 + 2 * 28, bytes.Length);
            Fiat131NetworkState back;
            Assert.True(Fiat131NetworkState.TryDecode(bytes, 7, 2, out back));
            Assert.Equal(3, back.gear);
            // starting wasn't set in State, so it must come back false.
            Assert.True(back.engine && back.handbrake && back.brakesLocked && !back.starting);
            Assert.Equal(4200f, back.rpm);
            Assert.Equal(-0.3f, back.steer);
            Assert.Equal(new Vector3(0f, 0f, 24f), back.velocity);
            Assert.Equal(new Vector3(1f, 1f, 2f), back.positions[1]);
            Assert.Equal(Quaternion.Euler(0f, 30f, 0f), back.rotations[1]);
        }

        [Fact]
        public void NetworkStateDecodeRejectsBadMagicLayoutRangesAndNaN()
        {
            byte[] good = State(1).Encode();
            Fiat131NetworkState value;
            // Flipping byte 0 breaks the magic. Byte 4 holds the version, and 3 is refused.
            var badMagic = (byte[])good.Clone(); badMagic[0] ^= 0xFF;
            Assert.False(Fiat131NetworkState.TryDecode(badMagic, 7, 1, out value));
            var badVersion = (byte[])good.Clone(); badVersion[4] = 3;
            Assert.False(Fiat131NetworkState.TryDecode(badVersion, 7, 1, out value));
            // A layout or pose count that differs from the caller's expectation fails, even for
            // intact bytes.
            Assert.False(Fiat131NetworkState.TryDecode(good, 8, 1, out value));
            Assert.False(Fiat131NetworkState.TryDecode(good, 7, 2, out value));
            // Byte 9 holds the gear, and 6 is out of range. Byte 10 holds the flags, and bit 64 is
            // reserved.
            var badGear = (byte[])good.Clone(); badGear[9] = 6;
            Assert.False(Fiat131NetworkState.TryDecode(badGear, 7, 1, out value));
            var reserved = (byte[])good.Clone(); reserved[10] |= 64;
            Assert.False(Fiat131NetworkState.TryDecode(reserved, 7, 1, out value));
            // rpm is the first float, at offset 11; clutch follows it.
            Assert.False(Fiat131NetworkState.TryDecode(Patch(good, 11, 30001f), 7, 1, out value));
            Assert.False(Fiat131NetworkState.TryDecode(Patch(good, 15, float.NaN), 7, 1, out value));
            Assert.False(Fiat131NetworkState.TryDecode(Patch(good, 11, float.PositiveInfinity), 7, 1, out value));
            // A quaternion far from unit length is refused.
            Assert.False(Fiat131NetworkState.TryDecode(Patch(Patch(good, good.Length - 4, 0.1f), good.Length - 8, 0f), 7, 1, out value));
            var trailing = new byte[good.Length + 1]; good.CopyTo(trailing, 0);
            // One extra trailing byte fails, so the length must be exact.
            Assert.False(Fiat131NetworkState.TryDecode(trailing, 7, 1, out value));
            Assert.False(Fiat131NetworkState.TryDecode(new byte[50], 7, 0, out value));
            Assert.False(Fiat131NetworkState.TryDecode(null, 7, 0, out value));
            // Failure leaves the out value null.
            Assert.Null(value);
            // Version 1 reserves the locked-brakes bit too, and never reads it back.
            var v1 = (byte[])good.Clone(); v1[4] = 1;
            Assert.False(Fiat131NetworkState.TryDecode(v1, 7, 1, out value));
            v1[10] &= unchecked((byte)~32);
            Assert.True(Fiat131NetworkState.TryDecode(v1, 7, 1, out value));
            // A valid version 1 message always decodes brakesLocked as false.
            Assert.False(value.brakesLocked);
        }

        [Fact]
        public void SeatPoseEncodesAndDecodesWithinItsLimits()
        {
            var pose = new Fiat131SeatPose { player = 3, vehicle = 12, sequence = 41, seat = 1 };
            // The pose arrays already exist on a new Fiat131SeatPose and are filled through four
            // slots.
            for (int i = 0; i < 4; i++) { pose.positions[i] = new Vector3(0.5f * i, 1f, -1f); pose.rotations[i] = Quaternion.Euler(0f, 90f, 0f); }
            byte[] bytes = pose.Encode();
            // 17 header bytes plus 4 × 28 pose bytes = 129.
            Assert.Equal(129, bytes.Length);
            Fiat131SeatPose back;
            Assert.True(Fiat131SeatPose.Decode(bytes, out back));
            Assert.Equal(12, back.vehicle);
            Assert.Equal(new Vector3(1.5f, 1f, -1f), back.positions[3]);

            // A vehicle of −1 encodes only the 17-byte header.
            var header = new Fiat131SeatPose { player = 3, vehicle = -1, sequence = 42 }.Encode();
            Assert.Equal(17, header.Length);
            Assert.True(Fiat131SeatPose.Decode(header, out back));
            Assert.Equal(-1, back.vehicle);

            // A position beyond 12 m, a seat over 15, a negative player, a short vehicle message and a
            // header-length message claiming a vehicle are all refused.
            var far = (byte[])bytes.Clone(); BitConverter.GetBytes(12.5f).CopyTo(far, 17);
            Assert.False(Fiat131SeatPose.Decode(far, out back));
            // Byte 16 is the seat, the player is at offset 4 and the vehicle at offset 8.
            var seat = (byte[])bytes.Clone(); seat[16] = 16;
            Assert.False(Fiat131SeatPose.Decode(seat, out back));
            var player = (byte[])bytes.Clone(); BitConverter.GetBytes(-2).CopyTo(player, 4);
            Assert.False(Fiat131SeatPose.Decode(player, out back));
            var claims = (byte[])header.Clone(); BitConverter.GetBytes(5).CopyTo(claims, 8);
            Assert.False(Fiat131SeatPose.Decode(claims, out back));
            // 20 bytes is neither the header length nor the full length.
            Assert.False(Fiat131SeatPose.Decode(new byte[20], out back));

            Assert.True(Fiat131SeatPose.Newer(5, 4));
            Assert.False(Fiat131SeatPose.Newer(4, 4));
            // The sequence comparison wraps, so int.MinValue counts as newer than int.MaxValue.
            Assert.True(Fiat131SeatPose.Newer(int.MinValue, int.MaxValue));
        }

        [Fact]
        public void RemoteMotionRendersOneTenthBehindWithoutExtrapolating()
        {
            var motion = new Fiat131RemoteMotion();
            // With no samples, Position returns zero.
            Assert.Equal(Vector3.zero, motion.Position(1f));
            motion.Push(new Vector3(0f, 0f, 0f), Quaternion.identity, Vector3.zero, 1.00f);
            motion.Push(new Vector3(0f, 0f, 1f), Quaternion.Euler(0f, 90f, 0f), Vector3.zero, 1.05f);
            // Render time 1.03 lies 0.6 of the way from 1.00 to 1.05.
            Assert.Equal(0.6f, motion.Position(1.13f).z, 4);
            // The rotation is interpolated the same way: 0.6 × 90° = 54°.
            Assert.Equal(54f, motion.Rotation(1.13f).eulerAngles.y, 1);
            // Past the newest sample it holds there.
            Assert.Equal(1f, motion.Position(2f).z, 4);
            // An older sample is dropped; a jump far beyond the reported speed restarts the history.
            motion.Push(new Vector3(0f, 0f, 9f), Quaternion.identity, Vector3.zero, 1.02f);
            // A sample older than 1.05 is ignored, so z stays at 1.
            Assert.Equal(1f, motion.Position(2f).z, 4);
            motion.Push(new Vector3(0f, 0f, 100f), Quaternion.identity, Vector3.zero, 1.10f);
            // Moving 99 m in 0.05 s with a reported velocity of zero counts as a jump. The history
            // restarts at z = 100.
            Assert.Equal(100f, motion.Position(1.15f).z, 4);
            motion.Reset();
            // Reset clears Ready until new samples arrive.
            Assert.False(motion.Ready);
        }

        [Fact]
        public void LowGearBalanceAssistsOnlyItsGearAndWindow()
        {
            // Initiation gives full assist only in gear 1 with the last flag false. Gear 2, or the
            // last flag true, gives zero.
            Assert.Equal(1f, Fiat131LowGearBalance.Initiation(1, 8f, 0.9f, 0.5f, true, false));
            Assert.Equal(0f, Fiat131LowGearBalance.Initiation(2, 8f, 0.9f, 0.5f, true, false));
            Assert.Equal(0f, Fiat131LowGearBalance.Initiation(1, 8f, 0.9f, 0.5f, true, true));
            // The second argument limits the window: 18 is outside and gives zero, and 14.5 sits
            // halfway down the fade at 0.5.
            Assert.Equal(0f, Fiat131LowGearBalance.Initiation(1, 18f, 0.9f, 0.5f, true, false));
            Assert.Equal(0.5f, Fiat131LowGearBalance.Initiation(1, 14.5f, 0.9f, 0.5f, true, false), 4);
            // Recovery is the reverse: it applies in gear 2, not gear 1, and needs the third
            // argument large (40, not 10).
            Assert.Equal(1f, Fiat131LowGearBalance.Recovery(2, 8f, 40f, true, false));
            Assert.Equal(0f, Fiat131LowGearBalance.Recovery(1, 8f, 40f, true, false));
            Assert.Equal(0f, Fiat131LowGearBalance.Recovery(2, 8f, 10f, true, false));
        }

        [Fact]
        public void SelectGearReadsEachGatePosition()
        {
            // Lane x = 0 gives gears 1 (z = 1) and 2 (z = 0). Lane 1 gives 3 and 4.
            Assert.Equal(1, VehicleInteractionMath.SelectGear(new Vector3(0f, 0f, 1f), false));
            Assert.Equal(2, VehicleInteractionMath.SelectGear(new Vector3(0f, 0f, 0f), false));
            Assert.Equal(3, VehicleInteractionMath.SelectGear(new Vector3(1f, 0f, 1f), false));
            Assert.Equal(4, VehicleInteractionMath.SelectGear(new Vector3(1f, 0f, 0f), false));
            // A lever at mid-row or between lanes gives −2.
            Assert.Equal(-2, VehicleInteractionMath.SelectGear(new Vector3(1f, 0f, 0.5f), false));
            Assert.Equal(-2, VehicleInteractionMath.SelectGear(new Vector3(0.5f, 0f, 1f), false));
            // In lane 2 the bool flips which end returns 0. The other end gives −2.
            Assert.Equal(0, VehicleInteractionMath.SelectGear(new Vector3(2f, 0f, 0f), false));
            Assert.Equal(-2, VehicleInteractionMath.SelectGear(new Vector3(2f, 0f, 1f), false));
            Assert.Equal(0, VehicleInteractionMath.SelectGear(new Vector3(2f, 0f, 1f), true));
            Assert.Equal(-2, VehicleInteractionMath.SelectGear(new Vector3(2f, 0f, 0f), true));
        }

        [Fact]
        public void ProjectGateChangesLaneOnlyInTheMiddleBand()
        {
            // From first gear a request across to fourth holds the lane and stops at mid-row.
            Vector3 held = VehicleInteractionMath.ProjectGate(new Vector3(0f, 0f, 1f), new Vector3(1f, 0f, 0f), false);
            // The lane can't change outside the middle band, so x stays 0 and z stops at 0.5.
            Assert.Equal(0f, held.x);
            Assert.Equal(0.5f, held.z);
            // In the band the lane follows the request, and leaving it needs the lever aligned.
            Vector3 across = VehicleInteractionMath.ProjectGate(new Vector3(0f, 0f, 0.5f), new Vector3(1f, 0f, 0.5f), false);
            Assert.Equal(1f, across.x);
            Vector3 blocked = VehicleInteractionMath.ProjectGate(new Vector3(0f, 0f, 0.5f), new Vector3(1f, 0f, 1f), false);
            // From lane 0 the lever can't leave the band toward lane 1's row until it is in that
            // lane.
            Assert.Equal(0.5f, blocked.z);
            Vector3 into = VehicleInteractionMath.ProjectGate(new Vector3(1f, 0f, 0.5f), new Vector3(1f, 0f, 1f), false);
            // Already in lane 1, the lever reaches the requested gear position.
            Assert.Equal(new Vector3(1f, 0f, 1f), into);
            // The reverse lane opens only at its one end.
            Assert.Equal(0.6f, VehicleInteractionMath.ProjectGate(new Vector3(2f, 0f, 0.5f), new Vector3(2f, 0f, 1f), false).z, 4);
        }

        [Fact]
        public void SmoothInputAndStallDelayFollowTheirRules()
        {
            // Rising uses the fourth argument as the time constant: 1 − e^(−0.3/0.1) ≈ 0.95.
            Assert.Equal(0.95f, VehicleInteractionMath.SmoothInput(0f, 1f, 0.3f, 0.1f, 1f), 2);
            // Falling uses the fifth: e^(−0.3/1).
            Assert.Equal((float)Math.Exp(-0.3), VehicleInteractionMath.SmoothInput(1f, 0f, 0.3f, 0.1f, 1f), 4);
            // A negative step leaves the value unchanged.
            Assert.Equal(0.5f, VehicleInteractionMath.SmoothInput(0.5f, 1f, -1f, 0.1f, 1f));

            // A false first flag or a true second flag gives no delay.
            Assert.Equal(0f, VehicleInteractionMath.StallDelay(false, false, 2, 100f, 800f, 100f, 100f, 6000f, false, false));
            Assert.Equal(0f, VehicleInteractionMath.StallDelay(true, true, 2, 100f, 800f, 100f, 100f, 6000f, false, false));
            Assert.Equal(0.4f, VehicleInteractionMath.StallDelay(true, false, 3, 5000f, 800f, 100f, 7000f, 6000f, false, true));
            // Only the fourth argument differs from the 0.9 case below: 700 instead of 100 gives
            // zero.
            Assert.Equal(0f, VehicleInteractionMath.StallDelay(true, false, 2, 700f, 800f, 100f, 100f, 6000f, false, false));
            // In gear 1 a delay comes only with the ninth flag set (1.2). Without it, gear 1 gives
            // zero.
            Assert.Equal(1.2f, VehicleInteractionMath.StallDelay(true, false, 1, 100f, 800f, 100f, 100f, 6000f, true, false));
            Assert.Equal(0.9f, VehicleInteractionMath.StallDelay(true, false, 2, 100f, 800f, 100f, 100f, 6000f, false, false));
            // Dropping the seventh argument from 100 to 10 doubles the gear 2 delay from 0.9 to
            // 1.8.
            Assert.Equal(1.8f, VehicleInteractionMath.StallDelay(true, false, 2, 100f, 800f, 10f, 100f, 6000f, false, false));
            Assert.Equal(0f, VehicleInteractionMath.StallDelay(true, false, 1, 100f, 800f, 100f, 100f, 6000f, false, false));
        }
    }
}
