/*
 * Serializes a seat message as an int32 marker followed by player, vehicle and sequence int32s and
 * a seat byte, 17 bytes in all. When vehicle ≥ 0, four position/rotation pairs of seven floats
 * follow, adding 112 bytes for 129. Decode accepts only these two sizes, range-checks every field
 * and requires the stream to be fully consumed.
 */
using System;
using System.IO;
using UnityEngine;

namespace PrineRen
{
    /// <summary>Network message carrying a player's seat and the vehicle's seat transforms.</summary>
    public sealed class Fiat131SeatPose
    {
        public int player, vehicle, sequence;
        public byte seat;
        public Vector3[] positions = new Vector3[4];
        public Quaternion[] rotations = new Quaternion[4];

        /// <summary>
        /// With a negative vehicle only the 17-byte header is written. Otherwise positions and
        /// rotations must each hold at least four entries.
        /// </summary>
        public byte[] Encode()
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write(827543622);
                bw.Write(player);
                bw.Write(vehicle);
                bw.Write(sequence);
                bw.Write(seat);
                if (vehicle >= 0)
                    for (int i = 0; i < 4; i++)
                    {
                        Vector3 v = positions[i];
                        Quaternion q = rotations[i];
                        bw.Write(v.x); bw.Write(v.y); bw.Write(v.z);
                        bw.Write(q.x); bw.Write(q.y); bw.Write(q.z); bw.Write(q.w);
                    }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Out-of-range, NaN or infinite floats throw FormatException, which Decode turns into a
        /// false result.
        /// </summary>
        private static float Read(BinaryReader r, float limit)
        {
            float value = r.ReadSingle();
            if (float.IsNaN(value) || float.IsInfinity(value) || Math.Abs(value) > limit)
                throw new FormatException();
            return value;
        }

        public static bool Decode(byte[] bytes, out Fiat131SeatPose pose)
        {
            pose = null;
            if (bytes == null || (bytes.Length != 17 && bytes.Length != 129)) return false;
            try
            {
                using (var ms = new MemoryStream(bytes))
                using (var br = new BinaryReader(ms))
                {
                    if (br.ReadInt32() != 827543622) return false;
                    var p = new Fiat131SeatPose();
                    p.player = br.ReadInt32();
                    p.vehicle = br.ReadInt32();
                    p.sequence = br.ReadInt32();
                    p.seat = br.ReadByte();
                    // Player must be non-negative, vehicle −1 or above, and seat 0–15.
                    if (p.player < 0 || p.vehicle < -1 || p.seat > 15) return false;
                    if (p.vehicle >= 0)
                        for (int i = 0; i < 4; i++)
                        {
                            p.positions[i] = new Vector3(Read(br, 12f), Read(br, 12f), Read(br, 12f));
                            // Components are bounded by 1.01 and the squared length must lie in
                            // 0.90–1.10, so only near-unit rotations pass; they are stored without
                            // normalizing.
                            var q = new Quaternion(Read(br, 1.01f), Read(br, 1.01f), Read(br, 1.01f), Read(br, 1.01f));
                            float sqrMag = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
                            if (sqrMag < 0.90f || sqrMag > 1.10f) return false;
                            p.rotations[i] = q;
                        }
                    // Rejects size/content mismatches. With 129 bytes and vehicle −1, only the
                    // header is read, leaving 112 bytes unread. With 17 bytes and vehicle ≥ 0,
                    // reading runs past the end and the IOException yields false.
                    if (ms.Position != ms.Length) return false;
                    pose = p;
                    return true;
                }
            }
            catch (FormatException) { return false; }
            catch (IOException) { return false; }
        }

        /// <summary>
        /// Compares with wraparound. Example: candidate int.MinValue against previous int.MaxValue
        /// differs by 1 after overflow, so it counts as newer.
        /// </summary>
        public static bool Newer(int candidate, int previous) { return unchecked(candidate - previous) > 0; }
    }
}
