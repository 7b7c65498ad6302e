/*
 * Answers each anti-collision message from the cabin client with a reply carrying the latest high
 * speed crane status. The content of the received message is ignored. One output instance is
 * created up front and reused. Each response first tries to refresh the instance's CraneStatus and
 * then sends it through the base SendMessage.
 */
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// 防撞系统服务端之高速驾驶室
    /// </summary>
    internal class VmsServer_CABIN : VmsServer
    {
        /// <summary>
        /// Output消息
        /// </summary>
        private readonly VmsMsg_Output_CABIN m_Output;

        /// <summary>
        /// 构造函数
        /// </summary>
        public VmsServer_CABIN()
        {

            m_Output = new VmsMsg_Output_CABIN();

        }


        /// <summary>
        /// 收到客户端消息处理
        /// </summary>
        /// <param name="context">通道关联上下文</param>
        /// <param name="message">消息</param>
        protected override void OnChannelReceive(IChannelHandlerContext context, VmsMsg message)
        {

        }
        /// <summary>
        /// 响应消息处理
        /// </summary>
        /// <param name="context">通道关联上下文</param>
        protected override void OnChannelResponse(IChannelHandlerContext context)
        {

            // The reply is sent even when the refresh below returns early. In that case
            // CraneStatus keeps whatever value it held before.
            PrepareOutput_CraneStatus();
            SendMessage(context, m_Output);
        }
        /// <summary>
        /// 对Output属性赋值之起重机状态
        /// </summary>
        private void PrepareOutput_CraneStatus()
        {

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
            // Assigns the returned object itself rather than copying its fields.
            m_Output.CraneStatus = cmshInput;
        }


    }
}
