/*
 * Adapts an Output to the IDataOutput calls an externalizable class makes while writing itself.
 * Every raw write goes straight to the Output's buffer with no type marker or length, so the
 * reader must read the same values in the same order and sizes. Only writeObject emits a full AMF3
 * value, through the Serializer into the same Output.
 */
using System;
using System.Text;
using Snowstorm.Serialization.Amf.Base;
using Snowstorm.Serialization.Amf.Utils;

namespace Snowstorm.Serialization.Amf.Amf3
{
    /// <summary>
    /// What IExternalizable.writeExternal writes with: raw values go straight to the Output's
    /// buffer (in its byte order), writeObject goes through the serializer as a full AMF3 value.
    /// </summary>
    public class DataOutput : IDataOutput
    {
        private readonly Output output;
        private readonly Serializer serializer;

        public DataOutput(Output output, Serializer serializer)
        {
            this.output = output;
            this.serializer = serializer;
        }

        public ByteOrder getEndian()
        {
            return output.getBuffer().Order;
        }

        public void setEndian(ByteOrder endian)
        {
            // Changes the byte order of the shared buffer itself, so the change stays in effect
            // for whatever writes to that buffer next, not only for this adapter.
            output.getBuffer().Order = endian;
        }

        public void writeBoolean(bool value)
        {
            output.getBuffer().Write(value ? (byte)1 : (byte)0);
        }

        public void writeByte(byte value)
        {
            output.getBuffer().Write(value);
        }

        public void writeBytes(byte[] bytes)
        {
            writeBytes(bytes, 0, 0);
        }

        public void writeBytes(byte[] bytes, int offset)
        {
            writeBytes(bytes, offset, 0);
        }

        /// <summary>
        /// A length of 0 writes everything from offset to the end.
        /// </summary>
        public void writeBytes(byte[] bytes, int offset, int length)
        {
            // Example: a 10-byte array with offset 4 and length 0 writes bytes 4 through 9, six in
            // all; an empty array with no offset writes nothing.
            output.getBuffer().Write(bytes, offset, length == 0 ? bytes.Length - offset : length);
        }

        public void writeDouble(double value)
        {
            output.getBuffer().Write(value);
        }

        public void writeFloat(float value)
        {
            output.getBuffer().Write(value);
        }

        public void writeInt(int value)
        {
            output.getBuffer().Write(value);
        }

        public void writeMultiByte(string value, string encoding)
        {
            // The encoding is looked up by name on every call, and only the encoded bytes are
            // written, with no length before them.
            output.getBuffer().Write(Encoding.GetEncoding(encoding).GetBytes(value));
        }

        public void writeObject(object value)
        {
            serializer.serialize(output, value);
        }

        public void writeShort(short value)
        {
            output.getBuffer().Write(value);
        }

        public void writeUnsignedInt(uint value)
        {
            output.getBuffer().Write(value);
        }

        public void writeUTF(string value)
        {
            output.putString(output.getBuffer(), value);
        }

        public void writeUTFBytes(string value)
        {
            output.getBuffer().Write(AMF3.CHARSET.GetBytes(value));
        }
    }
}
