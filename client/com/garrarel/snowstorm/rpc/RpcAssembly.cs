/*
 * Holds this assembly's reference, name and version and runs its one-time setup: the communication
 * assembly first, then TypeRegistry registration, then a log line.
 */
using System.Reflection;
using allalor.common.atomic;
using allalor.common.log;
using com.garrarel.snowstorm.communication;
using allalor.common.typeregistry;

namespace com.garrarel.snowstorm.rpc
{
    public static class RpcAssembly
	{
		public static readonly Assembly AssemblyReference = typeof(RpcAssembly).Assembly;
		public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();
		public static readonly System.Version AssemblyVersion = AssemblyName.Version;
		
		private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

		public static void Initialize()
		{
		    // The compare-and-set lets only the first caller proceed; later or concurrent calls
		    // return at once.
		    if (!IsInitialized.CompareAndSet(false, true))
                return;
		    
            CommunicationAssembly.Initialize();
		    TypeRegistry.RegisterAssembly(AssemblyReference);

		    Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyVersion);
		}
    }
}
