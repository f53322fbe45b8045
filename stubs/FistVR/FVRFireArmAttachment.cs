// Stand-in for the game's firearm attachment and its mount (namespace FistVR): a plain stand-in that
// holds the mount an attachment is on (null when off) and the object that mount belongs to.
using UnityEngine;

namespace FistVR
{
    public class FVRFireArmAttachment : FVRPhysicalObject
    {
        public FVRFireArmAttachmentMount curMount;
    }

    public class FVRFireArmAttachmentMount : MonoBehaviour
    {
        public FVRPhysicalObject MyObject;
    }
}
