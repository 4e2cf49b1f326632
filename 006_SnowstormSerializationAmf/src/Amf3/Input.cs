using System;
using System.Collections;
using System.Collections.Generic;
using Snowstorm.Serialization.Amf.Base;
using Snowstorm.Serialization.Amf.Utils;

namespace Snowstorm.Serialization.Amf.Amf3
{
    // SKELETON: to be written in full (AMF3 reader mirroring Output).
    public class Input : BaseInput, IInput
    {
        public Input(AMFBinaryReader reader) { }
        public void enforceAMF3() { }
        public byte readDataType() { throw new NotImplementedException(); }
        public byte readDataType(byte dataType) { throw new NotImplementedException(); }
        public object readNull(Type target) { throw new NotImplementedException(); }
        public bool readBoolean(Type target) { throw new NotImplementedException(); }
        public double readNumber(Type target) { throw new NotImplementedException(); }
        public int readInteger(Type target) { throw new NotImplementedException(); }
        public string readString(Type target) { throw new NotImplementedException(); }
        public DateTime readDate(Type target) { throw new NotImplementedException(); }
        public object readArray(Deserializer deserializer, Type target) { throw new NotImplementedException(); }
        public object readMap(Deserializer deserializer, Type target) { throw new NotImplementedException(); }
        public object readObject(Deserializer deserializer, Type target) { throw new NotImplementedException(); }
        public Dictionary<object, object> readDictionary(Deserializer deserializer, Type target) { throw new NotImplementedException(); }
        public byte[] readByteArray(Type target) { throw new NotImplementedException(); }
        public List<int> readVectorInt() { throw new NotImplementedException(); }
        public List<long> readVectorUInt() { throw new NotImplementedException(); }
        public List<double> readVectorNumber() { throw new NotImplementedException(); }
        public IList readVectorObject() { throw new NotImplementedException(); }
        public void reset() { throw new NotImplementedException(); }
    }
}
