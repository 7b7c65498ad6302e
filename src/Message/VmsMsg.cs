using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// A message of the VMS links, a 32-byte frame: offset 0 the tag naming the class (1 Input,
    /// 2 Output_LORS, 3 Output_CABIN), 1 the time (8 bytes), 9 the body; the rest is spare.
    /// </summary>
    public abstract class VmsMsg : BinaryMsg
    {
        public const int Length = 32;

        public override int FrameLength => Length;

        protected abstract byte Tag { get; }

        public override string GetTransId()
        {
            return GetType().Name.Substring("VmsMsg_".Length);
        }

        protected sealed override void Map(FieldMap map)
        {
            var tag = Tag;
            var time = DateTime;
            map.Field(ref tag);
            map.Field(ref time);
            DateTime = time;
            MapBody(map);
        }

        protected virtual void MapBody(FieldMap map)
        {
        }

        public static VmsMsg DecodeFrame(byte[] frame, int length)
        {
            VmsMsg message;
            switch (length > 0 ? frame[0] : 0)
            {
                case 1:
                    message = new VmsMsg_Input();
                    break;
                case 2:
                    message = new VmsMsg_Output_LORS();
                    break;
                case 3:
                    message = new VmsMsg_Output_CABIN();
                    break;
                default:
                    throw new MessageInvalidException("Unknown vms message tag " + (length > 0 ? frame[0] : -1) + ".");
            }
            message.Decode(frame, length);
            return message;
        }
    }

    /// <summary>
    /// From the VMS client: the tag and time alone.
    /// </summary>
    public class VmsMsg_Input : VmsMsg
    {
        protected override byte Tag => 1;
    }

    /// <summary>
    /// To a VMS client: the crane status of the high speed link. Offsets: 9 CraneSpeed (short),
    /// 11 GantryPosition, 15 GantryStopDistance (int), 19 Anticollision1, 21 Anticollision2 (ushort).
    /// With no status yet the fields go out as zeros; a decoded frame fills a new status.
    /// </summary>
    public abstract class VmsMsg_Output : VmsMsg
    {
        public AccsMsg_Input_CMSH CraneStatus;

        protected override void MapBody(FieldMap map)
        {
            var status = map.Reading || CraneStatus == null ? new AccsMsg_Input_CMSH() : CraneStatus;
            map.Field(ref status.CraneSpeed);
            map.Field(ref status.GantryPosition);
            map.Field(ref status.GantryStopDistance);
            map.Field(ref status.Anticollision1);
            map.Field(ref status.Anticollision2);
            if (map.Reading)
            {
                CraneStatus = status;
            }
        }
    }

    /// <summary>
    /// Crane status to the twin-40 VMS client.
    /// </summary>
    public class VmsMsg_Output_LORS : VmsMsg_Output
    {
        protected override byte Tag => 2;
    }

    /// <summary>
    /// Crane status to the cabin VMS client.
    /// </summary>
    public class VmsMsg_Output_CABIN : VmsMsg_Output
    {
        protected override byte Tag => 3;
    }
}
