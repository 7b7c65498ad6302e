/*
 * Provides the shared single-client TCP server behaviour for the anti-collision servers and leaves
 * how input is used and what reply is sent to derived classes. The channel built in the
 * constructor is configured from Config and driven through Initialize, StartAsync, StopAsync and
 * FrameMove. The channel calls back into the handler methods, which keep ServerStarted,
 * ClientConnected, ClientChannelId and Interacting in step. Each accepted message goes to
 * OnChannelReceive, is optionally paced against the last send time, and is answered through
 * OnChannelResponse. The derived classes call SendMessage from there, which records the send time
 * the pacing uses.
 */
using System;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Message;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Logging;
using System.Dynamic;
using System.Threading;
using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// 防撞系统服务端
    /// </summary>
    internal abstract class VmsServer : BaseVmsServer, ITcpServerChannelHandler
    {
        /// <summary>
        /// 通道
        /// </summary>
        private readonly TcpServerChannel m_Channel;
        /// <summary>
        /// 最近发送时间
        /// </summary>
        private DateTime m_SendTime;
        /// <summary>
        /// 同步锁
        /// </summary>
        private readonly object m_SyncRoot = new object();

        /// <summary>
        /// 构造函数
        /// </summary>
        public VmsServer()
        {
            //构造通道
            m_Channel = new VmsTcpServerChannel()
            {
                BufferSize = 32,
                ChannelHandler = this
            };
        }
        /// <summary>
        /// 客户端通道ID
        /// </summary>
        public string ClientChannelId { get; set; }

        /// <summary>
        /// 配置
        /// </summary>
        public VmsServerConfig Config { get; set; }
        /// <summary>
        /// 日志器
        /// </summary>
        public Xlogger Logger { get; set; }



        /// <summary>
        /// 初始化
        /// </summary>
        public override void Initialize()
        {
            // Config and Logger must be assigned before this call because every setting is read
            // from them. The settings are copied before m_Channel.Initialize runs.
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

            // Client state is cleared together with the started flag. Until ServerStart runs
            // again, ChannelInactive returns early and ChannelActive refuses connections.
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
            // The lock makes the checks and the claim of the client slot a single step, so only
            // one of two connections activating at once is accepted and the other gets the
            // exception.
            lock (m_SyncRoot)
            {
                if (!ServerStarted)
                {
                    throw new Exception("Refuse connection of " + context.Channel.Id.AsShortText() + ", Server is not listening.");
                }

                if (ClientConnected)
                {
                    throw new Exception("Refuse connection of " + context.Channel.Id.AsShortText() + ", Client " + ClientChannelId + " already connected.");
                }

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
            // Only the accepted client's channel can clear the state. A refused connection has a
            // different id and returns here when it closes.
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
            // Any VmsMsg passes this check. What the message holds is left to OnChannelReceive.
            VmsMsg input = message as VmsMsg;
            if (input == null)
            {
                throw new Exception("Channel " + channelId + "  read message is not a anticollision message.");
            }

            // Messages from any channel other than the accepted client are rejected with
            // ChannelHandlerException. Ids are compared ignoring case.
            if (!string.Equals(channelId, ClientChannelId, StringComparison.OrdinalIgnoreCase))
            {
                throw new ChannelHandlerException("Channel " + channelId + " read, but not current channel " + ClientChannelId + ".");
            }

            // Runs before the wait is computed, so its processing time is already part of the
            // elapsed time and shortens the sleep.
            OnChannelReceive(context, input);
            // A PeriodicInterval of zero or less turns pacing off. For example, with
            // PeriodicInterval 50 and the last send 20 ms ago, ms is 30 and the callback thread
            // sleeps 30 ms. The first message after connecting skips the wait because Interacting
            // is still false.
            if (Interacting && Config.PeriodicInterval > 0)
            {
                double ms = Config.PeriodicInterval - (DateTime.Now - m_SendTime).TotalMilliseconds;
                if (ms > 1)
                {
                    Thread.Sleep((int)ms);
                }
            }
            // Set before the response, so pacing applies from the second message on this
            // connection onward.
            Interacting = true;
            OnChannelResponse(context);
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
        /// 发送消息
        /// </summary>
        /// <param name="context">通道关联上下文</param>
        /// <param name="message">消息</param>
        protected void SendMessage(IChannelHandlerContext context, VmsMsg message)
        {
            // Only the time is stamped here. m_SendTime is recorded after the write call, so a
            // response path that does not use this method leaves the previous send time for
            // pacing.
            message.DateTime = DateTime.Now;
            context.WriteAndFlushAsync(message);
            m_SendTime = DateTime.Now;
        }
        /// <summary>
        /// 收到客户端消息处理
        /// </summary>
        /// <param name="context">通道关联上下文</param>
        /// <param name="message">消息</param>
        protected abstract void OnChannelReceive(IChannelHandlerContext context,VmsMsg message);
        /// <summary>
        /// 响应消息处理
        /// </summary>
        /// <param name="context">通道关联上下文</param>
        protected abstract void OnChannelResponse(IChannelHandlerContext context);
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
            // Reads the flags at call time, so each lifecycle log shows the state after the change
            // made just before it.
            return string.Format("Server:{0},Client:{1}-{2},Interacting:{3}",
                ServerStarted, 
                ClientConnected,ClientChannelId,
                Interacting);
        }
    }
}
