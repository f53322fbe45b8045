// Stand-in for the multiplayer mod's networking thread state: whether this peer hosts the session.
using UnityEngine;

namespace H3MP.Networking
{
    public class ThreadManager
    {
        public static bool host;

        static ThreadManager() { EngineLoop.Resetting += () => host = false; }
    }
}
