namespace DRAVEVIA.CIU.Common
{
    /// <summary>
    /// The state of a console port as the ACCS output reports it to the PLC.
    /// </summary>
    public enum ConsolePortStatus : byte
    {
        MANUAL = 1,
        CIU_COMM_EXCEPTION = 2,
        REMOTE = 3,
        EMERGENCY = 4,
        CRANE_FROZEN = 11,
        CONSOLE_COMM_EXCEPTION = 12
    }

    /// <summary>
    /// Error codes a console server sends back in its error reply.
    /// </summary>
    public enum ErrorCode : short
    {
        COMM_AccsComm = 22
    }

    /// <summary>
    /// Codes of the ACCS console message.
    /// </summary>
    public static class E_CONSOLE
    {
        /// <summary>
        /// What the PLC asks a console server to do with its listening port.
        /// </summary>
        public enum ConsoleListening : byte
        {
            ListenNow = 1,
            ListenClose = 2
        }
    }
}
