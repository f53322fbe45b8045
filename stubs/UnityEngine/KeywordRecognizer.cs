// Stand-in for the Unity engine's Windows speech keyword recognizer (namespace
// UnityEngine.Windows.Speech). It keeps its phrases and whether it is started; nothing listens to a
// microphone. A phrase is "heard" only through StandInHear, which tests and the example call.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Windows.Speech
{
    public struct PhraseRecognizedEventArgs
    {
        public string text;
    }

    public delegate void PhraseRecognizedDelegate(PhraseRecognizedEventArgs args);

    public class KeywordRecognizer
    {
        static readonly List<KeywordRecognizer> all = new List<KeywordRecognizer>();
        static KeywordRecognizer() { EngineLoop.Resetting += () => all.Clear(); }

        readonly string[] keywords;
        bool running;

        public event PhraseRecognizedDelegate OnPhraseRecognized;

        public KeywordRecognizer(string[] keywords)
        {
            this.keywords = keywords.ToArray();
            all.Add(this);
        }

        public void Start() { running = true; }
        public void Stop() { running = false; }
        public void Dispose() { running = false; all.Remove(this); }

        /// <summary>
        /// Not Unity's: the stand-in's one way in for speech. Every started recognizer that holds the
        /// phrase raises OnPhraseRecognized with it, as if it had just been spoken.
        /// </summary>
        public static void StandInHear(string phrase)
        {
            foreach (KeywordRecognizer r in all.ToArray())
                if (r.running && r.keywords.Contains(phrase) && r.OnPhraseRecognized != null)
                    r.OnPhraseRecognized(new PhraseRecognizedEventArgs { text = phrase });
        }
    }
}
