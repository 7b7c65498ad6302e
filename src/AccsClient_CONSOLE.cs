/*
 * Client for the CONSOLE exchange. Each input may start or stop listening on four console servers
 * (ROC control, ROC view, ACOC control and ACOC view) and drives the two audio amplifiers. A
 * listen command is acted on only when its command id differs from the one in the previous input,
 * so the input is compared before it is stored. Every reply, sent on connect and after each input,
 * reports the amplifier states, each console server's id and port state, and control data from the
 * ROC and ACOC control servers.
 */
using DRAVEVIA.CIU.Message;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Contexts
{
    class AccsClient_CONSOLE : AccsClient
    {
        private AccsMsg_Input_CONSOLE m_Input;
        /// <summary>
        /// One output object reused for every reply.
        /// </summary>
        private readonly AccsMsg_Output_CONSOLE m_Output;

        public AccsClient_CONSOLE()
        {
            m_Output = new AccsMsg_Output_CONSOLE();
        }

        public override AccsMsg GetCraneStatus()
        {
            return m_Input;
        }

        // Override AccsClient.

        protected override void OnChannelActive(IChannelHandlerContext context)
        {
            OnChannelResponse(context);
        }

        protected override void OnChannelInactive(IChannelHandlerContext context)
        {

        }

        protected override void OnChannelReceive(IChannelHandlerContext context, AccsMsg message)
        {
            if (!(message is AccsMsg_Input_CONSOLE inputMessage))
                throw new MessageInvalidException("Not accs message of Input_CONSOLE.");

            // These run before m_Input is replaced because the new-command checks compare against
            // the previous input; storing first would make every id look unchanged.
            ConsoleServerListening(inputMessage);
            AudioControl(inputMessage);

            m_Input = inputMessage;
        }

        protected override void OnChannelResponse(IChannelHandlerContext context)
        {
            // Prepare output anyway.
            PrepareOutput_AudioData();
            // Each step writes into the shared output before the single send below.
            PrepareOutput_RocControlData();
            PrepareOutput_RocViewData();
            PrepareOutput_AcocControlData();
            PrepareOutput_AcocViewData();

            SendMessage(context, m_Output);
        }

        // Utility.

        private void PrepareOutput_AudioData()
        {
            // Without an audio client, the two amplifier status fields keep their previous values.
            if (OwnerContext.AudioClient == null)
                return;

            m_Output.AudioBridgeStatus1 = OwnerContext.AudioClient.GetState_Amplifier1();
            m_Output.AudioBridgeStatus2 = OwnerContext.AudioClient.GetState_Amplifier2();
        }

        private void PrepareOutput_RocControlData()
        {
            // The console id and port state are refreshed on every reply, whatever the control
            // data holds.
            m_Output.RocControlConsoleId = OwnerContext.ConsoleServer_RocControl.GetConsoleId();
            m_Output.RocControlPortState = OwnerContext.ConsoleServer_RocControl.GetConsolePortState();

            // The as-cast gives null when the server returns no data or data of another type, and
            // RocControlData is then sent as null.
            var data = OwnerContext.ConsoleServer_RocControl.GetConsoleControlData(true)
                as ConsoleMsg_Input_ROC_DQCR;
            if (data == null)
                m_Output.RocControlData = null;
            else
                m_Output.RocControlData = data;
        }

        private void PrepareOutput_RocViewData()
        {
            m_Output.RocViewConsoleId = OwnerContext.ConsoleServer_RocView.GetConsoleId();
            m_Output.RocViewPortState = OwnerContext.ConsoleServer_RocView.GetConsolePortState();

            OwnerContext.ConsoleServer_RocView.GetConsoleControlData(true);
        }

        private void PrepareOutput_AcocControlData()
        {
            m_Output.AcocControlConsoleId = OwnerContext.ConsoleServer_AcocControl.GetConsoleId();
            m_Output.AcocControlPortState = OwnerContext.ConsoleServer_AcocControl.GetConsolePortState();

            // Same as the ROC control case, with the ACOC control message type.
            var data = OwnerContext.ConsoleServer_AcocControl.GetConsoleControlData(true)
                as ConsoleMsg_Input_ACOC_DACR;
            if (data == null)
                m_Output.AcocControlData = null;
            else
                m_Output.AcocControlData = data;
        }

        private void PrepareOutput_AcocViewData()
        {
            m_Output.AcocViewConsoleId = OwnerContext.ConsoleServer_AcocView.GetConsoleId();
            m_Output.AcocViewPortState = OwnerContext.ConsoleServer_AcocView.GetConsolePortState();

            OwnerContext.ConsoleServer_AcocView.GetConsoleControlData(true);
        }

        private void ConsoleServerListening(AccsMsg_Input_CONSOLE message)
        {
            // A new command whose value is neither ListenNow nor ListenClose does nothing, and the
            // start and stop calls are not awaited.
            if (IsNewListenCommand_RocControl(message))
            {
                if (message.RocControlListening == (byte)E_CONSOLE.ConsoleListening.ListenNow)
                    OwnerContext.ConsoleServer_RocControl.StartListeningAsync();
                else if (message.RocControlListening == (byte)E_CONSOLE.ConsoleListening.ListenClose)
                    OwnerContext.ConsoleServer_RocControl.StopListeningAsync();
            }

            if (IsNewListenCommand_RocView(message))
            {
                if (message.RocViewListening == (byte)E_CONSOLE.ConsoleListening.ListenNow)
                    OwnerContext.ConsoleServer_RocView.StartListeningAsync();
                else if (message.RocViewListening == (byte)E_CONSOLE.ConsoleListening.ListenClose)
                    OwnerContext.ConsoleServer_RocView.StopListeningAsync();
            }

            if (IsNewListenCommand_AcocControl(message))
            {
                if (message.AcocControlListening == (byte)E_CONSOLE.ConsoleListening.ListenNow)
                    OwnerContext.ConsoleServer_AcocControl.StartListeningAsync();
                else if (message.AcocControlListening == (byte)E_CONSOLE.ConsoleListening.ListenClose)
                    OwnerContext.ConsoleServer_AcocControl.StopListeningAsync();
            }

            if (IsNewListenCommand_AcocView(message))
            {
                if (message.AcocViewListening == (byte)E_CONSOLE.ConsoleListening.ListenNow)
                    OwnerContext.ConsoleServer_AcocView.StartListeningAsync();
                else if (message.AcocViewListening == (byte)E_CONSOLE.ConsoleListening.ListenClose)
                    OwnerContext.ConsoleServer_AcocView.StopListeningAsync();
            }
        }

        private bool IsNewListenCommand_RocControl(AccsMsg_Input_CONSOLE message)
        {
            // Before any input is stored, a nonzero id counts as new; after that, any change
            // counts. Example: previous id 5 and new id 5 is ignored, new id 6 triggers the
            // command, and going back to 5 triggers it again.
            if (m_Input == null)
                return message.RocControlCmdId != 0;

            return message.RocControlCmdId != m_Input.RocControlCmdId;
        }

        private bool IsNewListenCommand_RocView(AccsMsg_Input_CONSOLE message)
        {
            // Same rule as the ROC control check, applied to the ROC view id.
            if (m_Input == null)
                return message.RocViewCmdId != 0;

            return message.RocViewCmdId != m_Input.RocViewCmdId;
        }

        private bool IsNewListenCommand_AcocControl(AccsMsg_Input_CONSOLE message)
        {
            // Same rule applied to the ACOC control id.
            if (m_Input == null)
                return message.AcocControlCmdId != 0;

            return message.AcocControlCmdId != m_Input.AcocControlCmdId;
        }

        private bool IsNewListenCommand_AcocView(AccsMsg_Input_CONSOLE message)
        {
            if (m_Input == null)
                return message.AcocViewCmdId != 0;

            return message.AcocViewCmdId != m_Input.AcocViewCmdId;
        }

        private void AudioControl(AccsMsg_Input_CONSOLE message)
        {
            if (OwnerContext.AudioClient == null)
                return;

            // Amplifier commands are forwarded on every input, not only when they change.
            OwnerContext.AudioClient.GroupAsync_Amplifier1(message.AudioBridgeCommand1);
            OwnerContext.AudioClient.GroupAsync_Amplifier2(message.AudioBridgeCommand2);
        }
    }
}
