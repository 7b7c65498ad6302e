/*
 * Runs a TCP listener that accepts one anticollision peer from the adjacent crane at a time and
 * answers each of its messages. Initialize copies the configuration into the channel and into one
 * reused outgoing message. StartAsync, StopAsync and FrameMove pass through to the channel.
 * ServerStart and ServerStop set and clear the listening flag. ChannelActive admits a connection
 * only while listening and while no client is recorded, and stores the new connection's channel
 * id. Later receive and inactive callbacks are matched against that id. Each valid message is
 * stored for GetAnticollisionData and answered at once with the current CMSH crane status and a
 * fresh heartbeat. The server never speaks first and never delays a reply.
 */
using System;
using System.Dynamic;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    internal class AnticollisionServer : BaseAnticollisionServer, ITcpServerChannelHandler
    {
        /// <summary>
        /// Serializes the check-and-set of the client record in ChannelActive. Without it, two
        /// connections arriving together could both see ClientConnected as false.
        /// </summary>
        private readonly object m_ClientSyncRoot = new object();
        /// <summary>
        /// Null until the first valid message arrives. ServerStop and ChannelInactive do not clear
        /// it, so the last data from a previous client stays readable.
        /// </summary>
        private AnticollisionMsg m_Input;
        private readonly TcpServerChannel m_Channel;
        private readonly AnticollisionMsg m_Output;
        private ushort m_HeartbeatSend;
        /// <summary>
        /// Overwritten with the peer's heartbeat on each valid receive. Dumpsys does not report it.
        /// </summary>
        private ushort m_HeartbeatReceive;

        public AnticollisionServer()
        {
            m_Channel = new AnticollisionTcpServerChannel
            {
                BufferSize = 60,
                ChannelHandler = this
            };
            m_Output = new AnticollisionMsg();
        }

        /// <summary>
        /// Short text of the accepted connection's channel id, or empty when no client is recorded.
        /// It is compared case-insensitively.
        /// </summary>
        public string ClientChannelId { get; set; }

        public AnticollisionServerConfig Config { get; set; }

        public Xlogger Logger { get; set; }

        /// <summary>
        /// Config and Logger must be assigned first; Config is read directly, and Logger goes to
        /// the channel.
        /// </summary>
        public override void Initialize()
        {
            m_Output.SenderCraneNumber = Config.Index;
            m_Output.ReceiveCraneNumber = Config.AdjacentIndex;
            m_Output.SoftwareVersionNumber = Config.SoftwareVersion;            
            m_Channel.Port = Config.Port;
            m_Channel.UseLibuv = Config.UseLibuv;
            m_Channel.ReaderIdleTime = Config.ReaderIdleTime;
            m_Channel.WriterIdleTime = Config.WriterIdleTime;
            m_Channel.AllIdleTime = Config.AllIdleTime;
            m_Channel.RelistenInterval = Config.RelistenInterval;
            m_Channel.HexDumpDecoderBuffer = Config.HexDumpInput;
            m_Channel.HexDumpEncoderBuffer = Config.HexDumpOutput;
            m_Channel.Logger = Logger;
            m_Channel.Initialize();
        }

        public override async System.Threading.Tasks.Task StartAsync()
        {
            await m_Channel.StartAsync();
        }

        public override async System.Threading.Tasks.Task StopAsync()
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
        /// Repeated calls are no-ops, so the start is logged only once per listening period.
        /// </summary>
        public void ServerStart()
        {
            if (ServerStarted)
            {
                return;
            }
            ServerStarted = true;
            Logger.Info("Start listening, " + GetSysInfo() + ".");
        }

        /// <summary>
        /// Clears the client record along with the listening flag, so no client carries over into
        /// the next listening period. It does nothing if the server was not started.
        /// </summary>
        public void ServerStop()
        {
            if (!ServerStarted)
            {
                return;
            }
            ClientChannelId = string.Empty;
            ClientConnected = false;
            ServerStarted = false;
            Interacting = false;
            Logger.Info("Stop listening, " + GetSysInfo() + ".");
        }

        /// <summary>
        /// A connection is refused by throwing. For example, if client A is recorded and B
        /// connects, B gets an exception naming A, and A's record stays unchanged. A newly accepted
        /// client is not Interacting until its first valid message.
        /// </summary>
        public void ChannelActive(IChannelHandlerContext context)
        {
            lock (m_ClientSyncRoot)
            {
                if (!ServerStarted)
                {
                    throw new Exception("Refuse connection of " + context.Channel.Id.AsShortText() +
                                        ", Server is not listening.");
                }
                if (ClientConnected)
                {
                    throw new Exception("Refuse connection of " + context.Channel.Id.AsShortText() +
                                        ", Client " + ClientChannelId + " already connected.");
                }
                ClientChannelId = context.Channel.Id.AsShortText();
                ClientConnected = true;
                Interacting = false;
            }
            Logger.Info("Client " + ClientChannelId + " active. " + GetSysInfo());
        }

        /// <summary>
        /// Closures of channels other than the recorded one are ignored. This way a refused second
        /// connection closing does not erase the active client's record.
        /// </summary>
        public void ChannelInactive(IChannelHandlerContext context)
        {
            if (!ServerStarted)
            {
                return;
            }
            if (!ClientConnected)
            {
                return;
            }
            var channelId = context.Channel.Id.AsShortText();
            if (!string.Equals(channelId, ClientChannelId, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            ClientChannelId = string.Empty;
            ClientConnected = false;
            Interacting = false;
            Logger.Info("Client " + channelId + " inactive, " + GetSysInfo() + ".");
        }

        /// <summary>
        /// The checks run in order: message type, then the sending channel, then the crane numbers.
        /// Any failure throws before stored state changes, so frames from a stale or foreign
        /// channel are never taken as input.
        /// </summary>
        public void ChannelReceive(IChannelHandlerContext context, object message)
        {
            var channelId = context.Channel.Id.AsShortText();
            var input = message as AnticollisionMsg;
            if (input == null)
            {
                throw new Exception("Channel " + channelId + "  read message is not a anticollision message.");
            }
            if (!string.Equals(channelId, ClientChannelId, StringComparison.OrdinalIgnoreCase))
            {
                throw new ChannelHandlerException("Channel " + channelId + " read, but not current channel " +
                                                  ClientChannelId + ".");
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

            // Interacting becomes true only after full validation. Because the reply goes out
            // immediately, the exchange rate is set by the client's pacing.
            m_HeartbeatReceive = input.Heartbeat;
            m_Input = input;
            Interacting = true;
            ChannelResponse(context);
        }

        public bool ChannelException(IChannelHandlerContext context, Exception exception)
        {
            return false;
        }

        protected void ChannelResponse(IChannelHandlerContext context)
        {
            PrepareOutput_CraneStatus();
            SendMessage(context, m_Output);
        }

        /// <summary>
        /// The heartbeat is stamped on the shared message before the write. The write is queued
        /// without awaiting, and no send time is kept here.
        /// </summary>
        private void SendMessage(IChannelHandlerContext context, AnticollisionMsg message)
        {
            message.Heartbeat = NextHeartbeatSend();
            context.WriteAndFlushAsync(message);
        }

        /// <summary>
        /// If the CMSH client is not interacting or its status has an unexpected type, only the
        /// flag is cleared. The other status fields keep their last values.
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
        /// Yields 1 through 59999 and then wraps to 0, the same cycle the client uses.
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
        /// Combines the channel's view (started, connected clients) with the handler's own flags.
        /// </summary>
        public override dynamic Dumpsys()
        {
            dynamic result = new ExpandoObject();
            result.ChannelServerStarted = m_Channel.IsStarted();
            result.ChannelClients = m_Channel.BrowserClient();

            result.ServerStarted = ServerStarted;
            result.ClientConnected = ClientConnected;
            result.Interacting = Interacting;

            return result;
        }

        /// <summary>
        /// For example, after ServerStop this gives "Server:False,Client:False-,Interacting:False",
        /// because the id is empty.
        /// </summary>
        private string GetSysInfo()
        {
            return string.Format("Server:{0},Client:{1}-{2},Interacting:{3}",
                ServerStarted, ClientConnected, ClientChannelId, Interacting);
        }
    }
}
