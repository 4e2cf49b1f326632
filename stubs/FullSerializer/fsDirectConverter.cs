// Replacement for FullSerializer's direct converters (outside code): a converter that writes one
// model type as a JSON object of its own members.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public abstract class fsDirectConverter
    {
        /// <summary>Set by fsSerializer.AddConverter; writes and reads the members.</summary>
        internal fsSerializer Serializer;

        internal abstract Type ModelType { get; }

        internal abstract fsResult TrySerialize(object instance, out fsData serialized);

        internal abstract fsResult TryDeserialize(Dictionary<string, fsData> data, ref object instance);

        /// <summary>The instance that deserialization fills in.</summary>
        public virtual object CreateInstance(fsData data, Type storageType)
        {
            return Activator.CreateInstance(storageType, true);
        }

        protected fsResult SerializeMember<TMember>(Dictionary<string, fsData> data, string name, TMember value)
        {
            fsData member;
            var result = Serializer.TrySerialize(typeof(TMember), value, out member);
            data[name] = member;
            return result;
        }

        protected fsResult DeserializeMember<TMember>(Dictionary<string, fsData> data, string name, out TMember value)
        {
            value = default(TMember);
            fsData member;
            if (!data.TryGetValue(name, out member)) return fsResult.Fail("missing member \"" + name + "\"");
            return Serializer.TryDeserialize(member, ref value);
        }
    }

    public abstract class fsDirectConverter<TModel> : fsDirectConverter
    {
        internal override Type ModelType
        {
            get { return typeof(TModel); }
        }

        protected abstract fsResult DoSerialize(TModel model, Dictionary<string, fsData> serialized);

        protected abstract fsResult DoDeserialize(Dictionary<string, fsData> data, ref TModel model);

        internal override fsResult TrySerialize(object instance, out fsData serialized)
        {
            var members = new Dictionary<string, fsData>();
            var result = DoSerialize((TModel)instance, members);
            serialized = new fsData(members);
            return result;
        }

        internal override fsResult TryDeserialize(Dictionary<string, fsData> data, ref object instance)
        {
            var model = (TModel)instance;
            var result = DoDeserialize(data, ref model);
            instance = model;
            return result;
        }
    }
}
