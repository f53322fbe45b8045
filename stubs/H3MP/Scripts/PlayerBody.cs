// Stand-in for the multiplayer mod's body of another player: its colliders sit under it, and its head
// and hands follow the targets set here. A plain stand-in holding state.
using UnityEngine;

namespace H3MP.Scripts
{
    public class PlayerBody : MonoBehaviour
    {
        public Transform headToFollow;
        public Transform[] handsToFollow;
    }
}
