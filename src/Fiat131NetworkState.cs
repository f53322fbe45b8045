/*
 * Packs vehicle state into a BinaryWriter (little-endian) byte stream: magic, version 2, layout,
 * gear, a flag byte, twelve floats, three vectors, a pose count, then a position and quaternion
 * per pose. TryDecode reads version 1 or 2, requires the caller's layout and pose count,
 * range-checks every float, rejects trailing bytes, and reports failure by returning false.
 */
using System;
using System.IO;
using UnityEngine;
namespace PrineRen{public sealed class Fiat131NetworkState{
public const uint Magic=0x3133464A;public const byte Version=2;
public int layout;public int gear;public bool engine,starting,handbrake,gripping,occupied,brakesLocked;
public float rpm,clutch,throttle,brake,steer,rotation,hbPull,keyAngle,lightAngle,shiftTime,ignitionAge,speed;
public Vector3 gate,velocity,angularVelocity;public Vector3[]positions;public Quaternion[]rotations;
public byte[]Encode(){using(var stream=new MemoryStream())using(var w=new BinaryWriter(stream)){
 w.Write(Magic);w.Write(Version);w.Write(layout);w.Write((sbyte)gear);
 // Six flag bits are used. Version 1 lacks brakesLocked, so decoding reserves bits 5–7 for it and
 // bits 6–7 for version 2.
 w.Write((byte)((engine?1:0)|(starting?2:0)|(handbrake?4:0)|(gripping?8:0)|(occupied?16:0)|(brakesLocked?32:0)));
 foreach(float x in new[]{rpm,clutch,throttle,brake,steer,rotation,hbPull,keyAngle,lightAngle,shiftTime,ignitionAge,speed}){w.Write(x);}
 Write(w,gate);Write(w,velocity);Write(w,angularVelocity);w.Write((byte)positions.Length);
 for(int i=0;i<positions.Length;i++){Write(w,positions[i]);var q=rotations[i];w.Write(q.x);w.Write(q.y);w.Write(q.z);w.Write(q.w);}
 return stream.ToArray();}}
static void Write(BinaryWriter w,Vector3 v){w.Write(v.x);w.Write(v.y);w.Write(v.z);}
static float Read(BinaryReader r,float lo,float hi){float x=r.ReadSingle();if(float.IsNaN(x)||float.IsInfinity(x)||x<lo||x>hi)throw new FormatException();return x;}
static Vector3 ReadVector(BinaryReader r,float limit){return new Vector3(Read(r,-limit,limit),Read(r,-limit,limit),Read(r,-limit,limit));}
public static bool TryDecode(byte[]bytes,int expectedLayout,int expectedPoses,out Fiat131NetworkState value){value=null;
 // 96 bytes is a state with zero poses: 11 header bytes, 48 for the twelve floats, 36 for the
 // three vectors, plus the count byte. Each pose adds 28 bytes.
 if(bytes==null||bytes.Length<96||bytes.Length>2048)return false;
 try{using(var stream=new MemoryStream(bytes))using(var r=new BinaryReader(stream)){
  if(r.ReadUInt32()!=Magic)return false;byte version=r.ReadByte();if(version!=1&&version!=2)return false;var x=new Fiat131NetworkState();x.layout=r.ReadInt32();
  // Gear -2 or 0 to 5 is accepted; -1 is rejected.
  if(x.layout!=expectedLayout)return false;x.gear=r.ReadSByte();if(x.gear!=-2&&(x.gear<0||x.gear>5))return false;byte flags=r.ReadByte();byte reserved=(byte)(version==1?224:192);if((flags&reserved)!=0)return false;
  x.brakesLocked=version>=2&&(flags&32)!=0;x.engine=(flags&1)!=0;x.starting=(flags&2)!=0;x.handbrake=(flags&4)!=0;x.gripping=(flags&8)!=0;x.occupied=(flags&16)!=0;x.rpm=Read(r,0f,30000f);x.clutch=Read(r,0f,1f);x.throttle=Read(r,0f,1f);x.brake=Read(r,0f,1f);x.steer=Read(r,-1f,1f);x.rotation=Read(r,-1080f,1080f);x.hbPull=Read(r,0f,1f);x.keyAngle=Read(r,-360f,360f);x.lightAngle=Read(r,-360f,360f);x.shiftTime=Read(r,0f,2f);x.ignitionAge=Read(r,0f,30f);x.speed=Read(r,0f,500f);
  x.gate=ReadVector(r,3f);x.velocity=ReadVector(r,500f);x.angularVelocity=ReadVector(r,100f);int count=r.ReadByte();if(count!=expectedPoses||count>64)return false;x.positions=new Vector3[count];x.rotations=new Quaternion[count];
  // Each component must lie within ±1.01 and the squared length within 0.9–1.1, which allows small
  // rounding drift.
  for(int i=0;i<count;i++){x.positions[i]=ReadVector(r,1000f);Quaternion q=new Quaternion(Read(r,-1.01f,1.01f),Read(r,-1.01f,1.01f),Read(r,-1.01f,1.01f),Read(r,-1.01f,1.01f));float sqrMag=q.x*q.x+q.y*q.y+q.z*q.z+q.w*q.w;if(sqrMag<0.9f||sqrMag>1.1f)return false;x.rotations[i]=q;}
  // Truncated input raises EndOfStreamException, an IOException, so it returns false like leftover
  // bytes do.
  if(stream.Position!=stream.Length)return false;value=x;return true;}}
 catch(FormatException){return false;}catch(IOException){return false;}
}
}}
