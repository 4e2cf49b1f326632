/*
 * Registers this assembly's types with TypeRegistry and logs its name and version, once per
 * process however many times or threads call Initialize.
 */
using System.Reflection;
using allalor.common.atomic;
using allalor.common.log;
using allalor.common.typeregistry;

namespace allalor.common
{
    /// <summary>
    /// Registers this assembly's remote classes with TypeRegistry, once.
    /// </summary>
    public static class CommonAssembly
    {
        public static readonly Assembly AssemblyReference = typeof(CommonAssembly).Assembly;
        public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();

        private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

        public static void Initialize()
        {
            // CompareAndSet lets only the first caller through; later calls return at once, even
            // before that first registration finishes.
            if (!IsInitialized.CompareAndSet(false, true)) return;

            TypeRegistry.RegisterAssembly(AssemblyReference);
            Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyName.Version);
        }
    }
}
