// Replacement for FullSerializer's fsJsonParser and fsJsonPrinter (outside code): JSON text is read
// and written by System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace FullSerializer
{
    public static class fsJsonParser
    {
        /// <summary>Throws a JsonException when the text is not JSON.</summary>
        public static fsData Parse(string input)
        {
            using (var document = JsonDocument.Parse(input))
                return Read(document.RootElement);
        }

        private static fsData Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dictionary = new Dictionary<string, fsData>();
                    foreach (var property in element.EnumerateObject())
                        dictionary[property.Name] = Read(property.Value);
                    return new fsData(dictionary);
                case JsonValueKind.Array:
                    var list = new List<fsData>();
                    foreach (var item in element.EnumerateArray()) list.Add(Read(item));
                    return new fsData(list);
                case JsonValueKind.String:
                    return new fsData(element.GetString());
                case JsonValueKind.Number:
                    long integer;
                    return element.TryGetInt64(out integer) ? new fsData(integer) : new fsData(element.GetDouble());
                case JsonValueKind.True:
                    return new fsData(true);
                case JsonValueKind.False:
                    return new fsData(false);
                default:
                    return fsData.Null;
            }
        }
    }

    public static class fsJsonPrinter
    {
        public static string PrettyJson(fsData data)
        {
            return Print(data, true);
        }

        public static string CompressedJson(fsData data)
        {
            return Print(data, false);
        }

        private static string Print(fsData data, bool indented)
        {
            var stream = new MemoryStream();
            var options = new JsonWriterOptions { Indented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var writer = new Utf8JsonWriter(stream, options))
                Write(writer, data);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static void Write(Utf8JsonWriter writer, fsData data)
        {
            var value = data == null ? null : data.Value;
            var dictionary = value as Dictionary<string, fsData>;
            var list = value as List<fsData>;
            if (dictionary != null)
            {
                writer.WriteStartObject();
                foreach (var pair in dictionary)
                {
                    writer.WritePropertyName(pair.Key);
                    Write(writer, pair.Value);
                }
                writer.WriteEndObject();
            }
            else if (list != null)
            {
                writer.WriteStartArray();
                foreach (var item in list) Write(writer, item);
                writer.WriteEndArray();
            }
            else if (value is bool) writer.WriteBooleanValue((bool)value);
            else if (value is long) writer.WriteNumberValue((long)value);
            else if (value is double) writer.WriteNumberValue((double)value);
            else if (value is string) writer.WriteStringValue((string)value);
            else writer.WriteNullValue();
        }
    }
}
