// Stand-in for the game's sound event (namespace FistVR): a plain stand-in; the clips it would hold
// are heard nowhere here, so it only names the sound handed to the sound manager.
namespace FistVR
{
    public class AudioEvent
    {
    }
}
