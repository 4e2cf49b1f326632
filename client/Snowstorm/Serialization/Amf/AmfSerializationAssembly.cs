/*
 * Registers the types this serialization layer names on the wire with TypeRegistry, once per
 * process, after first initializing the common assembly it depends on.
 */
using System;
using System.Reflection;

using allalor.common;
using allalor.common.log;
using allalor.common.atomic;
using allalor.common.typeregistry;
using Snowstorm.Serialization.Amf.Amf3;

using org.bson.types;
using com.garrarel.common.messaging.tuple;
using Snowstorm.Serialization.Amf.Base;
using Snowstorm.Serialization.Amf.Utils;

namespace Snowstorm.Serialization.Amf
{
    public static class AmfSerializationAssembly
    {
        public static readonly Assembly AssemblyReference = typeof(AmfSerializationAssembly).Assembly;
        public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();
        public static readonly Version AssemblyVersion = AssemblyName.Version;

        private readonly static AtomicBoolean IsInitialized = new AtomicBoolean(false);

        public static void Initialize()
        {
            // CompareAndSet lets only the first call run the body; any later call returns at once,
            // even if the first is still running.
            if (IsInitialized.CompareAndSet(false, true) == false) return;

            CommonAssembly.Initialize();

            // Registers this assembly's types, then the external ObjectId and tuple types one by
            // one, so that class-name lookups in Output can resolve them.
            TypeRegistry.RegisterAssembly(AssemblyReference);
            TypeRegistry.RegisterType(typeof(ObjectId));
            TypeRegistry.RegisterType(typeof(Tuple2));
            TypeRegistry.RegisterType(typeof(Tuple3));
            TypeRegistry.RegisterType(typeof(Tuple4));
            TypeRegistry.RegisterType(typeof(Tuple5));
            TypeRegistry.RegisterType(typeof(Tuple6));
            TypeRegistry.RegisterType(typeof(Tuple7));
            TypeRegistry.RegisterType(typeof(Tuple8));

            Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyVersion);
        }
    }
}
