// Stand-in for the game's sound manager (namespace FistVR): a plain stand-in that plays nothing and
// keeps the sounds it was asked to play (pooled or generic), so a result can be read back. Emptied with the scene.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum FVRPooledAudioType
    {
        UIChirp,
        GenericClose
    }

    public struct PlayedSound
    {
        public FVRPooledAudioType? type;
        public AudioEvent audioEvent;
    }

    public static class SM
    {
        /// <summary>The sounds played since the scene was last emptied, oldest first.</summary>
        public static readonly List<PlayedSound> Played = new List<PlayedSound>();

        static SM()
        {
            EngineLoop.Resetting += () => Played.Clear();
        }

        public static void PlayCoreSound(FVRPooledAudioType type, AudioEvent audioEvent, Vector3 position)
        {
            Played.Add(new PlayedSound { type = type, audioEvent = audioEvent });
        }

        public static void PlayGenericSound(AudioEvent audioEvent, Vector3 position)
        {
            Played.Add(new PlayedSound { audioEvent = audioEvent });
        }
    }
}
