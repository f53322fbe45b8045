// Stand-in for the multiplayer mod's shared data of one tracked item: its ID, last received pose,
// parent, custom data and which player controls it. A plain stand-in holding state.
using UnityEngine;

namespace H3MP.Tracking
{
    public class TrackedItemData
    {
        /// <summary>-1 until the session gives the item its ID.</summary>
        public int trackedID = -1;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        /// <summary>Tracked ID of the item this one is attached to, -1 for none.</summary>
        public int parent = -1;
        public byte[] data;
        public bool underActiveControl;
        /// <summary>ID of the player who controls the item.</summary>
        public int controller { get; set; }

        /// <summary>Makes the local player the controller at once (the callers pass null).</summary>
        public void TakeControlRecursive(object requester)
        {
            controller = GameManager.ID;
        }
    }
}
