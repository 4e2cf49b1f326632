/*
 * Declares the decoding side of the AMF serializer. readDataType yields a type marker, and the
 * value reads take a target Type naming the requested .NET type. Array, map, object and dictionary
 * reads also receive the Deserializer, which scalar reads do not. Vector reads return typed lists
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Snowstorm.Serialization.Amf.Base
{
    public interface IInput
    {
        byte readDataType();
        byte readDataType(byte dataType);
        object readNull(Type target);
        bool readBoolean(Type target);
        double readNumber(Type target);
        int readInteger(Type target);
        string readString(Type target);
        DateTime readDate(Type target);
        object readArray(Deserializer deserializer, Type target);
        object readMap(Deserializer deserializer, Type target);
        object readObject(Deserializer deserializer, Type target);
        Dictionary<object, object> readDictionary(Deserializer deserializer, Type target);
        byte[] readByteArray(Type target);
        List<int> readVectorInt();
        List<long> readVectorUInt();
        List<double> readVectorNumber();
        IList readVectorObject();
        void reset();
    }
}
