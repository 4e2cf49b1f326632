/*
 * Reads the raw values of an object's readExternal from the Input's buffer, and reads full AMF3
 * values through the deserializer for readObject. Each method reads at the buffer's current
 * position and moves past what it read, so calls must come in the order the values were written.
 * setEndian changes the byte order on the buffer itself, so the new order also holds for later
 * reads of that buffer.
 */
using System;
using System.Text;
using Snowstorm.Serialization.Amf.Base;
using Snowstorm.Serialization.Amf.Utils;

namespace Snowstorm.Serialization.Amf.Amf3
{
    /// <summary>
    /// What IExternalizable.readExternal reads with: the mirror of DataOutput, raw values from the
    /// Input's buffer, readObject as a full AMF3 value through the deserializer.
    /// </summary>
    public class DataInput : IDataInput
    {
        private readonly Input input;
        private readonly Deserializer deserializer;

        public DataInput(Input input, Deserializer deserializer)
        {
            this.input = input;
            this.deserializer = deserializer;
        }

        public ByteOrder getEndian()
        {
            return input.getBuffer().Order;
        }

        public void setEndian(ByteOrder endian)
        {
            input.getBuffer().Order = endian;
        }

        public bool readBoolean()
        {
            return input.getBuffer().ReadByte() != 0;
        }

        public byte readByte()
        {
            return input.getBuffer().ReadByte();
        }

        public void readBytes(byte[] bytes)
        {
            // Length 0 means the rest of the array, here starting from index 0.
            readBytes(bytes, 0, 0);
        }

        public void readBytes(byte[] bytes, int offset)
        {
            readBytes(bytes, offset, 0);
        }

        /// <summary>
        /// A length of 0 fills the array from offset to the end.
        /// </summary>
        public void readBytes(byte[] bytes, int offset, int length)
        {
            // Example: a 10-byte array with offset 4 and length 0 reads 6 bytes into indexes 4 to
            // 9.
            int count = length == 0 ? bytes.Length - offset : length;
            byte[] read = input.getBuffer().ReadBytes(count);
            Array.Copy(read, 0, bytes, offset, read.Length);
        }

        public double readDouble()
        {
            return input.getBuffer().ReadDouble();
        }

        public float readFloat()
        {
            return input.getBuffer().ReadSingle();
        }

        public int readInt()
        {
            return input.getBuffer().ReadInt32();
        }

        public string readMultiByte(int length, string charSet)
        {
            // Encoding.GetEncoding looks up charSet by name and throws if the name is unknown.
            return Encoding.GetEncoding(charSet).GetString(input.getBuffer().ReadBytes(length));
        }

        public object readObject()
        {
            return deserializer.deserialize(input, typeof(object));
        }

        public short readShort()
        {
            return input.getBuffer().ReadInt16();
        }

        /// <summary>
        /// The byte is widened to a short, so the result runs from 0 to 255.
        /// </summary>
        public short readUnsignedByte()
        {
            return input.getBuffer().ReadByte();
        }

        public uint readUnsignedInt()
        {
            return input.getBuffer().ReadUInt32();
        }

        public int readUnsignedShort()
        {
            return input.getBuffer().ReadUInt16();
        }

        public string readUTF()
        {
            // readUTFBytes below takes its length from the caller. Here Input.getString decides
            // how much to read.
            return input.getString(input.getBuffer());
        }

        public string readUTFBytes(int length)
        {
            return AMF3.CHARSET.GetString(input.getBuffer().ReadBytes(length));
        }
    }
}
