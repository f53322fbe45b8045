// Plays the host's part for the night-vision knob: builds it as a prefab would hold it, turns the
// knob on, steps the loop and prints the fade-in, then turns it off and prints the fade-out.
using System;
using System.Globalization;
using FistVR;
using PrineRen;
using UnityEngine;

static class Program
{
    static void Main()
    {
        var goggles = new GameObject("NVG");
        var scope = new GameObject("Scope").AddComponent<PIPScope>();
        var hum = new GameObject("Hum").AddComponent<AudioSource>();
        var knobObject = new GameObject("PowerKnob");
        scope.transform.SetParent(goggles.transform);
        hum.transform.SetParent(goggles.transform);
        knobObject.transform.SetParent(goggles.transform);
        var knob = goggles.AddComponent<NVGKnob>();
        knob.scope = scope; knob.whing = hum; knob.powerknob = knobObject;
        EngineLoop.Step();

        Console.WriteLine("Knob turned to 30 degrees:");
        knobObject.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
        Print(knob, scope, hum, 60);

        Console.WriteLine("Knob turned back to 0 degrees:");
        knobObject.transform.localEulerAngles = Vector3.zero;
        Print(knob, scope, hum, 400);
    }

    static void Print(NVGKnob knob, PIPScope scope, AudioSource hum, int frames)
    {
        for (int i = 1; i <= frames; i++)
        {
            EngineLoop.Step();
            if (i % (frames / 8) == 0)
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "  t={0,5:F2}s  brightness={1:F3}  gain={2:F3}  hum volume={3:F4}  on={4}",
                    Time.time, scope.nvDef.nightVisionTargetBrightness, scope.nightVisionManualGainFactor, hum.volume, knob.started));
        }
    }
}
