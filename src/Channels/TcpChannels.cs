using System;
using System.Collections.Generic;
using System.Text;
using DotNetty.Buffers;
using DotNetty.Codecs;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Channels
{
    /// <summary>
    /// How a link cuts its byte stream into frames and turns frames into messages and back.
    /// </summary>
    public class TcpCodec
    {
        /// <summary>
        /// Makes the frame decoder of a connection from the channel's BufferSize.
        /// </summary>
        public Func<int, IChannelHandler> FrameDecoder { get; set; }

        public Func<byte[], int, object> Decode { get; set; }

        public Func<MsgBase, byte[]> Encode { get; set; } = message => ((BinaryMsg)message).Encode();

        /// <summary>
        /// Frames that start with a big-endian ushort holding the whole frame length, at most
        /// BufferSize bytes (65535 when BufferSize is 0).
        /// </summary>
        public static TcpCodec LengthPrefixed(Func<byte[], int, object> decode)
        {
            return new TcpCodec
            {
                FrameDecoder = size => new LengthFieldBasedFrameDecoder(ByteOrder.BigEndian,
                    size > 0 ? size : ushort.MaxValue, 0, 2, -2, 0, true),
                Decode = decode
            };
        }

        /// <summary>
        /// Frames of exactly BufferSize bytes.
        /// </summary>
        public static TcpCodec FixedLength(Func<byte[], int, object> decode)
        {
            return new TcpCodec { FrameDecoder = size => new FixedLengthFrameDecoder(size), Decode = decode };
        }

        /// <summary>
        /// Cuts the stream into frames of one fixed length (DotNetty 0.7.6 has no such decoder).
        /// </summary>
        private class FixedLengthFrameDecoder : ByteToMessageDecoder
        {
            private readonly int m_Length;

            public FixedLengthFrameDecoder(int length)
            {
                m_Length = length;
            }

            protected override void Decode(IChannelHandlerContext context, IByteBuffer input, List<object> output)
            {
                while (m_Length > 0 && input.ReadableBytes >= m_Length)
                {
                    output.Add(input.ReadRetainedSlice(m_Length));
                }
            }
        }

        public static TcpCodec Accs => LengthPrefixed(AccsMsg.DecodeFrame);
        public static TcpCodec Cnrs => LengthPrefixed(CnrsMsg.DecodeFrame);
        public static TcpCodec Console => LengthPrefixed(ConsoleMsg.DecodeFrame);
        public static TcpCodec Vms => FixedLength(VmsMsg.DecodeFrame);
        public static TcpCodec Tdsp => FixedLength(TdspMsg.DecodeFrame);
        public static TcpCodec Anticollision => FixedLength(AnticollisionMsg.DecodeFrame);

        /// <summary>
        /// One UTF-8 JSON text per line (at most BufferSize bytes, 1 MiB when 0).
        /// </summary>
        public static TcpCodec Wms => new TcpCodec
        {
            FrameDecoder = size => new LineBasedFrameDecoder(size > 0 ? size : 1 << 20),
            Decode = (frame, length) => WmsMsg.TryDeserialize(Encoding.UTF8.GetString(frame, 0, length))
                ?? throw new MessageInvalidException("Invalid wms message."),
            Encode = message => Encoding.UTF8.GetBytes(((WmsMsg)message).Serialize() + "\n")
        };
    }

    public class AccsTcpClientChannel : TcpClientChannel
    {
        public AccsTcpClientChannel()
        {
            Codec = TcpCodec.Accs;
        }
    }

    public class CnrsTcpClientChannel : TcpClientChannel
    {
        public CnrsTcpClientChannel()
        {
            Codec = TcpCodec.Cnrs;
        }
    }

    public class AnticollisionTcpClientChannel : TcpClientChannel
    {
        public AnticollisionTcpClientChannel()
        {
            Codec = TcpCodec.Anticollision;
            BufferSize = 60;
        }
    }

    public class WmsTcpClientChannel : TcpClientChannel
    {
        public WmsTcpClientChannel()
        {
            Codec = TcpCodec.Wms;
        }
    }

    public class ConsoleTcpServerChannel : TcpServerChannel
    {
        public ConsoleTcpServerChannel()
        {
            Codec = TcpCodec.Console;
        }
    }

    public class VmsTcpServerChannel : TcpServerChannel
    {
        public VmsTcpServerChannel()
        {
            Codec = TcpCodec.Vms;
        }
    }

    public class TdspTcpServerChannel : TcpServerChannel
    {
        public TdspTcpServerChannel()
        {
            Codec = TcpCodec.Tdsp;
        }
    }

    public class AnticollisionTcpServerChannel : TcpServerChannel
    {
        public AnticollisionTcpServerChannel()
        {
            Codec = TcpCodec.Anticollision;
        }
    }
}
