/*
 * Decides how each .NET value is written and calls the matching Output method. It tries
 * primitives, strings, enums and dates first, then arrays, lists and dictionaries, and writes
 * anything else as an object. Output calls back into serialize for every element and member, so
 * one Serializer drives the whole recursive walk.
 */
using System;
using Snowstorm.Serialization.Amf.Amf3;
using System.Collections;

namespace Snowstorm.Serialization.Amf.Base
{
    public class Serializer
    {
        public Serializer()
        {
        }

        /**
		 * A method that serializes the supplied object by using all available
		 * types (e.g. primitives, strings, maps, collections as well as complex
		 * objects).
		 * 
		 * @param output
		 * @param any
		 */
        public void serialize(Output aOut, object any)
        {
            if (!writeBasic(aOut, any))
            {
                writeComplex(aOut, any);
            }
        }

        /// <summary>
        /// Returns true when it has written the value. Types not listed here, such as sbyte,
        /// ushort, ulong or char, fall through to the complex path and are written as objects.
        /// </summary>
        protected Boolean writeBasic(Output aOut, Object basic)
        {
            if (basic == null)
            {
                aOut.writeNull();
            }
            else if (basic is Boolean)
            {
                aOut.writeBoolean((Boolean)basic);
            }
            else if (basic is Byte || basic is Int32 || basic is Double
                    || basic is Int64 || basic is UInt32
					|| basic is Int16 || basic is decimal || basic is float)
            {
                aOut.writeNumber(basic);
            }
            else if (basic is string)
            {
                aOut.writeString((string)basic);
            }
            else if (basic is Enum)
            {
                // Enums are written by name, which Deserializer maps back to the enum when the
                // target type is an enum.
                aOut.writeString(basic.ToString());
            }
            else if (basic is DateTime)
            {
                aOut.writeDate((DateTime)basic);
            }
            else
            {
                return false;
            }
            return true;
        }

        /**
        * This method writes out complex objects (e.g. non primitive types,
        * objects, lists, arrays).
        * 
        * @param output
        * @param any
        */
        public Boolean writeComplex(Output aOut, object complex)
        {
            // Checks the basic types again so this method also works as an entry point, as
            // AmfUtils uses it.
            if (writeBasic(aOut, complex)) { return true; }
            else if (complex is ASObject)
            {
                // ASObject goes straight to writeObject before the list and dictionary checks, so
                // it keeps its own type name even if it would also match them.
                writeObjectType(aOut, complex);
                return true;
            }

            if (writeListType(aOut, complex))
            {
                return true;
            }

            if (writeObjectType(aOut, complex)) return true;

            return false;
        }

        protected Boolean writeListType(Output aOut, Object listType)
        {
            // Arrays and ArrayList become AMF arrays, other IList types become vectors, and
            // IDictionary becomes a Dictionary; strings never reach this method.
            if (listType is ArrayList || listType is Array)
            {
                writeArrayType(aOut, listType);
            }
            else if (listType is System.Collections.IList)
            {
                writeList(aOut, (System.Collections.IList)listType);
            }
            else if (listType is IDictionary)
            {
                writeDictionary(aOut, (IDictionary)listType);
            }
            else
            {
                return false;
            }
            return true;
        }

        protected void writeList(Output aOut, IList list)
        {
            aOut.writeVector(list, this);
        }

        protected void writeDictionary(Output aOut, IDictionary dictionary)
        {
            aOut.writeDictionary(dictionary, this);
        }

        protected Boolean writeArrayType(Output aOut, Object arrType)
        {
            if (arrType is byte[])
            {
                aOut.writeByteArray((byte[])arrType, this);
            }
            else if (arrType is Object[])
            {
                aOut.writeArray((Object[])arrType, this);
            }
            else if (arrType is ArrayList)
            {
				// ArrayList is copied to an object[] so it uses the object-array overload.
				aOut.writeArray(((ArrayList)arrType).ToArray(), this);
            }
			else if (arrType is Array)
            {
				// Arrays of value types such as int[] are not object[], so they take the Array
				// overload, which boxes each element as it is enumerated.
				aOut.writeArray((Array)arrType, this);
			}
            else
            {
                return false;
            }
            return true;
        }


        protected Boolean writeObjectType(Output aOut, object obj)
        {
            // Always returns true, so any value that gets this far is written as an object.
            aOut.writeObject(obj, this);
            return true;
        }
    }
}
