// Stand-in for the game's open-bolt gun (namespace FistVR): it holds whether its sear is engaged
// (holding the bolt back) or released.
namespace FistVR
{
    public class OpenBoltReceiver : FVRFireArm
    {
        public bool IsSeerEngaged = true;
        public void ReleaseSeer() { IsSeerEngaged = false; }
        public void EngageSeer() { IsSeerEngaged = true; }
    }
}
