/*
 * BinaryWriter subclass that mirrors AMFBinaryReader. When Order is LittleEndian, each numeric
 * write takes the value's host-order bytes, reverses them, rebuilds a value of the same type from
 * them and hands that to BinaryWriter, which always writes little-endian. With BigEndian, values
 * go straight to BinaryWriter. The constructor sets Order from the host, so on a little-endian
 * machine output defaults to most-significant byte first. Keeping Order the same on writer and
 * reader on a little-endian host makes values round-trip.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Snowstorm.Serialization.Amf.Utils
{
    public class AMFBinaryWriter : BinaryWriter
    {
        private bool IsLittle;

        private ByteOrder mOrder;
        /// <summary>
        /// Scratch arrays sized per width; each write replaces them with the arrays
        /// BitConverter.GetBytes returns.
        /// </summary>
        private byte[] a2, a4, a8, a16;

        public AMFBinaryWriter(Stream stream) : base(stream)
        {
            Order = BitConverter.IsLittleEndian ? ByteOrder.LittleEndian : ByteOrder.BigEndian;
            a2 = new byte[2];
            a4 = new byte[4];
            a8 = new byte[8];
            a16 = new byte[16];
        }

        public override void Write(Int16 value)
        {
            // With LittleEndian on a little-endian host, 258 (0x0102) gives bytes 02 01. Reversed
            // they are 01 02, which ToInt16 reads back as 0x0201, and base.Write then emits 01 02,
            // most-significant byte first.
            if (IsLittle)
            {
                a2 = BitConverter.GetBytes(value);
                Array.Reverse(a2);
                base.Write(BitConverter.ToInt16(a2, 0));
            }
            else
            {
                base.Write(value);
            }
        }

        public override void Write(UInt16 value)
        {
            if (IsLittle)
            {
                a2 = BitConverter.GetBytes(value);
                Array.Reverse(a2);
                base.Write(BitConverter.ToUInt16(a2, 0));
            }
            else
            {
                base.Write(value);
            }
        }

        public override void Write(Int32 value)
        {
            if (IsLittle)
            {
                a4 = BitConverter.GetBytes(value);
                Array.Reverse(a4);
                base.Write(BitConverter.ToInt32(a4, 0));
            }
            else
            {
                base.Write(value);
            }
        }

        public override void Write(UInt32 value)
        {
            if (IsLittle)
            {
                a4 = BitConverter.GetBytes(value);
                Array.Reverse(a4);
                base.Write(BitConverter.ToUInt32(a4, 0));
            }
            else
            {
                base.Write(value);
            }
        }

        public override void Write(Int64 value)
        {
            if (IsLittle)
            {
                a8 = BitConverter.GetBytes(value);
                Array.Reverse(a8);
                base.Write(BitConverter.ToInt64(a8, 0));
            }
            else
            {
                base.Write(value);
            }
        }

        public override void Write(UInt64 value)
        {
            if (IsLittle)
            {
                a8 = BitConverter.GetBytes(value);
                Array.Reverse(a8);
                base.Write(BitConverter.ToUInt64(a8, 0));
            }
            else
            {
                base.Write(value);
            }
        }

        public override void Write(Single value)
        {
            if (IsLittle)
            {
                a4 = BitConverter.GetBytes(value);
                Array.Reverse(a4);
                base.Write(BitConverter.ToSingle(a4, 0));
            }
            else
            {
                base.Write(value);
            }
        }

        public override void Write(Double value)
        {
            if (IsLittle)
            {
                a8 = BitConverter.GetBytes(value);
                Array.Reverse(a8);
                base.Write(BitConverter.ToDouble(a8, 0));
            }
            else
            {
                base.Write(value);
            }
        }

        public override void Write(Decimal value)
        {
            if (IsLittle)
            {
                // Decimal has no BitConverter overload, so a temporary BinaryWriter serializes it
                // to 16 bytes. These are reversed as one block and written raw through the byte[]
                // overload, which reorders nothing.
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(value);
                a16 = ms.ToArray();
                Array.Reverse(a16);
                base.Write(a16);
            }
            else
            {
                base.Write(value);
            }
        }

        public ByteOrder Order
        {
            get { return mOrder; }
            // Caches the comparison in IsLittle so each write tests only a bool.
            set
            {
                mOrder = value;
                IsLittle = (mOrder == ByteOrder.LittleEndian);
            }
        }
    }
}
