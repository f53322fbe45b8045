// Stand-in placeholders: the project's files import these namespaces (mod loader, mod panels, other
// mods' scripts, the VR runtime) but use nothing from them. One internal class each makes them
// importable; nothing calls them.
namespace BepInEx { internal class Placeholder { } }
namespace BepInEx.Configuration { internal class Placeholder { } }
namespace BepInEx.Logging { internal class Placeholder { } }
namespace Sodalite.Api { internal class Placeholder { } }
namespace Sodalite.UI { internal class Placeholder { } }
namespace Sodalite.ModPanel { internal class Placeholder { } }
namespace OpenScripts2 { internal class Placeholder { } }
namespace Valve.VR { internal class Placeholder { } }
namespace Valve.VR.InteractionSystem { internal class Placeholder { } }
namespace H3VRUtilitiesVehicles { internal class Placeholder { } }
namespace Packer.NetworkingTools { internal class Placeholder { } }
namespace UnityEngine.Events { internal class Placeholder { } }
namespace UnityEngine.Windows.Speech { internal class Placeholder { } }
