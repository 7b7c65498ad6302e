using System.Text;
using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// A message between a console (ROC or ACOC) and its console server. The frame starts with its
    /// own length and the 4-letter trans id naming its class, then the session fields:
    /// ushort length, 4 bytes trans id, int SequenceNumber, 16 bytes ConsoleId, 16 bytes CraneAlias,
    /// byte CranePlcSoftwareVersion, byte ConsoleSoftwareVersion (44 bytes), then the body.
    /// The trans id is the last part of the class name, e.g. "INQC" for ConsoleMsg_Input_ROC_INQC.
    /// </summary>
    public abstract class ConsoleMsg : BinaryMsg
    {
        public const int HeaderLength = 44;
        public const int TransIdLength = 4;

        public int SequenceNumber;
        public string ConsoleId = "";
        public string CraneAlias = "";
        public byte CranePlcSoftwareVersion;
        public byte ConsoleSoftwareVersion;

        public string TransId => GetTransId();

        public override string GetTransId()
        {
            return GetType().Name.Substring(GetType().Name.LastIndexOf('_') + 1);
        }

        protected sealed override void Map(FieldMap map)
        {
            ushort length = 0;
            var transId = GetTransId();
            map.Field(ref length);
            map.Field(ref transId, TransIdLength);
            map.Field(ref SequenceNumber);
            map.Field(ref ConsoleId, 16);
            map.Field(ref CraneAlias, 16);
            map.Field(ref CranePlcSoftwareVersion);
            map.Field(ref ConsoleSoftwareVersion);
            MapBody(map);
        }

        protected abstract void MapBody(FieldMap map);

        protected override void OnEncoded(byte[] frame)
        {
            frame[0] = (byte)(frame.Length >> 8);
            frame[1] = (byte)frame.Length;
        }

        public static ConsoleMsg DecodeFrame(byte[] frame, int length)
        {
            if (length < HeaderLength)
            {
                throw new MessageInvalidException($"Console frame of {length} bytes is shorter than its header.");
            }
            var message = MsgFactory<ConsoleMsg>.Create(Encoding.ASCII.GetString(frame, 2, TransIdLength).TrimEnd('\0', ' '));
            message.Decode(frame, length);
            return message;
        }

        /// <summary>
        /// A length-prefixed message carried in size bytes of another. A missing message is written
        /// as zeros, and zeros (length 0) are read back as null.
        /// </summary>
        internal static T Nested<T>(FieldMap map, T inner, int size) where T : BinaryMsg, new()
        {
            if (!map.Reading)
            {
                if (inner == null)
                {
                    map.Skip(size);
                }
                else
                {
                    map.Field(inner, size);
                }
                return inner;
            }
            byte[] bytes = null;
            map.Field(ref bytes, size);
            if (bytes[0] == 0 && bytes[1] == 0)
            {
                return null;
            }
            inner = new T();
            inner.Decode(bytes, size);
            return inner;
        }
    }

    /// <summary>
    /// A console's request to start a session: 16 bytes Operator_id.
    /// </summary>
    public abstract class ConsoleMsg_InitRequest : ConsoleMsg
    {
        public string Operator_id = "";

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Operator_id, 16);
        }
    }

    /// <summary>
    /// A console's control request, relayed to the PLC in the ACCS output: bool Remote_E_Stop,
    /// 63 bytes ControlData (108 bytes in all).
    /// </summary>
    public abstract class ConsoleMsg_ControlRequest : ConsoleMsg
    {
        public const int Length = HeaderLength + 64;

        public bool Remote_E_Stop;
        public byte[] ControlData = new byte[63];

        public override int FrameLength => Length;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Remote_E_Stop);
            map.Field(ref ControlData, 63);
        }
    }

    /// <summary>
    /// A console's request to end its session; no body.
    /// </summary>
    public abstract class ConsoleMsg_ReleaseRequest : ConsoleMsg
    {
        protected override void MapBody(FieldMap map)
        {
        }
    }

    /// <summary>
    /// The reply to an accepted request: the crane status (the ACCS console input, 292 bytes),
    /// then the audio decoder: four 16-byte addresses, int port, 32 bytes user name, 32 bytes password.
    /// </summary>
    public abstract class ConsoleMsg_StatusReply : ConsoleMsg
    {
        public AccsMsg_Input_CONSOLE CraneStatus;
        public string AudioDecoderAddress1 = "";
        public string AudioDecoderAddress2 = "";
        public string AudioDecoderAddress3 = "";
        public string AudioDecoderAddress4 = "";
        public int AudioDecoderPort;
        public string AudioDecoderUserName = "";
        public string AudioDecoderPassword = "";

        protected override void MapBody(FieldMap map)
        {
            CraneStatus = Nested(map, CraneStatus, AccsMsg_Input_CONSOLE.Length);
            map.Field(ref AudioDecoderAddress1, 16);
            map.Field(ref AudioDecoderAddress2, 16);
            map.Field(ref AudioDecoderAddress3, 16);
            map.Field(ref AudioDecoderAddress4, 16);
            map.Field(ref AudioDecoderPort);
            map.Field(ref AudioDecoderUserName, 32);
            map.Field(ref AudioDecoderPassword, 32);
        }
    }

    /// <summary>
    /// The reply to a refused request: short Error_c.
    /// </summary>
    public abstract class ConsoleMsg_ErrorReply : ConsoleMsg
    {
        public short Error_c;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Error_c);
        }
    }

    // ROC consoles.

    public class ConsoleMsg_Input_ROC_INQC : ConsoleMsg_InitRequest
    {
    }

    public class ConsoleMsg_Input_ROC_DQCR : ConsoleMsg_ControlRequest
    {
    }

    public class ConsoleMsg_Input_ROC_RCQC : ConsoleMsg_ReleaseRequest
    {
    }

    public class ConsoleMsg_Output_ROC_DQST : ConsoleMsg_StatusReply
    {
    }

    public class ConsoleMsg_Output_ROC_EQER : ConsoleMsg_ErrorReply
    {
    }

    // ACOC consoles.

    public class ConsoleMsg_Input_ACOC_INRQ : ConsoleMsg_InitRequest
    {
    }

    public class ConsoleMsg_Input_ACOC_DACR : ConsoleMsg_ControlRequest
    {
    }

    public class ConsoleMsg_Input_ACOC_RCRQ : ConsoleMsg_ReleaseRequest
    {
    }

    public class ConsoleMsg_Output_ACOC_DAST : ConsoleMsg_StatusReply
    {
    }

    public class ConsoleMsg_Output_ACOC_EXER : ConsoleMsg_ErrorReply
    {
    }
}
