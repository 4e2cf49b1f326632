/*
 * Runs the amf example command. It initializes the serializer and registers AmfValues before
 * serializing, then round-trips an AmfValues through AmfUtils and prints the bytes and the
 * read-back fields. Returns 1 with a usage line when no argument is given, else 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using allalor.common.typeregistry;
using Snowstorm.Serialization.Amf;

namespace Example
{
    /// <summary>
    /// amf VALUE...: puts the values (ints, longs, numbers, true/false, null, else strings) in a
    /// small class, prints the AMF3 bytes in hex and what deserializing them gives back.
    /// </summary>
    public static class AmfCommand
    {
        [RemoteClass(alias = "example.AmfValues")]
        public class AmfValues
        {
            public int Count;
            public object[] Values;
            public List<string> Texts;
        }

        public static int Run(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: amf VALUE...");
                return 1;
            }
            AmfSerializationAssembly.Initialize();
            TypeRegistry.RegisterType(typeof(AmfValues));

            var values = new AmfValues { Count = args.Length, Values = args.Select(Parse).ToArray(), Texts = args.ToList() };
            var bytes = AmfUtils.Serialize(values);
            // BitConverter.ToString joins hex pairs with '-', and these are replaced by spaces.
            Console.WriteLine("{0} bytes: {1}", bytes.Length, BitConverter.ToString(bytes).Replace("-", " "));

            var back = (AmfValues)AmfUtils.Deserialize(bytes);
            Console.WriteLine("read back: {0} Count={1}", TypeRegistry.GetRegisteredClassName(back.GetType()), back.Count);
            foreach (var value in back.Values)
                Console.WriteLine("  {0} ({1})", value ?? "null", value == null ? "null" : value.GetType().Name);
            Console.WriteLine("  Texts: [{0}]", string.Join(", ", back.Texts));
            return 0;
        }

        /// <summary>
        /// The order of the tries picks the narrowest type. "5" gives an int, "3000000000" is too
        /// big for int and gives a long, and "1.5" or "1e3" gives a double. "True" or "false" gives
        /// a bool in any letter case, while only the exact spelling "null" gives null. Anything
        /// else stays a string.
        /// </summary>
        private static object Parse(string arg)
        {
            int i; long l; double d; bool b;
            if (arg == "null") return null;
            if (int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            if (long.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
            if (double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            if (bool.TryParse(arg, out b)) return b;
            return arg;
        }
    }
}
