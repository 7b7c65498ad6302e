using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// Root of every message the links carry.
    /// </summary>
    public abstract class MsgBase
    {
        public DateTime DateTime { get; set; } = DateTime.Now;

        public abstract string GetTransId();
    }

    /// <summary>
    /// A big-endian fixed-layout message. Map states the fields once, in wire order; the same
    /// statement encodes (Encode) and decodes (Decode).
    /// </summary>
    public abstract class BinaryMsg : MsgBase
    {
        /// <summary>
        /// The frame as last encoded or decoded.
        /// </summary>
        public byte[] Payload { get; set; }

        /// <summary>
        /// Length of the frame; 0 for the length the fields give. Shorter frames are padded with zeros.
        /// </summary>
        public virtual int FrameLength => 0;

        protected abstract void Map(FieldMap map);

        public byte[] Encode()
        {
            var map = new FieldMap(null, FrameLength);
            Map(map);
            Payload = map.ToArray(FrameLength);
            OnEncoded(Payload);
            return Payload;
        }

        /// <summary>
        /// Lets a frame fill what it knows only once laid out, such as its length.
        /// </summary>
        protected virtual void OnEncoded(byte[] frame)
        {
        }

        public void Decode(byte[] buffer, int length)
        {
            var data = new byte[length];
            Array.Copy(buffer, data, length);
            if (FrameLength > 0 && length < FrameLength)
            {
                throw new DRAVEVIA.CIU.Common.MessageInvalidException($"{GetType().Name} needs {FrameLength} bytes, got {length}.");
            }
            Map(new FieldMap(data, length));
            Payload = data;
        }
    }

    /// <summary>
    /// Reads or writes big-endian fields at a running offset.
    /// </summary>
    public class FieldMap
    {
        private byte[] m_Buffer;
        private readonly int m_Length;

        public FieldMap(byte[] input, int length)
        {
            Reading = input != null;
            m_Buffer = input ?? new byte[Math.Max(length, 64)];
            m_Length = Reading ? length : 0;
        }

        public bool Reading { get; }

        public int Offset { get; private set; }

        public byte[] ToArray(int length)
        {
            var result = new byte[Math.Max(length, Offset)];
            Array.Copy(m_Buffer, result, Offset);
            return result;
        }

        private int Take(int size)
        {
            var at = Offset;
            if (Reading)
            {
                if (at + size > m_Length)
                {
                    throw new DRAVEVIA.CIU.Common.MessageInvalidException($"Frame of {m_Length} bytes ends inside a field at {at}.");
                }
            }
            else if (at + size > m_Buffer.Length)
            {
                Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, at + size));
            }
            Offset += size;
            return at;
        }

        private ulong Number(ulong value, int size)
        {
            var at = Take(size);
            if (Reading)
            {
                value = 0;
                for (var i = 0; i < size; i++)
                {
                    value = (value << 8) | m_Buffer[at + i];
                }
                return value;
            }
            for (var i = size - 1; i >= 0; i--)
            {
                m_Buffer[at + i] = (byte)value;
                value >>= 8;
            }
            return value;
        }

        public void Field(ref byte value)
        {
            value = Reading ? (byte)Number(0, 1) : Write(value, 1, value);
        }

        public void Field(ref sbyte value)
        {
            value = Reading ? (sbyte)Number(0, 1) : Write((byte)value, 1, value);
        }

        public void Field(ref bool value)
        {
            value = Reading ? Number(0, 1) != 0 : Write(value ? 1UL : 0UL, 1, value);
        }

        public void Field(ref short value)
        {
            value = Reading ? (short)Number(0, 2) : Write((ushort)value, 2, value);
        }

        public void Field(ref ushort value)
        {
            value = Reading ? (ushort)Number(0, 2) : Write(value, 2, value);
        }

        public void Field(ref int value)
        {
            value = Reading ? (int)Number(0, 4) : Write((uint)value, 4, value);
        }

        public void Field(ref uint value)
        {
            value = Reading ? (uint)Number(0, 4) : Write(value, 4, value);
        }

        public void Field(ref long value)
        {
            value = Reading ? (long)Number(0, 8) : Write((ulong)value, 8, value);
        }

        public void Field(ref float value)
        {
            value = Reading ? BitConverter.Int32BitsToSingle((int)Number(0, 4)) : Write((uint)BitConverter.SingleToInt32Bits(value), 4, value);
        }

        public void Field(ref double value)
        {
            value = Reading ? BitConverter.Int64BitsToDouble((long)Number(0, 8)) : Write((ulong)BitConverter.DoubleToInt64Bits(value), 8, value);
        }

        public void Field(ref DateTime value)
        {
            long ticks = value.Ticks;
            Field(ref ticks);
            value = Reading ? new DateTime(Math.Clamp(ticks, 0, DateTime.MaxValue.Ticks)) : value;
        }

        /// <summary>
        /// ASCII text in a fixed number of bytes, padded with zeros; read back without the padding.
        /// </summary>
        public void Field(ref string value, int size)
        {
            var at = Take(size);
            if (Reading)
            {
                value = System.Text.Encoding.ASCII.GetString(m_Buffer, at, size).TrimEnd('\0', ' ');
                return;
            }
            var bytes = System.Text.Encoding.ASCII.GetBytes(value ?? string.Empty);
            Array.Copy(bytes, 0, m_Buffer, at, Math.Min(size, bytes.Length));
        }

        public void Field(ref byte[] value, int size)
        {
            var at = Take(size);
            if (Reading)
            {
                value = new byte[size];
                Array.Copy(m_Buffer, at, value, 0, size);
                return;
            }
            if (value != null)
            {
                Array.Copy(value, 0, m_Buffer, at, Math.Min(size, value.Length));
            }
        }

        /// <summary>
        /// A message carried inside another, in the inner message's own layout of size bytes.
        /// </summary>
        public void Field(BinaryMsg inner, int size)
        {
            byte[] bytes = Reading ? null : inner.Encode();
            Field(ref bytes, size);
            if (Reading)
            {
                inner.Decode(bytes, size);
            }
        }

        /// <summary>
        /// Spare bytes: zeros when written, passed over when read.
        /// </summary>
        public void Skip(int size)
        {
            Take(size);
        }

        private T Write<T>(ulong raw, int size, T value)
        {
            Number(raw, size);
            return value;
        }
    }

    /// <summary>
    /// Finds the message class a frame names: every concrete class derived from TBase, keyed by
    /// the trans id a new instance gives.
    /// </summary>
    public static class MsgFactory<TBase> where TBase : MsgBase
    {
        private static readonly Dictionary<string, Type> s_Types = typeof(TBase).Assembly.GetTypes()
            .Where(t => typeof(TBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            .ToDictionary(t => ((TBase)Activator.CreateInstance(t)).GetTransId(), t => t, StringComparer.Ordinal);

        public static TBase Create(string transId)
        {
            if (transId == null || !s_Types.TryGetValue(transId, out var type))
            {
                throw new DRAVEVIA.CIU.Common.MessageInvalidException($"Unknown message of {transId} for {typeof(TBase).Name}.");
            }
            return (TBase)Activator.CreateInstance(type);
        }
    }
}
