/*
 * Client for the CMSH exchange. Each input it receives is stored as the crane status and published
 * to the CMS data center, and also to the LCMS data center when the CMSL client has LCMS enabled.
 * Every reply reuses one output message, filled from the TDSP server and from the left and right
 * anticollision peers. A reply is also sent as soon as the channel connects.
 */
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    class AccsClient_CMSH : AccsClient
    {
        private AccsMsg_Input_CMSH m_Input;
        /// <summary>
        /// Reused for every send, so any field a Prepare step leaves untouched is sent again with
        /// its last value.
        /// </summary>
        private readonly AccsMsg_Output_CMSH m_Output;    // Send this.

        public AccsClient_CMSH()
        {
            m_Output = new AccsMsg_Output_CMSH();
        }

        public override AccsMsg GetCraneStatus()
        {
            return m_Input;
        }

        // Overrides AccsClient.

        protected override void OnChannelActive(IChannelHandlerContext context)
        {
            OnChannelResponse(context);
        }

        protected override void OnChannelInactive(IChannelHandlerContext context)
        {

        }

        protected override void OnChannelReceive(IChannelHandlerContext context, AccsMsg message)
        {
            if (!(message is AccsMsg_Input_CMSH inputMessage))
                throw new MessageInvalidException("Not accs message of Input_CMSH.");

            m_Input = inputMessage;

            // The LCMS switch comes from the CMSL client, which sets EnableLcms from its own
            // inputs; this client only reads it.
            if (OwnerContext.AccsClient_CMSL.EnableLcms)
                OwnerContext.LcmsDatacenter.Publish(m_Input);

            OwnerContext.CmsDatacenter.Publish(m_Input);
        }

        protected override void OnChannelResponse(IChannelHandlerContext context)
        {
            PrepareOutput_TdspData();
            PrepareOutput_LeftCraneAnticollisionData();
            PrepareOutput_RightCraneAnticollisionData();

            SendMessage(context, m_Output);
        }

        // Utility.

        private void PrepareOutput_TdspData()
        {
            // When the TDSP server is not interacting, or its data is not a TdspMsg_Input, the two
            // TDSP status fields are left as they were.
            if (!OwnerContext.TdspServer.Interacting)
                return;

            if (!(OwnerContext.TdspServer.GetTdspData() is TdspMsg_Input inputMessage))
                return;

            m_Output.TdspStatus1 = inputMessage.State1;
            m_Output.TdspStatus2 = inputMessage.State2;
        }

        private void PrepareOutput_LeftCraneAnticollisionData()
        {
            // With no client or no data, only the communication flag is cleared; the left crane
            // number, speed, positions and anticollision values stay from the last update.
            if (OwnerContext.AntiClient == null)
            {
                m_Output.LeftCraneCommunication = false;
                return;
            }

            var data = OwnerContext.AntiClient.GetAnticollisionData();
            if (data == null)
            {
                m_Output.LeftCraneCommunication = false;
                return;
            }

            // Communication is reported only when the peer's data says its PLC is interacting and
            // this anticollision channel is interacting too.
            m_Output.LeftCraneCommunication = data.PlcCmshInteracting && OwnerContext.AntiClient.Interacting;
            m_Output.LeftCraneNumber = data.SenderCraneNumber;
            m_Output.LeftCraneSpeed = data.CraneSpeed;
            m_Output.LeftGantryPosition = data.GantryPosition;
            m_Output.LeftGantryStopDistance = data.GantryStopDistance;
            m_Output.LeftAnticollision1 = data.Anticollision1;
            m_Output.LeftAnticollision2 = data.Anticollision2;
        }

        private void PrepareOutput_RightCraneAnticollisionData()
        {
            // Same rules as the left side, taken from the anticollision server instead of the
            // client.
            if (OwnerContext.AntiServer == null)
            {
                m_Output.RightCraneCommunication = false;
                return;
            }

            var data = OwnerContext.AntiServer.GetAnticollisionData();
            if (data == null)
            {
                m_Output.RightCraneCommunication = false;
                return;
            }

            m_Output.RightCraneCommunication = data.PlcCmshInteracting && OwnerContext.AntiServer.Interacting;
            m_Output.RightCraneNumber = data.SenderCraneNumber;
            m_Output.RightCraneSpeed = data.CraneSpeed;
            m_Output.RightGantryPosition = data.GantryPosition;
            m_Output.RightGantryStopDistance = data.GantryStopDistance;
            m_Output.RightAnticollision1 = data.Anticollision1;
            m_Output.RightAnticollision2 = data.Anticollision2;
        }
    }
}
