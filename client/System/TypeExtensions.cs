using allalor.common.typeregistry;

namespace System
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Get the registered name a type in the TypeRegistry.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetClassAlias(this Type type) {
            // The alias comes only from TypeRegistry; nothing is derived from the type here.
            return TypeRegistry.GetRegisteredClassName(type);
        }
    }
}
