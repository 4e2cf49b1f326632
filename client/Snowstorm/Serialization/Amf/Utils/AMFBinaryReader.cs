/*
 * BinaryReader subclass whose Order property decides, on each read, whether multi-byte values have
 * their bytes reversed. With Order set to LittleEndian, a read takes the raw bytes, reverses them
 * and lets BitConverter decode them in host order. With BigEndian it defers to BinaryReader, which
 * always decodes little-endian. The constructor sets Order from the host, so on a little-endian
 * machine reads default to most-significant byte first. On a little-endian host, a value written
 * by AMFBinaryWriter reads back unchanged here when both use the same Order.
 */
using System;
using System.Linq;
using System.IO;

namespace Snowstorm.Serialization.Amf.Utils
{
    public class AMFBinaryReader : BinaryReader
    {
        private bool IsLittle;

        private ByteOrder mOrder;
        /// <summary>
        /// Scratch arrays sized per width; the reads replace them with the arrays ReadBytes
        /// returns.
        /// </summary>
        private byte[] a2, a4, a8, a16;

        public AMFBinaryReader(Stream stream) : base(stream)
        {
            Order = BitConverter.IsLittleEndian ? ByteOrder.LittleEndian : ByteOrder.BigEndian;
            a2 = new byte[2];
            a4 = new byte[4];
            a8 = new byte[8];
            a16 = new byte[16];
        }

        /// <summary>
        /// Exposes the protected Read7BitEncodedInt, which reads 7 bits per byte, low group first,
        /// while the top bit is set. For example, bytes 0x96 0x01 give 0x16 + (1 &lt;&lt; 7) = 150.
        /// </summary>
        public int ReadEncodedint()
        {
            return Read7BitEncodedInt();
        }

        public override Int16 ReadInt16()
        {
            // With LittleEndian on a little-endian host, bytes 0x01 0x02 become 0x02 0x01, and
            // BitConverter decodes that as 0x0102 = 258. A short read at stream end makes
            // BitConverter throw instead of EndOfStreamException.
            if (IsLittle)
            {
                a2 = ReadBytes(2);
                Array.Reverse(a2);
                return BitConverter.ToInt16(a2, 0);
            }
            else
                return base.ReadInt16();
        }

        public override UInt16 ReadUInt16()
        {
            if (IsLittle)
            {
                a2 = ReadBytes(2);
                Array.Reverse(a2);
                return BitConverter.ToUInt16(a2, 0);
            }
            else
                return base.ReadUInt16();
        }

        public override Int32 ReadInt32()
        {
            if (IsLittle)
            {
                a4 = ReadBytes(4);
                Array.Reverse(a4);
                return BitConverter.ToInt32(a4, 0);
            }
            else
                return base.ReadInt32();
        }

        public override UInt32 ReadUInt32()
        {
            if (IsLittle)
            {
                a4 = ReadBytes(4);
                Array.Reverse(a4);
                return BitConverter.ToUInt32(a4, 0);
            }
            else
                return base.ReadUInt32();
        }

        public override Int64 ReadInt64()
        {
            if (IsLittle)
            {
                a8 = ReadBytes(8);
                Array.Reverse(a8);
                return BitConverter.ToInt64(a8, 0);
            }
            else
                return base.ReadInt64();
        }

        public override UInt64 ReadUInt64()
        {
            if (IsLittle)
            {
                a8 = ReadBytes(8);
                Array.Reverse(a8);
                return BitConverter.ToUInt64(a8, 0);
            }
            else
                return base.ReadUInt64();
        }

        public override Single ReadSingle()
        {
            if (IsLittle)
            {
                a4 = ReadBytes(4);
                Array.Reverse(a4);
                return BitConverter.ToSingle(a4, 0);
            }
            else
                return base.ReadSingle();
        }

        public override Double ReadDouble()
        {
            if (IsLittle)
            {
                a8 = ReadBytes(8);
                Array.Reverse(a8);
                return BitConverter.ToDouble(a8, 0);
            }
            else
                return base.ReadDouble();
        }

        public override Decimal ReadDecimal()
        {
            if (IsLittle)
            {
                // All 16 bytes are reversed as one block and then decoded by a plain BinaryReader,
                // mirroring how AMFBinaryWriter.Write(Decimal) reverses them.
                a16 = ReadBytes(16);
                Array.Reverse(a16);
                MemoryStream ms = new MemoryStream(a16);
                BinaryReader rd = new BinaryReader(ms);
                return rd.ReadDecimal();
            }
            else
                return base.ReadDecimal();
        }

        public ByteOrder Order
        {
            get { return mOrder; }
            // Caches the comparison in IsLittle so each read tests only a bool.
            set
            {
                mOrder = value;
                IsLittle = (mOrder == ByteOrder.LittleEndian);
            }
        }
    }
}
