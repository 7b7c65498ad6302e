/*
 * Queues WMS messages in a locked list and publishes them in arrival order, one per worker cycle.
 * BufferMessage stamps each message with equipment info. When the list reaches BufferSize, it
 * drops the messages CanDiscard accepts, or else the oldest. WorkFunc peeks at the first message,
 * publishes it outside the lock, raises WmsMsgPublished, then removes that message by reference,
 * so a failed send leaves it first in line.
 */
using System;
using System.Collections.Generic;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    internal class WmsPublisher : Publisher
    {
        private readonly List<WmsMsg> m_Buffer;
        /// <summary>
        /// Guards m_Buffer, which BufferMessage, ClearBuffer and the worker thread all touch.
        /// </summary>
        private readonly object m_SyncRoot = new object();

        /// <summary>
        /// Raised on the worker thread after each successful send.
        /// </summary>
        public event Action<WmsMsg, EventArgs> WmsMsgPublished;

        public WmsPublisher()
        {
            m_Buffer = new List<WmsMsg>();
        }

        public override void Initialize()
        {
        }

        public override int GetBufferdCount()
        {
            lock (m_SyncRoot)
            {
                return m_Buffer.Count;
            }
        }

        public override void ClearBuffer(bool onlyCanDiscard)
        {
            lock (m_SyncRoot)
            {
                // False empties the whole list; true removes only the QCOS, QCHB and LPHB
                // messages.
                if (onlyCanDiscard == false)
                {
                    m_Buffer.Clear();
                    Logger.Warn("Buffer clear.");
                    return;
                }

                var number = m_Buffer.RemoveAll(CanDiscard);
                if (number > 0)
                {
                    Logger.Warn($"Discard {number} message.");
                }
            }
        }

        public override void BufferMessage(MsgBase message)
        {
            var wms = message as WmsMsg;
            if (wms == null)
            {
                throw new InvalidOperationException("Not a wms messge.");
            }

            wms.SetEventInfo(GlobalSettings.EqptClass, GlobalSettings.EqptId, DateTime.Now);

            lock (m_SyncRoot)
            {
                m_Buffer.Add(wms);
                DiscardOverflow();
            }

            Logger.Debug($"Buffer message:{wms.GetTransId()}");
        }

        /// <summary>
        /// Called under m_SyncRoot right after the add; a BufferSize of 0 or less means no limit.
        /// Example with BufferSize 3: [A, QCHB, B] loses QCHB and keeps [A, B]. [A, B, C] has
        /// nothing discardable, so the oldest, A, goes. Either way the list ends below BufferSize.
        /// </summary>
        private void DiscardOverflow()
        {
            if (BufferSize <= 0)
            {
                return;
            }

            if (m_Buffer.Count < BufferSize)
            {
                return;
            }

            // First Discard
            var number = m_Buffer.RemoveAll(CanDiscard);
            if (number > 0)
            {
                Logger.Warn($"Discard overflow message:{number} can discard.");
            }

            if (m_Buffer.Count < BufferSize)
            {
                return;
            }

            // Second Discard
            var discard = m_Buffer[0];
            m_Buffer.RemoveAt(0);
            Logger.Warn($"Discard overflow message:{discard.ToMessageString()}");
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

            // The message is peeked, not removed, so the send runs without holding the lock and a
            // failed send keeps it.
            var message = FirstMessage();
            if (message == null)
            {
                return;
            }

            try
            {
                PublisherChannel.Publish(message.GetTransId(), message.Serialize());
                Logger.Info($"Publish {message.GetTransId()}:{message.ToMessageString()}");

                if (WmsMsgPublished != null)
                {
                    // Runs on the worker thread before removal; an exception from a handler is
                    // caught here, so the sent message is still removed and not published again.
                    try
                    {
                        WmsMsgPublished.Invoke(message, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn($"Published handler of {message.GetTransId()} fail.", ex);
                    }
                }

                // Returns false when ClearBuffer or an overflow discard removed the message during
                // the send; nothing is logged then.
                if (RemoveMessage(message))
                {
                    Logger.Debug($"Remove message:{message.GetTransId()}");
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"Publish message {message.GetTransId()} fail.", ex);
            }
        }

        /// <summary>
        /// Returns the head of the list, or null when it is empty.
        /// </summary>
        private WmsMsg FirstMessage()
        {
            lock (m_SyncRoot)
            {
                foreach (var message in m_Buffer)
                {
                    return message;
                }

                return null;
            }
        }

        private bool RemoveMessage(WmsMsg message)
        {
            lock (m_SyncRoot)
            {
                return m_Buffer.Remove(message);
            }
        }

        /// <summary>
        /// Trans ids matched ordinally, so case must agree exactly.
        /// </summary>
        private bool CanDiscard(WmsMsg message)
        {
            var transId = message.GetTransId();
            return string.Equals(transId, "QCOS", StringComparison.Ordinal) ||
                   string.Equals(transId, "QCHB", StringComparison.Ordinal) ||
                   string.Equals(transId, "LPHB", StringComparison.Ordinal);
        }

        protected override string GetDetailInfo()
        {
            return "";
        }
    }
}
