/*
 * Base for the ACCS TCP clients. It owns a TcpClientChannel, registers itself as that channel's
 * handler, and forwards Initialize, StartAsync, StopAsync and FrameMove to the channel. Channel
 * callbacks update the Connected and Interacting flags and then call the four abstract hooks that
 * subclasses implement. Each received message is followed by one reply through OnChannelResponse.
 * SendMessage stamps every outgoing message with the time and a pair of rolling heartbeat
 * counters.
 */
using System.Dynamic;
using System.Threading.Tasks;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    abstract class AccsClient : BaseAccsClient, ITcpClientChannelHandler
    {
        /// <summary>
        /// Created in the constructor with this object as its handler, so every channel event comes
        /// back into ChannelActive, ChannelReceive and the other handler methods below.
        /// </summary>
        private readonly TcpClientChannel m_Channel;

        /// <summary>
        /// Counter stamped on outgoing messages; it is reset to 0 on connect, so the first message
        /// after a connect carries 1.
        /// </summary>
        private byte m_HeartbeatSend;
        /// <summary>
        /// Last HeartbeatSend value read from the peer, echoed back as HeartbeatReceive on the next
        /// outgoing message.
        /// </summary>
        private byte m_HeartbeatReceive;

        public AccsClient()
        {
            m_Channel = new AccsTcpClientChannel { ChannelHandler = (ITcpClientChannelHandler)this };
        }

        public AccsClientConfig Config { get; set; }

        public Xlogger Logger { get; set; }

        /// <summary>
        /// Config and Logger must be assigned before this runs, because every setting is copied
        /// from Config onto the channel before the channel is initialized.
        /// </summary>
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

        public override void SetCnrsStatus(CnrsMsg_Input_CNRSOS status)
        {
            throw new System.NotImplementedException("Impossible.");
        }

        public override void SetTask(string trans_id, AccsMsg task)
        {
            throw new System.NotImplementedException("Impossible.");
        }

        public void ChannelActive(IChannelHandlerContext context)
        {
            m_HeartbeatSend = 0;
            m_HeartbeatReceive = 0;
            Connected = true;
            Interacting = false;

            OnChannelActive(context);
        }
        public void ChannelInactive(IChannelHandlerContext context)
        {
            Connected = false;
            Interacting = false;

            OnChannelInactive(context);
        }
        public void ChannelReceive(IChannelHandlerContext context, object message)
        {
            // A message that is not an AccsMsg throws before the heartbeat is updated or any hook
            // runs.
            if (!(message is AccsMsg receiveMessage))
                throw new MessageInvalidException("Channel read message is not a accs message.");

            m_HeartbeatReceive = receiveMessage.HeartbeatSend;

            OnChannelReceive(context, receiveMessage);

            // Interacting becomes true only after the subclass has handled the input, and the
            // reply is sent afterwards, so one reply answers each received message.
            Interacting = true;
            OnChannelResponse(context);
        }
        public bool ChannelException(IChannelHandlerContext context, System.Exception exception)
        {
            return false;
        }

        protected void SendMessage(IChannelHandlerContext context, AccsMsg message)
        {
            message.DateTime = System.DateTime.Now;
            message.HeartbeatSend = NextHeartbeatSend();
            message.HeartbeatReceive = m_HeartbeatReceive;
            // The write is not awaited, so the caller continues before the message is flushed.
            context.WriteAndFlushAsync(message);
        }

        private byte NextHeartbeatSend()
        {
            // Wraps within 1 to 200: 199 becomes 200, then 200 becomes 201, which is over 200 and
            // resets to 1, so the byte never reaches its 255 limit.
            m_HeartbeatSend++;
            if (m_HeartbeatSend > 200)
                m_HeartbeatSend = 1;
            return m_HeartbeatSend;
        }

        public override object Dumpsys()
        {
            dynamic itemDump = new ExpandoObject();
            itemDump.ChannelConnected = m_Channel.IsConnected();
            itemDump.Connnected = Connected;
            itemDump.Interacting = Interacting;
            itemDump.HeartbeatSend = m_HeartbeatSend;
            itemDump.HeartbeatReceive = m_HeartbeatReceive;
            itemDump.EnableLcms = EnableLcms;
            return itemDump;
        }

        protected abstract void OnChannelActive(IChannelHandlerContext context);
        protected abstract void OnChannelInactive(IChannelHandlerContext context);
        protected abstract void OnChannelReceive(IChannelHandlerContext context, AccsMsg message);
        protected abstract void OnChannelResponse(IChannelHandlerContext context);
    }
}
