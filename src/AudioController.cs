/*
 * Moves one amplifier between four station leaders over HTTP, keeping it grouped with at most one
 * station. GroupAsync queries every station in parallel and caches the packed result in Status. It
 * then removes the amplifier from each station where it is grouped and adds it to one station
 * chosen from the command. A time gate and an interlocked counter keep calls spaced out and one at
 * a time. The remove and add helpers rethrow with context, so the first failure ends the sequence.
 */
using System;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;

namespace DRAVEVIA.CIU.Contexts
{
    internal class AudioController
    {
        /// <summary>
        /// Set at construction, so a call arriving within SetInterval milliseconds of construction
        /// is also refused.
        /// </summary>
        private DateTime m_GroupTime = DateTime.Now;
        /// <summary>
        /// Zero when idle; only the caller that raises it from 0 to 1 runs a grouping, and the
        /// finally block puts it back to 0.
        /// </summary>
        private int m_UpdateFlag;

        public string Name { get; set; }
        public byte Status { get; set; }
        public AudioBridge Bridge_Amplifier { get; set; }
        public AudioBridge Bridge_ACOC { get; set; }
        public AudioBridge Bridge_ROC { get; set; }
        public AudioBridge Bridge_CABIN { get; set; }
        public AudioBridge Bridge_LROS { get; set; }
        public int SetInterval { get; set; }
        public Xlogger Logger { get; set; }

