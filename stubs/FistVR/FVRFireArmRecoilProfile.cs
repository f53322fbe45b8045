// Stand-in for the game's firearm recoil profile (namespace FistVR): it holds the per-shot recoil
// values a part reads.
namespace FistVR
{
    public class FVRFireArmRecoilProfile
    {
        public float ZLinearPerShot;
    }
}
