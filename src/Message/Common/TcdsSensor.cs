using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Message.Common
{
    /// <summary>
    /// The eight TCDS sensors of one lashing platform side in one byte: sensor n (1 to 8) is bit n - 1.
    /// </summary>
    public struct TcdsSensor
    {
        public byte Bits;

        public bool this[int sensor] => ByteUtils.GetBit2(Bits, sensor - 1);
    }
}
