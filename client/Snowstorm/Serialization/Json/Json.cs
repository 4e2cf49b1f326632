using System;
using FullSerializer;

namespace Snowstorm.Serialization.Json
{
    ///<summary>
    /// Provides static methods for serializing and deserializing objects to and from JSON.
    /// </summary>
    public static class Json
    {
        private static fsSerializer _serializer;

        /// <summary>
        /// Runs once before first use, so every call shares one serializer that already knows how
        /// to write and read ObjectId values.
        /// </summary>
        static Json()
        {
            Serializer = new fsSerializer();
            Serializer.AddConverter(new ObjectIdConverter());
        }

        /// <summary>
        /// Performs the actual serialization and deserialization.
        /// </summary>
        public static fsSerializer Serializer
        {
            get { return _serializer; }
            private set { _serializer = value; }
        }

        /// <summary>
        /// Serializes a model object to a String in JSON format.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="prettyPrint">Whether or not the string should contain new lines and indentation.</param>
        /// <param name="stripMetaData">Whether or not the string should contain type information for polymorphism.</param>
        /// <returns>A JSON formatted string that represents the serialized object.</returns>
        public static string ToJson<T>(T obj, bool prettyPrint = false, bool stripMetaData = true) where T : class
        {
            fsData data;
            // AssertSuccess throws when serialization fails, as FromJson does.
            Serializer.TrySerialize(obj, out data).AssertSuccess();
            // Stripping removes the $type, $id, $ref and $version keys, so polymorphic members and
            // shared references cannot be rebuilt from this output.
            if (stripMetaData) fsSerializer.StripDeserializationMetadata(ref data);
            return prettyPrint ? fsJsonPrinter.PrettyJson(data) : fsJsonPrinter.CompressedJson(data);
        }

        /// <summary>
        /// Deserializes a string in JSON format into an object of the given type.
        /// </summary>
        /// <param name="json">The JSON formatted string to deserialize.</param>
        /// <returns>An object of type T.</returns>
        public static T FromJson<T>(string json) where T : class
        {
            var data = fsJsonParser.Parse(json);
            var result = default(T);
            // Starting from null lets the serializer create the instance; AssertSuccess throws
            // when deserialization fails.
            Serializer.TryDeserialize(data, ref result).AssertSuccess();
            return result;
        }

        /// <summary>
        /// Non-generic form for when the target type is only known at runtime.
        /// </summary>
        public static object FromJson(string json, Type objectType)
        {
            var data = fsJsonParser.Parse(json);
            object result = null;
            Serializer.TryDeserialize(data, objectType, ref result).AssertSuccess();
            return result;
        }
    }
}
