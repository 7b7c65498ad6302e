using System;
using System.Text;

namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// A message bound for the data centre; its payload is what goes to the broker and what
    /// Historian stores. CreateFromPayload keeps a frame that is already whole (the CMSH and CMSL
    /// input frames, header included) with the frame's trans id and the given time. CreateFromBody
    /// takes any other body unchanged (a text as its UTF-8 bytes), with trans id BodyTransId and
    /// the time it is made. DateTime is universal time, the clock the publishers measure with.
    /// </summary>
    public class DcMsg : MsgBase
    {
        public const string BodyTransId = "BODY";

        private byte[] m_Payload;
        private string m_TransId;

        public static DcMsg CreateFromPayload(byte[] payload, DateTime time)
        {
            return new DcMsg
            {
                m_Payload = payload,
                m_TransId = FramedMsg.ReadTransId(payload, payload.Length),
                DateTime = time.ToUniversalTime(),
            };
        }

        public static DcMsg CreateFromBody(byte[] body)
        {
            return new DcMsg { m_Payload = body, m_TransId = BodyTransId, DateTime = DateTime.UtcNow };
        }

        public static DcMsg CreateFromBody(string body)
        {
            return CreateFromBody(Encoding.UTF8.GetBytes(body));
        }

        public byte[] GetPayload()
        {
            return m_Payload;
        }

        public override string GetTransId()
        {
            return m_TransId;
        }
    }

    /// <summary>
    /// A forcing order from the data centre: short Index, int Value.
    /// </summary>
    public class DcMsg_Input_FORCE : BinaryMsg
    {
        public short Index;
        public int Value;

        public override string GetTransId()
        {
            return "Input_FORCE";
        }

        protected override void Map(FieldMap map)
        {
            map.Field(ref Index);
            map.Field(ref Value);
        }
    }
}
