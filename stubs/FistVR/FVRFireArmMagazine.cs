// Stand-in for the game's firearm magazine (namespace FistVR): it holds its round count.
namespace FistVR
{
    public class FVRFireArmMagazine : FVRPhysicalObject
    {
        public int m_numRounds;
    }
}
