// Stand-in for the multiplayer mod's entry type. A plain stand-in: a session is on while
// managerObject is set, and a custom packet that comes in is raised on GenericCustomPacketReceived.
using H3MP.Networking;
using UnityEngine;

namespace H3MP
{
    public class Mod
    {
        public delegate void CustomPacketReceived(int clientID, string identifier, Packet packet);

        /// <summary>Set while a session is on; null when there is none.</summary>
        public static GameObject managerObject;
        public static event CustomPacketReceived GenericCustomPacketReceived;

        static Mod() { EngineLoop.Resetting += () => { managerObject = null; GenericCustomPacketReceived = null; }; }

        /// <summary>
        /// Stand-in entry (tests and the example only): a custom packet has come in from clientID. As the
        /// mod does, its id and identifier are read off and the rest is handed to the event's handlers.
        /// </summary>
        public static void ReceiveCustomPacket(int clientID, Packet packet)
        {
            packet.ReadInt(true);
            string identifier = packet.ReadString(true);
            if (GenericCustomPacketReceived != null) GenericCustomPacketReceived(clientID, identifier, packet);
        }
    }
}
