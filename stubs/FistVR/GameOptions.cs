// Stand-in for the game's player options (namespace FistVR): a plain stand-in that holds the
// simulation options the project's components read and write through GM.Options.
namespace FistVR
{
    public class GameOptions
    {
        public SimulationOptions SimulationOptions = new SimulationOptions();
    }

    public class SimulationOptions
    {
        public int ScopeRecursiveRendering;
    }
}
