// Stand-in for the game's flip-sight handle (namespace FistVR): a plain stand-in that holds which
// aperture the flipper rests on (the large one until it is flipped).
namespace FistVR
{
    public class AR15HandleSightFlipper : FVRInteractiveObject
    {
        public bool m_isLargeAperture = true;
    }
}
