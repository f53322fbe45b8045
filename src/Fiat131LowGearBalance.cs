/*
 * Gives two 0-to-1 weights for low-gear balance: Initiation peaks in first gear at forward speed
 * 5–12 with pedal and steering, and Recovery grows in second gear with speed and slip angle.
 */
using System;
namespace PrineRen{public static class Fiat131LowGearBalance{
/// <summary>
/// A clamped linear ramp: Ramp(2,5,3.5) is 0.5.
/// </summary>
static float Ramp(float a,float b,float value){return Math.Max(0f,Math.Min(1f,(value-a)/(b-a)));}
public static float Initiation(int gear,float forward,float pedal,float steering,bool driving,bool handbrake){if(gear!=1||!driving||handbrake||forward<=0f)return 0f;return Ramp(2f,5f,forward)*(1f-Ramp(12f,17f,forward))*Ramp(0.4f,0.85f,pedal)*Ramp(0.12f,0.45f,Math.Abs(steering));}
public static float Recovery(int gear,float forward,float slipDegrees,bool driving,bool handbrake){if(gear!=2||!driving||handbrake||forward<=0f)return 0f;return Ramp(3f,7f,forward)*Ramp(14f,32f,Math.Abs(slipDegrees));}
}}
