using System;
using Snowstorm.Serialization.Amf.Base;
using Snowstorm.Serialization.Amf.Utils;

namespace Snowstorm.Serialization.Amf.Amf3
{
    // SKELETON: to be written in full (IDataOutput through Output).
    public class DataOutput : IDataOutput
    {
        public DataOutput(Output output, Serializer serializer) { }
        public ByteOrder getEndian() { throw new NotImplementedException(); }
        public void setEndian(ByteOrder endian) { throw new NotImplementedException(); }
        public void writeBoolean(bool value) { throw new NotImplementedException(); }
        public void writeByte(byte value) { throw new NotImplementedException(); }
        public void writeBytes(byte[] bytes) { throw new NotImplementedException(); }
        public void writeBytes(byte[] bytes, int offset) { throw new NotImplementedException(); }
        public void writeBytes(byte[] bytes, int offset, int length) { throw new NotImplementedException(); }
        public void writeDouble(double value) { throw new NotImplementedException(); }
        public void writeFloat(float value) { throw new NotImplementedException(); }
        public void writeInt(int value) { throw new NotImplementedException(); }
        public void writeMultiByte(string value, string encoding) { throw new NotImplementedException(); }
        public void writeObject(object value) { throw new NotImplementedException(); }
        public void writeShort(short value) { throw new NotImplementedException(); }
        public void writeUnsignedInt(uint value) { throw new NotImplementedException(); }
        public void writeUTF(string value) { throw new NotImplementedException(); }
        public void writeUTFBytes(string value) { throw new NotImplementedException(); }
    }
}
