using System;
using DotNetty.Transport.Channels;

namespace DRAVEVIA.CIU.Channels
{
    /// <summary>
    /// What a TCP channel tells the link that owns it. The calls come from the channel's event
    /// loop thread, one connection at a time in order.
    /// </summary>
    public interface ITcpChannelHandler
    {
        /// <summary>
        /// A connection is up. Throwing refuses it: the connection is closed and gets no further calls.
        /// </summary>
        void ChannelActive(IChannelHandlerContext context);

        void ChannelInactive(IChannelHandlerContext context);

        /// <summary>
        /// One decoded message. An exception thrown here goes to ChannelException.
        /// </summary>
        void ChannelReceive(IChannelHandlerContext context, object message);

        /// <summary>
        /// Returns true when the handler dealt with the exception and the connection stays; false
        /// lets the channel log it and close the connection.
        /// </summary>
        bool ChannelException(IChannelHandlerContext context, Exception exception);
    }

    public interface ITcpClientChannelHandler : ITcpChannelHandler
    {
    }

    public interface ITcpServerChannelHandler : ITcpChannelHandler
    {
        /// <summary>
        /// The server channel is listening.
        /// </summary>
        void ServerStart();

        /// <summary>
        /// The server channel stopped listening and closed its clients.
        /// </summary>
        void ServerStop();
    }
}
