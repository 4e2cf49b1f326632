/*
 * Initializes this assembly once: the common assembly is initialized first, then this assembly is
 * registered with TypeRegistry, and its name and version are logged.
 */
using System.Reflection;
using allalor.common;
using allalor.common.atomic;
using allalor.common.log;
using allalor.common.typeregistry;

namespace Snowstorm.Serialization.Json
{
    public static class JsonSerializationAssembly
    {
        public static readonly Assembly AssemblyReference = typeof(JsonSerializationAssembly).Assembly;
        /// <summary>
        /// Name and version are read once here and reused by the log message in Initialize.
        /// </summary>
        public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();
        public static readonly System.Version AssemblyVersion = AssemblyName.Version;

        // Guard against multiple initializations.
        private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

        public static void Initialize()
        {
            // Once the flag is set, later calls return here and skip registration and logging.
            if (!IsInitialized.CompareAndSet(false, true))
                return;

            CommonAssembly.Initialize();
            TypeRegistry.RegisterAssembly(AssemblyReference);

            Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyVersion);
        }
    }
}
