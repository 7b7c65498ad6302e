/*
 * Keeps one outgoing TCP connection alive through a DotNetty Bootstrap. StartAsync builds the
 * bootstrap if needed, marks the link started and makes a first try; after that, a caller that
 * polls FrameMove gets a new try once ReconnectInterval has passed while the link is down.
 * ConnectAsync uses an interlocked flag so only one try runs at a time. The channel initializer
 * stores each new channel in m_Channel, and IsConnected and SendMessageAsync read that field.
 * StopAsync closes the channel, drops the bootstrap and shuts the event loop down, so the next
 * StartAsync builds a new bootstrap.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;
using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Channels
{
    /// <summary>
    /// A TCP client link. StartAsync connects; while started and not connected, FrameMove connects
    /// again once ReconnectInterval milliseconds have passed since the last try. A failed connect
    /// is logged, not thrown.
    /// </summary>
    public class TcpClientChannel : TcpChannel
    {
        /// <summary>
        /// A null bootstrap means the link was never initialized or has been stopped, and
        /// ConnectAsync then returns at once.
        /// </summary>
        private Bootstrap m_Bootstrap;
        /// <summary>
        /// This is set as soon as a channel is created, which happens before its connect succeeds,
        /// so callers must check Active and not just null.
        /// </summary>
        private volatile IChannel m_Channel;
        private volatile bool m_Started;
        /// <summary>
        /// This is 1 while a connect is running and 0 otherwise; it is only set through
        /// Interlocked.Exchange.
        /// </summary>
        private int m_Connecting;
        /// <summary>
        /// This is stamped when a try starts, not when it ends.
        /// </summary>
        private DateTime m_LastConnectTime;

        public string Host { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// Milliseconds between connect tries.
        /// </summary>
        public int ReconnectInterval { get; set; }

        public ITcpClientChannelHandler ChannelHandler { get; set; }

        protected override ITcpChannelHandler Handler => ChannelHandler;

        public void Initialize()
        {
            m_Bootstrap = new Bootstrap()
                .Group(EventLoopGroup)
                .Channel<TcpSocketChannel>()
                .Option(ChannelOption.TcpNodelay, true)
                .Handler(new ActionChannelInitializer<IChannel>(channel =>
                {
                    // Every try, including one that fails, replaces the stored channel.
                    m_Channel = channel;
                    InitPipeline(channel);
                }));
        }

        public async Task StartAsync()
        {
            if (m_Bootstrap == null)
            {
                Initialize();
            }
            // The flag is set before connecting so that ConnectAsync keeps the new channel instead
            // of closing it.
            m_Started = true;
            await ConnectAsync();
        }

        public async Task StopAsync()
        {
            m_Started = false;
            var channel = m_Channel;
            if (channel != null)
            {
                await channel.CloseAsync();
            }
            // With the bootstrap gone, any later FrameMove or ConnectAsync returns early.
            m_Bootstrap = null;
            ShutdownEventLoop();
        }

        public void FrameMove()
        {
            // With ReconnectInterval 5000 and the last try 4.9 s ago, nothing happens; at 5.0 s a
            // new try starts.
            if (m_Started && !IsConnected() && (DateTime.Now - m_LastConnectTime).TotalMilliseconds >= ReconnectInterval)
            {
                // The task is discarded because ConnectAsync catches its own exceptions.
                _ = ConnectAsync();
            }
        }

        public bool IsConnected()
        {
            var channel = m_Channel;
            return channel != null && channel.Active;
        }

        /// <summary>
        /// Writes and flushes the message; throws ChannelNotActiveException while not connected.
        /// </summary>
        public Task SendMessageAsync(object message)
        {
            var channel = m_Channel;
            if (channel == null || !channel.Active)
            {
                throw new ChannelNotActiveException($"Tcp client to {Host}:{Port} is not connected.");
            }
            return channel.WriteAndFlushAsync(message);
        }

        private async Task ConnectAsync()
        {
            var bootstrap = m_Bootstrap;
            if (bootstrap == null || IsConnected() || Interlocked.Exchange(ref m_Connecting, 1) == 1)
            {
                return;
            }
            // Stamping before the await means the interval is counted from the start of a slow try
            // that fails.
            m_LastConnectTime = DateTime.Now;
            try
            {
                // An address is connected as it is: DotNetty's resolver would look it up in reverse first.
                var channel = IPAddress.TryParse(Host, out var address) ? await bootstrap.ConnectAsync(address, Port) : await bootstrap.ConnectAsync(Host, Port);
                // If StopAsync ran during the await, the new channel is closed so it does not stay
                // open on a stopped link.
                if (!m_Started)
                {
                    await channel.CloseAsync();
                }
            }
            catch (Exception ex)
            {
                Logger?.Warn($"{ex.GetBaseException().Message}, connect to {Host}:{Port} fail.");
            }
            finally
            {
                // The flag is cleared in finally, so a failed try still allows the next one.
                m_Connecting = 0;
            }
        }
    }
}
