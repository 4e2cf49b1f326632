/*
 * Declares the write side matching IDataInput: typed writes of booleans, integers, floats,
 * strings, raw byte ranges and whole objects, under a byte order that getEndian and setEndian read
 * and change.
 */
namespace Snowstorm.Serialization.Amf.Amf3
{
    public interface IDataOutput
    {
        Utils.ByteOrder getEndian();
        void setEndian(Utils.ByteOrder endian);
        void writeBoolean(bool value);
        void writeByte(byte value);
        /// <summary>
        /// The three overloads take the whole array, the array from an offset, or an offset and
        /// length.
        /// </summary>
        void writeBytes(byte[] bytes);
        void writeBytes(byte[] bytes, int offset);
        void writeBytes(byte[] bytes, int offset, int length);
        void writeDouble(double value);
        void writeFloat(float value);
        void writeInt(int value);
        void writeMultiByte(string value, string encoding);
        void writeObject(object value);
        void writeShort(short value);
        void writeUnsignedInt(uint value);
        void writeUTF(string value);
        void writeUTFBytes(string value);
    }
}
