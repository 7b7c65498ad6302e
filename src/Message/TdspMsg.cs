using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// A message of the TDSP link, a 42-byte frame: offset 0 the tag naming the class (1 Input,
    /// 2 Output), 1 HeartbeatSend, 2 HeartbeatReceive, 3 the time (8 bytes), 11 the body; the rest is spare.
    /// </summary>
    public abstract class TdspMsg : BinaryMsg
    {
        public const int Length = 42;

        public byte HeartbeatSend;
        public byte HeartbeatReceive;

        public override int FrameLength => Length;

        protected abstract byte Tag { get; }

        public override string GetTransId()
        {
            return GetType().Name.Substring("TdspMsg_".Length);
        }

        protected sealed override void Map(FieldMap map)
        {
            var tag = Tag;
            var time = DateTime;
            map.Field(ref tag);
            map.Field(ref HeartbeatSend);
            map.Field(ref HeartbeatReceive);
            map.Field(ref time);
            DateTime = time;
            MapBody(map);
        }

        protected abstract void MapBody(FieldMap map);

        public static TdspMsg DecodeFrame(byte[] frame, int length)
        {
            TdspMsg message;
            switch (length > 0 ? frame[0] : 0)
            {
                case 1:
                    message = new TdspMsg_Input();
                    break;
                case 2:
                    message = new TdspMsg_Output();
                    break;
                default:
                    throw new MessageInvalidException("Unknown tdsp message tag " + (length > 0 ? frame[0] : -1) + ".");
            }
            message.Decode(frame, length);
            return message;
        }
    }

    /// <summary>
    /// From the TDSP client: offset 11 State1, 13 State2 (ushort).
    /// </summary>
    public class TdspMsg_Input : TdspMsg
    {
        public ushort State1;
        public ushort State2;

        protected override byte Tag => 1;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref State1);
            map.Field(ref State2);
        }
    }

    /// <summary>
    /// To the TDSP client, the tandem values of the high speed link. Offsets: 11 State1 to 17 State4
    /// (ushort), 19 TrolleyPosition, 23 HoistPosition (int), 27 HousingGap, 29 RowLaserHeight,
    /// 31 TrolleySpeed, 33 HoistSpeed (short).
    /// </summary>
    public class TdspMsg_Output : TdspMsg
    {
        public ushort State1, State2, State3, State4;
        public int TrolleyPosition, HoistPosition;
        public short HousingGap, RowLaserHeight, TrolleySpeed, HoistSpeed;

        protected override byte Tag => 2;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref State1);
            map.Field(ref State2);
            map.Field(ref State3);
            map.Field(ref State4);
            map.Field(ref TrolleyPosition);
            map.Field(ref HoistPosition);
            map.Field(ref HousingGap);
            map.Field(ref RowLaserHeight);
            map.Field(ref TrolleySpeed);
            map.Field(ref HoistSpeed);
        }
    }
}
