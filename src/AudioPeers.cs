/*
 * Keeps parsed peers in insertion order and finds them by linear search with exact, case-sensitive
 * string comparison, returning the first match or null.
 */
using System.Collections.Generic;

namespace DRAVEVIA.CIU.Contexts
{
    internal class AudioPeers
    {
        private readonly List<AudioPeer> m_List = new List<AudioPeer>();

        public void AddPeer(AudioPeer peer)
        {
            m_List.Add(peer);
        }

        /// <summary>
        /// Returns an empty string when no peer has the address, and null when the matching peer
        /// had no Id line; RemovePeerAsync treats both as nothing to remove.
        /// </summary>
        public string GetPeerId(string address)
        {
            var peer = GetPeerByAddress(address);
            if (peer == null)
                return string.Empty;

            return peer.Id;
        }

        public AudioPeer GetPeerByIndex(string index)
        {
            foreach (var peer in m_List)
            {
                if (string.Equals(peer.Index, index))
                    return peer;
            }

            return null;
        }

        public AudioPeer GetPeerByAddress(string address)
        {
            foreach (var peer in m_List)
            {
                if (string.Equals(peer.Address, address))
                    return peer;
            }

            return null;
        }
    }
}