        public async void GroupAsync(byte status)
        {
            // E.g. with SetInterval 2000, if the previous attempt finished 500 ms ago, 500 < 2000
            // and the request is dropped rather than queued.
            if ((DateTime.Now - m_GroupTime).TotalMilliseconds < SetInterval)
            {
                Logger.Debug($"{Name}:Group deny, too often.");
                return;
            }

            if (Interlocked.Increment(ref m_UpdateFlag) != 1)
            {
                Logger.Debug($"{Name}:Group deny, grouping {m_UpdateFlag}.");
                return;
            }

            try
            {
                Logger.Debug($"{Name}:Group start.");

                Status = await GetStatusAsync();
                // The low four bits are the grouped flags for ACOC, ROC, CABIN and LROS; the
                // connected flags in the high bits are masked off so they cannot spoil the
                // equality check below.
                var current = (byte)(Status & 0x0F);

                Logger.Debug($"{Name}:Get peer status success, current:{Status}-{current},command:{status}.");

                if (status == current)
                {
                    return;
                }

                // Every station currently holding the amplifier is cleared first. E.g. current
                // 0x02 with command 0x04 removes the amplifier from ROC and then adds it to CABIN.
                if (ByteUtils.GetBit2(current, 0)) await RemovePeerAsync(Bridge_ACOC);
                if (ByteUtils.GetBit2(current, 1)) await RemovePeerAsync(Bridge_ROC);
                if (ByteUtils.GetBit2(current, 2)) await RemovePeerAsync(Bridge_CABIN);
                if (ByteUtils.GetBit2(current, 3)) await RemovePeerAsync(Bridge_LROS);

                // Only the lowest set command bit is applied: command 0x05 adds to ACOC alone, and
                // command 0 leaves the amplifier in no group.
                if (ByteUtils.GetBit2(status, 0)) await AddPeerAsync(Bridge_ACOC);
                else if (ByteUtils.GetBit2(status, 1)) await AddPeerAsync(Bridge_ROC);
                else if (ByteUtils.GetBit2(status, 2)) await AddPeerAsync(Bridge_CABIN);
                else if (ByteUtils.GetBit2(status, 3)) await AddPeerAsync(Bridge_LROS);

                Logger.Debug($"{Name}:Group success.");
            }
            catch (Exception ex)
            {
                Logger.Warn($"{Name}:Group fail.", ex);
            }
            finally
            {
                // The reset and timestamp run on success, on failure and on the no-change return
                // alike, so the next interval counts from the end of this attempt.
                m_UpdateFlag = 0;
                m_GroupTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Looks up the amplifier's peer id in the leader's list; if the amplifier is not listed
        /// there, nothing is removed. Any failure is wrapped with both hosts and rethrown, so
        /// GroupAsync skips its remaining steps and logs a warning.
        /// </summary>
        private async Task RemovePeerAsync(AudioBridge leader)
        {
            if (leader == null)
                return;

            try
            {
                var peers = await AudioInterface.GetAudioPeers(leader, Logger);
                var peerId = peers.GetPeerId(Bridge_Amplifier.Host);
                if (string.IsNullOrEmpty(peerId))
                    return;

                await AudioInterface.Http_RemovePeer(leader, peerId, Logger);

                Logger.Info($"{Name}:Remove peer {Bridge_Amplifier.Host} from {leader.Host} success.");
            }
            catch (Exception ex)
            {
                throw new Exception($"{Name}:Remove peer {Bridge_Amplifier.Host} from {leader.Host} fail, {ex.Message}.", ex);
            }
        }

        private async Task AddPeerAsync(AudioBridge leader)
        {
            if (leader == null)
                return;

            try
            {
                var content = await AudioInterface.Http_AddPeer(leader, Bridge_Amplifier, Logger);
                Logger.Info($"{Name}:Add peer {Bridge_Amplifier.Host} to {leader.Host} success, http_content:{(string.IsNullOrEmpty(content) ? "" : content.Trim('\n'))}");
            }
            catch (Exception ex)
            {
                throw new Exception($"Add peer {Bridge_Amplifier.Host} to {leader.Host} fail, {ex.Message}.", ex);
            }
        }

        /// <summary>
        /// The four queries run concurrently, and Result is read only after WhenAll, so it does not
        /// block. Bits 0 to 3 are grouped flags and bits 4 to 7 connected flags; e.g. ROC grouped
        /// but offline yields 0x02.
        /// </summary>
        private async Task<byte> GetStatusAsync()
        {
            var acoc = GetAudioBridgeStatusAsync(Bridge_ACOC);
            var roc = GetAudioBridgeStatusAsync(Bridge_ROC);
            var cabin = GetAudioBridgeStatusAsync(Bridge_CABIN);
            var lors = GetAudioBridgeStatusAsync(Bridge_LROS);
            await Task.WhenAll(acoc, roc, cabin, lors);

            byte res = 0x00;
            // Every station holding the amplifier sets its bits, so the result may show several
            // stations. E.g. ACOC grouped and connected gives 0x11.
            if (acoc.Result.Grouped)
            {
                res = ByteUtils.SetBit(res, 0x00);
                if (acoc.Result.Connected) res = ByteUtils.SetBit(res, 0x04);
            }
            if (roc.Result.Grouped)
            {
                res = ByteUtils.SetBit(res, 0x01);
                if (roc.Result.Connected) res = ByteUtils.SetBit(res, 0x05);
            }
            if (cabin.Result.Grouped)
            {
                res = ByteUtils.SetBit(res, 0x02);
                if (cabin.Result.Connected) res = ByteUtils.SetBit(res, 0x06);
            }
            if (lors.Result.Grouped)
            {
                res = ByteUtils.SetBit(res, 0x03);
                if (lors.Result.Connected) res = ByteUtils.SetBit(res, 0x07);
            }

            return res;
        }

        /// <summary>
        /// A missing bridge, a null list, an unlisted amplifier and any exception all give None. An
        /// unreachable station therefore looks ungrouped, and GroupAsync will not try to remove the
        /// amplifier from it.
        /// </summary>
        private async Task<AudioBridgeStatus> GetAudioBridgeStatusAsync(AudioBridge leader)
        {
            if (leader == null)
                return AudioBridgeStatus.None;

            try
            {
                var peers = await AudioInterface.GetAudioPeers(leader, Logger);
                if (peers == null)
                    return AudioBridgeStatus.None;

                var peer = peers.GetPeerByAddress(Bridge_Amplifier.Host);
                if (peer == null)
                    return AudioBridgeStatus.None;

                return new AudioBridgeStatus
                {
                    Connected = peer.IsConnected(),
                    Grouped = true
                };
            }
            catch (Exception ex)
            {
                Logger.Debug($"{Name}:Get peer status from leader fail, peer:{Bridge_Amplifier.Host},leader:{leader.Host}.", ex);
                return AudioBridgeStatus.None;
            }
        }

        public object Dumpsys()
        {
            dynamic res = new ExpandoObject();
            res.Status = Status;
            return res;
        }

        private struct AudioBridgeStatus
        {
            public bool Connected;
            public bool Grouped;

            public static readonly AudioBridgeStatus None = new AudioBridgeStatus
            {
                Connected = false,
                Grouped = false
            };
        }
    }
}
