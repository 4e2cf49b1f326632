/*
 * Writes .NET values to an AMFBinaryWriter in the AMF3 wire format, each as a type marker followed
 * by its payload. The Serializer picks which write method to call and is passed into the container
 * writers, which call serializer.serialize for each element or member, so control moves back and
 * forth between the two classes while walking an object graph. Three tables are shared across a
 * whole write: objects (inherited from BaseOutput), strings and class traits (RefStorage). An item
 * already in its table is sent as its index instead of being written again. The amf3_mode counter
 * decides whether a 0x11 switch marker goes before top-level values, and reset empties every table
 * between streams.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Snowstorm.Serialization.Amf.Attribute;
using Snowstorm.Serialization.Amf.Base;
using Snowstorm.Serialization.Amf.Utils;
using allalor.common;
using allalor.common.typeregistry;

namespace Snowstorm.Serialization.Amf.Amf3
{
    /// <summary>
    /// Tables are per instance, so the ids this writer emits only make sense to a reader that has
    /// seen the same stream from its start or from the last reset.
    /// </summary>
    public class Output : BaseOutput, IOutput
    {
        /// <summary>
        /// String and class tables for this writer. They live until reset.
        /// </summary>
        private class RefStorage
        {
            /// <summary>
            /// Holds each class's ClassReference at the trait index a reader will use; writeObject
            /// checks it before sending a class's traits inline.
            /// </summary>
            public ClassReferenceStorage classStorage = new ClassReferenceStorage();
            /// <summary>
            /// Maps a string to the index it got when it was first written inline, counting from 0
            /// in write order; an entry is added only right after its bytes are written, so indices
            /// follow stream order.
            /// </summary>
            public Dictionary<string, int> stringReferences = new Dictionary<string, int>();
            /// <summary>
            /// Holds the encoded bytes per string, filled by encodeString; it only saves
            /// re-encoding and does not change the bytes written.
            /// </summary>
            public Dictionary<string, byte[]> stringCache = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// Replaced as a whole by reset, which drops all three tables at once.
        /// </summary>
        private RefStorage refStorage;
        protected AMFBinaryWriter bufWritter;

        // LazyValue : If the value is different from 0, the outputStream will not write the action mark (0x11) before next item.
        private int amf3_mode;

        /// <summary>
        /// amf3_mode starts at 0, so top-level values get the 0x11 marker until enforceAMF3 is
        /// called.
        /// </summary>
        public Output(AMFBinaryWriter aBuf) : base()
        {
            bufWritter = aBuf;
            amf3_mode = 0;
            refStorage = new RefStorage();
        }

        public void enforceAMF3()
        {
            // Each call adds one level. Container methods keep their own ++/-- pairs balanced, so
            // one call here suppresses the top-level marker for the rest of this writer's use.
            amf3_mode++;
        }

        public AMFBinaryWriter getBuffer()
        {
            return bufWritter;
        }

        public bool supportsDataType(byte type)
        {
            // Every type byte is accepted; this writer has no per-type restriction.
            return true;
        }

        protected void writeAMF3()
        {
            // 0x11 is the AMF0 marker that switches a reader to AMF3. Children of containers are
            // written while the counter is above 0, so they never carry it.
            if (amf3_mode == 0)
            {
                bufWritter.Write((byte)0x11);
            }
        }

        public void writeBoolean(bool bol)
        {
            writeAMF3();
            bufWritter.Write(bol ? (byte)0x03 : (byte)0x02);
        }

        public void writeNull()
        {
            writeAMF3();
            bufWritter.Write((byte)0x01);
        }

        /// <summary>
        /// Writes AMF3's variable-length 29-bit integer: 7 bits per byte, with the high bit meaning
        /// more bytes follow, and a full 8 bits in a fourth byte. Example: 300 is below 0x4000, so
        /// it becomes 0x82 (300 &gt;&gt; 7 = 2, plus 0x80) then 0x2C (300 &amp; 0x7F = 44).
        /// </summary>
        protected void putInteger(long valueParam)
        {
            var value = valueParam;

            if (value >= -268435456L && value <= 268435455L)
            {
                // Negative values in the 29-bit range are folded into 29-bit two's complement, so
                // they take the four-byte branch: -1 becomes 0x1FFFFFFF and is written as FF FF FF
                // FF.
                value &= 0x1fffffffL;
            }

            if (value < 0x80L)
            {
                bufWritter.Write((byte)value);
            }
            else if (value < 0x4000L)
            {
                bufWritter.Write((byte)((value >> 7) & 0x7F | 0x80));
                bufWritter.Write((byte)(value & 0x7F));
            }
            else if (value < 0x200000L)
            {
                bufWritter.Write((byte)((value >> 14) & 0x7F | 0x80));
                bufWritter.Write((byte)((value >> 7) & 0x7F | 0x80));
                bufWritter.Write((byte)(value & 0x7F));
            }
            else if (value < 0x40000000)
            {
                // The four-byte form is three 7-bit groups and then 8 bits, so the shifts are 22,
                // 15 and 8, not multiples of 7.
                bufWritter.Write((byte)((value >> 22) & 0x7F | 0x80));
                bufWritter.Write((byte)((value >> 15) & 0x7F | 0x80));
                bufWritter.Write((byte)((value >> 8) & 0x7F | 0x80));
                bufWritter.Write((byte)(value & 0xFF));
            }
        }

        /// <summary>
        /// Returns the AMF3.CHARSET bytes for aString and encodes each distinct string only once
        /// until reset. aString must not be null, since it is used as a Dictionary key.
        /// </summary>
        protected byte[] encodeString(String aString)
        {
            byte[] encoded = null;

            if (refStorage.stringCache.ContainsKey(aString))
            {
                encoded = refStorage.stringCache[aString];
            }

            // Encode the string if necessary
            if (encoded == null)
            {
                encoded = (AMF3.CHARSET.GetBytes(aString));
                refStorage.stringCache.Add(aString, encoded);
            }
            return encoded;
        }

        /// <summary>
        /// Writes the string-table form. A known string is written as (index &lt;&lt; 1) with the
        /// low bit 0; a new one as (byteLength &lt;&lt; 1) | 1 followed by its bytes. Example: the
        /// first "abc" writes 7 and then 3 bytes and takes index 0, and a later "abc" writes only
        /// 0. The length counts encoded bytes, not characters.
        /// </summary>
        protected void putString(String str, byte[] encoded)
        {
            // Store length
            int encLen = encoded.Length;
            int id = -1;

            if (refStorage.stringReferences.ContainsKey(str))
            {
                id = refStorage.stringReferences[str];
            }

            if (id > -1)
            {
                putInteger(id << 1);
            }
            else
            {
                putInteger((encLen << 1) | 1);

                // Write it out
                bufWritter.Write(encoded);
                // The index is the table size before adding, so indices run 0, 1, 2 in the order
                // strings first appear in the stream.
                refStorage.stringReferences.Add(str, refStorage.stringReferences.Count);
            }
        }

        /// <summary>
        /// Writes a string body with no type marker. It is used for class and member names and for
        /// the empty associative part of arrays, and the empty string is never entered in the
        /// reference table.
        /// </summary>
        public void putString(string aString)
        {
            // Use SHORT STRING for empty strings
            if ("".Equals(aString))
            {
                // Short String marker
                putInteger(1);
            }
            else
            {
                // Encode string (cached)
                var encoded = encodeString(aString);
                putString(aString, encoded);
            }
        }

        /// <summary>
        /// Uses the integer marker 0x04 when the value fits the signed 29-bit range
        /// (-268435456..268435455) and is an integer type or a whole number. Otherwise it writes
        /// the double marker 0x05 and 8 bytes. Example: 3.0 becomes 0x04 03, while 2.5 and
        /// 300000000 go out as doubles.
        /// </summary>
        public void writeNumber(object num)
        {
            writeAMF3();
            double dbl = Convert.ToDouble(num);
            // NaN fails both comparisons and NaN % 1 is not 0, so it reaches the last double
            // branch; infinities take this branch.
            if (dbl < -268435456 || dbl > 268435455)
            {
                bufWritter.Write((byte)0x05);
                bufWritter.Write(dbl);
            }
            else if (num is long || num is int || num is short || num is byte || num is uint || dbl % 1 == 0)
            {
                bufWritter.Write((byte)0x04);
                // The range check above bounds the value, so Convert.ToInt32 cannot overflow here.
                putInteger(Convert.ToInt32(num));
            }
            else
            {
                bufWritter.Write((byte)0x05);
                bufWritter.Write(dbl);
            }
        }

        /// <summary>
        /// Same body as putString(string), but preceded by writeAMF3 and the 0x06 string marker;
        /// used for values rather than names.
        /// </summary>
        public void writeString(string aString)
        {
            writeAMF3();
            bufWritter.Write((byte)0x06);

            // Use SHORT STRING for empty strings
            if ("".Equals(aString))
            {
                // Short String marker
                putInteger(1);
            }
            else
            {
                // Encode string (cached)
                var encoded = encodeString(aString);
                putString(aString, encoded);
            }
        }

        /// <summary>
        /// Sends the 0x08 marker, then either an object-table reference or the inline flag 1
        /// followed by milliseconds since the Unix epoch as a double.
        /// </summary>
        public void writeDate(DateTime date)
        {
            writeAMF3();
            bufWritter.Write((byte)0x08);

            // check for date reference
            if (hasReference(date))
            {
                putInteger(getReferenceId(date) << 1);
            }
            else
            {
                // The date takes the next object-table id, from the same table that arrays and
                // objects use.
                storeReference(date);
                // Write null for local date
                putInteger(1);

                // Write the time in millis to the stream
                bufWritter.Write(ToUnixTime(date));
            }
        }

        /// <summary>
        /// Returns the milliseconds between 1970-01-01T00:00:00Z and date. ToUniversalTime treats a
        /// value of Unspecified kind as local time, so such a value is shifted by the machine's
        /// offset. Example: one second after the epoch in UTC gives 1000.
        /// </summary>
        public static double ToUnixTime(System.DateTime date)
        {
            var epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return (date.ToUniversalTime() - epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Picks the vector type from the list's first generic argument: int gives
        /// Vector&lt;int&gt;; long gives Vector&lt;uint&gt;; float, double or decimal give
        /// Vector&lt;Number&gt;; anything else, including a non-generic list, gives
        /// Vector&lt;Object&gt;. The switch marker is written here, because the four vector writers
        /// don't write it.
        /// </summary>
        public void writeVector(IList array, Serializer serializer)
        {
            writeAMF3();

            var params_l = array.GetType().GetGenericArguments();
            var paramType = params_l.Length > 0 ? params_l[0] : typeof(object);

            if (paramType == typeof(int))
            {
                writeVectorInt(array, serializer);
            }
            else if (paramType == typeof(long))
            {
                writeVectorUInt(array, serializer);
            }
            else if (paramType == typeof(float) || paramType == typeof(double) || paramType == typeof(decimal))
            {
                writeVectorNumber(array, serializer);
            }
            else
            {
                writeVectorObject(array, serializer);
            }
        }

        /// <summary>
        /// Layout: marker 0x0D, then either a reference or (count &lt;&lt; 1) | 1, a single 0 byte
        /// from putInteger(0), and each element as a 4-byte int through Convert.ToInt32.
        /// </summary>
        public void writeVectorInt(IList array, Serializer serializer)
        {
            bufWritter.Write((byte)0x0D);

            // check for vector reference
            if (hasReference(array))
            {
                putInteger(getReferenceId(array) << 1);
            }
            else
            {
                storeReference(array);
                this.amf3_mode++;

                int len = array.Count;
                putInteger(len << 1 | 1);
                putInteger(0);
                for (int i = 0; i < len; i++)
                {
                    var value = array[i];
                    bufWritter.Write(Convert.ToInt32(value));
                }

                this.amf3_mode--;
            }
        }

        /// <summary>
        /// Same layout as writeVectorInt, with marker 0x0E. Convert.ToUInt32 also throws for a
        /// negative long, not only for one above uint.MaxValue.
        /// </summary>
        public void writeVectorUInt(IList array, Serializer serializer)
        {
            bufWritter.Write((byte)0x0E);

            // check for vector reference
            if (hasReference(array))
            {
                putInteger(getReferenceId(array) << 1);
            }
            else
            {
                storeReference(array);
                this.amf3_mode++;
                int len = array.Count;
                putInteger(len << 1 | 1);
                putInteger(0);
                for (int i = 0; i < len; i++)
                {
                    var value = array[i];
                    // Overkill - but it is better to complain when exceeding largest int than failing silently
                    bufWritter.Write(Convert.ToUInt32(value));
                }
                this.amf3_mode--;
            }
        }

        /// <summary>
        /// Each element is written as an 8-byte double, the only width a reader can expect.
        /// </summary>
        public void writeVectorNumber(IList array, Serializer serializer)
        {
            bufWritter.Write((byte)0x0F);

            // check for vector reference
            if (hasReference(array))
            {
                putInteger(getReferenceId(array) << 1);
            }
            else
            {
                storeReference(array);
                this.amf3_mode++;
                int len = array.Count;
                putInteger(len << 1 | 1);
                putInteger(0);
                for (int i = 0; i < len; i++)
                {
                    var value = array[i];
                    bufWritter.Write(Convert.ToDouble(value));
                }
                this.amf3_mode--;
            }
        }

        /// <summary>
        /// Unlike the numeric vectors, this writes the registered class name of the element type
        /// after the header. Each element then goes through the Serializer, so elements carry their
        /// own markers and can be references.
        /// </summary>
        public void writeVectorObject(IList array, Serializer serializer)
        {
            bufWritter.Write((byte)0x10);

            // check for vector reference
            if (hasReference(array))
            {
                putInteger(getReferenceId(array) << 1);
            }
            else
            {
                storeReference(array);
                this.amf3_mode++;

                int len = array.Count;
                putInteger(len << 1 | 1);
                putInteger(0);

                var params_l = array.GetType().GetGenericArguments();
                var paramType = params_l.Length > 0 ? params_l[0] : typeof(object);
                string className = TypeRegistry.GetRegisteredClassName(paramType);
                putString(className);

                for (int i = 0; i < len; i++)
                {
                    var value = array[i];
                    serializer.serialize(this, value);
                }

                this.amf3_mode--;
            }
        }

        /// <summary>
        /// Writes a dense AMF3 array: 0x09, (length &lt;&lt; 1) | 1, an empty string (a single 1
        /// byte) that ends the associative part, then each element. For a multi-dimensional array,
        /// Length is the total count and foreach visits every element, flattened in row-major
        /// order.
        /// </summary>
        public void writeArray(Array array, Serializer serializer)
        {
            writeAMF3();
            bufWritter.Write((byte)0x09);

            // check for array reference
            if (hasReference(array))
            {
                putInteger(getReferenceId(array) << 1);
            }
            else
            {
                // The array is stored before its elements, so an element that points back to it is
                // written as a reference instead of being recursed into.
                storeReference(array);
                this.amf3_mode++;

                int len = array.Length;
                putInteger((len << 1) | 1);
                putString("");

                foreach (var value in array)
                {
                    serializer.serialize(this, value);
                }

                this.amf3_mode--;
            }
        }

        /// <summary>
        /// Writes 0x0C, then (length &lt;&lt; 1) | 1, then the raw bytes, with no marker per byte.
        /// </summary>
        public void writeByteArray(byte[] byteArray, Serializer serializer)
        {
            writeAMF3();
            bufWritter.Write((byte)0x0C);

            // check for byte array reference
            if (hasReference(byteArray))
            {
                putInteger(getReferenceId(byteArray) << 1);
            }
            else
            {
                storeReference(byteArray);
                this.amf3_mode++;

                int len = byteArray.Length;
                putInteger((len << 1) | 1);
                foreach (byte value in byteArray)
                {
                    bufWritter.Write(value);
                }
                this.amf3_mode--;
            }
        }


        /// <summary>
        /// Same encoding as the Array overload. Object[] arguments bind here, which through array
        /// covariance includes arrays of reference types such as string[].
        /// </summary>
        public void writeArray(Object[] array, Serializer serializer)
        {
            writeAMF3();
            bufWritter.Write((byte)0x09);

            // check for array reference
            if (hasReference(array))
            {
                putInteger(getReferenceId(array) << 1);
            }
            else
            {
                storeReference(array);
                this.amf3_mode++;

                int len = array.Length;
                putInteger((len << 1) | 1);
                putString("");

                foreach (var value in array)
                {
                    serializer.serialize(this, value);
                }

                this.amf3_mode--;
            }
        }

        /// <summary>
        /// Writes marker 0x11 (here the AMF3 Dictionary type, not the switch marker), the entry
        /// count as (count &lt;&lt; 1) | 1, and a single 0 byte. Then each key is written followed
        /// by its value, both through the Serializer.
        /// </summary>
        public void writeDictionary(System.Collections.IDictionary dict, Serializer serializer)
        {
            writeAMF3();
            bufWritter.Write((byte)0x11);

            // check for dictionary reference
            if (hasReference(dict))
            {
                putInteger(getReferenceId(dict) << 1);
            }
            else
            {
                storeReference(dict);
                amf3_mode++;

                int len = dict.Count;
                putInteger((len << 1) | 1);
                putInteger(0);

                IDictionaryEnumerator myEnumerator = dict.GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    serializer.serialize(this, myEnumerator.Key);
                    serializer.serialize(this, myEnumerator.Value);
                }
                amf3_mode--;
            }
        }

        /// <summary>
        /// After 0x0A, writes one of three forms: an object reference (id &lt;&lt; 1); a trait
        /// reference ((classId &lt;&lt; 2) | 1) followed by the member values; or inline traits
        /// followed by the values. Externalizable objects write their own body through
        /// writeExternal on a DataOutput.
        /// </summary>
        public void writeObject(object aObject, Serializer serializer)
        {
            writeAMF3();
            if (aObject == null)
            {
                bufWritter.Write((byte)0x01);
            }
            else
            {
                bufWritter.Write((byte)0x0A);

                // check for Object reference
                if (hasReference(aObject))
                {
                    putInteger(getReferenceId(aObject) << 1);
                }
                else
                {
                    // Stored before any member is written, so cycles back to this object come out
                    // as references.
                    storeReference(aObject);
                    int type;
                    var className = getClassName(aObject);

                    if (aObject is IExternalizable)
                    {
                        // Externalizable classes also take a slot in the class table, which keeps
                        // later trait indices aligned with the reader's count; a class already there
                        // is sent as a trait reference, as any other.
                        var extRef = new ClassReference(className, 1, new List<string>());
                        if (refStorage.classStorage.hasClassReference(extRef))
                        {
                            putInteger((refStorage.classStorage.getClassReferenceId(extRef) << 2) | 1);
                        }
                        else
                        {
                            refStorage.classStorage.storeClassReference(extRef);
                            // 7 sets the inline-object, inline-traits and externalizable bits,
                            // with zero sealed members.
                            type = 7;
                            putInteger(type);
                            putString(className);
                        }
                        (aObject as IExternalizable).writeExternal(new DataOutput(this, serializer));
                    }
                    else
                    {
                        amf3_mode++;
                        var ObjectClass = aObject.GetType();
                        var cr = new ClassReference(className);
                        // get fields and properties
                        var members = getFieldsAndProperties(aObject, ObjectClass);
                        cr.attributeNames = members;
                        cr.type = 0;

                        if (refStorage.classStorage.hasClassReference(cr))
                        {
                            var refId = refStorage.classStorage.getClassReferenceId(cr);
                            putInteger((refId << 2) | 1);
                            // Switches to the stored reference so that the values follow the
                            // member list the reader already got with the earlier inline traits.
                            cr = refStorage.classStorage.getClassReference(refId);
                        }
                        else
                        {
                            refStorage.classStorage.storeClassReference(cr);
                            cr.type = 0;
                            // The member count sits from bit 4 up, type 0 (sealed) at bits 2-3,
                            // then inline traits (2) and inline object (1). Example: three members
                            // give (3 << 4) | 3 = 51.
                            type = (cr.attributeNames.Count << 4) | (cr.type << 2) | 2 | 1;
                            putInteger(type);
                            putString(className);

                            foreach (string attr in cr.attributeNames)
                            {
                                putString(attr);
                            }
                        }
                        WriteObjectPropertyFromList(cr.attributeNames, aObject, ObjectClass, serializer);
                        amf3_mode--;
                    }
                }
            }
        }

        /// <summary>
        /// For an ASObject the member list is its keys. Otherwise it lists public instance fields
        /// that are not marked NonSerialized and not reported by IsTransient, then public instance
        /// properties that have both a getter and a setter and pass the IsTransient and
        /// IsMultidimensional checks.
        /// </summary>
        protected List<string> getFieldsAndProperties(object obj, Type objectClass)
        {
            List<string> attributes;
            // Attribtes
            if (objectClass == typeof(ASObject))
            {
                attributes = new List<string>(((ASObject)obj).Keys);
            }
            else
            {
                FieldInfo[] flds = objectClass.GetFields(BindingFlags.Instance | BindingFlags.Public);
                PropertyInfo[] props = objectClass.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                attributes = new List<string>();

                foreach (FieldInfo fd in flds)
                {
                    if (!fd.IsNotSerialized && !fd.IsTransient()) {
                        attributes.Add(fd.Name);
                    }
                }

                foreach (PropertyInfo prop in props)
                {
                    if (prop.CanWrite && prop.CanRead && !prop.IsTransient() && !prop.IsMultidimensional()) {
                        attributes.Add(prop.Name);
                    }
                }
            }
            return attributes;
        }

        /// <summary>
        /// Writes one value per name, in list order, with no names or markers of its own; the order
        /// must match the trait names already sent.
        /// </summary>
        public void WriteObjectPropertyFromList(List<string> memberNames, object obj, Type objType, Serializer serializer)
        {
            foreach (string propName in memberNames)
            {
                if (obj is ASObject)
                {
                    serializeASObject(propName, obj, objType, serializer);
                }
                else
                {
                    // Find field or property
                    MemberInfo member = objType.GetMember(propName)[0];
                    if (member is FieldInfo)
                    {
                        serializeField(propName, obj, objType, serializer);
                    }
                    else if (member is PropertyInfo)
                    {
                        serializeProperty(propName, obj, objType, serializer);
                    }
                }
            }
        }

        /// <summary>
        /// A key missing from the map writes no value at all.
        /// </summary>
        private void serializeASObject(String memberName, object obj, Type objType, Serializer serializer)
        {
            var map = (ASObject)obj;
            if (map.ContainsKey(memberName))
            {
                var val = map[memberName];
                serializer.serialize(this, val);
            }
        }

        private void serializeField(String memberName, object obj, Type objType, Serializer serializer)
        {
            FieldInfo field = objType.GetField(memberName);
            object val = field.GetValue(obj);

            serializer.serialize(this, val);
        }

        private void serializeProperty(String memberName, object obj, Type objType, Serializer serializer)
        {
            PropertyInfo prop = objType.GetProperty(memberName);
            object val = prop.GetGetMethod().Invoke(obj, null);

            serializer.serialize(this, val);
        }

        /// <summary>
        /// ASObject and ASObjectList carry their own names, and any other type is looked up in
        /// TypeRegistry. Null gives the empty string.
        /// </summary>
        public string getClassName(object obj)
        {
            string result = "";
            // Find class name
            if (obj != null)
            {
                Type type = obj.GetType();
                if (obj is ASObject)
                {
                    result = ((ASObject)obj).TypeName;
                }
                else if (obj is ASObjectList)
                {
                    result = ((ASObjectList)obj).ListType;
                }
                else
                {
                    result = TypeRegistry.GetRegisteredClassName(type);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes an AMF0-style string to the given writer: a 16-bit length and then the bytes. It
        /// bypasses the string reference table and shares only the encoding cache.
        /// </summary>
        public void putString(AMFBinaryWriter buf, string aString)
        {
            var encoded = encodeString(aString);
            buf.Write((short)encoded.Length);
            buf.Write(encoded);
        }

        /// <summary>
        /// Writes marker 0x0B, then the text through the string table, so repeated XML text is sent
        /// as a reference.
        /// </summary>
        public void writeXML(string xml)
        {
            bufWritter.Write((byte)0x0B);
            putString(xml);
        }

        public AMFBinaryWriter Buf()
        {
            return bufWritter;
        }

        /**
        * Reset's the internal reference lookup maps in this context object.
        */

        public void reset()
        {
            // clearReferences empties the object table and restarts its ids at 0. Replacing
            // RefStorage does the same for strings, classes and the encoding cache, so the next
            // stream starts with every index at 0. amf3_mode is left as it is.
            clearReferences();
            refStorage = new RefStorage();
        }
    }
}
