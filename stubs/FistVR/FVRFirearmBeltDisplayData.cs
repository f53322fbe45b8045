// Stand-in for the game's ammunition belt shown on a belt-fed gun (namespace FistVR): it holds the
// rounds on the belt; RemoveRound takes one off.
namespace FistVR
{
    public class FVRFirearmBeltDisplayData
    {
        public int m_roundsOnBelt;
        public void RemoveRound(bool b)
        {
            if (m_roundsOnBelt > 0) m_roundsOnBelt--;
        }
    }
}
