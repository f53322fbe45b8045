// Stand-in for the game's sound event (namespace FistVR): a sound a part hands to the game's sound
// manager to play. It holds nothing here.
namespace FistVR
{
    public class AudioEvent
    {
    }
}
