/*
 * Declares typed reads of booleans, integers, floats, strings, raw byte ranges and whole objects
 * from a byte source, with a byte order that getEndian and setEndian read and change through
 * Utils.ByteOrder.
 */
namespace Snowstorm.Serialization.Amf.Amf3
{
    public interface IDataInput
    {
        Utils.ByteOrder getEndian();
        void setEndian(Utils.ByteOrder endian);
        bool readBoolean();
        byte readByte();
        void readBytes(byte[] bytes);
        void readBytes(byte[] bytes, int offset);
        void readBytes(byte[] bytes, int offset, int length);
        double readDouble();
        float readFloat();
        int readInt();
        string readMultiByte(int length, string charSet);
        object readObject();
        short readShort();
        /// <summary>
        /// These return wider signed types (short and int), so the full unsigned ranges 0–255 and
        /// 0–65535 fit.
        /// </summary>
        short readUnsignedByte();
        uint readUnsignedInt();
        int readUnsignedShort();
        string readUTF();
        string readUTFBytes(int length);
    }
}
