/*
 * Talks to a station leader over HTTP GET, sending the leader's user name and password with each
 * request. GetAudioPeers fetches the leader's peer list as plain text and folds its lines into an
 * AudioPeers collection. Each line starting with Peer_ is tried as a configuration line first, and
 * as a connection-status line only when that parser declines it. Lines with the same peer index
 * merge into one AudioPeer whatever order they arrive in. The fetch, remove and add calls throw on
 * any status other than 200.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;

namespace DRAVEVIA.CIU.Contexts
{
    internal static class AudioInterface
    {
        public static async Task<AudioPeers> GetAudioPeers(AudioBridge leader, Xlogger logger)
        {
            var stream = await Http_GetAudioPeers(leader, logger);
            logger.Debug($"Get peers from {leader.Host} success.");

            //解析
            var peers = new AudioPeers();
            using (var sr = new StreamReader(stream))
            {
                // Reads until the stream is exhausted.
                while (sr.Peek() >= 0)
                {
                    var line = sr.ReadLine();
                    if (!line.StartsWith("Peer_"))
                        continue;

                    // Each parser returns false only when the line lacks its marker, so a
                    // malformed configuration line is still consumed and never reaches the status
                    // parser.
                    if (!ParseConfiguration(peers, line))
                        ParseConnectionStatus(peers, line);
                }

                return peers;
            }
        }

        public static async Task<Stream> Http_GetAudioPeers(AudioBridge leader, Xlogger logger)
        {
            using (var handler = new HttpClientHandler { Credentials = new NetworkCredential(leader.UserName, leader.Password) })
            using (var client = new HttpClient(handler))
            {
                var cmd = new Uri($"http://{leader.Host}/vapix/audiorelay?format=simple&action=axar:GetAudioPeers");
                logger.Debug($"Try get peers:{cmd.AbsoluteUri}");

                var response = await client.GetAsync(cmd.AbsoluteUri);
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new Exception($"Get peers from {leader.Host} fail, http status code is {response.StatusCode}.");

                return await response.Content.ReadAsStreamAsync();
            }
        }

        public static async Task Http_RemovePeer(AudioBridge leader, string peerId, Xlogger logger)
        {
            using (var handler = new HttpClientHandler { Credentials = new NetworkCredential(leader.UserName, leader.Password) })
            using (var client = new HttpClient(handler))
            {
                var cmd = new Uri($"http://{leader.Host}/vapix/audiorelay?format=simple&action=axar:RemoveAudioPeer&AudioPeerId=" + peerId);
                logger.Debug($"Try remove:{cmd.AbsoluteUri}");

                var response = await client.GetAsync(cmd.AbsoluteUri);
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new Exception($"Fail, http status code is {response.StatusCode}.");
            }
        }

        public static async Task<string> Http_AddPeer(AudioBridge leader, AudioBridge peer, Xlogger logger)
        {
            using (var handler = new HttpClientHandler { Credentials = new NetworkCredential(leader.UserName, leader.Password) })
            using (var client = new HttpClient(handler))
            {
                // The name and user are escaped, while the host is inserted as is. The password is
                // appended separately so that the logged URI below carries *** in its place.
                var query = $"http://{leader.Host}/vapix/audiorelay?format=simple&action=axar:SetAudioPeerConfiguration&Configuration_Name={Uri.EscapeDataString(peer.Name)}&Configuration_Address_IPAddress={peer.Host}&Configuration_Credentials_User={Uri.EscapeDataString(peer.UserName)}&Configuration_Credentials_Password=";
                var cmd = new Uri(query + Uri.EscapeDataString(peer.Password));
                logger.Debug($"Try add:{new Uri(query + "***").AbsoluteUri}");

                var response = await client.GetAsync(cmd.AbsoluteUri);
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new Exception($"Fail, http status code is {response.StatusCode}.");

                // The response body is returned so the caller can log it.
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Tracing the line shown below: splitting on _ConnectionStatus gives Peer_2 and ="Online".
        /// The first part splits on underscores into Peer and 2, and the second splits on quotes
        /// into = and Online, so peer 2 gets the state Online.
        /// </summary>
        private static bool ParseConnectionStatus(AudioPeers peers, string line)
        {
            var ss = line.Split(new[] { "_ConnectionStatus" }, StringSplitOptions.RemoveEmptyEntries);
            if (ss.Length < 2)
                return false;

            var s0 = ss[0].Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

            //Peer_2_ConnectionStatus="Online"
            if (s0.Length != 2)
                return true;

            var s1 = ss[1].Split(new[] { '"' }, StringSplitOptions.RemoveEmptyEntries);
            if (s1.Length != 2)
                return true;

            var peer = peers.GetPeerByIndex(s0[1]);
            if (peer == null)
            {
                peer = new AudioPeer { Index = s0[1] };
                peers.AddPeer(peer);
            }

            peer.ConnectionState = s1[1];
            return true;
        }

        /// <summary>
        /// E.g. Peer_3_Configuration_Id="x" splits into Peer_3 and Id="x"; the quote split then
        /// gives Id= and x, so peer 3's Id becomes x. Leader values are unquoted, as in
        /// Leader=true, so they are split on '=' instead.
        /// </summary>
        private static bool ParseConfiguration(AudioPeers peers, string line)
        {
            var ss = line.Split(new[] { "_Configuration_" }, StringSplitOptions.RemoveEmptyEntries);
            if (ss.Length < 2)
                return false;

            var s0 = ss[0].Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

            if (s0.Length != 2)
                return true;

            string[] s1;
            if (ss[1].StartsWith("Leader="))
                s1 = ss[1].Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

            else
                s1 = ss[1].Split(new[] { '"' }, StringSplitOptions.RemoveEmptyEntries);

            if (s1.Length != 2)
                return true;

            // The peer is created before the key is checked, so a well-formed line with an
            // unrecognised key still adds an empty entry for its index.
            var peer = peers.GetPeerByIndex(s0[1]);
            if (peer == null)
            {
                peer = new AudioPeer { Index = s0[1] };
                peers.AddPeer(peer);
            }

            // Matching is by prefix, so any key beginning with Id sets the Id.
            if (ss[1].StartsWith("Id"))
            {
                peer.Id = s1[1];
                return true;
            }

            if (ss[1].StartsWith("Address_IPAddress"))
            {
                peer.Address = s1[1];
                return true;
            }

            if (ss[1].StartsWith("Leader"))
            {
                // Convert.ToBoolean accepts true or false in any letter case and throws on
                // anything else, which fails the whole GetAudioPeers call.
                peer.Leader = Convert.ToBoolean(s1[1]);
                return true;
            }

            return true;
        }
    }
}
