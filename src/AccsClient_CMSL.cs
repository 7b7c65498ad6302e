/*
 * Client for the CMSL exchange. Inputs are stored as the crane status, set EnableLcms, and are
 * published to the CMS data center and, when enabled, to the LCMS data center. Force requests
 * queued through SetForceData are sent one per reply; when none is waiting, the reply is a
 * heartbeat message instead.
 */
using System;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;
using DotNetty.Transport.Channels;
using System.Dynamic;

namespace DRAVEVIA.CIU.Contexts
{
    class AccsClient_CMSL : AccsClient
    {
        private AccsMsg_Input_CMSL m_Input;
        private readonly AccsMsg_Output_CMSL_FORCE m_Output_Force;  // Send this.
        private readonly AccsMsg_Output_CMSL_HEARTBEAT m_Output_Heartbeat;  // Send this.

        private readonly RingBuffer<ForceData> m_Forces;

        public AccsClient_CMSL()
        {
            m_Output_Force = new AccsMsg_Output_CMSL_FORCE();
            m_Output_Heartbeat = new AccsMsg_Output_CMSL_HEARTBEAT();
            // Queue created with 500; on overflow, OnBufferOverflow logs a warning, so Logger must
            // be set by then.
            m_Forces = new RingBuffer<ForceData>(500);
            m_Forces.BufferOverflow += OnBufferOverflow;
        }

        public void SetForceData(short index, int value)
        {
            m_Forces.Enqueue(new ForceData { Index = index, Value = value });
        }

        public override AccsMsg GetCraneStatus()
        {
            return m_Input;
        }

        // Overrides AccsClient.

        protected override void OnChannelActive(IChannelHandlerContext context)
        {
            // The queue is emptied on both connect and disconnect, so force requests queued before
            // a connection are never sent on it.
            ClearBuffer();
            OnChannelResponse(context);
        }

        protected override void OnChannelInactive(IChannelHandlerContext context)
        {
            ClearBuffer();
        }

        protected override void OnChannelReceive(IChannelHandlerContext context, AccsMsg message)
        {
            if (!(message is AccsMsg_Input_CMSL inputMessage))
                throw new MessageInvalidException("Not accs message of Input_CMSL.");

            m_Input = inputMessage;

            // EnableLcms follows every input and is also read by the CMSH client to decide its own
            // LCMS publishing.
            EnableLcms = inputMessage.EnableLcms;
            if (EnableLcms)
                OwnerContext.LcmsDatacenter.Publish(m_Input);

            OwnerContext.CmsDatacenter.Publish(m_Input);
        }

        protected override void OnChannelResponse(IChannelHandlerContext context)
        {
            AccsMsg message = m_Output_Heartbeat;

            // Example: with three forces queued, the next three replies carry them in order and
            // the fourth reply is a heartbeat.
            if (m_Forces.TryDequeue(out ForceData data))
            {
                // Index is stored as an int but arrives from SetForceData as a short, so the cast
                // back keeps its value.
                m_Output_Force.Index = (short)data.Index;
                m_Output_Force.Value = data.Value;
                message = m_Output_Force;
            }

            SendMessage(context, message);
        }

        /// <summary>
        /// Dumpsys of AccsClient_CMSL.
        /// </summary>
        public override object Dumpsys()
        {
            dynamic itemDump = base.Dumpsys();
            // Adds the number of force requests still queued to the base dump.
            itemDump.CacheForce = m_Forces.BufferCount;
            return itemDump;
        }

        // Utility.

        private void ClearBuffer()
        {
            while (m_Forces.TryDequeue(out ForceData _)) ;
        }

        private void OnBufferOverflow(object arg1, EventArgs arg2)
        {
            Logger.Warn("Force request overflow.");
        }

        /// <summary>
        /// The data for CMSL.Force command.
        /// </summary>
        public class ForceData
        {
            public int Index { get; set; }

            public int Value { get; set; }
        }
    }
}
