/*
 * Serves a remote operator console. It answers connect and control requests with one status reply
 * built from the console ACCS client's crane status plus audio decoder settings, and mirrors
 * control traffic to the datacenter while this server is the controller. The last control request
 * is cached for GetConsoleControlData and GetConsolePortState. The reply and error messages are
 * single reused instances, so each send overwrites the previous content.
 */
using System;
using DotNetty.Codecs;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    class ConsoleServer_ROC : ConsoleServer
    {
        private ConsoleMsg_Input_ROC_DQCR m_Input_DQCR;
        private readonly ConsoleMsg_Output_ROC_DQST m_Output_DQST;
        private readonly ConsoleMsg_Output_ROC_EQER m_Output_EQER;
        public ConsoleServer_ROC()
        {
            m_Output_DQST = new ConsoleMsg_Output_ROC_DQST();
            m_Output_EQER = new ConsoleMsg_Output_ROC_EQER();
        }
        /// <summary>
        /// Checks run in order: server not started; then the Null, Released and Exception
        /// interaction states; then no client; then controller mode; and only last the cached
        /// request's emergency-stop flag. For example, a started, Working, non-controller server
        /// whose cached request has Remote_E_Stop set yields EMERGENCY.
        /// </summary>
        public override byte GetConsolePortState()
        {
            if(!ServerStarted)
            {
                return (byte)ConsolePortStatus.CIU_COMM_EXCEPTION;
            }
            switch(InteractionStatus)
            {
                case ConsoleInteractionStatus.Null: return (byte)ConsolePortStatus.MANUAL;
                case ConsoleInteractionStatus.Released: return (byte)ConsolePortStatus.CRANE_FROZEN;
                case ConsoleInteractionStatus.Exception: return (byte)ConsolePortStatus.CONSOLE_COMM_EXCEPTION;
            }
            if(!ClientConnected)
            {
                return (byte)ConsolePortStatus.CONSOLE_COMM_EXCEPTION;
            }
            if(Controller)
            {
                // As controller, only the Working state reports REMOTE; any other remaining state
                // reports MANUAL.
                return (InteractionStatus == ConsoleInteractionStatus.Working) 
                    ? (byte)ConsolePortStatus.REMOTE 
                    : (byte)ConsolePortStatus.MANUAL;
            }
            if(InteractionStatus != ConsoleInteractionStatus.Working || m_Input_DQCR == null || !m_Input_DQCR.Remote_E_Stop)
            {
                return (byte)ConsolePortStatus.REMOTE;
            }
            return (byte)ConsolePortStatus.EMERGENCY;
        }
        public override ConsoleMsg GetConsoleControlData(bool reset)
        {
            if(reset)
            {
                // When reset is requested, m_ResetEvent is set. The cached request is returned in
                // either case and stays null until the first control request arrives.
                m_ResetEvent.Set();
                if(ServerStarted)
                {
                    Logger.Debug("Signal set, Fatchout by accs.");
                }
            }
            return m_Input_DQCR;
        }

        protected override void OnChannelReceive(IChannelHandlerContext context, ConsoleMsg message)
        {
            // A release request closes all clients and sends no reply.
            if(message is ConsoleMsg_Input_ROC_RCQC)
            {
                ConsoleRelease();

                m_Channel.CloseAllClientAsync();

                return;
            }

            if (message is ConsoleMsg_Input_ROC_INQC reqConnect)
            {
                ConsoleInitialize(reqConnect.SequenceNumber, reqConnect.ConsoleId, reqConnect.CraneAlias, reqConnect.ConsoleSoftwareVersion, reqConnect.CranePlcSoftwareVersion, reqConnect.Operator_id);
            }
            else if (message is ConsoleMsg_Input_ROC_DQCR reqCtrl)
            {
                ConsoleRequest(reqCtrl.SequenceNumber, reqCtrl.CraneAlias);
                m_Input_DQCR = reqCtrl;
                if(Controller)
                {
                    OwnerContext.CmsDatacenter.Publish(m_Input_DQCR);
                }
            }
            else
            {
                // Unknown message types throw a DecoderException before any reply is prepared.
                throw new DecoderException($"Unknown trans id of {message.TransId}.");
            }
            // Both request types get the same reply. If the console ACCS client is not interacting
            // or returns no crane status, this throws ChannelHandlerException with the ACCS
            // communication error code, and no reply is sent.
            PrepareOutput_CraneStatus();
            PrepareOutput_AudioStatus();

            SendMessage(context, m_Output_DQST);
            if(Controller)
            {
                OwnerContext.CmsDatacenter.Publish(m_Output_DQST);
            }
        }
        private void PrepareOutput_CraneStatus()
        {
            if(!OwnerContext.AccsClient_Console.Interacting)
            {
                throw new ChannelHandlerException("Accs client is not connected or not interacting.") { ErrorCode = (short)ErrorCode.COMM_AccsComm };
            }
            if (!(OwnerContext.AccsClient_Console.GetCraneStatus() is AccsMsg_Input_CONSOLE craneStatus))
            {
                throw new ChannelHandlerException("Can not get crane status.") { ErrorCode = (short)ErrorCode.COMM_AccsComm };
            }
            m_Output_DQST.CraneStatus = craneStatus;
        }
        private void PrepareOutput_AudioStatus()
        {
            // Without an audio config, the audio fields keep whatever values they held before.
            if(AudioConfig != null)
            {
                m_Output_DQST.AudioDecoderAddress1 = AudioConfig.IPAddress1;
                m_Output_DQST.AudioDecoderAddress2 = AudioConfig.IPAddress2;
                m_Output_DQST.AudioDecoderAddress3 = AudioConfig.IPAddress3;
                m_Output_DQST.AudioDecoderAddress4 = AudioConfig.IPAddress4;
                m_Output_DQST.AudioDecoderPort = AudioConfig.Port;
                m_Output_DQST.AudioDecoderUserName = AudioConfig.UserName;
                m_Output_DQST.AudioDecoderPassword = AudioConfig.Password;
            }
        }
        /// <summary>
        /// Reuses the single error message and changes only its code.
        /// </summary>
        protected override ConsoleMsg CreateErrorMessage(short errorCode)
        {
            m_Output_EQER.Error_c = errorCode;
            return m_Output_EQER;
        }
    }
}
