// Stand-in for the multiplayer mod's client-side sending. Nothing goes on a wire: each packet sent is
// kept, as a copy of its bytes ready to read from the start, so a test can read what went out.
using System.Collections.Generic;
using UnityEngine;

namespace H3MP.Networking
{
    public class ClientSend
    {
        /// <summary>Copies of the packets sent to the server, in order.</summary>
        public static readonly List<Packet> sent = new List<Packet>();

        static ClientSend() { EngineLoop.Resetting += () => sent.Clear(); }

        public static void SendTCPData(Packet packet, bool custom)
        {
            sent.Add(new Packet(packet.ToArray()));
        }
    }
}
