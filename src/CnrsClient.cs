/*
 * Runs the client side of a TCP link to the CNRS peer and answers each received message with a
 * crane status message. The channel built in the constructor calls back into this class on
 * connect, disconnect and receive, and Initialize must copy the configuration into it before
 * StartAsync. Incoming status and result messages are published to the data center, cached, and
 * forwarded to the WMS and ACCS clients. Each reply is filled from the ACCS client's latest crane
 * status. The heartbeat counters stamped on outgoing messages restart with each new connection.
 */
using DotNetty.Transport.Channels;
using System;
using System.Dynamic;
using System.Threading.Tasks;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    internal class CnrsClient : BaseCnrsClient, ITcpClientChannelHandler
    {
        public CnrsClient()
        {
            // The channel holds this instance as its handler, so ChannelActive, ChannelInactive
            // and ChannelReceive run on channel events.
            m_Channel = new CnrsTcpClientChannel
            {
                ChannelHandler = this,
            };
            // One output message is created once and reused for every send, so any field that
            // PrepareOutput_CraneStatus does not refresh keeps its previous value.
            m_Output = new CnrsMsg_Output_QCOS();
        }

        public override void Initialize()
        {
            m_Channel.Host = Config.Host;
            m_Channel.Port = Config.Port;
            m_Channel.ReaderIdleTime = Config.ReaderIdleTime;
            m_Channel.WriterIdleTime = Config.WriterIdleTime;
            m_Channel.AllIdleTime = Config.AllIdleTime;
            m_Channel.ReconnectInterval = Config.ReconnectInterval;
            m_Channel.HexDumpDecoderBuffer = Config.HexDumpInput;
            m_Channel.HexDumpEncoderBuffer = Config.HexDumpOutput;
            m_Channel.Logger = Logger;
            m_Channel.Initialize();
        }

        public override async Task StartAsync()
        {
            await m_Channel.StartAsync();
        }

        public override async Task StopAsync()
        {
            await m_Channel.StopAsync();
        }

        public override void FrameMove()
        {
            m_Channel.FrameMove();
        }

        public CnrsClientConfig Config { get; set; }
        public Xlogger Logger { get; set; }

        public void ChannelActive(IChannelHandlerContext context)
        {
            // A new connection restarts both heartbeat counters, so the first message sent on it
            // carries 1.
            m_HeartbeatSend = 0;
            m_HeartbeatReceive = 0;
            Connected = true;
            Interacting = false;
            // The first crane status goes out as soon as the link comes up, before anything is
            // received.
            OnChannelResponse(context);
            // The cached status is not cleared on disconnect, so after a reconnect ACCS gets the
            // last known status again. Before any status has arrived, this passes null.
            OwnerContext.AccsClient_QCMS.SetCnrsStatus(m_Input_CNRSOS);
        }

        public void ChannelInactive(IChannelHandlerContext context)
        {
            Connected = false;
            Interacting = false;
            OwnerContext.AccsClient_QCMS.SetCnrsStatus(null);
        }

        public void ChannelReceive(IChannelHandlerContext context, object message)
        {
            if (!(message is CnrsMsg msg))
                throw new Exception("Channel read message is not a cnrs message.");
            // The peer's own heartbeat is kept so the next outgoing message can echo it back.
            m_HeartbeatReceive = msg.HeartbeatSend;
            OnChannelReceive(context, msg);
            Interacting = true;
            // Every accepted message is answered with exactly one output message.
            OnChannelResponse(context);
        }

        void OnChannelReceive(IChannelHandlerContext context, CnrsMsg message)
        {
            if( message is CnrsMsg_Input_CNRSOS inputStatus )
            {
                OwnerContext.CmsDatacenter.Publish(inputStatus);
                // The first status is forwarded to both clients unconditionally. Later ones are
                // compared with the previous status and forwarded only to the side whose state
                // changed.
                if (m_Input_CNRSOS == null)
                {
                    OwnerContext.WmsClient_LP.SetCnrsStatus(inputStatus);
                    OwnerContext.AccsClient_QCMS.SetCnrsStatus(inputStatus);
                    m_Input_CNRSOS = inputStatus;
                }
                else
                {
                    m_Input_CNRSOS.ComputeChangeState(inputStatus, out bool changedWMS, out bool changedACCS);
                    if (changedWMS) OwnerContext.WmsClient_LP.SetCnrsStatus(inputStatus);
                    if (changedACCS) OwnerContext.AccsClient_QCMS.SetCnrsStatus(inputStatus);
                    m_Input_CNRSOS = inputStatus;
                }
            }
            else if( message is CnrsMsg_Input_CNRSRR inputResult )
            {
                OwnerContext.CmsDatacenter.Publish(inputResult);
                m_Input_CNRSRR = inputResult;
                OwnerContext.WmsClient_LP.SetCnrsResult(m_Input_CNRSRR);
            }
            else
            {
                // Any other message type aborts handling here, so no reply is sent for it.
                throw new DotNetty.Codecs.DecoderException("Unknown receive message type of " + message.GetTransId() + ".");
            }
        }

        private void OnChannelResponse(IChannelHandlerContext context)
        {
            PrepareOutput_CraneStatus();

            SendMessage(context, m_Output);
        }

        private void SendMessage(IChannelHandlerContext context, CnrsMsg message)
        {
            message.DateTime = DateTime.Now;
            message.HeartbeatSend = NextHeartbeatSend();
            message.HeartbeatReceive = m_HeartbeatReceive;
            // The write is not awaited, and the output is published right after it is queued.
            context.WriteAndFlushAsync(message);
            OwnerContext.CmsDatacenter.Publish(m_Output);
        }

        private void PrepareOutput_CraneStatus()
        {
            // When ACCS is not interacting or has no crane status, the output keeps the values
            // from the previous send.
            if (!OwnerContext.AccsClient_QCMS.Interacting)
                return;
            if (!(OwnerContext.AccsClient_QCMS.GetCraneStatus() is AccsMsg_Input_QCMS qcms))
                return;

            m_Output.DegradeStatus = qcms.DegradeStatus;
            m_Output.AtPad = qcms.AtPad;
            m_Output.PrimaryMCycle = qcms.PrimaryMCycle;
            // Positions are divided by 10 and cast to short, so a source value of 12345 is sent as
            // 1234.
            m_Output.PrimaryHoistPos = (short)(qcms.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt / 10); // PT 高度
            m_Output.PrimaryTrolleyPos = (short)(qcms.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position / 10);
            m_Output.PrimaryStatus1 = qcms.PrimaryStatus1;
            m_Output.SecondaryHoistPos = (short)(qcms.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt / 10); // ST 高度
            m_Output.SecondaryTrolleyPos = (short)(qcms.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position / 10);
            m_Output.SecondaryStatus1 = qcms.SecondaryStatus1;
        }

        public bool ChannelException(IChannelHandlerContext context, Exception exception)
        {
            return false;
        }

        protected byte NextHeartbeatSend()
        {
            // Counts 1 to 200 and then wraps: after 200 the increment gives 201, which is reset to
            // 1.
            if (++m_HeartbeatSend > 200)
                m_HeartbeatSend = 1;
            return m_HeartbeatSend;
        }

        public override object Dumpsys()
        {
            // Gathers connection state and both heartbeat counters into a dynamic object for
            // inspection.
            dynamic sys = new ExpandoObject();
            sys.ChannelConnected = m_Channel.IsConnected();
            sys.Connnected = Connected;
            sys.Interacting = Interacting;
            sys.HeartbeatSend = m_HeartbeatSend;
            sys.HeartbeatReceive = m_HeartbeatReceive;
            return sys;
        }

        private DRAVEVIA.CIU.Message.CnrsMsg_Input_CNRSOS m_Input_CNRSOS = null;
        private DRAVEVIA.CIU.Message.CnrsMsg_Input_CNRSRR m_Input_CNRSRR = null;
        private readonly CnrsMsg_Output_QCOS m_Output;
        private readonly TcpClientChannel m_Channel;

        private byte m_HeartbeatSend = 0;
        private byte m_HeartbeatReceive = 0;
    }   
}
