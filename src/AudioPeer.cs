/*
 * Holds one peer parsed from a leader's list, keyed by Index. IsConnected is true only when
 * ConnectionState equals Online ignoring case, and false when the state was never set.
 */
using System;

namespace DRAVEVIA.CIU.Contexts
{
    internal class AudioPeer
    {
        public string Index { get; set; }
        public string Id { get; set; }
        public string Address { get; set; }
        public bool Leader { get; set; }
        public string ConnectionState { get; set; }

        private const string CONNECTION_ONLINE = "Online";

        public bool IsConnected()
        {
            return string.Equals(ConnectionState, CONNECTION_ONLINE, StringComparison.OrdinalIgnoreCase);
        }
    }
}
