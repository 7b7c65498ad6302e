namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// From the PLC to the console link: for each console server a command id and a listening
    /// command (E_CONSOLE.ConsoleListening), the two amplifier commands (station bit mask), and the
    /// crane data the consoles are sent. Body: ROC control, ROC view, ACOC control, ACOC view, each
    /// ushort CmdId and byte Listening; byte AudioBridgeCommand1, byte AudioBridgeCommand2, 2 spare,
    /// 240 bytes CraneData (292 bytes in all).
    /// </summary>
    public class AccsMsg_Input_CONSOLE : AccsMsg
    {
        public const int Length = HeaderLength + 256;

        public ushort RocControlCmdId;
        public byte RocControlListening;
        public ushort RocViewCmdId;
        public byte RocViewListening;
        public ushort AcocControlCmdId;
        public byte AcocControlListening;
        public ushort AcocViewCmdId;
        public byte AcocViewListening;
        public byte AudioBridgeCommand1;
        public byte AudioBridgeCommand2;
        public byte[] CraneData = new byte[240];

        public override int FrameLength => Length;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref RocControlCmdId);
            map.Field(ref RocControlListening);
            map.Field(ref RocViewCmdId);
            map.Field(ref RocViewListening);
            map.Field(ref AcocControlCmdId);
            map.Field(ref AcocControlListening);
            map.Field(ref AcocViewCmdId);
            map.Field(ref AcocViewListening);
            map.Field(ref AudioBridgeCommand1);
            map.Field(ref AudioBridgeCommand2);
            map.Skip(2);
            map.Field(ref CraneData, 240);
        }
    }

    /// <summary>
    /// From the console link to the PLC: for each console server its console id (16 bytes) and port
    /// state (ConsolePortStatus) in the order ROC control, ROC view, ACOC control, ACOC view; the two
    /// amplifier states; then the last control requests of the ROC and ACOC control consoles, each in
    /// its own console frame of 108 bytes (zeros when there is none). 322 bytes in all.
    /// </summary>
    public class AccsMsg_Output_CONSOLE : AccsMsg
    {
        public string RocControlConsoleId = "";
        public byte RocControlPortState;
        public string RocViewConsoleId = "";
        public byte RocViewPortState;
        public string AcocControlConsoleId = "";
        public byte AcocControlPortState;
        public string AcocViewConsoleId = "";
        public byte AcocViewPortState;
        public byte AudioBridgeStatus1;
        public byte AudioBridgeStatus2;
        public ConsoleMsg_Input_ROC_DQCR RocControlData;
        public ConsoleMsg_Input_ACOC_DACR AcocControlData;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref RocControlConsoleId, 16);
            map.Field(ref RocControlPortState);
            map.Field(ref RocViewConsoleId, 16);
            map.Field(ref RocViewPortState);
            map.Field(ref AcocControlConsoleId, 16);
            map.Field(ref AcocControlPortState);
            map.Field(ref AcocViewConsoleId, 16);
            map.Field(ref AcocViewPortState);
            map.Field(ref AudioBridgeStatus1);
            map.Field(ref AudioBridgeStatus2);
            RocControlData = ConsoleMsg.Nested(map, RocControlData, ConsoleMsg_ControlRequest.Length);
            AcocControlData = ConsoleMsg.Nested(map, AcocControlData, ConsoleMsg_ControlRequest.Length);
        }
    }
}
