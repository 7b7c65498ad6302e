using System;
using System.Text;
using System.Threading.Tasks;
using DotNetty.Buffers;
using DotNetty.Codecs;
using DotNetty.Handlers.Timeout;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Channels
{
    /// <summary>
    /// What client and server channels share: the settings of a connection and its pipeline.
    /// Each connection's pipeline is: idle detection, the codec's frame decoder, the message codec
    /// (which also dumps the frames), then the bridge that calls the link's handler.
    /// </summary>
    public abstract class TcpChannel
    {
        private IEventLoopGroup m_EventLoopGroup;

        /// <summary>
        /// The channel's own event loop, from its start to its stop, so a link that waits in its
        /// handler (the VMS and TDSP pacing, a console's wait for the PLC) holds up no other link.
        /// </summary>
        protected IEventLoopGroup EventLoopGroup
        {
            get
            {
                if (m_EventLoopGroup == null)
                {
                    m_EventLoopGroup = new MultithreadEventLoopGroup(1);
                }
                return m_EventLoopGroup;
            }
        }

        protected void ShutdownEventLoop()
        {
            var group = m_EventLoopGroup;
            m_EventLoopGroup = null;
            group?.ShutdownGracefullyAsync(TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Frame length of fixed-length codecs, or the longest frame of the others (0 for their default).
        /// </summary>
        public int BufferSize { get; set; }

        /// <summary>
        /// Idle times in seconds, 0 for none. A connection that reads nothing for ReaderIdleTime is closed.
        /// </summary>
        public int ReaderIdleTime { get; set; }
        public int WriterIdleTime { get; set; }
        public int AllIdleTime { get; set; }

        public HexDumpType HexDumpDecoderBuffer { get; set; }
        public HexDumpType HexDumpEncoderBuffer { get; set; }

        public Xlogger Logger { get; set; }

        /// <summary>
        /// How frames are cut and turned into messages; the protocol subclasses set it.
        /// </summary>
        public TcpCodec Codec { get; set; }

        protected abstract ITcpChannelHandler Handler { get; }

        protected void InitPipeline(IChannel channel)
        {
            var pipeline = channel.Pipeline;
            if (ReaderIdleTime > 0 || WriterIdleTime > 0 || AllIdleTime > 0)
            {
                pipeline.AddLast(new IdleStateHandler(ReaderIdleTime, WriterIdleTime, AllIdleTime));
            }
            pipeline.AddLast(Codec.FrameDecoder(BufferSize));
            pipeline.AddLast(new MessageCodec(this));
            pipeline.AddLast(new Bridge(this));
        }

        private void Dump(IChannelHandlerContext context, string direction, HexDumpType type, byte[] frame)
        {
            if (type == HexDumpType.None || Logger == null)
            {
                return;
            }
            var text = type == HexDumpType.Hex ? BitConverter.ToString(frame) : Encoding.UTF8.GetString(frame);
            Logger.Debug($"{context.Channel.Id.AsShortText()} {direction} {frame.Length} bytes: {text}");
        }

        /// <summary>
        /// Turns each frame into a message with Codec.Decode and each written message into bytes
        /// with Codec.Encode, dumping both. Failures become DecoderException and EncoderException,
        /// and both reach the handler's ChannelException.
        /// </summary>
        private class MessageCodec : ChannelDuplexHandler
        {
            private readonly TcpChannel m_Owner;

            public MessageCodec(TcpChannel owner)
            {
                m_Owner = owner;
            }

            public override void ChannelRead(IChannelHandlerContext context, object message)
            {
                var buffer = (IByteBuffer)message;
                var frame = new byte[buffer.ReadableBytes];
                buffer.ReadBytes(frame);
                buffer.Release();
                m_Owner.Dump(context, "input", m_Owner.HexDumpDecoderBuffer, frame);
                object decoded;
                try
                {
                    decoded = m_Owner.Codec.Decode(frame, frame.Length);
                }
                catch (Exception ex)
                {
                    throw new DecoderException(ex.Message, ex);
                }
                context.FireChannelRead(decoded);
            }

            public override Task WriteAsync(IChannelHandlerContext context, object message)
            {
                if (!(message is MsgBase msg))
                {
                    return context.WriteAsync(message);
                }
                byte[] frame;
                try
                {
                    frame = m_Owner.Codec.Encode(msg);
                }
                catch (Exception ex)
                {
                    var exception = new EncoderException(ex.Message, ex);
                    context.FireExceptionCaught(exception);
                    return Task.FromException(exception);
                }
                m_Owner.Dump(context, "output", m_Owner.HexDumpEncoderBuffer, frame);
                return context.WriteAsync(Unpooled.WrappedBuffer(frame));
            }
        }

        /// <summary>
        /// Passes one connection's events to the handler. A connection refused in ChannelActive is
        /// closed and gets no further calls.
        /// </summary>
        private class Bridge : ChannelHandlerAdapter
        {
            private readonly TcpChannel m_Owner;
            private bool m_Refused;

            public Bridge(TcpChannel owner)
            {
                m_Owner = owner;
            }

            public override void ChannelActive(IChannelHandlerContext context)
            {
                try
                {
                    m_Owner.Handler.ChannelActive(context);
                }
                catch (Exception ex)
                {
                    m_Refused = true;
                    m_Owner.Logger?.Warn(ex.Message);
                    context.CloseAsync();
                }
            }

            public override void ChannelInactive(IChannelHandlerContext context)
            {
                if (!m_Refused)
                {
                    m_Owner.Handler.ChannelInactive(context);
                }
            }

            public override void ChannelRead(IChannelHandlerContext context, object message)
            {
                if (!m_Refused)
                {
                    m_Owner.Handler.ChannelReceive(context, message);
                }
            }

            public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
            {
                var handled = false;
                try
                {
                    handled = !m_Refused && m_Owner.Handler.ChannelException(context, exception);
                }
                catch (Exception ex)
                {
                    m_Owner.Logger?.Error("Channel " + context.Channel.Id.AsShortText() + " exception handler failed.", ex);
                }
                if (!handled)
                {
                    m_Owner.Logger?.Error("Channel " + context.Channel.Id.AsShortText() + " exception, closing.", exception);
                    context.CloseAsync();
                }
            }

            public override void UserEventTriggered(IChannelHandlerContext context, object evt)
            {
                if (evt is IdleStateEvent idle && idle.State == IdleState.ReaderIdle)
                {
                    m_Owner.Logger?.Warn("Channel " + context.Channel.Id.AsShortText() + " reader idle, closing.");
                    context.CloseAsync();
                }
            }
        }
    }
}
