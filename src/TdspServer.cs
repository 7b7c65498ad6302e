/*
 * Runs a single-client TCP server that answers each message from its client with a crane status
 * reply. The channel built in the constructor is configured and started through Initialize,
 * StartAsync and StopAsync. The channel calls back into this object through the handler methods,
 * which keep ServerStarted, ClientConnected, ClientChannelId and Interacting in step. Each
 * received input is stored and published, optionally paced against the last send time, and
 * answered with one reused output object filled from the high speed crane status. Heartbeat
 * counters are reset on connect, take the client's value from each input and advance on each send.
 */
using DotNetty.Transport.Channels;
using System;
using System.Dynamic;
using System.Threading;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// 远控视频服务端
    /// </summary>
    internal class TdspServer : BaseTdspServer, ITcpServerChannelHandler
    {
        /// <summary>
        /// Input消息
        /// </summary>
        private TdspMsg_Input m_Input;
        /// <summary>
        /// Output消息
        /// </summary>
        private readonly TdspMsg_Output m_Output;
        /// <summary>
        /// 通道
        /// </summary>
        private readonly TcpServerChannel m_Channel;
        /// <summary>
        /// 保持连接发送值
        /// </summary>
        protected byte m_HeartbeatSend;
        /// <summary>
        /// 保持连接接收值
        /// </summary>
        protected byte m_HeartbeatReceive;
        /// <summary>
        /// 最近发送时间
        /// </summary>
        private DateTime m_SendTime;
        /// <summary>
        /// 同步锁
        /// </summary>
        private readonly object m_ClientSyncRoot = new object();

        /// <summary>
        /// 构造函数
        /// </summary>
        public TdspServer()
        {
            //构造通道
            m_Channel = new TdspTcpServerChannel()
            {
                BufferSize = 42,
                ChannelHandler = this
            };
            //构造输出消息
            m_Output = new TdspMsg_Output();
        }

        /// <summary>
        /// 客户端通道ID
        /// </summary>
        public string ClientChannelId { get; set; }
        /// <summary>
        /// 配置
        /// </summary>
        public TdspServerConfig Config{ get; set; }
        /// <summary>
        /// 日志器
        /// </summary>
        public Xlogger Logger { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void Initialize()
        {
            // Config and Logger must be assigned before this call because every setting here is
            // read from them. The settings are copied onto the channel before m_Channel.Initialize
            // runs, so they are in place when it does.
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
        /// <summary>
        /// 开始
        /// </summary>
        /// <returns>是否成功</returns>
        public override async System.Threading.Tasks.Task StartAsync()
        {
            await m_Channel.StartAsync();


        }
        /// <summary>
        /// 停止
        /// </summary>
        /// <returns>是否成功</returns>
        public override async System.Threading.Tasks.Task StopAsync()
        {
            await m_Channel.StopAsync();
        }
        /// <summary>
        /// 帧移动
        /// </summary>
        public override void FrameMove()
        {
            m_Channel.FrameMove();
        }
        /// <summary>
        /// Returns the latest input from the client. It is null until the first message arrives,
        /// and it keeps the last message after the client disconnects because ChannelInactive does
        /// not clear it.
        /// </summary>
        public override TdspMsg GetTdspData()
        {
            return m_Input;
        }
        #region 实现ITcpServerChannelHandler接口
        /// <summary>
        /// A second call while already started returns without logging.
        /// </summary>
        public void ServerStart()
        {
            if (ServerStarted)
                return;
            ServerStarted = true;
            Logger.Info("Start listening, " + GetSysInfo() + ".");
        }
        /// <summary>
        /// 服务器停止
        /// </summary>
        public void ServerStop()
        {
            if (!ServerStarted)
                return;

            // Client state is cleared together with the started flag. After a stop,
            // ChannelInactive returns early and ChannelActive refuses connections until
            // ServerStart runs again.
            ClientChannelId = string.Empty;
            ClientConnected = false;
            ServerStarted = false;
            Interacting = false;
            Logger.Info("Stop listening, " + GetSysInfo() + ".");
        }
        /// <summary>
        /// 通道活跃
        /// </summary>
        /// <param name="context">通道关联上下文</param>
        public void ChannelActive(IChannelHandlerContext context)
        {
            // The lock makes the started and connected checks and the claim of the client slot a
            // single step. If two connections activate at once, only one is accepted and the other
            // gets the exception.
            lock (m_ClientSyncRoot)
            {               
                if (!ServerStarted)
                {
                    throw new Exception("Server is not listening.");
                }

                if (ClientConnected)
                {
                    throw new Exception("Client " + ClientChannelId + " already connected.");
                }
                // Both heartbeat counters restart at zero for each new client, so its first reply
                // carries send value 1.
                m_HeartbeatSend = 0;
                m_HeartbeatReceive = 0;
                ClientChannelId = context.Channel.Id.AsShortText();
                ClientConnected = true;
                Interacting = false;

            }
            Logger.Info("Client " + ClientChannelId + " active. " + GetSysInfo());
        }
        /// <summary>
        /// 通道非活跃
        /// </summary>
        /// <param name="context">通道关联上下文</param>
        public void ChannelInactive(IChannelHandlerContext context)
        {
            // Only the accepted client's channel can clear the state. A refused second connection
            // has a different id and returns here when it closes, which leaves the current client
            // in place.
            if (!ServerStarted)
                return;
            if (!ClientConnected)
                return;
            string channelId = context.Channel.Id.AsShortText();
            if (!string.Equals(channelId, ClientChannelId, StringComparison.OrdinalIgnoreCase))
                return;

            ClientChannelId = string.Empty;
            ClientConnected = false;
            Interacting = false;
            Logger.Info("Client " + channelId + " inactive, " + GetSysInfo() + ".");
        }
        #region 通道网络消息处理
        /// <summary>
        /// 通道收到消息
        /// </summary>
        /// <param name="context">通道关联上下文</param>
        /// <param name="message">消息</param>
        public void ChannelReceive(IChannelHandlerContext context, object message)
        {
            string channelId = context.Channel.Id.AsShortText();

            TdspMsg_Input input = message as TdspMsg_Input;
            if (input == null)
            {
                throw new Exception("Channel " + channelId + "  read message is not a tdsp message.");
            }

            // Messages from any channel other than the accepted client are rejected with
            // ChannelHandlerException. Ids are compared ignoring case.
            if (!string.Equals(channelId, ClientChannelId, StringComparison.OrdinalIgnoreCase))
            {
                throw new ChannelHandlerException("Channel " + channelId + " read, but not current channel " + ClientChannelId + ".");
            }

            // Stored before the reply is built, so SendMessage echoes the client's latest
            // heartbeat value back to it.
            m_HeartbeatReceive = input.HeartbeatSend;
            m_Input = input;
            // The input is published before the pacing wait and the reply, so subscribers get it
            // without waiting on the sleep.
            OwnerContext.CmsDatacenter.Publish(m_Input);
            // Pacing applies only after a reply has already gone out on this connection, so the
            // first message after connecting is answered at once. For example, with
            // PeriodicInterval 100 and the last send 30 ms ago, ms is 70 and the thread running
            // this callback sleeps 70 ms. If 99.5 ms have passed, ms is 0.5 and there is no sleep.
            if (Interacting && Config.PeriodicInterval > 0)
            {
                double ms = Config.PeriodicInterval - (DateTime.Now - m_SendTime).TotalMilliseconds;
                if (ms > 1)
                {
                    Thread.Sleep((int)ms);
                }
            }
            Interacting = true;

            // m_Output is one reused instance. If crane status is unavailable its fields are left
            // as they were, so the previous values, or the defaults before any update, are sent
            // again.
            PrepareOutput_CraneStatus();
            SendMessage(context, m_Output);
            // Published after SendMessage, so it carries the DateTime and heartbeat values stamped
            // for this send.
            OwnerContext.CmsDatacenter.Publish(m_Output);
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="context">通道关联上下文</param>
        /// <param name="message">消息</param>
        private void SendMessage(IChannelHandlerContext context,TdspMsg message)
        {

            // Time and both heartbeat values are stamped just before the write. m_SendTime is
            // taken after the write call, and the pacing in ChannelReceive measures from it.
            message.DateTime = DateTime.Now;
            message.HeartbeatSend = NextHeartbeatSend();
            message.HeartbeatReceive = m_HeartbeatReceive;
            context.WriteAndFlushAsync(message);
            m_SendTime = DateTime.Now;
        }
        /// <summary>
        /// 对Output属性赋值之起重机状态
        /// </summary>
        private void PrepareOutput_CraneStatus()
        {
            // Returns without touching m_Output when the high speed client is not interacting, or
            // when its status is null or not an AccsMsg_Input_CMSH.
            if (!OwnerContext.AccsClient_CMSH.Interacting)
            {
                Logger.Debug("Accs high speed channel is not connected or not interacting.");
                return;
            }

            AccsMsg_Input_CMSH cmshInput = OwnerContext.AccsClient_CMSH.GetCraneStatus() as AccsMsg_Input_CMSH;
            if (cmshInput == null)
            {
                Logger.Debug("Can not get accs high speed data .");
                return;
            }
            m_Output.State1 = cmshInput.TdspState1;
            m_Output.State2 = cmshInput.TdspState2;
            m_Output.TrolleyPosition = cmshInput.TdspTrolleyPosition;
            m_Output.HoistPosition = cmshInput.TdspHoistPosition;
            m_Output.HousingGap = cmshInput.TdspHousingGap;
            m_Output.RowLaserHeight = cmshInput.TdspRowLaserHeight;
            m_Output.State3 = cmshInput.TdspState3;
            m_Output.State4 = cmshInput.TdspState4;
            m_Output.TrolleySpeed = cmshInput.TdspTrolleySpeed;
            m_Output.HoistSpeed = cmshInput.TdspHoistSpeed;
        }
        /// <summary>
        /// 生成下一次保持连接发送值
        /// </summary>
        /// <returns>保持连接发送值</returns>
        private byte NextHeartbeatSend()
        {
            // Cycles through 1 to 200: from 200 the increment gives 201, which resets to 1. The
            // byte therefore never wraps, and 0 appears only before the first send after a
            // connect.
            m_HeartbeatSend++;
            if (m_HeartbeatSend > 200)
                m_HeartbeatSend = 1;
            return m_HeartbeatSend;
        }
        /// <summary>
        /// 通道异常
        /// </summary>
        /// <param name="context">通道关联上下文</param>
        /// <param name="exception">异常</param>
        public bool ChannelException(IChannelHandlerContext context, Exception exception)
        {
            // Returns false for every exception without logging it or changing any state.
            return false;
        }
        #endregion
        #endregion


        /// <summary>
        /// 诊断转储
        /// </summary>
        /// <returns>转储数据</returns>
        public override object Dumpsys()
        {
            // Reports the channel's own started state and client list next to this handler's
            // flags, so the two layers can be compared.
            dynamic data = new ExpandoObject();
            data.ChannelServerStarted = m_Channel.IsStarted();
            data.ChannelClients = m_Channel.BrowserClient();
            data.ServerStarted = ServerStarted;
            data.ClientConnected = ClientConnected;
            data.Interacting = Interacting;
            return data;
        }
        /// <summary>
        /// 获取基础系统信息
        /// </summary>
        /// <returns>数据</returns>
        private string GetSysInfo()
        {
            // Used in every lifecycle log line. It reads the flags at call time, so each log shows
            // the state after the change made just before it.
            return string.Format("Server:{0},Client:{1}-{2},Interacting:{3}",
                ServerStarted,
                ClientConnected, ClientChannelId,
                Interacting);
        }
    }
}
