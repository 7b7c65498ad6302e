/*
 * Runs a single-client TCP console session on a TcpServerChannel: it copies ConsoleServerConfig
 * into the channel and receives the channel's connect, disconnect, receive and error callbacks.
 * One client can be bound at a time, and its channel id, identity fields and receive sequence are
 * cleared by ResetClientData whenever a client connects or leaves. Messages from the bound client
 * go to the subclass through OnChannelReceive, which moves an interaction state machine through
 * ConsoleInitialize, ConsoleRequest and ConsoleRelease. Failures become ChannelHandlerException
 * with an error code, which ChannelException answers with a subclass-built error message.
 */
using System;
using System.Dynamic;
using System.Threading;
using DotNetty.Codecs;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// Subclasses supply message handling, error messages and port state, and this base keeps the
    /// session state they share.
    /// </summary>
    internal abstract class ConsoleServer : BaseConsoleServer, ITcpServerChannelHandler
    {
        /// <summary>
        /// Created in the constructor with this instance as its handler, so channel events arrive
        /// on the handler methods below.
        /// </summary>
        protected readonly TcpServerChannel m_Channel;
        /// <summary>
        /// Starts signaled so the first ConsoleRequest does not block. ConsoleInitialize sets it,
        /// ConsoleRequest waits for it and then resets it, and a subclass sets it again once the
        /// received control data has been taken.
        /// </summary>
        protected readonly ManualResetEvent m_ResetEvent = new ManualResetEvent(true);
        /// <summary>
        /// Guards the check-and-claim in ChannelActive so two connections arriving together cannot
        /// both pass the single-client checks.
        /// </summary>
        private readonly object m_SyncRoot = new object();

        public string ConsoleId { get; set; } = "";
        public string CraneAlias { get; set; } = "";
        public string OperatorId { get; set; } = "";

        public ConsoleServer()
        {
            m_Channel = new ConsoleTcpServerChannel {ChannelHandler = this};
        }

        public bool Controller { get; set; }
        public ConsoleServerConfig Config { get; set; }
        public AudioDecoder AudioConfig { get; set; }

        /// <summary>
        /// Stamped on each outgoing message by SendMessage and reset to 0 in ConsoleInitialize; it
        /// runs from 0 to 99999 and then wraps.
        /// </summary>
        public int SequenceNumberSend { get; set; }
        /// <summary>
        /// Last accepted incoming sequence; ConsoleRequest only accepts its successor.
        /// </summary>
        public int SequenceNumberReceive { get; set; }

        public byte SoftwareVersionCrane { get; set; }
        public byte SoftwareVersionConsole { get; set; }

        public string ClientChannelId { get; set; }
        /// <summary>
        /// When non-empty, ConsoleInitialize rejects any other console id, ignoring case.
        /// </summary>
        public string SpecifiedConsoleId { get; set; }

        public ConsoleInteractionStatus InteractionStatus { get; set; }
        public DateTime LastSendTime { get; set; }

        public Xlogger Logger { get; set; }

        /// <summary>
        /// Must run before StartAsync, and Config and Logger must already be assigned. It copies
        /// port, buffer, idle and hex-dump settings into the channel before calling the channel's
        /// own Initialize.
        /// </summary>
        public override void Initialize()
        {
            m_Channel.Port = Config.Port;
            m_Channel.UseLibuv = Config.UseLibuv;
            m_Channel.BufferSize = Config.MaxMessageLength;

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

        /// <summary>
        /// If not yet listening, it only starts the channel, and a connected client is left
        /// untouched. If listening with no client, it returns the interaction status to Null so a
        /// new client may connect and initialize.
        /// </summary>
        public override async void StartListeningAsync()
        {
            if (!ServerStarted)
            {
                await m_Channel.StartAsync();
                return;
            }

            if (ClientConnected)
            {
                return;
            }

            SetInteractionStatus(ConsoleInteractionStatus.Null);
        }

        public override async void StopListeningAsync()
        {
            if (m_Channel == null)
            {
                return;
            }

            await m_Channel.CloseServerAsync();
        }

        public override string GetConsoleId()
        {
            return ConsoleId;
        }

        /// <summary>
        /// A second call while already started neither changes state nor logs.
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
        /// Forces InteractionStatus straight to Null, bypassing SetInteractionStatus, so the
        /// Released/Exception guards there do not apply and that change is not logged separately.
        /// </summary>
        public void ServerStop()
        {
            if (!ServerStarted)
            {
                return;
            }

            ResetClientData();
            InteractionStatus = ConsoleInteractionStatus.Null;
            ClientConnected = false;

            ServerStarted = false;
            Logger.Info("Stop listening, " + GetSysInfo() + ".");
        }

        /// <summary>
        /// Refuses a connection by throwing when not listening, when another client is bound, or
        /// when the last interaction has not returned to Null. Otherwise it clears leftover session
        /// data and binds this channel's short id as the client.
        /// </summary>
        public void ChannelActive(IChannelHandlerContext context)
        {
            lock (m_SyncRoot)
            {
                if (!ServerStarted)
                {
                    throw new Exception("Refuse connection of " + context.Channel.Id.AsShortText() +
                                        ", Server is not listening.");
                }

                if (ClientConnected)
                {
                    throw new Exception("Refuse connection of " + context.Channel.Id.AsShortText() + ", Client " +
                                        ClientChannelId + " already connected.");
                }

                // A disconnect does not reset InteractionStatus, so after a client leaves, a new
                // one is refused until StartListeningAsync or ServerStop returns the status to
                // Null.
                if (InteractionStatus != ConsoleInteractionStatus.Null)
                {
                    throw new Exception("Client " + ClientChannelId + " already started, and not complete.");
                }

                ResetClientData();
                ClientChannelId = context.Channel.Id.AsShortText();
                ClientConnected = true;
            }

            Logger.Info("Client " + ClientChannelId + " active. " + GetSysInfo());
        }

        /// <summary>
        /// Ignores disconnects of channels other than the bound client, so a refused second
        /// connection closing does not clear the active session.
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

            string sourceChannelId = context.Channel.Id.AsShortText();
            if (!string.Equals(sourceChannelId, ClientChannelId, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            ResetClientData();
            ClientConnected = false;

            Logger.Info("Client " + sourceChannelId + " inactive, " + GetSysInfo() + ".");
        }

        /// <summary>
        /// Checks the message type and that it came from the bound channel, then hands it to
        /// OnChannelReceive.
        /// </summary>
        public void ChannelReceive(IChannelHandlerContext context, object message)
        {
            try
            {
                string sourceChannelId = context.Channel.Id.AsShortText();
                ConsoleMsg consoleMsg = message as ConsoleMsg;
                if (consoleMsg == null)
                {
                    throw new Exception("Channel " + sourceChannelId + "  read message is not a anticollision message.");
                }

                if (!string.Equals(sourceChannelId, ClientChannelId, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Channel " + sourceChannelId + " read, but not current channel " +
                                        ClientChannelId +
                                        ".");
                }

                OnChannelReceive(context, consoleMsg);
            }
            catch (ChannelHandlerException)
            {
                // Already-typed exceptions pass through unchanged so ChannelException can still
                // tell handler, decoder and encoder failures apart.
                throw;
            }
            catch (DecoderException)
            {
                throw;
            }
            catch (EncoderException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Any other exception, including the type and channel checks above, is wrapped so
                // it reaches ChannelException as a ChannelHandlerException.
                throw new ChannelHandlerException(exception.Message, exception);
            }
        }

        /// <summary>
        /// Exceptions from other channels return false at once. For the bound client the status
        /// moves to Exception, unless it is already Released. It then replies with the handler
        /// exception's own code, 21 for decoder or 30 for encoder failures and returns true, or
        /// returns false for other types.
        /// </summary>
        public bool ChannelException(IChannelHandlerContext context, Exception exception)
        {
            string sourceChannelId = context.Channel.Id.AsShortText();

            if (!string.Equals(sourceChannelId, ClientChannelId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            SetInteractionStatus(ConsoleInteractionStatus.Exception);

            if (exception is ChannelHandlerException channelHandlerException)
            {
                SendMessage(context, CreateErrorMessage(channelHandlerException.ErrorCode));
                return true;
            }

            if (exception is DecoderException)
            {
                SendMessage(context, CreateErrorMessage(21));
                return true;
            }

            if (exception is EncoderException)
            {
                SendMessage(context, CreateErrorMessage(30));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves SequenceNumberSend and InteractionStatus alone; the send counter is reset in
        /// ConsoleInitialize and the status by the callers.
        /// </summary>
        private void ResetClientData()
        {
            ClientChannelId = string.Empty;

            SequenceNumberReceive = 0;

            ConsoleId = "";
            CraneAlias = "";

            SoftwareVersionCrane = 0;
            SoftwareVersionConsole = 0;

            OperatorId = "";
        }

        /// <summary>
        /// Runs the checks in order and throws the first failing one's code, so a wrong crane alias
        /// with a negative sequence reports 16, not 13. The send counter is reset to 0 before any
        /// check, even when initialization then fails.
        /// </summary>
        protected void ConsoleInitialize(int sequence, string consoleId, string craneAlias, byte consoleVersion,
            byte plcVersion,
            string operatorId)
        {
            SequenceNumberSend = 0;

            if (!ServerStarted)
            {
                throw new ChannelHandlerException("Not listening.") {ErrorCode = 11};
            }

            if (!ClientConnected)
            {
                throw new ChannelHandlerException("Console is not connect.")
                    {ErrorCode = 15};
            }

            if (InteractionStatus != ConsoleInteractionStatus.Null)
            {
                throw new ChannelHandlerException("Last listen already started, and is not complete.")
                    {ErrorCode = 24};
            }

            // An empty SpecifiedConsoleId accepts any console id.
            if (!string.IsNullOrEmpty(SpecifiedConsoleId) &&
                !string.Equals(consoleId, SpecifiedConsoleId, StringComparison.OrdinalIgnoreCase))
            {
                throw new ChannelHandlerException("Console id check fail. Appointed is " + SpecifiedConsoleId + ".")
                    {ErrorCode = 14};
            }

            if (!string.Equals(craneAlias, GlobalSettings.EqptAlias, StringComparison.OrdinalIgnoreCase))
            {
                throw new ChannelHandlerException("Console alias check fail. Crane alias can not be " + craneAlias +
                                                  ",should be " + GlobalSettings.EqptAlias + ".")
                    {ErrorCode = 16};
            }

            // Any non-negative value is accepted here and becomes the base for the next request's
            // sequence check.
            if (sequence < 0)
            {
                throw new ChannelHandlerException(string.Format("Sequence number can not be {0}.", sequence))
                    {ErrorCode = 13};
            }

            SequenceNumberReceive = sequence;
            ConsoleId = consoleId;
            CraneAlias = craneAlias;

            SoftwareVersionConsole = consoleVersion;
            SoftwareVersionCrane = plcVersion;

            OperatorId = operatorId;

            SetInteractionStatus(ConsoleInteractionStatus.Initialized);

            // Signals so the first ConsoleRequest after initialization proceeds without waiting.
            m_ResetEvent.Set();
            Logger.Debug("Signal set in initialize.");
        }

        /// <summary>
        /// Only valid in Initialized or Working, with a sequence one above the last accepted one.
        /// It then blocks the receiving thread up to Config.ControlDataTimeout until the previous
        /// control data has been taken; on timeout it throws code 19.
        /// </summary>
        protected void ConsoleRequest(int sequence, string craneAlias)
        {
            if (!ServerStarted)
            {
                throw new ChannelHandlerException("Not listening.") {ErrorCode = 11};
            }

            if (!ClientConnected)
            {
                throw new ChannelHandlerException("Console is not connect.")
                    {ErrorCode = 15};
            }

            if (InteractionStatus != ConsoleInteractionStatus.Initialized &&
                InteractionStatus != ConsoleInteractionStatus.Working)
            {
                throw new ChannelHandlerException("Console is not working or initialized.")
                    {ErrorCode = 18};
            }

            if (!CheckSequenceNumberReceive(sequence))
            {
                throw new ChannelHandlerException("Sequence number check fail.")
                    {ErrorCode = 13};
            }

            if (!string.Equals(craneAlias, GlobalSettings.EqptAlias, StringComparison.OrdinalIgnoreCase))
            {
                throw new ChannelHandlerException("Console alias check fail. Crane alias can not be " + craneAlias +
                                                  ",should be " + GlobalSettings.EqptAlias + ".")
                    {ErrorCode = 16};
            }

            if (!m_ResetEvent.WaitOne(Config.ControlDataTimeout))
            {
                throw new ChannelHandlerException(
                        string.Format("Wait control data send to accs timeout({0}).", Config.ControlDataTimeout))
                    {ErrorCode = 19};
            }

            // Sequence and status are committed only after every check and the wait succeed, so a
            // rejected request leaves the expected next sequence unchanged.
            SequenceNumberReceive = sequence;
            SetInteractionStatus(ConsoleInteractionStatus.Working);

            // Resetting here makes the next request wait until this request's data is fetched with
            // reset set.
            m_ResetEvent.Reset();
            Logger.Debug("Signal reset.");
        }

        /// <summary>
        /// Does nothing when not listening or when no client is bound.
        /// </summary>
        protected void ConsoleRelease()
        {
            if (!ServerStarted)
            {
                return;
            }

            if (!ClientConnected)
            {
                return;
            }

            SetInteractionStatus(ConsoleInteractionStatus.Released);
        }

        /// <summary>
        /// Released and Exception cannot replace each other, so whichever comes first stays until
        /// the status returns to Null. Setting the current status again does nothing and logs
        /// nothing.
        /// </summary>
        private void SetInteractionStatus(ConsoleInteractionStatus status)
        {
            if (InteractionStatus == status)
            {
                return;
            }

            if (status == ConsoleInteractionStatus.Released && InteractionStatus == ConsoleInteractionStatus.Exception)
            {
                return;
            }

            if (status == ConsoleInteractionStatus.Exception && InteractionStatus == ConsoleInteractionStatus.Released)
            {
                return;
            }

            InteractionStatus = status;
            Logger.Info(string.Format("Client {0} interaction status change to {1}, {2}.", ClientChannelId, status,
                GetSysInfo()));
        }

        /// <summary>
        /// Returns the current value and then advances, wrapping after 99999: a counter at 99999
        /// returns 99999 and leaves 0 for the next call.
        /// </summary>
        private int NextSequenceNumberSend()
        {
            int currentNumber = SequenceNumberSend;

            SequenceNumberSend++;
            if (SequenceNumberSend > 99999)
            {
                SequenceNumberSend = 0;
            }

            return currentNumber;
        }

        /// <summary>
        /// Expects exactly the last accepted value plus one, so 41 passes after 40. After 99999
        /// only 0 passes, matching the wrap of the send counter.
        /// </summary>
        private bool CheckSequenceNumberReceive(int nSequenceNumber)
        {
            if (SequenceNumberReceive == 99999)
            {
                return nSequenceNumber == 0;
            }

            return nSequenceNumber == SequenceNumberReceive + 1;
        }

        /// <summary>
        /// Overwrites the passed message's header fields with the session identity and the next
        /// send sequence, so callers only fill the payload. The write is not awaited.
        /// </summary>
        protected void SendMessage(IChannelHandlerContext context, ConsoleMsg message)
        {
            message.ConsoleId = ConsoleId;
            message.CraneAlias = CraneAlias;
            message.CranePlcSoftwareVersion = SoftwareVersionCrane;
            message.ConsoleSoftwareVersion = SoftwareVersionConsole;
            message.SequenceNumber = NextSequenceNumberSend();

            context.WriteAndFlushAsync(message);
        }

        /// <summary>
        /// Builds a diagnostic snapshot; console id and receive sequence are included only while
        /// listening.
        /// </summary>
        public override object Dumpsys()
        {
            dynamic result = new ExpandoObject();
            result.ChannelServerStarted = m_Channel.IsStarted();
            result.ChannelClients = m_Channel.BrowserClient();
            result.ServerStarted = ServerStarted;
            result.ClientConnected = ClientConnected;
            result.InteractionState = InteractionStatus;
            result.PortState = GetConsolePortState();

            if (ServerStarted)
            {
                result.Console = ConsoleId;
                result.Seq_num = SequenceNumberReceive;
            }

            return result;
        }

        /// <summary>
        /// One-line state summary appended to log messages; it includes the subclass's
        /// GetConsolePortState.
        /// </summary>
        private string GetSysInfo()
        {
            return $"Server:{ServerStarted},Client:{ClientConnected}-{ClientChannelId}-{ConsoleId},Interaction:{InteractionStatus},PortState:{GetConsolePortState()}";
        }


        /// <summary>
        /// Called only for messages from the bound client; anything thrown here ends up mapped by
        /// ChannelReceive and ChannelException.
        /// </summary>
        protected abstract void OnChannelReceive(IChannelHandlerContext context, ConsoleMsg message);

        /// <summary>
        /// Builds the reply ChannelException sends for a given error code.
        /// </summary>
        protected abstract ConsoleMsg CreateErrorMessage(short code);
    }
}
