// Stand-in for the multiplayer mod's host-side sending. Nothing goes on a wire: each packet sent is
// kept with its recipients, as a copy of its bytes ready to read from the start.
using System.Collections.Generic;
using UnityEngine;

namespace H3MP.Networking
{
    public class ServerSend
    {
        /// <summary>One packet the host sent: to the listed clients, leaving out excluding (-1 for none).</summary>
        public class Delivery
        {
            public Packet packet;
            public List<int> toClients;
            public int excluding;
        }

        /// <summary>What the host sent, in order.</summary>
        public static readonly List<Delivery> sent = new List<Delivery>();

        static ServerSend() { EngineLoop.Resetting += () => sent.Clear(); }

        public static void SendTCPDataToClients(Packet packet, List<int> toClients, int excluding, bool custom)
        {
            sent.Add(new Delivery { packet = new Packet(packet.ToArray()), toClients = new List<int>(toClients), excluding = excluding });
        }
    }
}
