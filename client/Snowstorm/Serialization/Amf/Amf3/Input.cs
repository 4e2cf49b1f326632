/*
 * Decodes AMF3 values from an AMFBinaryReader for a Deserializer: readDataType turns a wire marker
 * into a DataTypes tag, and the matching read method consumes that value's body, calling back into
 * the Deserializer for each child. Arrays, objects, dates, byte arrays, dictionaries and vectors
 * take a slot in the object table, and containers take it before their children are read, so a
 * child can refer back to its parent. Strings and traits have tables of their own here. Values
 * bound for a typed field or array are coerced by ConvertTo, which remembers each conversion by
 * reference identity until reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Snowstorm.Serialization.Amf.Base;
using Snowstorm.Serialization.Amf.Exceptions;
using Snowstorm.Serialization.Amf.Utils;
using allalor.common.typeregistry;

namespace Snowstorm.Serialization.Amf.Amf3
{
    /// <summary>
    /// Reads what Output writes, filling the object, string and trait tables in Output's order.
    /// amf3_mode counts nesting depth as in Output: only at depth zero does a 0x11 marker precede
    /// a value.
    /// </summary>
    public class Input : BaseInput, IInput
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        protected AMFBinaryReader bufReader;
        /// <summary>
        /// Incremented by each container before its children are read and decremented after them.
        /// enforceAMF3 raises it with no matching decrement here, after which a 0x11 byte always
        /// reads as a dictionary.
        /// </summary>
        private int amf3_mode;
        // The wire marker behind the last tag readDataType returned (0x02/0x03 tell the boolean).
        private byte lastMarker;
        private readonly List<string> stringReferences = new List<string>();
        private readonly ClassReferenceStorage classReferences = new ClassReferenceStorage();
        // Vectors get no deserializer from Deserializer, so their elements go through this one.
        private readonly Deserializer vectorDeserializer = new Deserializer();
        // Containers already converted to a field's type, so a shared one stays shared.
        private readonly Dictionary<object, object> converted = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

        public Input(AMFBinaryReader aBuf) : base()
        {
            bufReader = aBuf;
            amf3_mode = 0;
        }

        public void enforceAMF3()
        {
            amf3_mode++;
        }

        public AMFBinaryReader getBuffer()
        {
            return bufReader;
        }

        public byte readDataType()
        {
            byte marker = bufReader.ReadByte();
            // At depth zero a 0x11 byte is only a prefix: it is consumed and the following byte is
            // the marker, so 11 06 reads as a string. Consequently a dictionary can only be read
            // once the depth is above zero.
            if (amf3_mode == 0 && marker == 0x11)
            {
                marker = bufReader.ReadByte();
            }
            return readDataType(marker);
        }

        public byte readDataType(byte dataType)
        {
            // readBoolean reads no bytes and answers from this, so its result is only correct when
            // it is called right after readDataType for the same value.
            lastMarker = dataType;
            switch (dataType)
            {
                case 0x00:
                case 0x01: return DataTypes.CORE_NULL;
                case 0x02:
                case 0x03: return DataTypes.CORE_BOOLEAN;
                case 0x04: return DataTypes.CORE_INTEGER;
                case 0x05: return DataTypes.CORE_NUMBER;
                case 0x06: return DataTypes.CORE_STRING;
                case 0x08: return DataTypes.CORE_DATE;
                case 0x09: return DataTypes.CORE_ARRAY;
                case 0x0A: return DataTypes.CORE_OBJECT;
                case 0x0C: return DataTypes.CORE_BYTEARRAY;
                case 0x0D: return DataTypes.CORE_VECTOR_INT;
                case 0x0E: return DataTypes.CORE_VECTOR_UINT;
                case 0x0F: return DataTypes.CORE_VECTOR_NUMBER;
                case 0x10: return DataTypes.CORE_VECTOR_OBJECT;
                case 0x11: return DataTypes.CORE_DICTIONARY;
                // Markers not listed, such as 0x07 and 0x0B, throw here and stop the read.
                default:
                    throw new DeserializationException(string.Format("Unknown AMF3 marker 0x{0:X2}", dataType));
            }
        }

        public object readNull(Type target)
        {
            return null;
        }

        public bool readBoolean(Type target)
        {
            return lastMarker == 0x03;
        }

        public double readNumber(Type target)
        {
            return bufReader.ReadDouble();
        }

        /// <summary>
        /// 29 bits, sign-extended (0x1FFFFFFF reads as -1).
        /// </summary>
        public int readInteger(Type target)
        {
            int value = getInteger();
            // Bit 28 is the sign: 0x1FFFFFFF minus 0x20000000 gives -1, while 0x0FFFFFFF has the
            // bit clear and stays 268435455.
            return (value & 0x10000000) != 0 ? value - 0x20000000 : value;
        }

        /// <summary>
        /// As Output.putInteger writes it: up to three 7-bit groups, then a full fourth byte.
        /// </summary>
        protected int getInteger()
        {
            // Example: bytes 81 00 give 1 after the first byte, then (1 << 7) | 0 = 128. A fourth
            // byte adds all 8 of its bits, for 29 bits in total.
            int value = 0;
            for (int i = 0; i < 3; i++)
            {
                int b = bufReader.ReadByte();
                if ((b & 0x80) == 0)
                {
                    return (value << 7) | b;
                }
                value = (value << 7) | (b & 0x7F);
            }
            return (value << 8) | bufReader.ReadByte();
        }

        /// <summary>
        /// Mirrors Output.putString; the empty string never enters the table.
        /// </summary>
        public string getString()
        {
            int header = getInteger();
            // A clear low bit means a reference: header 4 returns stringReferences[2], and an
            // index past the end of the table throws from the List.
            if ((header & 1) == 0)
            {
                return stringReferences[header >> 1];
            }
            int len = header >> 1;
            if (len == 0)
            {
                return "";
            }
            string str = AMF3.CHARSET.GetString(bufReader.ReadBytes(len));
            // Added after decoding, so its index equals the table's count before this call.
            stringReferences.Add(str);
            return str;
        }

        /// <summary>
        /// Mirrors Output.putString(AMFBinaryWriter, string): a 16-bit length, then the bytes.
        /// </summary>
        public string getString(AMFBinaryReader buf)
        {
            int len = buf.ReadUInt16();
            // This length-prefixed form is separate from the AMF3 string table and neither reads
            // from it nor adds to it.
            return AMF3.CHARSET.GetString(buf.ReadBytes(len));
        }

        public string readString(Type target)
        {
            return getString();
        }

        /// <summary>
        /// Every inline date takes a slot in the object table, as in Output. Dates come back in UTC.
        /// </summary>
        public DateTime readDate(Type target)
        {
            int header = getInteger();
            if ((header & 1) == 0)
            {
                // A slot holding anything other than a DateTime makes this cast throw.
                return (DateTime)getReference(header >> 1);
            }
            // The body is milliseconds as a double: 86400000 gives 1970-01-02 00:00 UTC.
            DateTime date = Epoch.AddMilliseconds(bufReader.ReadDouble());
            storeReference(date);
            return date;
        }

        public object readArray(Deserializer deserializer, Type target)
        {
            int header = getInteger();
            if ((header & 1) == 0)
            {
                // The stored array is returned as it is, whatever its element type; a caller that
                // needs another type converts it.
                return getReference(header >> 1);
            }
            int len = header >> 1;
            Type elementType = target != null && target.IsArray ? target.GetElementType() : typeof(object);
            Array array = Array.CreateInstance(elementType, len);
            storeReference(array);
            amf3_mode++;
            // Associative entries end at the empty string; Output writes none.
            while (getString().Length > 0)
            {
                // Each key is added to the string table by getString, and its value is read and
                // discarded, which keeps the stream aligned.
                deserializer.deserialize(this, typeof(object));
            }
            for (int i = 0; i < len; i++)
            {
                // Each dense element is read with elementType as its target and then coerced, so a
                // number can fill an int[]. SetValue throws if the result still does not fit.
                array.SetValue(ConvertTo(deserializer.deserialize(this, elementType), elementType), i);
            }
            amf3_mode--;
            return array;
        }

        /// <summary>
        /// AMF3 has no map of its own.
        /// </summary>
        public object readMap(Deserializer deserializer, Type target)
        {
            return readObject(deserializer, target);
        }

        /// <summary>
        /// Every inline trait takes a slot, an externalizable's too. A class name nothing
        /// registered gives an ASObject.
        /// </summary>
        public object readObject(Deserializer deserializer, Type target)
        {
            int header = getInteger();
            if ((header & 1) == 0)
            {
                return getReference(header >> 1);
            }

            ClassReference cr;
            // Header bits: bit 0 marks an inline object, bit 1 an inline trait, bits 2-3 hold the
            // flags and the rest the sealed-member count. Example: 0x0B is an inline object with
            // an inline, dynamic trait and 0 sealed members. When bit 1 is clear, header >> 2
            // indexes the trait table instead.
            if ((header & 2) == 0)
            {
                cr = classReferences.getClassReference((short)(header >> 2));
            }
            else
            {
                int count = header >> 4;
                // type keeps the header's externalizable (1) and dynamic (2) flags, as Output's cr.type.
                cr = new ClassReference(getString(), (byte)((header >> 2) & 3), new List<string>(count));
                for (int i = 0; i < count; i++)
                {
                    cr.attributeNames.Add(getString());
                }
                classReferences.storeClassReference(cr);
            }

            // Only class names registered in TypeRegistry resolve; any other name gives null here.
            Type type = TypeRegistry.GetTypeFromClassName(cr.className);
            if ((cr.type & 1) != 0)
            {
                if (type == null || !typeof(IExternalizable).IsAssignableFrom(type))
                {
                    throw new DeserializationException("Cannot read externalizable class " + cr.className);
                }
                // The instance is created with non-public constructors allowed and is stored
                // before readExternal, so data it reads can refer back to it. Its body is read
                // entirely by readExternal, through a DataInput over this Input.
                var ext = (IExternalizable)Activator.CreateInstance(type, true);
                storeReference(ext);
                ext.readExternal(new DataInput(this, deserializer));
                return ext;
            }
            // A registered class is built through its parameterless constructor, public or not. An
            // unregistered name gives an ASObject that keeps every member by name.
            object obj = type != null ? Activator.CreateInstance(type, true) : new ASObject(cr.className);
            storeReference(obj);
            amf3_mode++;
            // MemberNames is lazy, so each dynamic name is read from the stream only after the
            // previous value has been read, and the stream is consumed as name, value, name, value
            // up to the empty name.
            foreach (string name in MemberNames(cr))
            {
                if (obj is ASObject)
                {
                    ((ASObject)obj)[name] = deserializer.deserialize(this, typeof(object));
                    continue;
                }
                // GetMember finds public members by exact name, and the first match is used. A
                // method or any other member that is neither a field nor a property falls to the
                // drop branch.
                MemberInfo[] members = type.GetMember(name);
                MemberInfo member = members.Length > 0 ? members[0] : null;
                if (member is FieldInfo)
                {
                    var field = (FieldInfo)member;
                    // The value is read with the field's type as its target and then coerced, for
                    // example a double into an int field.
                    field.SetValue(obj, ConvertTo(deserializer.deserialize(this, field.FieldType), field.FieldType));
                }
                else if (member is PropertyInfo)
                {
                    var prop = (PropertyInfo)member;
                    prop.SetValue(obj, ConvertTo(deserializer.deserialize(this, prop.PropertyType), prop.PropertyType), null);
                }
                else
                {
                    // A member this class lacks: its value is read and dropped.
                    deserializer.deserialize(this, typeof(object));
                }
            }
            amf3_mode--;
            return obj;
        }

        /// <summary>
        /// The sealed names, then for a dynamic trait the names read after each value up to "".
        /// </summary>
        private IEnumerable<string> MemberNames(ClassReference cr)
        {
            foreach (string name in cr.attributeNames) yield return name;
            // For a sealed-only trait the initial name is "", so the loop ends at once and reads
            // nothing more.
            for (string name = (cr.type & 2) != 0 ? getString() : ""; name.Length > 0; name = getString()) yield return name;
        }

        public Dictionary<object, object> readDictionary(Deserializer deserializer, Type target)
        {
            int header = getInteger();
            if ((header & 1) == 0)
            {
                return (Dictionary<object, object>)getReference(header >> 1);
            }
            int len = header >> 1;
            var dict = new Dictionary<object, object>(len);
            storeReference(dict);
            amf3_mode++;
            getInteger(); // weak keys
            for (int i = 0; i < len; i++)
            {
                object key = deserializer.deserialize(this, typeof(object));
                // Keys and values are both read as object. A repeated key overwrites the earlier
                // value, and a null key throws from Dictionary.
                dict[key] = deserializer.deserialize(this, typeof(object));
            }
            amf3_mode--;
            return dict;
        }

        public byte[] readByteArray(Type target)
        {
            int header = getInteger();
            if ((header & 1) == 0)
            {
                return (byte[])getReference(header >> 1);
            }
            // The header's upper bits are the byte count: header 0x0B reads 5 raw bytes.
            byte[] bytes = bufReader.ReadBytes(header >> 1);
            storeReference(bytes);
            return bytes;
        }

        /// <summary>
        /// -1 (and sets reference) for a reference.
        /// </summary>
        private int getVectorLength(out object reference)
        {
            int header = getInteger();
            reference = null;
            if ((header & 1) == 0)
            {
                reference = getReference(header >> 1);
                return -1;
            }
            return header >> 1;
        }

        public List<int> readVectorInt()
        {
            return readVector(bufReader.ReadInt32);
        }

        public List<long> readVectorUInt()
        {
            return readVector(() => (long)bufReader.ReadUInt32());
        }

        public List<double> readVectorNumber()
        {
            return readVector(bufReader.ReadDouble);
        }

        private List<T> readVector<T>(Func<T> readElement)
        {
            object reference;
            int len = getVectorLength(out reference);
            if (len < 0) return (List<T>)reference;
            var list = new List<T>(len);
            storeReference(list);
            amf3_mode++;
            getInteger(); // fixed
            for (int i = 0; i < len; i++) list.Add(readElement());
            amf3_mode--;
            return list;
        }

        /// <summary>
        /// An unregistered element class gives an ASObjectList carrying the name.
        /// </summary>
        public IList readVectorObject()
        {
            object reference;
            int len = getVectorLength(out reference);
            if (len < 0) return (IList)reference;
            amf3_mode++;
            getInteger(); // fixed
            string className = getString();
            Type elementType = TypeRegistry.GetTypeFromClassName(className);
            IList list;
            if (elementType != null)
            {
                list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType), len);
            }
            else
            {
                list = new ASObjectList(len) { ListType = className };
                elementType = typeof(object);
            }
            storeReference(list);
            for (int i = 0; i < len; i++)
            {
                // vectorDeserializer reads from this same Input, so it shares all three tables
                // with the rest of the stream.
                list.Add(ConvertTo(vectorDeserializer.deserialize(this, elementType), elementType));
            }
            amf3_mode--;
            return list;
        }

        /// <summary>
        /// Mirrors Output.reset: only the object table is cleared.
        /// </summary>
        public void reset()
        {
            clearReferences();
            // The conversion memo is cleared too, so no conversion is reused for an object read
            // before the reset.
            converted.Clear();
        }

        /// <summary>
        /// Converts a read value to the type it goes to; an interface or abstract target is made a
        /// List or Dictionary of its generic arguments.
        /// </summary>
        private object ConvertTo(object value, Type target)
        {
            if (value == null || target == null || target.IsInstanceOfType(value))
            {
                return value;
            }
            Type type = Nullable.GetUnderlyingType(target) ?? target;
            if (type.IsEnum)
            {
                // Strings are parsed as member names, and an unknown name throws. Numbers go
                // through Int64, so 2.0 gives the member whose value is 2.
                return value is string
                    ? Enum.Parse(type, (string)value)
                    : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                // Covers primitives and strings: a double 2.5 bound for int becomes 2, because
                // Convert rounds to the nearest even number.
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }

            Type[] generic = type.GetGenericArguments();
            // Interfaces count as abstract, so IList<Foo> becomes List<Foo> and IDictionary<K, V>
            // becomes Dictionary<K, V>. Other abstract targets are not replaced and fall through
            // unconverted.
            if (type.IsAbstract && generic.Length == 1) type = typeof(List<>).MakeGenericType(generic);
            if (type.IsAbstract && generic.Length == 2) type = typeof(Dictionary<,>).MakeGenericType(generic);

            object result;
            // The memo holds one result per source object, so it is reused only when it fits this
            // target. A different target type converts again and replaces the entry.
            if (converted.TryGetValue(value, out result) && type.IsInstanceOfType(result))
            {
                return result;
            }
            result = value;
            if (type.IsArray && value is IList)
            {
                var source = (IList)value;
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, source.Count);
                for (int i = 0; i < source.Count; i++)
                {
                    array.SetValue(ConvertTo(source[i], elementType), i);
                }
                result = array;
            }
            else if (typeof(IList).IsAssignableFrom(type) && value is IList && !type.IsAbstract)
            {
                Type elementType = generic.Length == 1 ? generic[0] : typeof(object);
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(ConvertTo(item, elementType));
                }
                result = list;
            }
            else if (typeof(IDictionary).IsAssignableFrom(type) && value is IDictionary && !type.IsAbstract)
            {
                Type keyType = generic.Length == 2 ? generic[0] : typeof(object);
                Type valueType = generic.Length == 2 ? generic[1] : typeof(object);
                var dict = (IDictionary)Activator.CreateInstance(type);
                var entries = ((IDictionary)value).GetEnumerator();
                while (entries.MoveNext())
                {
                    dict[ConvertTo(entries.Key, keyType)] = ConvertTo(entries.Value, valueType);
                }
                result = dict;
            }

            // Recorded even when no branch matched and the value comes back unchanged.
            converted[value] = result;
            return result;
        }
    }
}
