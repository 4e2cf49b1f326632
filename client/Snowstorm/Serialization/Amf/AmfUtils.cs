/*
 * Converts an object graph to and from AMF3 bytes. Each call uses a fresh Output or Input, so no
 * reference table carries over between calls.
 */
using System.IO;
using Snowstorm.Serialization.Amf.Amf3;
using Snowstorm.Serialization.Amf.Base;
using Snowstorm.Serialization.Amf.Utils;

namespace Snowstorm.Serialization.Amf
{
    public static class AmfUtils
    {
        public static byte[] Serialize(object source)
        {
            using (var outStream = new MemoryStream())
            {
                var serializer = new Serializer();
                var bufWritter = new AMFBinaryWriter(outStream);
                var protocollOut = new Output(bufWritter);
                // With enforceAMF3 called, the bytes start directly with the AMF3 type marker and
                // have no leading 0x11.
                protocollOut.enforceAMF3();

                serializer.writeComplex(protocollOut, source);
                return outStream.ToArray();
            }

        }

        public static object Deserialize(byte[] amf)
        {
            using (var reader = new MemoryStream(amf))
            {
                reader.Position = 0;

                var deserializer = new Deserializer();
                var bufReader = new AMFBinaryReader(reader);
                var protocollIn = new Input(bufReader);
                protocollIn.enforceAMF3();

                return deserializer.deserialize(protocollIn, typeof(object));
            }
        }

        public static T Deserialize<T>(byte[] content)
        {
            // The cast throws InvalidCastException when the result is not a T.
            return (T)Deserialize(content);
        }
    }
}
