/*
 * Selects whether AMFBinaryReader and AMFBinaryWriter reverse the bytes of multi-byte values.
 */
namespace Snowstorm.Serialization.Amf.Utils
{
    public enum ByteOrder
    {
        LittleEndian, BigEndian
    };
}
