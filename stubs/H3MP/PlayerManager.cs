// Stand-in for the multiplayer mod's record of one other player: the scene and instance they are in
// and their avatar. A plain stand-in holding state.
using H3MP.Scripts;
using UnityEngine;

namespace H3MP
{
    public class PlayerManager : MonoBehaviour
    {
        public string scene = "";
        public int instance;
        public PlayerAvatar playerBody;
    }

    /// <summary>A player's avatar; its physical body is the part that follows head and hand targets.</summary>
    public class PlayerAvatar
    {
        public PlayerBody physicalPlayerBody;
    }
}
