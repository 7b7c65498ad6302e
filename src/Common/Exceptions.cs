using System;

namespace DRAVEVIA.CIU.Common
{
    /// <summary>
    /// A received message that does not fit what the link expects.
    /// </summary>
    public class MessageInvalidException : Exception
    {
        public MessageInvalidException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A fault a link handler raises on purpose; ErrorCode tells the peer what went wrong.
    /// </summary>
    public class ChannelHandlerException : Exception
    {
        public ChannelHandlerException(string message) : base(message)
        {
        }

        public ChannelHandlerException(string message, Exception inner) : base(message, inner)
        {
        }

        public short ErrorCode { get; set; }
    }

    /// <summary>
    /// A send on a link that is not connected.
    /// </summary>
    public class ChannelNotActiveException : Exception
    {
        public ChannelNotActiveException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// How a link logs its frames: not at all, as hex, or as text.
    /// </summary>
    public enum HexDumpType { None, Hex, String }

    public enum AppKind { CIU, CIU_EXCH, QCMS_EQPT }
}
