// Stand-in for the multiplayer mod's session state: the local player's ID, the players in the session
// by ID, and the scene and instance the local player is in. A plain stand-in holding state.
using System.Collections.Generic;
using UnityEngine;

namespace H3MP
{
    public class GameManager
    {
        public static int ID;
        public static Dictionary<int, PlayerManager> players = new Dictionary<int, PlayerManager>();
        public static string scene = "";
        public static int instance;

        static GameManager() { EngineLoop.Resetting += () => { ID = 0; players.Clear(); scene = ""; instance = 0; }; }
    }
}
