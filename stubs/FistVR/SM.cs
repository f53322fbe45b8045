// Stand-in for the game's sound manager (namespace FistVR). A plain stand-in: each sound asked for is
// kept in Played, with where it was asked for; nothing is heard. The list empties with the scene.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public static class SM
    {
        public static readonly List<KeyValuePair<AudioEvent, Vector3>> Played = new List<KeyValuePair<AudioEvent, Vector3>>();
        static SM() { EngineLoop.Resetting += () => Played.Clear(); }

        public static void PlayGenericSound(AudioEvent ev, Vector3 pos) { Played.Add(new KeyValuePair<AudioEvent, Vector3>(ev, pos)); }
    }
}
