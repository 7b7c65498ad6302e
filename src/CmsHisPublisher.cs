/*
 * Replays messages stored by Historian to the channel, one message per worker cycle, rather than
 * taking messages from callers. WorkFunc sends the current entry of the in-memory HistorianBuffer.
 * When no entry is left, it calls LoadHistorianBuffer: on one cycle this deletes the finished
 * file, and on a later cycle it loads the next file. Index advances only after Publish succeeds,
 * so a failed send is retried with the same message on the next cycle.
 */
using System;
using System.Collections.Generic;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    internal class CmsHisPublisher : Publisher
    {
        #region Buffer

        /// <summary>
        /// Holds one historian file's messages and the position of the next one to send; a null
        /// Buffer means no file is loaded.
        /// </summary>
        private class HistorianBuffer
        {
            public List<byte[]> Buffer { get; set; }
            public int Index { get; set; }
            public string File { get; set; }

            public void Clear()
            {
                Buffer = null;
                Index = 0;
                File = string.Empty;
            }

            /// <summary>
            /// Returns null both when no file is loaded and when Index has passed the end, e.g.
            /// Count 3 and Index 3; LoadHistorianBuffer tells the cases apart by Buffer.
            /// </summary>
            public byte[] GetCurrent()
            {
                if (Buffer == null)
                {
                    return null;
                }

                if (Index >= Buffer.Count)
                {
                    return null;
                }

                return Buffer[Index];
            }
        }

        #endregion

        private readonly HistorianBuffer m_Buffer;

        public CmsHisPublisher()
        {
            m_Buffer = new HistorianBuffer();
        }

        public override void Initialize()
        {
        }

        public override int GetBufferdCount()
        {
            return 0;
        }

        public override void ClearBuffer(bool onlyCanDiscard)
        {
            // HIS Message can not discard.
        }

        /// <summary>
        /// Messages reach this publisher only through historian files, so outside buffering is
        /// rejected.
        /// </summary>
        public override void BufferMessage(MsgBase message)
        {
            throw new NotImplementedException("Imposible, not support for his message.");
        }

        protected override void HistorianFlush()
        {
        }

        protected override void WorkFunc()
        {
            if (!PublisherChannel.IsConnected())
            {
                return;
            }

            var content = m_Buffer.GetCurrent();
            if (content == null)
            {
                LoadHistorianBuffer();
                return;
            }

            try
            {
                PublisherChannel.Publish(TransId, content);
                m_Buffer.Index++;
            }
            catch (Exception ex)
            {
                Logger.Warn("Publish message fail.", ex);
            }
        }

        /// <summary>
        /// An exhausted buffer is deleted and cleared, and the method returns, so the next file is
        /// read on a later cycle. Clearing happens even when the delete fails, so a file still on
        /// disk can be read again from its start.
        /// </summary>
        private void LoadHistorianBuffer()
        {
            if (m_Buffer.Buffer != null)
            {
                HistorianDelete(m_Buffer.File);
                m_Buffer.Clear();
                return;
            }

            // Id selects the directory; any Id other than the two _HIS names makes MessageRead
            // throw, which HistorianRead logs before returning null.
            var messages = HistorianRead(out var file);
            if (messages == null)
            {
                return;
            }

            // An empty file yields an empty list, so GetCurrent returns null at once and the next
            // cycle deletes the file.
            m_Buffer.Buffer = messages;
            m_Buffer.Index = 0;
            m_Buffer.File = file;
        }

        private List<byte[]> HistorianRead(out string file)
        {
            try
            {
                return Historian.Instance.MessageRead(Id, out file);
            }
            catch (Exception ex)
            {
                Logger.Warn("[HIS] read messages fail.", ex);
                file = string.Empty;
                return null;
            }
        }

        private void HistorianDelete(string file)
        {
            try
            {
                Historian.Instance.Delete(file);
                Logger.Info($"[HIS] Delete file({file}).");
            }
            catch (Exception ex)
            {
                Logger.Warn($"[HIS] Delete file({file}) fail.", ex);
            }
        }

        protected override string GetDetailInfo()
        {
            return $"HistorianFile:{m_Buffer.File}, Index:{m_Buffer.Index}";
        }
    }
}
