/*
 * Converts an ObjectId to a JSON object with its increment, machine and time fields under fixed
 * keys, and back again. Json's static constructor adds it to the shared serializer, so ToJson and
 * FromJson use it for ObjectId values.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using org.bson.types;

namespace Snowstorm.Serialization.Json
{
    public class ObjectIdConverter : fsDirectConverter<ObjectId>
    {
        private const string IncrementField = "_inc";
        private const string MachineIdField = "_machine";
        private const string TimeField = "_time";

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref ObjectId model)
        {
            // Results are merged with +=, so all three keys are tried and any failure appears in
            // the returned result.
            fsResult result = fsResult.Success;
            result += DeserializeMember(data, IncrementField, out model._inc);
            result += DeserializeMember(data, MachineIdField, out model._machine);
            result += DeserializeMember(data, TimeField, out model._time);
            return result;
        }

        protected override fsResult DoSerialize(ObjectId model, Dictionary<string, fsData> serialized)
        {
            var result = fsResult.Success;
            result += SerializeMember(serialized, IncrementField, model._inc);
            result += SerializeMember(serialized, MachineIdField, model._machine);
            result += SerializeMember(serialized, TimeField, model._time);
            return result;
        }

        public override object CreateInstance(fsData data, Type storageType)
        {
            // The generated id is only a starting instance; DoDeserialize then overwrites its
            // fields.
            return ObjectId.GenerateNewId();
        }
    }
}
