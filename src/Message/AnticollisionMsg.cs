namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// The status two neighbour cranes exchange, the same 60-byte frame both ways. Offsets:
    /// 0 SenderCraneNumber, 1 ReceiveCraneNumber, 2 SoftwareVersionNumber (byte), 3 PlcCmshInteracting
    /// (bool), 4 Heartbeat (ushort), 6 CraneSpeed (short), 8 GantryPosition, 12 GantryStopDistance (int),
    /// 16 Anticollision1, 18 Anticollision2 (ushort); the rest is spare.
    /// </summary>
    public class AnticollisionMsg : BinaryMsg
    {
        public const int Length = 60;

        public byte SenderCraneNumber;
        public byte ReceiveCraneNumber;
        public byte SoftwareVersionNumber;
        public bool PlcCmshInteracting;
        public ushort Heartbeat;
        public short CraneSpeed;
        public int GantryPosition;
        public int GantryStopDistance;
        public ushort Anticollision1;
        public ushort Anticollision2;

        public override int FrameLength => Length;

        public override string GetTransId()
        {
            return "ANTICOLLISION";
        }

        protected override void Map(FieldMap map)
        {
            map.Field(ref SenderCraneNumber);
            map.Field(ref ReceiveCraneNumber);
            map.Field(ref SoftwareVersionNumber);
            map.Field(ref PlcCmshInteracting);
            map.Field(ref Heartbeat);
            map.Field(ref CraneSpeed);
            map.Field(ref GantryPosition);
            map.Field(ref GantryStopDistance);
            map.Field(ref Anticollision1);
            map.Field(ref Anticollision2);
        }

        public static AnticollisionMsg DecodeFrame(byte[] frame, int length)
        {
            var message = new AnticollisionMsg();
            message.Decode(frame, length);
            return message;
        }
    }
}
