/*
 * Handles one console message set on top of ConsoleServer. Initialize and control-request messages
 * are validated by the base class and answered with a status message. That message carries the
 * crane status from the ACCS console client and optional audio decoder settings. A release request
 * ends the interaction and closes all client connections without a reply. The latest control
 * request is kept for GetConsoleControlData, whose reset flag lets the next request proceed. When
 * Controller is set, both the control data and each outgoing status are also published to the CMS
 * data center.
 */
using System;
using DotNetty.Codecs;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    internal class ConsoleServer_ACOC : ConsoleServer
    {
        /// <summary>
        /// Single reused instances: each reply changes and resends the same object, so fields that
        /// are not refreshed keep their last values.
        /// </summary>
        private readonly ConsoleMsg_Output_ACOC_DAST m_Output_DAST;
        private readonly ConsoleMsg_Output_ACOC_EXER m_Output_EXER;

        /// <summary>
        /// Latest accepted control request; null until the first one, and not cleared when a client
        /// leaves.
        /// </summary>
        private ConsoleMsg_Input_ACOC_DACR m_Input_DACR;

        public ConsoleServer_ACOC()
        {
            m_Output_DAST = new ConsoleMsg_Output_ACOC_DAST();
            m_Output_EXER = new ConsoleMsg_Output_ACOC_EXER();
        }

        /// <summary>
        /// Checks run in this order, so a released session reports 11 even after the client
        /// disconnects. With Controller set, 3 comes only in Working, otherwise 1. Otherwise a
        /// Working session whose last control data has Remote_E_Stop set reports 4, and one without
        /// it reports 3.
        /// </summary>
        public override byte GetConsolePortState()
        {
            if (!ServerStarted)
            {
                return 2;
            }

            if (InteractionStatus == ConsoleInteractionStatus.Null)
            {
                return 1;
            }

            if (InteractionStatus == ConsoleInteractionStatus.Released)
            {
                return 11;
            }

            if (InteractionStatus == ConsoleInteractionStatus.Exception)
            {
                return 12;
            }

            if (!ClientConnected)
            {
                return 12;
            }

            if (Controller)
            {
                if (InteractionStatus != ConsoleInteractionStatus.Working)
                {
                    return 1;
                }

                return 3;
            }

            if (InteractionStatus != ConsoleInteractionStatus.Working || m_Input_DACR == null ||
                !m_Input_DACR.Remote_E_Stop)
            {
                return 3;
            }

            return 4;
        }

        /// <summary>
        /// Returns the stored control request, which may be null. Passing reset true sets the base
        /// class signal so a ConsoleRequest waiting on another thread can proceed.
        /// </summary>
        public override ConsoleMsg GetConsoleControlData(bool reset)
        {
            if (reset)
            {
                m_ResetEvent.Set();

                if (ServerStarted)
                {
                    Logger.Debug("Signal set, Fatchout by accs.");
                }
            }

            return m_Input_DACR;
        }

        protected override void OnChannelReceive(IChannelHandlerContext context, ConsoleMsg message)
        {
            // A release request gets no status reply and skips the output preparation below.
            if (message is ConsoleMsg_Input_ACOC_RCRQ)
            {
                ConsoleRelease();
                m_Channel.CloseAllClientAsync();
                return;
            }

            if (message is ConsoleMsg_Input_ACOC_INRQ inrq)
            {
                ConsoleInitialize(message.SequenceNumber, message.ConsoleId, message.CraneAlias,
                    message.ConsoleSoftwareVersion, message.CranePlcSoftwareVersion, inrq.Operator_id);
            }
            else if (message is ConsoleMsg_Input_ACOC_DACR dacr)
            {
                // Validation, including the possible wait for the previous data to be fetched,
                // runs before storing, so a rejected request never replaces m_Input_DACR.
                ConsoleRequest(dacr.SequenceNumber, dacr.CraneAlias);
                m_Input_DACR = dacr;

                if (Controller)
                {
                    OwnerContext.CmsDatacenter.Publish(m_Input_DACR);
                }
            }
            else
            {
                // Thrown as a DecoderException so ChannelReceive lets it through unchanged and
                // ChannelException answers with code 21.
                throw new DecoderException("Unknown trans id of " + message.GetTransId() + ".");
            }

            // If the crane status cannot be read, this throws code 22 and no status reply is sent.
            // The initialize or request state change above has already been applied by then.
            PrepareOutput_CraneStatus();
            PrepareOutput_AudioStatus();

            SendMessage(context, m_Output_DAST);

            if (Controller)
            {
                OwnerContext.CmsDatacenter.Publish(m_Output_DAST);
            }
        }

        private void PrepareOutput_CraneStatus()
        {
            if (!OwnerContext.AccsClient_Console.Interacting)
            {
                throw new ChannelHandlerException("Accs client is not connected or not interacting.")
                    {ErrorCode = 22};
            }

            AccsMsg_Input_CONSOLE accsMessage = OwnerContext.AccsClient_Console.GetCraneStatus() as AccsMsg_Input_CONSOLE;
            if (accsMessage == null)
            {
                throw new ChannelHandlerException("Can not get crane status.")
                    {ErrorCode = 22};
            }

            m_Output_DAST.CraneStatus = accsMessage;
        }

        /// <summary>
        /// Without audio configuration the audio fields are left as they were.
        /// </summary>
        private void PrepareOutput_AudioStatus()
        {
            if (AudioConfig == null)
            {
                return;
            }

            m_Output_DAST.AudioDecoderAddress1 = AudioConfig.IPAddress1;
            m_Output_DAST.AudioDecoderAddress2 = AudioConfig.IPAddress2;
            m_Output_DAST.AudioDecoderAddress3 = AudioConfig.IPAddress3;
            m_Output_DAST.AudioDecoderAddress4 = AudioConfig.IPAddress4;
            m_Output_DAST.AudioDecoderPort = AudioConfig.Port;
            m_Output_DAST.AudioDecoderUserName = AudioConfig.UserName;
            m_Output_DAST.AudioDecoderPassword = AudioConfig.Password;
        }

        /// <summary>
        /// Reuses one error message object, setting only its code.
        /// </summary>
        protected override ConsoleMsg CreateErrorMessage(short errorCode)
        {
            m_Output_EXER.Error_c = errorCode;
            return m_Output_EXER;
        }
    }
}
