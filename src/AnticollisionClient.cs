/*
 * Keeps a TCP client link to the adjacent crane's anticollision peer and runs a request–response
 * exchange of AnticollisionMsg frames over it. Initialize copies the configuration into the
 * channel and into one reused outgoing message. StartAsync, StopAsync and FrameMove pass straight
 * through to the channel, and the channel calls back into the handler methods. A reply is sent
 * when the connection opens and after each valid incoming message, filled from the CMSH crane
 * status held by OwnerContext and stamped with the next heartbeat. The last validated incoming
 * message is kept for GetAnticollisionData.
 */
using System;
using System.Dynamic;
using System.Threading;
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
    internal class AnticollisionClient : BaseAnticollisionClient, ITcpClientChannelHandler
    {
        /// <summary>
        /// Null until the first valid message arrives, so GetAnticollisionData returns null before
        /// then. A message that fails validation never replaces it.
        /// </summary>
        private AnticollisionMsg m_Input;
        private readonly TcpClientChannel m_Channel;
        /// <summary>
        /// The same instance is sent every time: the crane numbers and version are set once in
        /// Initialize, and the status fields are overwritten before each send.
        /// </summary>
        private readonly AnticollisionMsg m_Output;
        private ushort m_HeartbeatSend;
        private ushort m_HeartbeatReceive;
        /// <summary>
        /// Time the last reply was queued; ChannelReceive uses it to pace the exchange.
        /// </summary>
        private DateTime m_SendTime;

        /// <summary>
        /// The channel is given this object as its handler, so its connect, receive and disconnect
        /// events arrive in the Channel* methods below.
        /// </summary>
        public AnticollisionClient()
        {
            m_Channel = new AnticollisionTcpClientChannel
            {
                ChannelHandler = this
            };
            m_Output = new AnticollisionMsg();
        }

        public AnticollisionClientConfig Config { get; set; }

        public Xlogger Logger { get; set; }

        /// <summary>
        /// Config and Logger must be assigned before this runs, because it reads Config directly
        /// and passes Logger to the channel.
        /// </summary>
        public override void Initialize()
        {
            m_Output.SenderCraneNumber = Config.Index;
            m_Output.ReceiveCraneNumber = Config.AdjacentIndex;
            m_Output.SoftwareVersionNumber = Config.SoftwareVersion;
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

        public override AnticollisionMsg GetAnticollisionData()
        {
            return m_Input;
        }

        /// <summary>
        /// Both heartbeat counters restart, so the first frame on a new connection carries
        /// heartbeat 1. The client speaks first, and the immediate reply starts the exchange.
        /// </summary>
        public void ChannelActive(IChannelHandlerContext context)
        {
            m_HeartbeatSend = 0;
            m_HeartbeatReceive = 0;
            Connected = true;
            Interacting = false;
            ChannelResponse(context);
        }

        public void ChannelInactive(IChannelHandlerContext context)
        {
            Connected = false;
            Interacting = false;
        }

        /// <summary>
        /// Validation runs before any state changes: a message of the wrong type, or one whose
        /// crane numbers are not adjacent-to-us, throws and leaves m_Input and the heartbeat
        /// untouched.
        /// </summary>
        public void ChannelReceive(IChannelHandlerContext context, object message)
        {
            var input = message as AnticollisionMsg;
            if (input == null)
            {
                throw new Exception("Channel read message is not a anticollision message.");
            }

            if (input.SenderCraneNumber != Config.AdjacentIndex)
            {
                throw new ChannelHandlerException(string.Format("Input sender crane number can not be {0}.",
                    input.SenderCraneNumber));
            }

            if (input.ReceiveCraneNumber != Config.Index)
            {
                throw new ChannelHandlerException(string.Format("Input receive crane number can not be {0}.",
                    input.ReceiveCraneNumber));
            }

            m_HeartbeatReceive = input.Heartbeat;
            m_Input = input;
            // Pacing only applies once the exchange is running; the first message after a connect
            // is answered at once. Example: PeriodicInterval 200 ms and last send 150 ms ago gives
            // interval 50, so the thread sleeps 50 ms before replying. With 199.5 ms elapsed,
            // interval is 0.5 and there is no sleep. The sleep blocks the thread that delivers the
            // message.
            if (Interacting && Config.PeriodicInterval > 0)
            {
                var interval = Config.PeriodicInterval - (DateTime.Now - m_SendTime).TotalMilliseconds;
                if (interval > 1)
                {
                    Thread.Sleep((int) interval);
                }
            }
            Interacting = true;
            ChannelResponse(context);
        }

        public bool ChannelException(IChannelHandlerContext context, Exception exception)
        {
            return false;
        }

        private void ChannelResponse(IChannelHandlerContext context)
        {            
            PrepareOutput_CraneStatus();
            SendMessage(context, m_Output);
        }

        /// <summary>
        /// The heartbeat is stamped on the shared message just before writing. The write is not
        /// awaited, so m_SendTime records when the frame was queued.
        /// </summary>
        private void SendMessage(IChannelHandlerContext context, AnticollisionMsg message)
        {
            message.Heartbeat = NextHeartbeatSend();
            context.WriteAndFlushAsync(message);
            m_SendTime = DateTime.Now;
        }
        
        /// <summary>
        /// When the CMSH client is not interacting, or its status is not an AccsMsg_Input_CMSH,
        /// only the flag is cleared. Speed, position and anticollision fields keep whatever values
        /// they were last given.
        /// </summary>
        private void PrepareOutput_CraneStatus()
        {
            if (!OwnerContext.AccsClient_CMSH.Interacting)
            {
                m_Output.PlcCmshInteracting = false;
                return;
            }

            var message = OwnerContext.AccsClient_CMSH.GetCraneStatus() as AccsMsg_Input_CMSH;
            if (message == null)
            {
                m_Output.PlcCmshInteracting = false;
                return;
            }

            m_Output.PlcCmshInteracting = true;
                        
            m_Output.CraneSpeed = message.CraneSpeed;            
            m_Output.GantryPosition = message.GantryPosition;
            m_Output.GantryStopDistance = message.GantryStopDistance;
            m_Output.Anticollision1 = message.Anticollision1;
            m_Output.Anticollision2 = message.Anticollision2;
        }
        
        /// <summary>
        /// Yields 1 through 59999 and then wraps to 0 (59999 + 1 = 60000 &gt; 59999, so the value
        /// becomes 0). The ushort therefore never reaches its own overflow.
        /// </summary>
        private ushort NextHeartbeatSend()
        {
            m_HeartbeatSend++;
            if (m_HeartbeatSend > 59999)
            {
                m_HeartbeatSend = 0;
            }
            return m_HeartbeatSend;
        }

        private ushort NextHeartbeatReceive()
        {
            m_HeartbeatReceive++;
            if (m_HeartbeatReceive > 59999)
            {
                m_HeartbeatReceive = 0;
            }
            return m_HeartbeatReceive;
        }

        /// <summary>
        /// Reports both the channel's own connection state and the handler's flags, so a gap
        /// between the two can be seen.
        /// </summary>
        public override dynamic Dumpsys()
        {
            dynamic result = new ExpandoObject();                        
            result.ChannelConnected = m_Channel.IsConnected();
            result.Connnected = Connected;
            result.Interacting = Interacting;
            result.HeartbeatSend = m_HeartbeatSend;
            result.HeartbeatReceive = m_HeartbeatReceive;
            
            return result;
        }
    }
}
