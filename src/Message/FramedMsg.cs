using System.Text;
using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// A frame that starts with its own length and the trans id naming its class, then the
    /// heartbeat pair and the time it was sent, then the body:
    /// ushort length, 24 bytes trans id, byte HeartbeatSend, byte HeartbeatReceive, 8 bytes time.
    /// </summary>
    public abstract class FramedMsg : BinaryMsg
    {
        public const int HeaderLength = 36;
        public const int TransIdLength = 24;

        public byte HeartbeatSend;
        public byte HeartbeatReceive;

        protected sealed override void Map(FieldMap map)
        {
            ushort length = (ushort)(map.Reading ? 0 : FrameLength);
            var transId = GetTransId();
            var time = DateTime;
            map.Field(ref length);
            map.Field(ref transId, TransIdLength);
            map.Field(ref HeartbeatSend);
            map.Field(ref HeartbeatReceive);
            map.Field(ref time);
            DateTime = time;
            MapBody(map);
        }

        protected abstract void MapBody(FieldMap map);

        /// <summary>
        /// The frame's length goes in its first two bytes once the body is laid out.
        /// </summary>
        protected override void OnEncoded(byte[] frame)
        {
            frame[0] = (byte)(frame.Length >> 8);
            frame[1] = (byte)frame.Length;
        }

        /// <summary>
        /// The trans id a frame names.
        /// </summary>
        public static string ReadTransId(byte[] frame, int length)
        {
            if (length < HeaderLength)
            {
                throw new MessageInvalidException($"Frame of {length} bytes is shorter than its header.");
            }
            return Encoding.ASCII.GetString(frame, 2, TransIdLength).TrimEnd('\0', ' ');
        }

        protected static T DecodeFrame<T>(byte[] frame, int length) where T : FramedMsg
        {
            var message = MsgFactory<T>.Create(ReadTransId(frame, length));
            message.Decode(frame, length);
            return message;
        }
    }

    /// <summary>
    /// A message of the crane PLC links (ACCS). Its trans id is its class name after "AccsMsg_".
    /// </summary>
    public abstract class AccsMsg : FramedMsg
    {
        public override string GetTransId()
        {
            return GetType().Name.Substring("AccsMsg_".Length);
        }

        public static AccsMsg DecodeFrame(byte[] frame, int length)
        {
            return DecodeFrame<AccsMsg>(frame, length);
        }
    }

    /// <summary>
    /// A message of the container recognition link (CNRS). Its trans id is its class name after "CnrsMsg_".
    /// </summary>
    public abstract class CnrsMsg : FramedMsg
    {
        public override string GetTransId()
        {
            return GetType().Name.Substring("CnrsMsg_".Length);
        }

        public static CnrsMsg DecodeFrame(byte[] frame, int length)
        {
            return DecodeFrame<CnrsMsg>(frame, length);
        }
    }
}
