using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;

namespace DRAVEVIA.CIU.Channels
{
    /// <summary>
    /// A TCP server link listening on every address of the machine. A failed bind is logged and tried again
    /// by FrameMove every RelistenInterval milliseconds while started. UseLibuv is read but the
    /// socket transport serves both values.
    /// </summary>
    public class TcpServerChannel : TcpChannel
    {
        private readonly ConcurrentDictionary<string, IChannel> m_Clients = new ConcurrentDictionary<string, IChannel>();
        private ServerBootstrap m_Bootstrap;
        private volatile IChannel m_ServerChannel;
        private volatile bool m_Started;
        private int m_Binding;
        private DateTime m_LastListenTime;

        public int Port { get; set; }
        public bool UseLibuv { get; set; }

        /// <summary>
        /// Milliseconds between listen tries.
        /// </summary>
        public int RelistenInterval { get; set; }

        public ITcpServerChannelHandler ChannelHandler { get; set; }

        protected override ITcpChannelHandler Handler => ChannelHandler;

        public void Initialize()
        {
            m_Bootstrap = new ServerBootstrap()
                .Group(EventLoopGroup, EventLoopGroup)
                .Channel<TcpServerSocketChannel>()
                .Option(ChannelOption.SoReuseaddr, true)
                .Handler(new ListenWatch(this))
                .ChildOption(ChannelOption.TcpNodelay, true)
                .ChildHandler(new ActionChannelInitializer<IChannel>(channel =>
                {
                    var id = channel.Id.AsShortText();
                    m_Clients[id] = channel;
                    channel.CloseCompletion.ContinueWith(task => m_Clients.TryRemove(id, out _));
                    InitPipeline(channel);
                }));
        }

        public async Task StartAsync()
        {
            if (m_Bootstrap == null)
            {
                Initialize();
            }
            m_Started = true;
            await ListenAsync();
        }

        public Task StopAsync()
        {
            return CloseServerAsync();
        }

        /// <summary>
        /// Stops listening (FrameMove no longer listens again), closes every client and calls ServerStop.
        /// </summary>
        public async Task CloseServerAsync()
        {
            m_Started = false;
            var server = m_ServerChannel;
            m_ServerChannel = null;
            if (server != null)
            {
                await server.CloseAsync();
            }
            await CloseAllClientAsync();
            ChannelHandler.ServerStop();
            m_Bootstrap = null;
            ShutdownEventLoop();
        }

        /// <summary>
        /// Closes every client and goes on listening.
        /// </summary>
        public Task CloseAllClientAsync()
        {
            return Task.WhenAll(m_Clients.Values.Select(client => client.CloseAsync()));
        }

        public void FrameMove()
        {
            if (m_Started && !IsStarted() && (DateTime.Now - m_LastListenTime).TotalMilliseconds >= RelistenInterval)
            {
                _ = ListenAsync();
            }
        }

        public bool IsStarted()
        {
            var server = m_ServerChannel;
            return server != null && server.Active;
        }

        /// <summary>
        /// The connected clients: channel id to remote address.
        /// </summary>
        public Dictionary<string, string> BrowserClient()
        {
            return m_Clients.Values.ToDictionary(client => client.Id.AsShortText(), client => client.RemoteAddress is IPEndPoint remote ? $"{remote.Address.MapToIPv4()}:{remote.Port}" : null);
        }

        private async Task ListenAsync()
        {
            var bootstrap = m_Bootstrap;
            if (bootstrap == null || IsStarted() || Interlocked.Exchange(ref m_Binding, 1) == 1)
            {
                return;
            }
            m_LastListenTime = DateTime.Now;
            try
            {
                var server = await bootstrap.BindAsync(IPAddress.Any, Port);
                if (!m_Started)
                {
                    await server.CloseAsync();
                    ChannelHandler.ServerStop();
                    return;
                }
                m_ServerChannel = server;
            }
            catch (Exception ex)
            {
                Logger?.Warn($"{ex.GetBaseException().Message}, listen on port {Port} fail.");
            }
            finally
            {
                m_Binding = 0;
            }
        }

        /// <summary>
        /// Calls ServerStart once the bind is done, on the listening channel's own event loop before
        /// it accepts anything, so no client reaches the handler before ServerStart.
        /// </summary>
        private class ListenWatch : ChannelHandlerAdapter
        {
            private readonly TcpServerChannel m_Owner;

            public ListenWatch(TcpServerChannel owner)
            {
                m_Owner = owner;
            }

            public override bool IsSharable => true;

            public override void ChannelActive(IChannelHandlerContext context)
            {
                m_Owner.Logger?.Info($"Listening on port {m_Owner.Port}.");
                m_Owner.ChannelHandler.ServerStart();
                context.FireChannelActive();
            }
        }
    }
}
