/*
 * Shared test infrastructure: the settings, a polling wait, a running context, an MQTT broker and
 * a TCP peer. Kit loads the settings once, and every port comes from them, so tests and contexts
 * always agree. RunningContext creates, initializes and starts a context through Program, and
 * stops it on dispose. TestBroker runs an MQTTnet server on loopback and records every
 * publication. TestPeer wraps either a TcpServerChannel or a TcpClientChannel with itself as the
 * handler and drives FrameMove from a timer. It tracks live channels and disconnects under a lock
 * or Interlocked, and queues decoded messages for WaitFor.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Message;
using MQTTnet.Server;

namespace Ciu.Tests
{
    /// <summary>
    /// What the tests share: the shipped settings (every port is read from them), a wait, and the
    /// other ends of the links built on the project's own channels.
    /// </summary>
    public static class Kit
    {
        /// <summary>
        /// A static property initializer runs once per test process, so every test reads the same
        /// loaded settings.
        /// </summary>
        public static CiuSettings Settings { get; } = CiuSettings.Load(Path.Combine(FileUtils.AppDirectory, "appsettings.config"));

        /// <summary>
        /// The condition is checked about every 20 ms until it holds or the time runs out, 8000 ms
        /// by default. It returns false instead of throwing, which is why callers wrap it in
        /// Assert.True.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds = 8000)
        {
            return SpinWait.SpinUntil(() =>
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(20);
                return false;
            }, milliseconds);
        }
    }

    /// <summary>
    /// A context started the way the start does it; Command runs a typed command and returns what it printed.
    /// </summary>
    public sealed class RunningContext : IDisposable
    {
        /// <summary>
        /// The order matters: the context is created, then initialized, then started, before any
        /// test touches its links.
        /// </summary>
        public RunningContext(string kind)
        {
            Context = Program.CreateContext(kind);
            Context.Initialize();
            Context.Start();
        }

        public BaseContext Context { get; }

        public string Command(string line)
        {
            var output = new List<string>();
            Program.Execute(Context, line, output.Add);
            // Each printed line becomes one line of the result; if the command printed nothing,
            // the result is an empty string.
            return string.Join("\n", output);
        }

        public void Dispose()
        {
            // Dispose only stops the context, which takes its links down for the next test.
            Context.Stop();
        }
    }

    /// <summary>
    /// An in-process MQTT broker on the settings' port, on loopback; it keeps every publication.
    /// </summary>
    public sealed class TestBroker : IDisposable
    {
        private readonly MqttServer m_Server;

        public TestBroker()
        {
            // The broker binds to IPv4 loopback only; the IPv6 endpoint is given IPAddress.None.
            var options = new MqttServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.None)
                .WithDefaultEndpointPort(Kit.Settings.CmsDatacenter.MqttClient.Port).Build();
            m_Server = new MqttServerFactory().CreateMqttServer(options);
            m_Server.InterceptingPublishAsync += e =>
            {
                // ToArray copies the payload sequence into its own array, so the stored entry does
                // not depend on the message after the callback returns.
                Published.Enqueue((e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray()));
                return System.Threading.Tasks.Task.CompletedTask;
            };
            m_Server.StartAsync().GetAwaiter().GetResult();
        }

        public ConcurrentQueue<(string Topic, byte[] Payload)> Published { get; } = new ConcurrentQueue<(string, byte[])>();

        /// <summary>
        /// Publications stay in the queue and are never removed. WaitFor therefore returns the
        /// latest matching one, including any sent before the call, and returns null on timeout.
        /// </summary>
        public byte[] WaitFor(string topic, Func<byte[], bool> accept = null, int milliseconds = 8000)
        {
            byte[] found = null;
            Kit.WaitUntil(() =>
            {
                found = Published.Where(p => p.Topic == topic && (accept == null || accept(p.Payload))).Select(p => p.Payload).LastOrDefault();
                return found != null;
            }, milliseconds);
            return found;
        }

        public void Publish(string topic, byte[] payload)
        {
            var message = new MQTTnet.MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build();
            // Injects the message through the broker and blocks until the injection task
            // completes.
            m_Server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message)).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            m_Server.StopAsync().GetAwaiter().GetResult();
            m_Server.Dispose();
        }
    }

    /// <summary>
    /// The other end of a TCP link on the project's channels: listening (the PLC, CNRS or WMS
    /// server, a neighbour's server) or connecting (VMS, TDSP, console clients, a neighbour's client).
    /// </summary>
    public sealed class TestPeer : ITcpClientChannelHandler, ITcpServerChannelHandler, IDisposable
    {
        /// <summary>
        /// The list of open channels, guarded by locking on itself, because DotNetty callbacks and
        /// test threads reach it concurrently. A peer uses only one of m_Server and m_Client.
        /// </summary>
        private readonly List<IChannel> m_Channels = new List<IChannel>();
        private TcpServerChannel m_Server;
        private TcpClientChannel m_Client;
        private Timer m_Timer;

        public static TestPeer Listen(int port, TcpCodec codec, int frameLength = 0)
        {
            var peer = new TestPeer();
            peer.m_Server = new TcpServerChannel { Port = port, RelistenInterval = 200, Codec = codec, BufferSize = frameLength, ChannelHandler = peer };
            peer.m_Server.Initialize();
            peer.m_Server.StartAsync().GetAwaiter().GetResult();
            // FrameMove runs only from this timer, every 100 ms, starting 100 ms after creation.
            peer.m_Timer = new Timer(_ => peer.m_Server.FrameMove(), null, 100, 100);
            return peer;
        }

        public static TestPeer Connect(int port, TcpCodec codec, int frameLength = 0)
        {
            var peer = new TestPeer();
            peer.m_Client = new TcpClientChannel { Host = "127.0.0.1", Port = port, ReconnectInterval = 200, Codec = codec, BufferSize = frameLength, ChannelHandler = peer };
            peer.m_Client.Initialize();
            peer.m_Client.StartAsync().GetAwaiter().GetResult();
            peer.m_Timer = new Timer(_ => peer.m_Client.FrameMove(), null, 100, 100);
            return peer;
        }

        public BlockingCollection<object> Received { get; } = new BlockingCollection<object>();

        public int Connections
        {
            get { lock (m_Channels) { return m_Channels.Count; } }
        }

        /// <summary>
        /// A public field so Interlocked can increment it. It is never reset, so it counts across
        /// the peer's whole life.
        /// </summary>
        public int Disconnects;

        public bool WaitConnected(int milliseconds = 8000) => Kit.WaitUntil(() => Connections > 0, milliseconds);

        /// <summary>
        /// The next received message of type T that fits accept; the others before it are passed over.
        /// </summary>
        public T WaitFor<T>(Func<T, bool> accept = null, int milliseconds = 8000) where T : class
        {
            // Messages that have the wrong type or that accept rejects are taken off the queue and
            // lost. The queue is polled in 50 ms slices until the deadline, and null comes back on
            // timeout.
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                if (Received.TryTake(out var message, 50) && message is T found && (accept == null || accept(found)))
                {
                    return found;
                }
            }
            return null;
        }

        public void Clear()
        {
            while (Received.TryTake(out _))
            {
            }
        }

        public void Send(MsgBase message)
        {
            IChannel[] channels;
            lock (m_Channels)
            {
                // The loop works on a copy taken under the lock, so channels that open or close
                // during a write cannot change the list it walks. With no channel open, nothing is
                // sent.
                channels = m_Channels.ToArray();
            }
            foreach (var channel in channels)
            {
                // Each write is awaited before the next, so Send returns only after every channel
                // has flushed.
                channel.WriteAndFlushAsync(message).GetAwaiter().GetResult();
            }
        }

        public void ServerStart()
        {
        }

        public void ServerStop()
        {
        }

        public void ChannelActive(IChannelHandlerContext context)
        {
            lock (m_Channels) { m_Channels.Add(context.Channel); }
        }

        public void ChannelInactive(IChannelHandlerContext context)
        {
            lock (m_Channels) { m_Channels.Remove(context.Channel); }
            // Every channel that goes inactive counts, whether this end or the other end closed
            // it.
            Interlocked.Increment(ref Disconnects);
        }

        public void ChannelReceive(IChannelHandlerContext context, object message)
        {
            Received.Add(message);
        }

        public bool ChannelException(IChannelHandlerContext context, Exception exception)
        {
            // Returning true keeps the connection open after any exception.
            return true;
        }

        public void Dispose()
        {
            // The timer is disposed first so that FrameMove is no longer scheduled while the
            // channels stop.
            m_Timer?.Dispose();
            m_Server?.StopAsync().GetAwaiter().GetResult();
            m_Client?.StopAsync().GetAwaiter().GetResult();
        }
    }
}
