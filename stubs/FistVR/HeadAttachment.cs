// Stand-in for the game's head-mounted attachment (namespace FistVR): a plain stand-in that holds
// the mount's articulation state; ToggleFlip turns it between down and up.
namespace FistVR
{
    public class HeadAttachment : FVRPhysicalObject
    {
        public enum MountArticulationState
        {
            Down,
            Up
        }

        public MountArticulationState MAState = MountArticulationState.Down;

        public void ToggleFlip()
        {
            MAState = MAState == MountArticulationState.Down ? MountArticulationState.Up : MountArticulationState.Down;
        }
    }
}
