namespace DRAVEVIA.CIU.Common
{
    public static class ByteUtils
    {
        /// <summary>
        /// Whether bit (0 lowest) of value is set.
        /// </summary>
        public static bool GetBit2(byte value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// value with bit (0 lowest) set.
        /// </summary>
        public static byte SetBit(byte value, int bit)
        {
            return (byte)(value | (1 << bit));
        }
    }
}
