// Stand-in for the multiplayer mod's tracked-item component: it ties a scene object to its shared
// data and holds the functions the mod calls to write (controller) or apply (others) the item's
// custom data. A plain stand-in holding state.
using FistVR;
using UnityEngine;

namespace H3MP.Tracking
{
    public class TrackedItem : MonoBehaviour
    {
        /// <summary>Called on the controller's side to write the item's custom data; true when written.</summary>
        public delegate bool UpdateData();
        /// <summary>Called on the other peers with the custom data received; true when applied.</summary>
        public delegate bool UpdateDataWithGiven(byte[] newData);

        public TrackedItemData itemData;
        public MonoBehaviour dataObject;
        public UpdateData updateFunc;
        public UpdateDataWithGiven updateGivenFunc;
        public FVRPhysicalObject physicalItem;
    }
}
