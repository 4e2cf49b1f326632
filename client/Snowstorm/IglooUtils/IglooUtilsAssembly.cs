/*
 * Runs one-time initialization for this assembly: initializes the AMF serialization assembly, then
 * logs this assembly's name and version.
 */
using System;
using System.Reflection;
using allalor.common.atomic;
using allalor.common.log;
using Snowstorm.Serialization.Amf;

namespace Snowstorm.IglooUtils
{
	public static class IglooUtilsAssembly
	{
		public static readonly Assembly AssemblyReference = typeof(IglooUtilsAssembly).Assembly;
		public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();
		public static readonly Version AssemblyVersion = AssemblyName.Version;

		private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);
		
		public static void Initialize()
		{
			// CompareAndSet succeeds for only the first caller, even across threads; every later
			// call returns at once.
			if (!IsInitialized.CompareAndSet(false, true)) return;
			AmfSerializationAssembly.Initialize();
			Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyVersion);
		}
	}
}
