/*
 * Declares the encoding side of the AMF serializer. supportsDataType reports whether a type marker
 * can be written. Scalars such as numbers, booleans, strings and dates are written alone, while
 * vectors, arrays, dictionaries and objects also receive the Serializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Snowstorm.Serialization.Amf.Base
{
    public interface IOutput
    {
        bool supportsDataType(byte type);
        void putString(string str);
        /// <summary>
        /// Takes object so that a boxed value of any numeric type can be passed.
        /// </summary>
        void writeNumber(Object num);
        void writeBoolean(bool bol);
        void writeString(string str);
        void writeDate(DateTime date);
        void writeNull();
        void writeVector(IList array, Serializer serializer);
        void writeVectorInt(IList array, Serializer serializer);
        void writeVectorUInt(IList array, Serializer serializer);
        void writeVectorNumber(IList array, Serializer serializer);
        void writeVectorObject(IList array, Serializer serializer);
        void writeArray(Array array, Serializer serializer);
        void writeArray(Object[] array, Serializer serializer);
        void writeDictionary(IDictionary dict, Serializer serializer);
        void writeObject(Object aObject, Serializer serializer);
        void clearReferences();
    }
}
