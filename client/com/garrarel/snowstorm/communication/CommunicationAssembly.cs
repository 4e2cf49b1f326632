/*
 * Sets up the communication assembly once. The first call initializes the AMF serializer,
 * registers this assembly's types with TypeRegistry and logs the assembly's name and version;
 * every later call returns at once.
 */
using System.Reflection;
using allalor.common.atomic;
using allalor.common.log;
using allalor.common.typeregistry;
using Snowstorm.Serialization.Amf;

namespace com.garrarel.snowstorm.communication
{
	public static class CommunicationAssembly
	{
		public static readonly Assembly AssemblyReference = typeof(CommunicationAssembly).Assembly;
		public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();
		public static readonly System.Version AssemblyVersion = AssemblyName.Version;

		private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

		public static void Initialize()
		{
			// Only the call that changes the flag from false to true goes on.
			if (!IsInitialized.CompareAndSet(false, true))
				return;

			// Messages travel as AMF, so the serializer is initialized first.
			AmfSerializationAssembly.Initialize();
			TypeRegistry.RegisterAssembly(AssemblyReference);

			Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyVersion);
		}
	}
}
